/*
 * Restarts every child Animation whenever the panel is initialised, enabled or shown, and resets
 * _isPlaying each time. InitNameAni hides the name transforms, waits _firstDelay, and then reveals
 * them one at a time with a typing sound every _nameDelay. While it runs, _isPlaying lets Hide
 * stop the coroutine.
 */
using UnityEngine;
using System.Collections;

public class EvriViaRaidNew_Agnios : EvriViaUI {

	//	Set
	public Transform[]	_aniName;

	//	Element
	private bool		_isPlaying;
	private float		_firstDelay = 3.5f;
	private float		_nameDelay = 0.15f;

	public override void InitData()
	{
		base.InitData();
		_isPlaying = false;
		Init();
	}

	public void Init()
	{
		Animation[] ani = gameObject.GetComponentsInChildren<Animation>();
		for(int i = 0; i < ani.Length; ++i)
		{
			ani[i].Play();
		}
	}

	public override void Hide()
	{
		if(_isPlaying)
		{
			StopAllCoroutines();
		}
		
		base.Hide();
	}
	
	public void OnEnable()
	{
		_isPlaying = false;
		Init();
	}

	public override void Show()
	{
		base.Show();
		_isPlaying = false;
		Init();
	}

	private IEnumerator InitNameAni()
	{
		_isPlaying = true;
		
		for(int i = 0; i < _aniName.Length; ++i)
		{
			_aniName[i].gameObject.SetActive(false);
		}
		
		if(_aniName == null)
		{
			yield break;
		}

		// With 3.5 s first and 0.15 s per name, four names finish about 4.1 s after the start.
		yield return new WaitForSeconds(_firstDelay);

		Transform tObj = null;
		Animation ani = null;
		for(int i = 0; i < _aniName.Length; ++i)
		{
			tObj = _aniName[i];
			tObj.gameObject.SetActive(true);

			ani = tObj.GetComponent<Animation>();
			if(ani != null)
			{
				ani.Play();
			}
			
			SoundManager.PlaySFX("SR_Typing");
			yield return new WaitForSeconds(_nameDelay);
		}

		_isPlaying = false;
		yield break;
	}
}
