/*
 * Shows the selected raid's boss, background and difficulty toggles. Show checks the toggle for
 * the static EvriViaUIRaid.selectedDifficulty and gives each button a star grade equal to its
 * position plus one. It then loads the boss name sprite and background by info.raidId, and fades
 * the background from black to white. Entering moves to the BossInfo panel when the raid is open
 * and keeps the background; otherwise a warning popup is shown. Hide resets the background to
 * black unless the panel is being left through Enter.
 */
using UnityEngine;

/// <summary>
/// 신규 레이드 정보
/// </summary>
public class EvriViaUIRaidInfo : EvriViaUI
{
	public enum RaidId
	{
		/// <summary>
		/// Compared with info.raidId after a cast, so these values must match the raid ids: 1 and
		/// 2.
		/// </summary>
		Agnios = 1,
		DeathTool = 2,
		END
	}	
	
	public EvriViaUIRaid info;

	//	BackGround
	public UITexture textureBG;

	public UISprite spriteBossName;
	public UIToggle[] buttonDifficulty;

	private GdRaidDungeonList _data;
	private int _dungeonId;
	private EvriViaUIRaidInfo.RaidId _raidId = RaidId.Agnios;

	private bool _hideBossPanel = true;
	
	public void Awake()
	{
		textureBG.color = Color.black;
	}

	public override void Show()
	{
		base.Show();

		// selectedDifficulty is 1-based; for example, 3 with three buttons checks
		// buttonDifficulty[2].
		if(buttonDifficulty != null 
		    && buttonDifficulty.Length >= EvriViaUIRaid.selectedDifficulty)
		{
			buttonDifficulty[EvriViaUIRaid.selectedDifficulty - 1].Set(true, true);
		}

		for(int i = 0; i < buttonDifficulty.Length; ++i)
		{
			// Button i gets i + 1 stars, so the first button shows one star and the third shows
			// three.
			buttonDifficulty[i].transform.FindChild("Sprite_DifficultyStar/Obj_StarGrade").GetComponent<EvriViaUIStarGrade>()
				.Set(i + 1, 6f, EvriViaUIStarGrade.Alignment.Left);
			
			if(EvriViaUIRaid.selectedDifficulty - 1 == i)
			{
				buttonDifficulty[i].Set(true, true);
			}
		}

		// Reset on every Show so that only the Enter path skips the background reset.
		_hideBossPanel = true;

		_SetRaidInfo();
	}

	public override void Hide ()
	{
		if(_hideBossPanel)
		{
			TweenColor tColor = textureBG.GetComponent<TweenColor>();
			if(tColor != null)
			{
				tColor.enabled = false;
			}
					
			textureBG.color = Color.black;
		}

		base.Hide ();
	}

	public void OnClickEnter()
	{
		SoundManager.PlaySFX("Click");
		
		if(info.open)
		{
			Global.SetModeStageID(GameMode.Raid, info.raidId, info.raidDungeonId);
			// Leaving through Enter keeps the background texture and its color as they are when
			// this panel is hidden.
			_hideBossPanel = false;
			info.ShowSubPanel(EvriViaUIRaid.State.BossInfo);
		}
		else
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("raid_warning_enter_time", false));
		}
	}

 	public void ChangeDifficulty(UIToggle toggle)
	{
		SoundManager.PlaySFX("Click");
			
		// Checks run in order, so a name containing both "01" and "02" selects 1; a name matching
		// none leaves the difficulty unchanged.
		if(toggle.name.Contains("01"))
		{
			EvriViaUIRaid.selectedDifficulty = 1;
		}
		else if(toggle.name.Contains("02"))
		{
			EvriViaUIRaid.selectedDifficulty = 2;
		}
		else if(toggle.name.Contains("03"))
		{
			EvriViaUIRaid.selectedDifficulty = 3;
		}
	}

	private void _SetRaidInfo()
	{
		_dungeonId = Global.raidDugeonID;
		_data = DataManager.instance.GdRaidDungeonListInfo[_dungeonId];
	
		_raidId = (RaidId)info.raidId;
		if(_raidId == RaidId.Agnios)
		{
			spriteBossName.spriteName = "Img_boss_name_agnis";
			textureBG.mainTexture = EvriViaResourceManager.Load<Texture2D>("Ui_Nb_RaidBossBG_01");
		}
		else if(_raidId == RaidId.DeathTool)
		{
			spriteBossName.spriteName = "Img_boss_name_deathtool";
			textureBG.mainTexture = EvriViaResourceManager.Load<Texture2D>("Ui_Nb_RaidBossBG_02");
		}

		// Fades from the current color (black, set by Awake or Hide) to white over one second.
		TweenColor.Begin(textureBG.cachedGameObject, 1.0f, Color.white);		
		info.CheckAllowedDungeon(Global.raidID, Global.raidID);
	}
}
