/*
 * Fills a building information popup from game data for the structure chosen through StructureID
 * and StructureSeq, which must be set before InitData runs. InitData first fills the structure's
 * name, info text and sprite. It then hides every ability section in _goType and shows only the
 * section that matches the ability type, filling its labels. Close handlers are attached once,
 * guarded by _isInit, and each of them sends Back to the Town UI rather than to this panel.
 */
using UnityEngine;

public class EvriViaBuildInfo : EvriViaUI
{
	/// <summary>
	/// Ability sections indexed by the Tab values, so the inspector order must be StatType,
	/// ResourceType, StorageType, TownHallInfo.
	/// </summary>
	public GameObject[]			_goType;
	public UILabel				_labelTitle;
	public UILabel				_labelInfo;
	public UI2DSprite			_spriteMain;

	private int					_structureID = 0;
	public int StructureID
	{
		get { return _structureID; }
		set { _structureID = value; }
	}

	/// <summary>
	/// Key of the player's placed building, used for the resource lookups, while StructureID keys
	/// the game-data tables.
	/// </summary>
	private long				_structureSeq = 0;
	public long StructureSeq
	{
		get { return _structureSeq; }
		set { _structureSeq = value; }
	}

	private bool				_isInit = false;

	public enum Tab
	{
		StatType,
		ResourceType,
		StorageType,
		TownHallInfo,
		End
	}

	public override void InitData ()
	{
		base.InitData ();

		// Init runs on every InitData so the contents refresh each time, while InitAddEvnet only
		// does work the first time.
		Init();
		InitAddEvnet();
	}

	public override void Show()
	{
		base.Show();
	}
	#region Init

	void InitAddEvnet()
	{
		if (_isInit == true)
			return;
		_isInit = true;

		Transform tm  = null;
		// Both close buttons and the background are looked up by path and each is optional; a
		// missing child is skipped.
		tm = gameObject.transform.FindChild("Obj_Ok");
		if (tm != null)
		{
			UIEventListener.Get(tm.gameObject).onClick = OnClickClose;
		}

		tm = gameObject.transform.FindChild("Right/Obj_Ok");
		if (tm != null)
		{
			UIEventListener.Get(tm.gameObject).onClick = OnClickClose;
		}

		// 배경 버튼
		tm = gameObject.transform.FindChild("Sprite_Background");
		if (tm != null)
		{
			UIEventListener.Get(tm.gameObject).onClick = OnClickClose;
		}
	}

	void Init()
	{
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		// Both game-data tables are read with the same _structureID.
		GdTownStructureAbility ability = DataManager.instance.GdTownStructureAbilityInfo[_structureID];
		GdTownStructure structureInfo = DataManager.instance.GdTownStructureInfo[_structureID];

		// 건물 이미지
		if(_spriteMain != null)
		{
			_spriteMain.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild(string.Format("Ui_Nb_{0}", structureInfo.structureObjName));
		}

		_labelTitle.text = structureInfo.structureName;
		_labelInfo.text = structureInfo.infoText;

		/////////////////////////////////////

		for (int i = 0; i < _goType.Length; i++)
		{
			if (_goType[i].activeSelf == true)
			{
				_goType[i].SetActive(false);
			}
		}

		// With an ability id of 0 the method stops here, leaving every section hidden.
		if(ability.id == 0)
			return;

		// Type codes 0 to 3 pick the TownHallInfo, ResourceType, StorageType and StatType sections
		// in turn; any other code leaves all sections hidden and logs an error.
		switch (ability.structureAbilityType)
		{
		case 0:
			_goType[(int)Tab.TownHallInfo].SetActive(true);
			InitTownHallType(_goType[(int)Tab.TownHallInfo], ability);
			break;
		case 1:
			_goType[(int)Tab.ResourceType].SetActive(true);
			InitResourceType(_goType[(int)Tab.ResourceType], _structureSeq, ability);
			break;
		case 2:
			_goType[(int)Tab.StorageType].SetActive(true);
			InitStorageType(_goType[(int)Tab.StorageType], ability);
			break;
		case 3:
			_goType[(int)Tab.StatType].SetActive(true);
			InitStatusType(_goType[(int)Tab.StatType], ability);
			break;
		default:
			Debug.LogError("Error!");
			break;
		}
	}

	void InitTownHallType(GameObject go, GdTownStructureAbility ability)
	{
		UILabel label = null;
		Transform tm = null;
		// Grows linearly with level: level 1 gives 196, level 3 gives 196 + 2 × 49 = 294.
		int percent = 196 + (ability.structureLevel - 1) * 49;

		tm = go.transform.FindChild("Label_Status02/Label_Percent");
		label = tm.GetComponent<UILabel>();
		label.text = percent.ToString();
	}

	void InitStorageType(GameObject go, GdTownStructureAbility ability)
	{
		Transform tm = null;
		UILabel label = null;

		tm = go.transform.FindChild("Label_Status/Label_Percent");
		label = tm.GetComponent<UILabel>();
		// NGUI colour tags style the base count and the bonus differently; e.g. an inventoryCount
		// of 1500 appears as (+1,500) after Global.MAX_USER_EQUIP.
		label.text = string.Format("[00ffff]{0} [ff9600](+{1})", Global.MAX_USER_EQUIP, ability.inventoryCount.ToString("N0"));
	}

	void InitStatusType(GameObject go, GdTownStructureAbility ability)
	{
		// All rows are hidden first so rows beyond the ability's stat count stay hidden.
		for (int i = 0; i < go.transform.childCount; i++)
		{
			go.transform.GetChild(i).gameObject.SetActive(false);
		}

		short[] stats = ability.GetStatType();
		float[] values = ability.GetStatValue();

		string status = string.Empty;
		Transform tm = null;
		UILabel label = null;
		string icon = string.Empty;


		for (int i = 0; i < stats.Length; i++)
		{
			status = GdTownStructureAbility.GetStatName(stats[i], ref icon);
			// Rows are found by one-based name, e.g. i = 0 looks up Label_Status01; values[i] is
			// read alongside stats[i], so values must be at least as long as stats.
			tm = go.transform.FindChild(string.Format("Label_Status0{0}", i + 1));
			if (status != string.Empty)
			{
				tm.gameObject.SetActive(true);
				label = tm.GetComponent<UILabel>();
				label.text = status;

				label = tm.FindChild("Label_Percent").GetComponent<UILabel>();
				// icon was filled by GetStatName through ref and is appended after the value, e.g.
				// +5 followed by the icon text.
				label.text = string.Format("+{0}{1}", values[i], icon);
			}
			else
			{
				tm.gameObject.SetActive(false);
			}
		}
	}

	void InitResourceType(GameObject go, long structureSeq, GdTownStructureAbility ability)
	{
		UILabel label = null;
		Transform tm = null;

		tm = go.transform.FindChild("Label_Status01/Label_Percent");
		label = tm.GetComponent<UILabel>();
		// e.g. an hourPerCount of 1234.5 reads 1,234.5 / h in a culture with comma grouping.
		label.text = string.Format("{0:#,##0.##} / h", ability.hourPerCount);

		EvriViaUI town = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		int gainCount = 0;
		{
			UdTown td;
			if (DataManager.instance.UdTownInfo.TryGetValue(structureSeq, out td))
			{
				// The Town UI must be an EvriViaTownMgr here or the cast throws; elapsed gain
				// seconds times secPerCount gives the amount, e.g. 600 × 0.5 = 300.
				TownBuildingInfo info = ((EvriViaTownMgr)town).GetBuildingInfo(structureSeq);
				double gain = info.GetGainSec();
				gainCount = (int)(gain * ability.secPerCount);
			}
		}

		// The count shows as 0 when it is below 1 or the placed structure has a nonzero
		// nextStructureId; this lookup uses the _structureSeq field, which Init also passes in as
		// structureSeq.
		if (gainCount < 1 || DataManager.instance.udTownStructureInfo[_structureSeq].nextStructureId != 0)
			gainCount = 0;

		int resource = ability.maxResourceCount;

		tm = go.transform.FindChild("Label_Status02/Label_Percent");
		label = tm.GetComponent<UILabel>();
		label.text = string.Format("{0} / {1}", gainCount.ToString("N0"), resource.ToString("N0"));
	}
	#endregion

	#region On Click
	
	void OnClickClose(GameObject go)
	{
		SoundManager.PlaySFX("WindowClose");
		EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town).Back();
		return;
	}
	#endregion
}
