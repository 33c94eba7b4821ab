/*
 * Runs a timed intro for a death screen. InitData plays every child Animation and reveals the
 * _aniName entries one by one after a delay. After 6.4 seconds it starts a breath effect that
 * loops endlessly, shown for 3 seconds and hidden for 13. Hide stops both coroutines and hides the
 * effect.
 */
using UnityEngine;

public class EvriViaRaieNew_DeathTool : EvriViaUI
{
    public UnityEngine.Transform[] _aniName; 

    private bool _isPlaying;
    private UnityEngine.GameObject _goBreathResource;
    private UnityEngine.GameObject _goBreath;

    private float _firstDelay = 4f;
    private float _nameDelay = 0.1f;
    private float _firstBreathTime = 6.4f;
    private float _idleBreathTime = 13f;

    public override void InitData()
    {
        base.InitData();
        // The prefab is loaded on first use and kept for later InitData calls.
        if (_goBreathResource == null) _goBreathResource = UnityEngine.Resources.Load("Eff1_RuinBreath_UI") as GameObject;
        _isPlaying = false;
        StartCoroutine(InitNameAni());
        StartCoroutine(InitBreath());
        Init();
    }

    public void Init()
    {
        UnityEngine.Animation[] animations = base.gameObject.GetComponentsInChildren<UnityEngine.Animation>();
        
        for(int i = 0; i < animations.Length ; i++)
        {
            animations[i].Play();
        }
    }

    public override void Hide()
    {
        StopAllCoroutines();
        // The effect is parented to this object's parent, so without this line it would stay
        // visible after base.Hide.
        if (_goBreath != null) _goBreath.SetActive(false);
        base.Hide();
    }

    System.Collections.IEnumerator InitBreath()
    {
        yield return new WaitForSeconds(_firstBreathTime);
        while (true)
        {
            if (_goBreath == null) 
            {
                // Created on the first pass and reused afterwards; the cycle repeats every 16
                // seconds, showing the effect at 6.4, 22.4, 38.4 seconds and so on.
                _goBreath = NGUITools.AddChild(base.gameObject.transform.parent.gameObject, _goBreathResource);
                _goBreath.transform.localEulerAngles = new UnityEngine.Vector3(-54.7f, -90f, 90f);
                _goBreath.transform.localPosition = new UnityEngine.Vector3(41f, 37f, 90f);
            }
            _goBreath.SetActive(true);
            yield return new WaitForSeconds(3f);
            _goBreath.SetActive(false);
            yield return new WaitForSeconds(_idleBreathTime);
        }
    }

    System.Collections.IEnumerator InitNameAni()
    {
        _isPlaying = true;
        if (_aniName == null) yield break;
        for (int i = 0; i < _aniName.Length; i++)
        {
            _aniName[i].gameObject.SetActive(false);
        }
        yield return new WaitForSeconds(_firstDelay);
        Transform tTemp = null;
        UnityEngine.Animation ani = null;
        // Entries appear 0.1 seconds apart, so with five entries the first shows at 4.0 seconds
        // and the last at 4.4.
        for (int i = 0; i < _aniName.Length; i++)
        {
            tTemp = _aniName[i];
            tTemp.gameObject.SetActive(true);
            ani = tTemp.GetComponent<UnityEngine.Animation>();
            if (ani != null) ani.Play();
            yield return new WaitForSeconds(_nameDelay);
        }
        _isPlaying = false;
    }
}
