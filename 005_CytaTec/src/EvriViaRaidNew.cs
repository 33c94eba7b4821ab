/*
 * Runs the raid screen by showing one of two sub-panels, indexed by KIND, and passing each the
 * rotation schedule ID. While the screen is shown, the main camera is disabled, the common top bar
 * is hidden and the raid music plays; Hide reverses all three. ShowSubPanel hides every other
 * panel, sets up the chosen one, and records it in _nowKind, which Back reads to decide what to
 * close. SetActiveRotationUI and SetOffStageBG forward to the BOSSINFO entry, so _uiSubPanel must
 * hold a Select panel at index 0 and a BossInfo panel at index 1.
 */
using UnityEngine;

public class EvriViaRaidNew : EvriViaUI {

	//	SELECT와 BOSSINFO는 1:1로 매칭
	public enum KIND
	{
		SELECT = 0,
		BOSSINFO,
		END
	}

	//	SELECT와 BOSSINFO는 1:1로 매칭
	public EvriViaUI[] _uiSubPanel;

	private int _rotationScheduleID = 1;
	private int _resetCount;
	private int _resetRemain;
	/// <summary>
	/// Starts at BOSSINFO, which is also the panel InitData opens.
	/// </summary>
	private KIND _nowKind = KIND.BOSSINFO;

    private Camera _mainCamera;
    private SoundConnection _prevBGM;

	public int RotationScheduleID
	{
		get
		{
			return _rotationScheduleID;
		}

		set
		{
			_rotationScheduleID = value;
		}
	}

	public int ResetCount
	{
		get
		{
			return _resetCount;
		}

		set
		{
			_resetCount = value;
		}
	}

	public int ResetRemain
	{
		get
		{
			return _resetRemain;
		}

		set
		{
			_resetRemain = value;
		}
	}

    public override void Show()
    {
        base.Show();

        // The camera is cached so Hide re-enables the same one; if there is no main camera,
        // nothing is disabled or restored.
        _mainCamera = Camera.main;
        if (_mainCamera != null) _mainCamera.enabled = false;

        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_CommonTop);

        // The current music is captured before the raid music replaces it, so Hide can return to
        // it and then drop the reference.
        _prevBGM = SoundManager.GetCurrentSoundConnection();
        SoundManager.PlaySFX("SR_Raid_Enter");
        SoundManager.PlayConnection("Raid", false);

    }

    public override void Hide()
    {
        base.Hide();

        if (_mainCamera != null) _mainCamera.enabled = true;

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_CommonTop);

        SoundManager.PlayConnection(_prevBGM, false);
        _prevBGM = null;
    }

    public override void InitData()
    {
		base.InitData();
	
		ShowSubPanel(KIND.BOSSINFO);
	}

	public override void Back()
	{
		base.Back();
		
		switch(_nowKind)
		{
			case KIND.SELECT:
			{
				Hide();
				break;
			}
			
			case KIND.BOSSINFO:
			{
				// Leaving from the boss info panel also closes the party screen that its enter
				// button opens.
				EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.PartyManager);
				Hide();
				break;
			}
			
			default:
			{
				Debug.LogError(_nowKind);
				break;
			}
		}
	}

	public EvriViaUI ShowSubPanel(KIND kind)
	{
		// The array index must equal the enum value, because the loop skips only index (int)kind
		// and hides every other panel.
		for(int i = 0; i < _uiSubPanel.Length; ++i)
		{
			if(i == (int)kind)
			{
				continue;
			}
			
			_uiSubPanel[i].Hide();
		}
		
		EvriViaUI ui = _uiSubPanel[(int)kind];

		switch(kind)
		{
			case KIND.SELECT:
			{
				((EvriViaRaidNew_Select)ui).RotationScheduleID = RotationScheduleID;
				ui.InitData();
				ui.Show();
				break;
			}
			
			case KIND.BOSSINFO:
			{
				((EvriViaRaidNew_BossInfo)ui).RotationScheduleID = RotationScheduleID;
				ui.InitData();
				ui.Show();
				break;
			}
			
			default:
			{
				Debug.LogError(kind);
				break;
			}
		}
		
		_nowKind = kind;
		return ui;
	}

	public void SetActiveRotationUI(bool isActive)
	{
		EvriViaUI ui = _uiSubPanel[(int)KIND.BOSSINFO];
		((EvriViaRaidNew_BossInfo)ui).SetActiveRotationUI(isActive);
	}

	public void SetOffStageBG()
	{
		EvriViaUI ui = _uiSubPanel[(int)KIND.BOSSINFO];
		((EvriViaRaidNew_BossInfo)ui).SetOffStageBG();
	}
}
