// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (Unity engine audio). No sound is made: a source
// keeps its settings and "plays" its clip for the clip's length (scaled by pitch), measured on Time.time; a looping
// clip plays until stopped.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { name = ""; }
        // Unity reads the length from the clip's data; the stand-in keeps the length it is given.
        public float length { get; set; }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing, m_Paused;
        float m_Start, m_Time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get { return m_Playing && !m_Paused ? m_Time + (Time.time - m_Start) * Math.Abs(pitch) : m_Time; }
            set { m_Time = value; m_Start = Time.time; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || clip == null) return false;
                if (loop || time < clip.length) return true;
                m_Playing = false; m_Time = 0f;
                return false;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            m_Time = 0f; m_Start = Time.time; m_Playing = true; m_Paused = false;
        }
        // Counts as playing from the call; the clip's time starts after the delay.
        public void PlayDelayed(float delay) { Play(); m_Start = Time.time + delay; }
        public void Stop() { m_Playing = false; m_Paused = false; m_Time = 0f; }
        public void Pause() { if (m_Playing && !m_Paused) { m_Time = time; m_Paused = true; } }
        public void UnPause() { if (m_Playing && m_Paused) { m_Start = Time.time; m_Paused = false; } }
    }
}
