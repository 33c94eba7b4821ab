// Stand-in for Sound Manager Pro (antilunchbox); its SoundDuckingSetting and SoundPocketType enums are in
// 005_CytaTec/src/SoundEnums.cs. Keeps registered SFX clips (by name and group) and music connections (clip
// lists per level), and plays them through the engine's AudioSource on objects of its own: music with a
// cross-fade between two sources, SFX on pooled sources (or the caller's object), at the volumes set
// (volume 0 is mute). Runs on the engine's frame loop: fades, delays, next clips and end callbacks.
using System.Collections.Generic;
using UnityEngine;

public class SoundConnection
{
    public string level;
    public SoundManager.PlayMethod playMethod = SoundManager.PlayMethod.ContinuousPlayThrough;
    public List<AudioClip> soundsToPlay;
    public float minDelay, maxDelay;

    public SoundConnection(string level, params AudioClip[] clips)
    {
        this.level = level;
        soundsToPlay = new List<AudioClip>(clips ?? new AudioClip[0]);
    }
}

public class SoundManager : MonoBehaviour
{
    public enum PlayMethod
    {
        ContinuousPlayThrough,
        ContinuousPlayThroughWithDelay,
        ContinuousPlayThroughWithRandomDelayInRange,
        OncePlayThrough,
        OncePlayThroughWithDelay,
        OncePlayThroughWithRandomDelayInRange,
    }

    public delegate void SongCallBack();

    class Sfx
    {
        public AudioSource source;
        public float baseVolume;
        public SongCallBack onEnd;
        public bool pooled;
    }

    static SoundManager _instance;
    readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
    readonly Dictionary<string, List<AudioClip>> _groups = new Dictionary<string, List<AudioClip>>();
    readonly List<SoundConnection> _connections = new List<SoundConnection>();
    readonly List<Sfx> _playing = new List<Sfx>();
    readonly List<AudioSource> _freeSources = new List<AudioSource>();
    AudioSource[] _music;
    int _current;              // the music source of the current connection
    SoundConnection _currentConnection;
    int _clipIndex;
    float _nextClipAt = -1f;   // Time.time at which the next clip of the connection starts
    float _fade = 1f;          // 0..1 progress of the cross-fade
    bool _stopping, _paused, _ignoreLevelLoad;
    float _crossDuration = 3f, _volumeMusic = 1f, _volumeSFX = 1f;

    public static SoundManager Instance
    {
        get
        {
            if (_instance == null) new GameObject("SoundManager").AddComponent<SoundManager>().init();
            return _instance;
        }
    }

    void Awake() { init(); }

    void init()
    {
        if (_music != null) return;
        _instance = this;
        DontDestroyOnLoad(gameObject);
        _music = new[] { gameObject.AddComponent<AudioSource>(), gameObject.AddComponent<AudioSource>() };
    }

    /// <summary>The current volume of the first music source (it moves during a cross-fade).</summary>
    public float volume1
    {
        get { return _music[0].volume; }
        set { _music[0].volume = value; }
    }

    // ---- settings

    public static void SetCrossDuration(float seconds) { Instance._crossDuration = Mathf.Max(0f, seconds); }

    public static float GetCrossDuration() { return Instance._crossDuration; }

    public static void SetVolumeMusic(float volume)
    {
        var sm = Instance;
        sm._volumeMusic = volume;
        if (sm._fade >= 1f && !sm._stopping) sm._music[sm._current].volume = volume;
    }

    public static float GetVolumeMusic() { return Instance._volumeMusic; }

    public static void SetVolumeSFX(float volume)
    {
        var sm = Instance;
        sm._volumeSFX = volume;
        foreach (var sfx in sm._playing) sfx.source.volume = sfx.baseVolume * volume;
    }

    public static void SetIgnoreLevelLoad(bool ignore) { Instance._ignoreLevelLoad = ignore; }

    public static void Pause()
    {
        var sm = Instance;
        sm._paused = true;
        foreach (var source in sm._music) source.Pause();
        foreach (var sfx in sm._playing) sfx.source.Pause();
    }

    public static void UnPause()
    {
        var sm = Instance;
        sm._paused = false;
        foreach (var source in sm._music) source.UnPause();
        foreach (var sfx in sm._playing) sfx.source.UnPause();
    }

    // ---- music

    public static SoundConnection CreateSoundConnection(string level, params AudioClip[] clips)
    {
        return new SoundConnection(level, clips);
    }

    /// <summary>Registers the connection for its level, in place of the one registered before.</summary>
    public static void ReplaceSoundConnection(SoundConnection connection)
    {
        var sm = Instance;
        sm._connections.RemoveAll(c => c.level == connection.level);
        sm._connections.Add(connection);
    }

    public static SoundConnection GetSoundConnectionForThisLevel(string level)
    {
        return Instance._connections.Find(c => c.level == level);
    }

    public static void RemoveSoundConnectionForLevel(string level)
    {
        Instance._connections.RemoveAll(c => c.level == level);
    }

    public static SoundConnection GetCurrentSoundConnection() { return Instance._currentConnection; }

    /// <summary>Plays the connection registered for levelName, cross-fading from the music playing.</summary>
    public static void PlayConnection(string levelName, bool restartIfPlaying = true, int clipIndex = 0)
    {
        var connection = GetSoundConnectionForThisLevel(levelName);
        if (connection == null) { Debug.LogWarning("SoundManager: no sound connection for " + levelName); return; }
        PlayConnection(connection, restartIfPlaying, clipIndex);
    }

    /// <summary>With restartIfPlaying false, a connection already playing goes on as it is.</summary>
    public static void PlayConnection(SoundConnection connection, bool restartIfPlaying = true, int clipIndex = 0)
    {
        if (connection == null) return;
        var sm = Instance;
        if (!restartIfPlaying && sm._currentConnection == connection && !sm._stopping) return;
        sm._currentConnection = connection;
        sm._stopping = false;
        sm._current = 1 - sm._current;
        sm._fade = sm._crossDuration > 0f ? 0f : 1f;
        sm._clipIndex = clipIndex;
        sm.startClip(0f);
        sm.applyFade();
    }

    public static void StopMusic()
    {
        var sm = Instance;
        if (sm._currentConnection == null) return;
        sm._currentConnection = null;
        sm._stopping = true;
        sm._fade = sm._crossDuration > 0f ? 0f : 1f;
        sm.applyFade();
    }

    public static void StopMusicImmediately()
    {
        var sm = Instance;
        sm._currentConnection = null;
        sm._stopping = false;
        sm._fade = 1f;
        foreach (var source in sm._music) source.Stop();
    }

    void startClip(float delay)
    {
        var clips = _currentConnection.soundsToPlay;
        var source = _music[_current];
        source.Stop();
        _nextClipAt = -1f;
        if (clips.Count == 0) return;
        _clipIndex = ((_clipIndex % clips.Count) + clips.Count) % clips.Count;
        source.clip = clips[_clipIndex];
        source.loop = false;
        if (delay > 0f) source.PlayDelayed(delay); else source.Play();
        if (_paused) source.Pause();
    }

    // the new source rises to the music volume while the other falls to silence; stopping fades the current one out
    void applyFade()
    {
        var current = _music[_current];
        var other = _music[1 - _current];
        if (_stopping)
        {
            current.volume = _volumeMusic * (1f - _fade);
            other.volume = 0f;
            if (_fade >= 1f) { current.Stop(); other.Stop(); _stopping = false; }
            return;
        }
        current.volume = _volumeMusic * _fade;
        other.volume = _volumeMusic * (1f - _fade);
        if (_fade >= 1f) other.Stop();
    }

    float delayBetweenClips()
    {
        var connection = _currentConnection;
        switch (connection.playMethod)
        {
            case PlayMethod.ContinuousPlayThroughWithDelay:
            case PlayMethod.OncePlayThroughWithDelay:
                return connection.minDelay;
            case PlayMethod.ContinuousPlayThroughWithRandomDelayInRange:
            case PlayMethod.OncePlayThroughWithRandomDelayInRange:
                return Random.Range(connection.minDelay, connection.maxDelay);
            default:
                return 0f;
        }
    }

    void updateMusic()
    {
        if (_fade < 1f)
        {
            _fade = _crossDuration > 0f ? Mathf.Min(1f, _fade + Time.unscaledDeltaTime / _crossDuration) : 1f;
            applyFade();
        }
        if (_currentConnection == null || _stopping || _music[_current].isPlaying) return;
        var clips = _currentConnection.soundsToPlay;
        bool once = _currentConnection.playMethod >= PlayMethod.OncePlayThrough;
        if (clips.Count == 0 || (once && _clipIndex >= clips.Count - 1)) return;
        _clipIndex++;
        startClip(delayBetweenClips());
    }

    void OnLevelWasLoaded(int level)
    {
        if (_ignoreLevelLoad) return;
        var connection = GetSoundConnectionForThisLevel(Application.loadedLevelName);
        if (connection != null) PlayConnection(connection);
    }

    // ---- SFX clips and groups

    public static bool ClipNameIsValid(string clipName)
    {
        return clipName != null && Instance._clips.ContainsKey(clipName);
    }

    public static bool GroupNameIsValid(string groupName)
    {
        return groupName != null && Instance._groups.ContainsKey(groupName);
    }

    public static void CreateSFXGroup(string groupName)
    {
        if (!GroupNameIsValid(groupName)) Instance._groups[groupName] = new List<AudioClip>();
    }

    /// <summary>Registers clips by name, and in the group when one is named.</summary>
    public static void SaveSFX(AudioClip[] clips, string groupName = null)
    {
        var sm = Instance;
        foreach (var clip in clips)
        {
            if (clip == null) continue;
            sm._clips[clip.name] = clip;
            if (groupName == null) continue;
            CreateSFXGroup(groupName);
            var group = sm._groups[groupName];
            group.RemoveAll(c => c.name == clip.name);
            group.Add(clip);
        }
    }

    public static void SaveSFX(AudioClip clip, string groupName = null) { SaveSFX(new[] { clip }, groupName); }

    /// <summary>The clips of a group; null for a group that does not exist.</summary>
    public static AudioClip[] LoadAllFromGroup(string groupName)
    {
        List<AudioClip> group;
        return groupName != null && Instance._groups.TryGetValue(groupName, out group) ? group.ToArray() : null;
    }

    public static void DeleteSFX(string clipName)
    {
        var sm = Instance;
        sm._clips.Remove(clipName);
        foreach (var group in sm._groups.Values) group.RemoveAll(c => c.name == clipName);
    }

    public static void DeleteSFX(string[] clipNames) { foreach (var name in clipNames) DeleteSFX(name); }

    public static void DeleteSFX(AudioClip[] clips) { foreach (var clip in clips) if (clip != null) DeleteSFX(clip.name); }

    // ---- playing SFX

    /// <summary>Plays a registered clip; null when no clip has that name. volume and pitch at float.MaxValue mean 1.</summary>
    public static AudioSource PlaySFX(string clipName, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 position = default(Vector3), SongCallBack runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        AudioClip clip;
        if (clipName == null || !Instance._clips.TryGetValue(clipName, out clip)) return null;
        return PlaySFX(clip, looping, delay, volume, pitch, position, runOnEndFunction, duckingSetting, duckVolume, duckPitch);
    }

    /// <summary>
    /// duckingSetting, duckVolume and duckPitch are ignored in this stub, so the music keeps its
    /// volume and pitch while the effect plays, unlike Sound Manager Pro, which ducks the music for
    /// effects that ask for it.
    /// </summary>
    public static AudioSource PlaySFX(AudioClip clip, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue, Vector3 position = default(Vector3), SongCallBack runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        if (clip == null) return null;
        var source = Instance.takeSource();
        source.transform.position = position;
        return Instance.play(source, true, clip, looping, delay, volume, pitch, runOnEndFunction);
    }

    /// <summary>Plays a registered clip on the object's own AudioSource (added when it has none).</summary>
    public static AudioSource PlaySFX(GameObject obj, string clipName, bool looping = false, float delay = 0f, float volume = float.MaxValue, float pitch = float.MaxValue, SongCallBack runOnEndFunction = null, SoundDuckingSetting duckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        AudioClip clip;
        if (obj == null || clipName == null || !Instance._clips.TryGetValue(clipName, out clip)) return null;
        var source = obj.GetComponent<AudioSource>();
        if (source == null) source = obj.AddComponent<AudioSource>();
        Instance._playing.RemoveAll(s => s.source == source);
        return Instance.play(source, false, clip, looping, delay, volume, pitch, runOnEndFunction);
    }

    AudioSource takeSource()
    {
        _freeSources.RemoveAll(s => s == null);
        if (_freeSources.Count > 0)
        {
            var free = _freeSources[_freeSources.Count - 1];
            _freeSources.RemoveAt(_freeSources.Count - 1);
            return free;
        }
        var go = new GameObject("SFX");
        go.transform.parent = transform;
        return go.AddComponent<AudioSource>();
    }

    AudioSource play(AudioSource source, bool pooled, AudioClip clip, bool looping, float delay, float volume, float pitch, SongCallBack onEnd)
    {
        float baseVolume = volume == float.MaxValue ? 1f : volume;
        source.clip = clip;
        source.loop = looping;
        source.pitch = pitch == float.MaxValue ? 1f : pitch;
        source.volume = baseVolume * _volumeSFX;
        if (delay > 0f) source.PlayDelayed(delay); else source.Play();
        if (_paused) source.Pause();
        _playing.Add(new Sfx { source = source, baseVolume = baseVolume, onEnd = onEnd, pooled = pooled });
        return source;
    }

    public static void StopSFX()
    {
        foreach (var sfx in Instance._playing.ToArray()) Instance.finish(sfx, false);
    }

    public static void StopSFXObject(AudioSource source)
    {
        if (source == null) return;
        source.Stop();
        foreach (var sfx in Instance._playing.FindAll(s => s.source == source)) Instance.finish(sfx, false);
    }

    public static void StopSFXObject(GameObject obj)
    {
        if (obj == null) return;
        foreach (var source in obj.GetComponentsInChildren<AudioSource>(true)) StopSFXObject(source);
    }

    void finish(Sfx sfx, bool ended)
    {
        _playing.Remove(sfx);
        if (sfx.source != null)
        {
            sfx.source.Stop();
            if (sfx.pooled) _freeSources.Add(sfx.source);
        }
        if (ended && sfx.onEnd != null) sfx.onEnd();
    }

    void Update()
    {
        if (_paused) return;
        updateMusic();
        foreach (var sfx in _playing.ToArray())
            if (sfx.source == null || !sfx.source.isPlaying) finish(sfx, true);
    }
}
