/*
 * Game settings panel bound to EvriViaUserSettings. On each enable it relabels the controls and
 * copies the stored graphics quality, frame rate and sound values into the toggles and sliders; on
 * disable it saves the settings. The Set* handlers run the other way: they write a control's new
 * state into the settings and apply it at once to Unity's quality level, target frame rate and
 * vSync, or to the SoundManager volumes. The sound toggles are inverted, so a checked toggle means
 * the sound is off.
 */
using UnityEngine;

public class EvriViaOptionUI_Game : MonoBehaviour
{
	public GameObject		objGraphic;
	public GameObject		objSound;
	public UITable			table;

	public UILabel				graphicsLabel;
	public UILabel				graphicsQualityLabel;
	public UIToggle[]			graphicsQualityToggles;
	public UILabel				graphicsFramerateLabel;
	public UIToggle[]			graphicsFramerateToggles;
	public UILabel				soundLabel;
	public UILabel				soundBGMLabel;
	public UILabel				soundSFXLabel;
	public UIToggle				soundBGMOnOffToggle;
	public UIToggle				soundSFXOnOffToggle;
	public UISlider				soundBGMVolumeSlider;
	public UISlider				soundSFXVolumeSlider;
	public UILabel				soundBGMOnOffToggleLabel;
	public UILabel				soundSFXOnOffToggleLabel;
	
	/// <summary>
	/// Entry i labels quality toggle i, so graphicsQualityToggles must not be longer than this
	/// array.
	/// </summary>
	private static string[] _localizationKeysQuality = { "option_high",
		"option_mid"};
	
	/// <summary>
	/// Entry i labels frame rate toggle i. Toggles 0, 1 and 2 map to 60, 30 and 15 fps in
	/// SetGraphicsFramerate.
	/// </summary>
	private static string[] _localizationKeysFramerate = { "option_high",
		"option_mid",
		"option_low"};
		
	#region unity events
	/// <summary>
	/// Localize runs before Refresh, so labels are set first and then the controls are filled from
	/// the stored settings.
	/// </summary>
	public void OnEnable()
	{
		this.Localize();
		this.Refresh();
	}
	public void OnDisable()
	{
		// Saves whatever the Set* handlers changed while the panel was open.
		EvriViaUserSettings.Save();
	}
	#endregion unity events
	
	#region methods
	public void Localize()
	{
		this.graphicsLabel.text = LocalizationManager.GT_Etc("option_game_graphic", false);
		this.graphicsQualityLabel.text = LocalizationManager.GT_Etc("option_game_graphic_quality", false);
		this.graphicsFramerateLabel.text = LocalizationManager.GT_Etc("option_game_graphic_framerate", false);
		for(int i=0; i<graphicsQualityToggles.Length; ++i)
		{
			if(graphicsQualityToggles[i] != null)
			{
				UILabel label = graphicsQualityToggles[i].GetComponentInChildren<UILabel>();
				if(label != null)
				{
					label.text = LocalizationManager.GT_Etc(_localizationKeysQuality[i], false);
				}
			}
		}
		for(int i=0; i<graphicsFramerateToggles.Length; ++i)
		{
			if(graphicsFramerateToggles[i] != null)
			{
				UILabel label = graphicsFramerateToggles[i].GetComponentInChildren<UILabel>();
				if(label != null)
				{
					label.text = LocalizationManager.GT_Etc(_localizationKeysFramerate[i], false);
				}
			}
		}
		this.soundLabel.text = LocalizationManager.GT_Etc("option_game_sound", false);
		this.soundBGMLabel.text = LocalizationManager.GT_Etc("option_game_sound_bgm", false);
		this.soundSFXLabel.text = LocalizationManager.GT_Etc("option_game_sound_sfx", false);
		this.soundBGMOnOffToggleLabel.text = LocalizationManager.GT_Etc("option_sound_off", false);
		this.soundSFXOnOffToggleLabel.text = LocalizationManager.GT_Etc("option_sound_off", false);	
	}
	public void Refresh()
	{
		// Both sections are activated before Reposition so the table lays them out together.
		objGraphic.SetActive(true);
		objSound.SetActive(true);
		this.table.Reposition();
		
		if(objGraphic.activeSelf == true)
		{
			int graphicsQuality = EvriViaUserSettings.graphicsQuality;
			int framerate = EvriViaUserSettings.framerate;
			// Stored quality is mapped back to a toggle. Values below 3 select toggle 1 and values
			// of 3 or more select toggle 0, matching the 1 and 3 written by SetGraphicsQuality.
			if(graphicsQuality < 3)
			{
				this.graphicsQualityToggles[1].value = true;
			}
			else
			{
				this.graphicsQualityToggles[0].value = true;
			}
			
			// Frame rate bands: up to 20 selects toggle 2, 21 to 40 selects toggle 1, and above 40
			// selects toggle 0. For example, 15 selects toggle 2, 30 toggle 1 and 60 toggle 0.
			if(framerate <= 20)
			{
				this.graphicsFramerateToggles[2].value = true;
			}
			else if(framerate <= 40)
			{
				this.graphicsFramerateToggles[1].value = true;
			}
			else
			{
				this.graphicsFramerateToggles[0].value = true;
			}
		}

		this.soundBGMVolumeSlider.value = EvriViaUserSettings.bgmVolume;
		this.soundSFXVolumeSlider.value = EvriViaUserSettings.sfxVolume;
		// The toggles are labelled "off", so each is set to the inverse of its stored on flag.
		this.soundBGMOnOffToggle.value = !EvriViaUserSettings.bgmOn;
		this.soundSFXOnOffToggle.value = !EvriViaUserSettings.sfxOn;
	}
	/// <summary>
	/// Toggle 0 stores quality level 3 and toggle 1 stores level 1. Any other toggle keeps the
	/// current value, and nothing is applied unless the level changes.
	/// </summary>
	public void SetGraphicsQuality(UIToggle toggle)
	{
		SoundManager.PlaySFX("Click", false);
		int quality = EvriViaUserSettings.graphicsQuality;
		if(toggle == this.graphicsQualityToggles[0])
		{
			quality = 3;
		}
		else if(toggle == this.graphicsQualityToggles[1])
		{
			quality = 1;
		}

		if(quality != EvriViaUserSettings.graphicsQuality)
		{
			EvriViaUserSettings.graphicsQuality = quality;
			
			// A quality level carries its own vSync setting, so the stored frame rate and vSync
			// choice are reapplied right after it.
			QualitySettings.SetQualityLevel(EvriViaUserSettings.graphicsQuality);
			Application.targetFrameRate = EvriViaUserSettings.framerate;

			// With vSync on, 45 fps or more syncs every frame and anything lower syncs every
			// second frame; for example, 30 gives vSyncCount 2. With vSync off, only
			// targetFrameRate applies.
			if(QualitySettings.vSyncCount != 0)
			{
				if(EvriViaUserSettings.framerate >= 45)
				{
					QualitySettings.vSyncCount = 1;
				}
				else
				{
					QualitySettings.vSyncCount = 2;
				}
			}
			
			if(Global.useDebugLog == true)
				Debug.Log("Quality : " + EvriViaUserSettings.graphicsQuality);
		}
	}
	/// <summary>
	/// An unrecognized toggle keeps the current frame rate, and the apply step is skipped when the
	/// value is unchanged.
	/// </summary>
	public void SetGraphicsFramerate(UIToggle toggle)
	{
		SoundManager.PlaySFX("Click", false);
		int framerate = EvriViaUserSettings.framerate;
		if(toggle == this.graphicsFramerateToggles[0])
		{
			framerate = 60;
		}
		else if(toggle == this.graphicsFramerateToggles[1])
		{
			framerate = 30;
		}
		else if(toggle == this.graphicsFramerateToggles[2])
		{
			framerate = 15;
		}

		if(framerate != EvriViaUserSettings.framerate)
		{
			EvriViaUserSettings.framerate = framerate;
			Application.targetFrameRate = EvriViaUserSettings.framerate;

			if(QualitySettings.vSyncCount != 0)
			{
				if(EvriViaUserSettings.framerate >= 45)
				{
					QualitySettings.vSyncCount = 1;
				}
				else
				{
					QualitySettings.vSyncCount = 2;
				}
			}
			
			if(Global.useDebugLog == true)
				Debug.Log("Framerate : " + EvriViaUserSettings.framerate);
		}
	}
	public void SetBGMOnOff()
	{
		SoundManager.PlaySFX("Click", false);
		EvriViaUserSettings.bgmOn = !this.soundBGMOnOffToggle.value;
		// Music plays at 0.538 of the slider value while on, so slider 1.0 gives 0.538. Turning it
		// off sends 0 but keeps the stored volume.
		SoundManager.SetVolumeMusic(EvriViaUserSettings.bgmOn? EvriViaUserSettings.bgmVolume*0.538f : 0f);
		
		if(Global.useDebugLog == true)
			Debug.Log("BGM on/off : " + EvriViaUserSettings.bgmOn);
	}
	public void SetSFXOnOff()
	{
		SoundManager.PlaySFX("Click", false);
		EvriViaUserSettings.sfxOn = !this.soundSFXOnOffToggle.value;
		// SFX volume is passed through unscaled while on.
		SoundManager.SetVolumeSFX(EvriViaUserSettings.sfxOn? EvriViaUserSettings.sfxVolume*1f : 0f);
		
		if(Global.useDebugLog == true)
			Debug.Log("SFX on/off : " + EvriViaUserSettings.sfxOn);
	}
	public void SetBGMVolume()
	{
		// The stored volume is updated even while muted, so switching sound back on uses the new
		// level.
		EvriViaUserSettings.bgmVolume = this.soundBGMVolumeSlider.value;
		SoundManager.SetVolumeMusic(EvriViaUserSettings.bgmOn? EvriViaUserSettings.bgmVolume*0.538f : 0f);
	}
	public void SetSFXVolume()
	{
		EvriViaUserSettings.sfxVolume = this.soundSFXVolumeSlider.value;
		SoundManager.SetVolumeSFX(EvriViaUserSettings.sfxOn? EvriViaUserSettings.sfxVolume*1f : 0f);
	}
	#endregion methods
}
