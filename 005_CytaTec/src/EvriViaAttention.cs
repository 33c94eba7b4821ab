/*
 * Fills a tabbed attendance reward panel and runs a rotating hero showcase beside it. Show writes
 * the summary labels from the current attendance day, spreads the reward entries over the tabs in
 * groups of seven, opens the tab holding that day and, on the first showing, builds the showcase
 * list. Update then swaps the hero every CHARACTER_CHANGE_TIME seconds, while spinning it together
 * with spinObject. Each hero is loaded asynchronously once and cached in _unitList.
 */
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class EvriViaAttention : EvriViaUI
{
	private const float	CHARACTER_CHANGE_TIME	= 7.2f;
	
	public EvriViaAttentionTab[] tabs;
	public UIToggle[] tabButtons;
	public UILabel labelRemainDate;
	public UILabel labelExplain;
	public UILabel labelNotice;
	public GameObject objParent;
	public GameObject spinObject;
	GameObject _goHero;
	int _index;
	bool _init = false;
	
	Dictionary<int, GameObject> _unitList = new Dictionary<int, GameObject>();

	Vector3 DEFAULT_CHARACTER_ROTATION = new Vector3(0.0f, 0.0f, 0.0f);
	float _time = CHARACTER_CHANGE_TIME;
	
	int _currentIndex	= -1;

    public override void Show()
    {
        base.Show();

		Global.showAttention = false;
		transform.localPosition = Vector3.back * 1500f;
		
		string WEEK_STRING = LocalizationManager.GT_Etc("attention_week");
		DataManager.GdDataCollection<GdAttention> dataManager	= DataManager.instance.GdAttentionInfo;
		int currentDate	= DataManager.instance.UdAttentionInfo.attentionId;
        
		// The entry keyed 28 supplies the reward named in the explanation label. The
		// remaining-days label shows 28 minus the current day, so day 10 gives 18.
		GdAttention data	= dataManager[28];

		// A count above one appends a new line and "x" plus the count, so a count of 3 adds
		// "\nx3". A count of 1 adds nothing.
		string rewardName	= LocalizationManager.GT_Item(string.Format("attention_{0}", data.itemType), 0)
							+ (data.count > 1? "\nx" + data.count.ToString() : string.Empty);

		if(labelRemainDate != null)
            labelRemainDate.text = string.Format(LocalizationManager.GT_Etc("attention_remain_date"), 28 - currentDate);

		if(labelExplain != null)
			labelExplain.text = string.Format(LocalizationManager.GT_Etc("attention_notice_reward"), rewardName);

		if(labelNotice != null)
			labelNotice.text = string.Format(LocalizationManager.GT_Etc("attention_notice_mail"), currentDate);
		
        // Entries are keyed from 1, so loop index i reads key i + 1. It lands in tab i / 7 at cell
        // i % 7; for example, i = 9 goes to tab 1, cell 2.
        for(int i = 0; i < dataManager.Count; ++i)
        {
            GdAttention attation	= dataManager[i + 1];
			int tabIndex					= i / 7;
			
			tabs[tabIndex].Set(i % 7, attation, currentDate);
			
			// The last entry of each group of seven (i % 7 == 6) also sets its tab button's icon
			// and week label, with weeks numbered from 1.
			if(i % 7 == 6) {
				Transform spr			= tabButtons[tabIndex].transform.FindChild("Sprite_Icon");
				if(spr != null) {
					var sprAtlas		= spr.GetComponent<UI2DSprite>();
					if(sprAtlas != null) {
						string resName	= string.Empty;
						// Types below 20 use fixed sprite names, and hero soul and unit types stay
						// empty. Higher types take the item's icon name, with "_n" appended unless
						// the name already contains it.
						if(attation.itemType < 20)
						{
							if(attation.itemType == (int)eREWARD_TYPE.TYPE_GEM)
								resName	= "Ui_Icon_Gem";
							else if(attation.itemType == (int)eREWARD_TYPE.TYPE_GOLD)
								resName	= "Ui_Icon_Gold";
							else if(attation.itemType == (int)eREWARD_TYPE.TYPE_HERO_SOUL)
								resName	= string.Empty;
							else if(attation.itemType == (int)eREWARD_TYPE.TYPE_BLUEPRINT)
								resName	= "Ui_IB5_Blueprint_n";
							else if(attation.itemType == (int)eREWARD_TYPE.TYPE_STAMINA)
								resName	= "Ui_Icon_Stamina";
							else if(attation.itemType == (int)eREWARD_TYPE.TYPE_FRIENDSHIP)
								resName	= "Ui_Icon_FriendPoint";
							else if(attation.itemType == (int)eREWARD_TYPE.TYPE_UNIT)
								resName	= string.Empty;
						}
						else
						{
							GdItem item	= DataManager.instance.GdItemInfo[attation.itemType];
							if(item.iconName != null)
							{
								if(!item.iconName.Contains("_n"))
									resName	= item.iconName + "_n";
								else
									resName	= item.iconName;
							}
						}
						
						sprAtlas.sprite2D	= EvriViaResourceManager.LoadSpriteFromAtlasItem(resName);
					}
				}
				
				spr					= tabButtons[tabIndex].transform.FindChild("Label_Text");
				if(spr != null) {
					var sprLabel	= spr.GetComponent<UILabel>();
					if(sprLabel != null) {
						sprLabel.text	= string.Format(WEEK_STRING, tabIndex + 1);
					}
				}
			}
        }

		// Opens the tab holding the current day: day 7 gives page 0 and day 8 gives page 1.
		SetPage( (currentDate - 1) / 7);
		
		// _SetUnitList acts only before _init is set below, so the unit list and the first hero
		// are built on the first Show alone.
		_SetUnitList();
		_index	= 0;
		
		_init	= true;
    }

    public override void Back()
    {
        base.Back();
        Hide();
    }

    public override void Hide()
    {
        base.Hide();

		// The callback is cleared right after being invoked, so it runs at most once per
		// assignment.
		if(Global.actionCloseAttendanceCheck != null) {
			Global.actionCloseAttendanceCheck();
			Global.actionCloseAttendanceCheck	= null;
		}
    }
	
	public void OnTabButton1()
	{
		SetPage(0);
	}
	
	public void OnTabButton2()
	{
		SetPage(1);
	}
	
	public void OnTabButton3()
	{
		SetPage(2);
	}
	
	public void OnTabButton4()
	{
		SetPage(3);
	}
	
	/// <summary>
	/// Shows only the tab at index and checks its button. Nothing changes when index equals
	/// _currentIndex.
	/// </summary>
	public void SetPage(int index)
	{
		if(_currentIndex == index)
			return;
		
		for(int i = 0; i < tabs.Length; ++i)
		{
			tabs[i].gameObject.SetActive(index == i);
		}
		
		tabButtons[index].Set(true, true);
	}

	List<GdUnit> units = new List<GdUnit>();
	void _SetUnitList()
	{
		if (!_init)
		{
			units = new List<GdUnit>();
			foreach (GdUnit cellUnit in DataManager.instance.GdUnitInfo.list)
			{
				if (cellUnit.unitGrade >= 3)
					units.Add(cellUnit);
			}
			_ChangeHero(0);
		}
	}
	
	void _SetHero(GdUnit gdUnit, int idx = 0)
	{
        // The callback hides the loading indicator and parents the object under objParent if it
        // has none. It then caches the object under idx, makes it the shown hero and loops
        // idle_01.
        EvriViaObjectMaker.MakeHeroAsync(gdUnit, (GameObject goObj) =>
		{
			EvriViaUIManager.Inst.HideLoadingIndicator();

			if(goObj == null)
				return;

            goObj.tag = "NPC";

            if (goObj.transform.parent == null)
                SceneManager.nParentTrans(goObj, objParent);


            if (goObj.GetComponent<ParticleScale>() == null)
                goObj.AddComponent<ParticleScale>().isDestroy = false;

            goObj.transform.localPosition = new Vector3(0.0f, 0.1f, 0.0f);
            goObj.transform.localEulerAngles = DEFAULT_CHARACTER_ROTATION;
            goObj.transform.localScale = Vector3.one * 1.1f;

            goObj.GetComponent<Animation>().playAutomatically = true;

			goObj.SetActive(false);
			_unitList.Add(idx, goObj);
			_goHero		= goObj;
			_goHero.SetActive(true);
			
			_goHero.GetComponent<Animation>()["idle_01"].wrapMode = WrapMode.Loop;
			_goHero.GetComponent<Animation>().CrossFadeQueued("idle_01");
		}, 1);
	}
	
	/// <summary>
	/// Hides the current hero, then either starts loading units[idx] or reactivates the cached
	/// object. While a load is pending, _goHero stays null, which Update checks before rotating.
	/// </summary>
	void _ChangeHero(int idx = 0)
	{
		if(_goHero != null)
		{
			_goHero.SetActive(false);
		}
		
		_goHero = null;
		
		if(!_unitList.ContainsKey(idx))
		{
			_SetHero(units[idx], idx);
		}
		else
		{
			if (_unitList.TryGetValue(idx, out _goHero))
			{
				// 캐릭터 다시 활성화
				_goHero.SetActive(true);
				_goHero.GetComponent<Animation>()["idle_01"].wrapMode = WrapMode.Loop;
				_goHero.GetComponent<Animation>().CrossFadeQueued("idle_01");
			}
		}
	}
	
	void Update() {
		if(_init)
		{
			_time -= Time.deltaTime;
			
			if(_time < 0f)
			{
				_time	= CHARACTER_CHANGE_TIME;
				
				// Wraps around the unit list: with 5 units, index 4 advances to 0.
				_index	= (_index + 1) % units.Count;
				
				_ChangeHero(_index);
			}
				
			// Turns -100 degrees per second around the Y axis, applied to both the hero and
			// spinObject so they rotate in step.
			Vector3 rotateEuler					= new Vector3(0.0f, Time.deltaTime * -100.0f, 0.0f);
			if(_goHero != null)
			{
				_goHero.transform.Rotate(rotateEuler);
			}
			
			spinObject.transform.Rotate(rotateEuler);
		}
	}
}
