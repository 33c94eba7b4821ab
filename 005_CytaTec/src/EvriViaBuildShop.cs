/*
 * Builds the town build-shop list. Market entries are grouped into tabs by structure type, and the
 * selected tab fills a grid with cells taken from a reuse pool; each cell shows name, build time,
 * image, cost, built count and lock state. The Storage tab instead lists the player's stored
 * structures, read from the town manager. Each cell's GameObject name carries the ids that the
 * click handlers later parse back from the clicked child's parent. InitData must run before any
 * tab switch, since it builds the type buckets and wires the close button; Hide returns every cell
 * to the pool.
 */
using UnityEngine;
using System.Collections.Generic;



public class EvriViaBuildShop : EvriViaUI
{
	//structureType
	const int MAXTYPE = 4;


	/// <summary>
	/// Values are indexes into _toggle. For Basic through Decoration they are also the _listType
	/// bucket index, which is structureType minus 1. Storage has no bucket and is filled by
	/// SetStorage.
	/// </summary>
	public enum TAB
	{
		Basic   =0,
		Normal  =1,
		Job     =2,
		Decoration=3,
		Storage	=4,
		End     =5,
	}


	//inspctor
	public GameObject _goResource;
	/// <summary>
	/// Parent of every cell; Create adds new cells under it, and Reposition reads its UIGrid.
	/// </summary>
	public GameObject _goGrid;
	public UIToggle[] _toggle;
	public UIScrollView _scrollView;
	/// <summary>
	/// New-item markers, indexed by structureType minus 1 and set by InitNewObj.
	/// </summary>
	public GameObject[] goNew;
	//
	List<int>[] _listType = new List<int>[MAXTYPE];
	/// <summary>
	/// Cells currently shown; Clear hides them all and moves them to _listTemp.
	/// </summary>
	List<GameObject> _list = new List<GameObject>();
	/// <summary>
	/// Pool of hidden cells. Create takes from its end, so a reused cell still carries whatever
	/// children the last tab toggled until SetTab or SetStorage sets them again.
	/// </summary>
	List<GameObject> _listTemp = new List<GameObject>();
	//
	bool _isInit = false;
	bool _isShow = false;
	/// <summary>
	/// Reopened by Init, so the shop comes back on the last tab the player picked.
	/// </summary>
	TAB _nowTab = TAB.Normal;

	// Color
	Color _colorLabel =  new Color(1f, 0.96f, 0.698f);


	/// <summary>
	/// Returns an active cell that is already recorded in _list. A pooled cell is preferred; a new
	/// one is instantiated from _goResource under the grid only when the pool is empty.
	/// </summary>
	GameObject Create()
	{
		GameObject go = null;

		if(_listTemp.Count!=0)
		{
			int cnt = _listTemp.Count-1;
			go = _listTemp[cnt];
			_listTemp.RemoveAt(cnt);
		}
		else
		{
			go = NGUITools.AddChild(_goGrid, _goResource);
		}

		NGUITools.SetActive(go, true);

		_list.Add(go);

		return go;
	}

	/// <summary>
	/// Hides every shown cell and moves it to the pool instead of destroying it. Nothing is left in
	/// _list afterwards, so call this before refilling a tab, or the old cells stay in the grid.
	/// </summary>
	void Clear()
	{
		for(int i=0;i<_list.Count;++i)
		{
			_list[i].SetActive(false);
			_listTemp.Add(_list[i]);
		}

		_list.Clear();
	}

	public override void InitData()
	{
		base.InitData();

		Init();
	}

	/// <summary>
	/// Pooled cells are hidden on every Hide. Only after a real Show does the shop also drop the
	/// new-item markers and refresh the town main button.
	/// </summary>
	public override void Hide()
	{
		base.Hide();

		Clear();

		// show 였으면 리턴 버튼을 보여준다.
		if(_isShow == true)
		{
			// The markers are cleared once the player has seen the shop, so InitNewObj and SetTab
			// show none next time.
			if(Global.dicTownMarketNewObj != null && Global.dicTownMarketNewObj.Count != 0)
			{
				Global.dicTownMarketNewObj.Clear();
			}

			// 리턴버튼 처리
			EvriViaTownMainBtn _return = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn);
			_return.SetActiveNew();

		}

		_isShow = false;
	}

	public override void Show()
	{
		base.Show();

		_isShow = true;
	}



	/// <summary>
	/// Order matters: cells are pooled first, then the buckets are rebuilt, and only then can
	/// InitTab read them.
	/// </summary>
	void Init()
	{
		Clear();

		// Has an effect only on the first call, because of _isInit.
		InitAddEvnet();
		
		// Rebuilt on every InitData, so the tabs follow the current market data.
		InitSortTable();
		InitTab(_nowTab);
		InitNewObj();
	}

	/// <summary>
	/// Hides all tab markers, then lights the tab of each structure in the new-item dictionary. For
	/// example, a key whose structureType is 3 turns on goNew[2], the Job tab.
	/// </summary>
	void InitNewObj()
	{
		for(int i=0; i<goNew.Length; ++i)
		{
			goNew[i].SetActive(false);
		}

		GdTownStructure gdTownStructure = default(GdTownStructure);

		foreach(KeyValuePair<int, int> pair in Global.dicTownMarketNewObj)
		{
			gdTownStructure = DataManager.instance.GdTownStructureInfo[pair.Key];
			goNew[(gdTownStructure.structureType-1)].SetActive(true);
		}
	}

	/// <summary>
	/// Selects a tab: it sets the toggle state, fills the grid for that tab, then lays the grid
	/// out.
	/// </summary>
	void InitTab(TAB tab)
	{
		_nowTab = tab;
		int idx = (int)tab;

		for(int i=0;i<_toggle.Length;++i)
		{
			// Every toggle is cleared first so that only idx is left on.
			_toggle[i].Set(false, true);
		}

		_toggle[idx].Set(true, true);

		switch(tab)
		{
		case TAB.Storage:
			SetStorage();
			break;
		default:
			SetTab(idx);
			break;
		}

		Reposition();
	}

	/// <summary>
	/// Lays out active cells sorted by GameObject name, which is the market id or "id_seq".
	/// </summary>
	void Reposition()
	{
		UIGrid grid = null;
	
		grid = _goGrid.GetComponent<UIGrid>();
		grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.hideInactive = true;
		grid.Reposition();
		grid.repositionNow = true;

		// Runs after the grid has laid out. It rewinds the scroll view and refreshes the panel
		// that is the grid's parent, so the new contents display from the top.
		grid.onReposition = () =>
		{
			_scrollView.ResetPosition();

			UIPanel panel = _goGrid.transform.parent.GetComponent<UIPanel>();
			
			panel.Refresh();
		};
	}

	/// <summary>
	/// Fills the grid with one cell per stored structure, each offering a place-from-storage button
	/// and an info button.
	/// </summary>
	void SetStorage()
	{
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		EvriViaTownMgr evriviaTownMgr = (EvriViaTownMgr)ui;
		List<long> listStorage = evriviaTownMgr.ListStorage;

		UdTownStructure udTownStructure;
		GdTownStructure gdTownStructure;
		GameObject go = null;
		UILabel lbl = null;
		Transform trans = null;
		UI2DSprite ui2DSpirte = null;
		
		for(int i=0; i<listStorage.Count; ++i)
		{
			// ListStorage holds structure sequence numbers, which key udTownStructureInfo.
			udTownStructure = DataManager.instance.udTownStructureInfo[listStorage[i]];
			gdTownStructure = DataManager.instance.GdTownStructureInfo[udTownStructure.structureId];
		
			go = Create();
			// "structureId_structureSeq". For example, "1203_57" is parsed back to 57 by
			// OnClickStorage and OnClickStorageInfo.
			go.name = string.Format("{0}_{1}", udTownStructure.structureId, udTownStructure.structureSeq); // 템플릿 idx

			// ConstructionTime
			trans = go.transform.FindChild("Obj_ConstructionTime");
			// Storage cells show no build time, lock, count or limit; every such child is set
			// explicitly because pooled cells may come from SetTab.
			if(trans.gameObject.activeSelf)
				trans.gameObject.SetActive(false);
		
			// Name
			trans = go.transform.FindChild("Sprite_NameFrame/Label_BuildName");
			lbl = trans.GetComponent<UILabel>();
			lbl.text = gdTownStructure.structureName;
			
			// ConstructionTime
			trans = go.transform.FindChild("Obj_ConstructionTime/Label_ComplateInfo");
			lbl = trans.GetComponent<UILabel>();
			lbl.text = string.Empty;
			
			// Img
			trans = go.transform.FindChild("Sprite_BuildImageBG/Sprite_BuildImage");
			ui2DSpirte = trans.GetComponent<UI2DSprite>();
			ui2DSpirte.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild(string.Format("Ui_Nb_{0}",gdTownStructure.structureObjName));

			// lock
			trans = go.transform.FindChild("Obj_Lock");
			trans.gameObject.SetActive(false);
			// BuildNumber
			trans = go.transform.FindChild("Obj_BuildNumber");
			trans.gameObject.SetActive(false);

			// New
			trans = go.transform.FindChild("Obj_New");	
			
			// ButtonConstruction2
			trans = go.transform.FindChild("Obj_ButtonConstruction2");
			// Storage cells use button 2; button 1 is the market's build button.
			trans.gameObject.SetActive(true);
			// ButtonConstruction1
			trans = go.transform.FindChild("Obj_ButtonConstruction1");
			trans.gameObject.SetActive(false);
			
			// Reset
			trans = go.transform.FindChild("Obj_Limit");
			trans.gameObject.SetActive(false);

			// 정보
			trans = go.transform.FindChild("Sprite_Info");
			UIEventListener.Get(trans.gameObject).onClick = OnClickStorageInfo;

			// 창고 건설
			trans = go.transform.FindChild("Obj_ButtonConstruction2");
			UIEventListener.Get(trans.gameObject).onClick = OnClickStorage;
		}
	}
	
	/// <summary>
	/// Fills the grid with the market entries of one type bucket. Each cell is locked by rank,
	/// capped by build count, or buildable with its cost shown.
	/// </summary>
	void SetTab(int tabIdx)
	{
		List<int> list = _listType[tabIdx];		
		GdTownMarket gdTownMarket;
		GdTownStructure gdTownstructure;
		GdTownStructureLimit gdTownStructureLimit;
		
		GameObject go = null;
		Transform trans = null;
		UILabel lbl = null;
		UISprite sprite = null;
		UI2DSprite ui2DSprite = null;
		StoreCost storeCost;
		string spriteName = string.Empty;

		int myRank = DataManager.instance.UdUserInfo.userRank;
		
		EvriViaTownMgr townMgr = (EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town) as EvriViaTownMgr);

		int buildingCount;

		int maxBuyCount;

		for(int i=0; i<list.Count; ++i)
		{
			gdTownMarket = DataManager.instance.GdTownMarketInfo[list[i]];
			// The same id keys the market, structure and limit tables.
			gdTownstructure = DataManager.instance.GdTownStructureInfo[(int)list[i]];
			gdTownStructureLimit = DataManager.instance.GdTownStructureLimitInfo[(int)list[i]];

			go = Create();
			// OnClickBuild and OnClickInfo parse this name back to an int.
			go.name = gdTownMarket.id.ToString();

			// Name
			trans = go.transform.FindChild("Sprite_NameFrame/Label_BuildName");
			lbl = trans.GetComponent<UILabel>();
			lbl.text = gdTownMarket.structureName; 

			// ConstructionTime
			int hours = gdTownstructure.buildUpTime/3600;
			int mins = gdTownstructure.buildUpTime%3600/60;
			int seconds = gdTownstructure.buildUpTime%60;	
			
			trans = go.transform.FindChild("Obj_ConstructionTime/Label_ComplateInfo");
			lbl = trans.GetComponent<UILabel>();
			lbl.text = string.Format("{0:00}:{1:00}:{2:00}", hours, mins, seconds);
			
			trans = go.transform.FindChild("Obj_ConstructionTime");
			if(!trans.gameObject.activeSelf)
				trans.gameObject.SetActive(true);

			// Img
			trans = go.transform.FindChild("Sprite_BuildImageBG/Sprite_BuildImage");
			ui2DSprite = trans.GetComponent<UI2DSprite>();
			ui2DSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild(string.Format("Ui_Nb_{0}",gdTownstructure.structureObjName));

			// New
			trans = go.transform.FindChild("Obj_New");	
			// Marks the cell new while its structure id is in the new-item dictionary.
			trans.gameObject.SetActive( Global.dicTownMarketNewObj.ContainsKey(gdTownstructure.id) );
		
			// 정보
			trans = go.transform.FindChild("Sprite_Info");
			UIEventListener.Get(trans.gameObject).onClick = OnClickInfo;

			// 건설버튼2
			trans = go.transform.FindChild("Obj_ButtonConstruction2");
			// Storage-only button; it is hidden here because a pooled cell may come from the
			// Storage tab.
			trans.gameObject.SetActive(false);

			// 건설 랭크 제한
			if(gdTownStructureLimit.playerLimitRank > myRank) // Level up
			{
				// 건설버튼1
				trans = go.transform.FindChild("Obj_ButtonConstruction1");
				// Branch taken when the player's rank is below this limit row's required rank. The
				// build button and count are hidden, and the lock shows the required rank.
				trans.gameObject.SetActive(false);

				// 잠김 활성화
				trans = go.transform.FindChild("Obj_Lock");
				trans.gameObject.SetActive(true);

				trans = trans.FindChild("Label_ComplateInfo");
				lbl = trans.GetComponent<UILabel>();
				lbl.text = string.Format("{0}: {1}", LocalizationManager.GT_Etc("30104"), gdTownStructureLimit.playerLimitRank.ToString("N0"));

				// 건물 숫자 지움
				trans = go.transform.FindChild("Obj_BuildNumber");
				trans.gameObject.SetActive(false);

				// Reset
				trans = go.transform.FindChild("Obj_Limit");
				trans.gameObject.SetActive(true);
			}
			// 비용 보일지 제한지
			else
			{
				// Rank allows building, so the count, cost and build button are shown.
				trans = go.transform.FindChild("Obj_BuildNumber");
				trans.gameObject.SetActive(true);		

				trans = go.transform.FindChild("Obj_ButtonConstruction1/Sprite_Gold/Label_Number");
				lbl = trans.GetComponent<UILabel>();
				
				storeCost = gdTownMarket.storeCost;
				// Gold and Diamond use fixed icons; any other cost type supplies its own sprite
				// name.
				if(storeCost.costType == StoreCostType.Gold)
				{
					spriteName = "Ui_Icon_Gold";
				}
				else if(storeCost.costType == StoreCostType.Diamond)
				{
					spriteName = "Ui_Icon_Gem";
				}
				else
				{
					spriteName = storeCost.spriteName;
				}
				
				lbl.text = storeCost.cost.ToString("N0");
				
				int myMoney = EvriViaShop.GetMyMoney(storeCost);
				// The price turns red when the player's balance for this currency is below the
				// cost.
				if(myMoney < storeCost.cost)
				{
					lbl.color = Color.red;
				}
				else
				{
					lbl.color = Color.white;
				}
				
				trans = go.transform.FindChild("Obj_ButtonConstruction1/Sprite_Gold");
				ui2DSprite = trans.GetComponent<UI2DSprite>();
				ui2DSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(spriteName);

				// 건물 숫자 표시
				buildingCount = townMgr.GetBuidlingCount(gdTownstructure.id);
				// The limit row matching the current rank gives the cap for this structure.
				GdTownStructureLimit[] gdTownStructureLimits = GdTownStructureLimit.GetStructureInfo(gdTownstructure.id);

				GdTownStructureLimit limit = GdTownStructureLimit.GetLimit(gdTownstructure.id, myRank, gdTownStructureLimits);
				maxBuyCount = limit.maxBuyCount;
				trans = go.transform.FindChild("Obj_BuildNumber/Label_Number");
				lbl = trans.GetComponent<UILabel>();
				// Built count against cap, for example "3/5".
				lbl.text = string.Format("{0}/{1}", buildingCount, maxBuyCount);

				// Reaches the lock label by walking up from Label_Number through Obj_BuildNumber
				// to the cell.
				UILabel lbl2 = trans.parent.parent.FindChild("Obj_Lock/Label_ComplateInfo").GetComponent<UILabel>();


				// 건설버튼1
				trans = go.transform.FindChild("Obj_ButtonConstruction1");
				trans.gameObject.SetActive(true);

				// 건설가능?
				if(buildingCount>=maxBuyCount) // 건설불가능
				{
					// 건물 숫자 랭크제한
					lbl.color = Color.red;


					// At the cap, the count turns red and the build click is removed. The lock
					// text then depends on the next limit row: if its rank is nonzero it shows the
					// rank that opens more builds, otherwise it shows the build-limit text.
					GdTownStructureLimit limitNext = GdTownStructureLimit.GetLimitNext(gdTownstructure.id, myRank, gdTownStructureLimits);

					if(limitNext.playerLimitRank != 0)
						lbl2.text = string.Format(LocalizationManager.GT_Etc("town_open_rank"), limitNext.playerLimitRank);
					else
						lbl2.text = string.Format(LocalizationManager.GT_Etc("town_build_limit"), limitNext.playerLimitRank);

					// Events
					UIEventListener.Get(trans.gameObject).onClick = null;

					// Reset
					trans = go.transform.FindChild("Obj_Limit");
					trans.gameObject.SetActive(true);

					// 잠김 활성화
					trans = go.transform.FindChild("Obj_Lock");
					trans.gameObject.SetActive(true);
				}
				else // 건설가능
				{
					// 리미트 기본컬러
					lbl.color = _colorLabel;
					
					
					// Events
					UIEventListener.Get(trans.gameObject).onClick = OnClickBuild;

					// Reset
					trans = go.transform.FindChild("Obj_Limit");
					// Below the cap, the lock and limit objects are hidden and the lock text is
					// cleared, undoing any state left from an earlier fill.
					trans.gameObject.SetActive(false);

					lbl2.text = string.Empty;

					// 잠김 비활성화
					trans = go.transform.FindChild("Obj_Lock");
					trans.gameObject.SetActive(false);
				}
			}

		}
	}

	//event
	void InitAddEvnet()
	{
		// Guarded by _isInit, so the close handler is assigned only once.
		if(_isInit==true)
			return;

		_isInit = true;

		Transform trans = null;
		trans = gameObject.transform.FindChild("Obj_CloseBtn");
		UIEventListener.Get(trans.gameObject).onClick = OnClickClose;
	}

	/// <summary>
	/// Rebuilds the four type buckets from the market list, keeping list order inside each bucket.
	/// </summary>
	void InitSortTable()
	{
		for(int i=0;i< MAXTYPE;++i)
		{
			_listType[i] = new List<int>();
		}

		int type = 0;
		for(int i=0;i<DataManager.instance.GdTownMarketInfo.list.Length;++i)
		{
			try
			{
				// Types 1 to 4 map to buckets 0 to 3.
				type = DataManager.instance.GdTownMarketInfo.list[i].structureType - 1;
			
				_listType[type].Add(DataManager.instance.GdTownMarketInfo.list[i].id);
			}
			catch
			{
				// A type outside 1 to 4 makes the index throw; that entry is logged and skipped,
				// and the rest are still sorted.
				Debug.LogError(string.Format("Type Error! {0}", DataManager.instance.GdTownMarketInfo.list[i]));
			}
		}
	}

	void OnClickClose(GameObject go)
	{
		EvriViaUI ui = null;
		ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
	
		ui.Back();
	}

	/// <summary>
	/// Toggle callback. Off events are ignored, so only the newly selected toggle switches tabs.
	/// </summary>
	public void OnChageValue(UIToggle toggle)
	{
		if(!toggle.value)
			return;

		SoundManager.PlaySFX("Click");

		int index = -1;
		for(int i=0; i<_toggle.Length;++i)
		{
			if(_toggle[i] == toggle)
			{
				index = i;

				break;
			}
		}

		// The toggle is not in _toggle, so it maps to no tab.
		if(index == -1)
		{
			Debug.LogError("Error!");

			return;
		}

		// Re-selecting the current tab keeps the existing cells.
		if(index == (int)_nowTab)
		{
			return;
		}

		Clear();
		InitTab((TAB)index);
	}

	/// <summary>
	/// go is the build button, and its parent cell is named with the market id. Cost is checked
	/// first, then IsMake; only Ok reaches the town manager's build call.
	/// </summary>
	void OnClickBuild(GameObject go)
	{
		SoundManager.PlaySFX("Click");

		string spStr = go.transform.parent.name;
		int storeId = System.Convert.ToInt32(spStr);


		GdTownMarket gdTownMarket = DataManager.instance.GdTownMarketInfo[storeId];
		if(EvriViaShop.CheckCost(gdTownMarket.storeCost) == false)
			return;

		switch(IsMake(storeId))
		{
		case ResultValue.MaxValue:
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("30100"));
			return;
		case ResultValue.Level:
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("30101"));
			return;
		case ResultValue.MaxBuild:
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("30105"));
			return;
		}

		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		
		((EvriViaTownMgr)ui).OnClickStructureBuild(System.Convert.ToInt32(spStr));
	}

	public enum ResultValue
	{
		MaxValue	= 0,
		Level		= 1,
		MaxBuild	= 2,
		Ok			= 3
	}

	/// <summary>
	/// Checks run in this order: rank, then cap, then the town manager's own build check. For
	/// example, with rank 5 and a required rank of 7 the result is Level, even if the cap is also
	/// reached.
	/// </summary>
	ResultValue IsMake(int structureID)
	{
		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);

		int buildingCount = ((EvriViaTownMgr)ui).GetBuidlingCount(structureID);

		int myRank = DataManager.instance.UdUserInfo.userRank;

		GdTownStructureLimit limit = GdTownStructureLimit.GetLimit(structureID, myRank);

		if(limit.playerLimitRank > myRank)
		{
			return ResultValue.Level;
		}
		
		// MaxValue is returned once the built count reaches maxBuyCount.
		if(limit.maxBuyCount <= buildingCount)
		{
			return ResultValue.MaxValue;
		}

		if(((EvriViaTownMgr)ui).IsMakeBuilding()==false) // 건설가능??
		{
			return ResultValue.MaxBuild;
		}
		
		return ResultValue.Ok;
	}

	void OnClickStorage(GameObject go)
	{
		SoundManager.PlaySFX("Click");

		string spStr = go.transform.parent.name;

		// Keeps the text after the first '_', which is the sequence number; a name without '_' is
		// used whole.
		int pos = spStr.IndexOf('_');
		if(pos != -1)
			spStr = spStr.Remove(0, pos+1);

		Debug.Log(spStr);

		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);

		((EvriViaTownMgr)ui).BuildStorage(System.Convert.ToInt32(spStr));
	}

	/// <summary>
	/// Opens the info view for a market structure; 0 is passed as the sequence, since the cell is
	/// not an owned structure.
	/// </summary>
	void OnClickInfo(GameObject go)
	{
		SoundManager.PlaySFX("Click");

		string spStr = go.transform.parent.name;
		int structureId = System.Convert.ToInt32(spStr);

		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		
		((EvriViaTownMgr)ui).ShowSubUI(EvriViaTownMgr.KIND.TownInfo, structureId, 0);
	}

	void OnClickStorageInfo(GameObject go) // 창고 전용
	{
		SoundManager.PlaySFX("Click");

		string spStr = go.transform.parent.name;
	
		int pos = spStr.IndexOf('_');
		spStr = spStr.Remove(0, pos+1);
		int structureSeq = System.Convert.ToInt32(spStr);

		UdTownStructure udTownStructure;

		// A sequence with no owned structure is logged and no info view opens.
		if(DataManager.instance.udTownStructureInfo.TryGetValue(structureSeq, out udTownStructure) == false)
		{
			Debug.LogError(string.Format("KeyValu Error!!{0}", structureSeq));
			return;
		}

		EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
		
		((EvriViaTownMgr)ui).ShowSubUI(EvriViaTownMgr.KIND.TownInfo, udTownStructure.structureId, udTownStructure.structureSeq);
	}
}
