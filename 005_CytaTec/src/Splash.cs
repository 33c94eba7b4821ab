/*
 * Splash screen: Awake picks one voice name at random and stores it in Global.titleVoice.
 * ShowSplash fades the two logos in and out one after the other, then loads user settings to set
 * volumes and play that voice's title clip. Meanwhile StartLoading loads "Main" with activation
 * held back, and Update releases it only after the logo chain has finished and the load has
 * reached its 0.9 cap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Splash : MonoBehaviour
{
	bool isSplashComplete = false;

	AsyncOperation async;

	public UIWidget drametorLogo;
	public UIWidget beltelinLogo;

	void Awake()
	{
		drametorLogo.alpha = 0f;
		beltelinLogo.alpha = 0f;
		
		var VoiceList = new List<string>();
		VoiceList.Add("0001_Charis");
		VoiceList.Add("00002_Pao");
		VoiceList.Add("00003_Mirine");
		VoiceList.Add("00004_Alice");
		VoiceList.Add("00005_Racid");
		VoiceList.Add("00006_Sylvia");
		VoiceList.Add("00008_Vela");
		VoiceList.Add("00010_Sanders");
		VoiceList.Add("00012_Namo");
		VoiceList.Add("00016_Rin");
		VoiceList.Add("00025_Rilisia");
		VoiceList.Add("00028_Agares");
		VoiceList.Add("00032_Piper");
		VoiceList.Add("00038_Wa_Meer");
		VoiceList.Add("00040_Ma_Meer");

		// The upper bound is exclusive for ints, so any of the fifteen names can be chosen.
		int iRandom = UnityEngine.Random.Range(0, VoiceList.Count);

		Global.titleVoice = VoiceList[iRandom];
	}

	void Start () 
	{
		StartCoroutine(ShowSplash());
		StartCoroutine(StartLoading());
	}

	void Update()
	{
		// Both conditions must hold: the scene waits for the logos even when loading finishes
		// first, and the logos end without a switch until loading reaches 0.9.
		if( isSplashComplete && async.progress >= 0.9f)
		{
			EvriViaUIManager.Inst.MakeUIPersistent();
			async.allowSceneActivation = true;
		}
	}

	IEnumerator ShowSplash()
	{
		yield return new WaitForSeconds(0.3f);

		GoTweenConfig showFadeConfig = new GoTweenConfig();
		showFadeConfig.setDelay(0.5f);
		showFadeConfig.floatProp("alpha", 1.0f, false);

		GoTweenConfig delayConfig = new GoTweenConfig();
		delayConfig.setDelay(0.5f);

		GoTweenConfig closeConfig = new GoTweenConfig();
		closeConfig.floatProp("alpha", 0.0f, false);

		// Both logos share the same three configs. Their durations total 2 × (0.8 + 1.5 + 0.5) =
		// 5.6 seconds before the configured delays are added.
		GoTweenChain logoChain = new GoTweenChain();

		logoChain.append(new GoTween(drametorLogo, 0.8f, showFadeConfig));
		logoChain.append(new GoTween(drametorLogo, 1.5f, delayConfig));
		logoChain.append(new GoTween(drametorLogo, 0.5f, closeConfig));

		logoChain.append(new GoTween(beltelinLogo, 0.8f, showFadeConfig));
		logoChain.append(new GoTween(beltelinLogo, 1.5f, delayConfig));
		logoChain.append(new GoTween(beltelinLogo, 0.5f, closeConfig));

		logoChain.setOnCompleteHandler((c) =>
		{
			isSplashComplete = true;
		});

		logoChain.play();

		yield return new WaitForSeconds(0.3f);

		EvriViaUserSettings.Load();

		// A disabled channel gets volume 0; otherwise the saved volume is multiplied by its own
		// factor.
		SoundManager.SetVolumeMusic(EvriViaUserSettings.bgmOn ? EvriViaUserSettings.bgmVolume * 0.538f : 0f);
		SoundManager.SetVolumeSFX(EvriViaUserSettings.sfxOn ? EvriViaUserSettings.sfxVolume * 1f : 0f);

		// For example, the name "00016_Rin" gives the clip "00016_Rin_Title_02", which is
		// registered with SoundManager before it is played by that name.
		string clipName = string.Format("{0}_Title_02",Global.titleVoice);
		AudioClip clip = (AudioClip)Resources.Load("Sound/Voice/" + clipName, typeof(AudioClip));

		SoundManager.SaveSFX(new AudioClip[] { clip });
		AudioSource audio = SoundManager.PlaySFX(clipName, false, 0f, float.MaxValue, float.MaxValue);
	}

	IEnumerator StartLoading()
	{
		async = Application.LoadLevelAsync("Main");
		async.allowSceneActivation = false;

		while (!async.isDone)
		{
			yield return true;
		}
	}
}
