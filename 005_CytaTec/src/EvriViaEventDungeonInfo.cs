/*
 * Event dungeon detail panel: Set lists one selectable cell per quest of a schedule's stage, plus
 * that schedule's completion rewards. Selecting a cell fills the sub-quest rows and that quest's
 * reward grid. Cells, item slots and unit slots are recycled through pairs of active and pooled
 * lists; DeleteAll deactivates every active object, moves it to its pool and clears the selection,
 * and Hide and InitData both call it. OnEnter starts the selected quest either through the
 * sub-stage panel or through a server start call and a scenario. When the scenario ends, the panel
 * reports the clear, shows rewards, restores the world UI and rebuilds itself with the same
 * schedule id.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaEventDungeonInfo : EvriViaUI
{
	/// <summary>
	/// CreateCell clones this only when listTemp has no pooled cell to reuse.
	/// </summary>
	public GameObject goResource;		// EvriViaEventDungeonInfo_Cell - Prefab
	public UIGrid gridCell;				// GameEventDungeonInfo_Cell - parent object
	public UIScrollView scrollView;		// drag scrollview
	/// <summary>
	/// May be left unassigned: Create loads it from resources the first time it must instantiate a
	/// slot while this is null.
	/// </summary>
	public GameObject goIconResource;	// icon object(InventoryItemSlot)
	public UIGrid gridRewardItem;		// reward item object
	public UIGrid gridEpisodeItem;		// reward item object
	/// <summary>
	/// May be left unassigned: CreateUnitSlot loads it from resources the first time it must
	/// instantiate a slot while this is null.
	/// </summary>
	public GameObject goEnemySlotResource;	// Enemy UnitSlot
	/// <summary>
	/// Row i shows sub-quest i of the selected quest; InitData hides every row.
	/// </summary>
	public GameObject[] goQuest;	// quest object

	/// <summary>
	/// Selected cell. It is null until OnSelectObj runs and again after DeleteAll, which makes
	/// OnEnter show the select-a-dungeon popup instead of starting.
	/// </summary>
	private EvriViaEventDungeonInfo_Cell currentCell = null;
	
	/// <summary>
	/// Schedule shown by the last Set. It is reused for the start and clear server calls and for
	/// rebuilding the panel after a scenario.
	/// </summary>
	private int gdSpecialDungeonScheduleId;
	
	#region cell object

	// cell object
	private List<EvriViaEventDungeonInfo_Cell>	list			= new List<EvriViaEventDungeonInfo_Cell>();
	/// <summary>
	/// list holds cells in use; listTemp holds deactivated cells that CreateCell takes back before
	/// instantiating new ones.
	/// </summary>
	private List<EvriViaEventDungeonInfo_Cell>	listTemp		= new List<EvriViaEventDungeonInfo_Cell>();
	
	// reward item - InventoryItemSlot
	private List<InventoryItemSlot>		listItem		= new List<InventoryItemSlot>();
	private List<InventoryItemSlot>		listItemEpisode	= new List<InventoryItemSlot>();
	/// <summary>
	/// One pool serves both the schedule reward grid (listItem) and the episode reward grid
	/// (listItemEpisode); Create moves a reused slot under whichever grid asks.
	/// </summary>
	private List<InventoryItemSlot>		listItemTemp	= new List<InventoryItemSlot>();
	
	// reward item - EvriViaUnitSlot
	private List<EvriViaUnitSlot>			listUnitSlot		= new List<EvriViaUnitSlot>();		// for reward item
	private List<EvriViaUnitSlot>			listUnitSlotEpisode	= new List<EvriViaUnitSlot>();		// for episode item
	/// <summary>
	/// Unit-slot pool, shared the same way by both reward grids.
	/// </summary>
	private List<EvriViaUnitSlot>			listUnitSlotTemp	= new List<EvriViaUnitSlot>();

	#endregion

	public int GdSpecialDungeonScheduleId { get { return this.gdSpecialDungeonScheduleId; } }

	#region EvriViaUI override methods

	/// <summary>
	/// Returns every cell and slot to its pool and clears the selection, so the next Set starts
	/// from empty active lists.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		SoundManager.PlaySFX("WindowClose");	
		DeleteAll();	
	}

	// initialize panel value
	public override void InitData()
	{
		base.InitData();
		
		for(int i = 0; i < goQuest.Length; i++)
		{
			goQuest[i].SetActive(false);
		}

		// Must run before Set, because Set and the Create methods only append to the active lists.
		DeleteAll();
	}

	/// <summary>
	/// Back closes through Hide, so the pools are emptied the same way as OnClose.
	/// </summary>
	public override void Back()
	{
		base.Back();

		Hide();
	}

	#endregion
	
	#region Auxiliary function

	private void DeleteAll()
	{
		DeleteCell();
		DeleteItem();
		DeleteEpisodeItem();
		// DeleteEpisodeItem also returns the episode unit slots to the pool.
		DeleteUnitSlot();
		
		currentCell = null;
	}

	// get cell object
	private EvriViaEventDungeonInfo_Cell CreateCell()
	{
		EvriViaEventDungeonInfo_Cell cell = null;

		// Takes the last pooled cell. Cells are never reparented, so a reused one is already under
		// gridCell.
		if (listTemp.Count != 0)
		{
			int nIdx = listTemp.Count - 1;
			cell = listTemp[nIdx];
			listTemp.Remove(cell);
		}
		else
		{
			// NGUITools.AddChild instantiates the prefab as a child of the grid, so a new cell
			// joins its layout.
			GameObject goObj	= NGUITools.AddChild(gridCell.gameObject, goResource);
			cell				= goObj.GetComponent<EvriViaEventDungeonInfo_Cell>();
		}

		// make active obj
		if (!cell.gameObject.activeSelf)
		{
			cell.gameObject.SetActive(true);
		}

		list.Add(cell);

		return cell;
	}
	
	private void DeleteCell()
	{
		// Deactivated cells stay in the hierarchy for reuse; hideInactive in Reposition keeps them
		// out of the layout.
		for (int i = 0; i < list.Count; i++)
		{
			list[i].gameObject.SetActive(false);
			listTemp.Add(list[i]);
		}

		list.Clear();
	}

	// get slot object
	private InventoryItemSlot Create(UIGrid grid, ref List<InventoryItemSlot> list)
	{
		InventoryItemSlot itemSlot = null;

		// A pooled slot may have come from either reward grid, so it is moved under the requested
		// grid and placed at its origin before the grid lays it out.
		if (listItemTemp.Count != 0)
		{
			int nIdx = listItemTemp.Count - 1;
			itemSlot = listItemTemp[nIdx];
			itemSlot.transform.parent		= grid.transform;
			itemSlot.transform.localPosition= Vector3.zero;
			listItemTemp.Remove(itemSlot);
		}
		else
		{
			if (goIconResource == null)
			{
				goIconResource = EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_AllIcon");
			}
			
			GameObject goObj	= NGUITools.AddChild(grid.gameObject, goIconResource);
			itemSlot			= goObj.GetComponent<InventoryItemSlot>();
		}

		// make active obj
		if (!itemSlot.gameObject.activeSelf)
		{
			itemSlot.gameObject.SetActive(true);
		}

		// This list is the parameter, not the cell field: the caller's active list for that grid.
		list.Add(itemSlot);

		return itemSlot;
	}
	
	private void DeleteItem()
	{
		// Empties only the schedule reward grid; episode slots are handled by DeleteEpisodeItem.
		for (int i = 0; i < listItem.Count; i++)
		{
			listItem[i].gameObject.SetActive(false);
			listItemTemp.Add(listItem[i]);
		}

		listItem.Clear();
	}	

	private void DeleteEpisodeItem()
	{
		// Used on every selection change, so only the episode grid is emptied and the schedule
		// rewards stay.
		for (int i = 0; i < listItemEpisode.Count; i++)
		{
			listItemEpisode[i].gameObject.SetActive(false);
			listItemTemp.Add(listItemEpisode[i]);
		}

		listItemEpisode.Clear();

		for (int i = 0; i < listUnitSlotEpisode.Count; i++)
		{
			listUnitSlotEpisode[i].gameObject.SetActive(false);
			listUnitSlotTemp.Add(listUnitSlotEpisode[i]);
		}

		listUnitSlotEpisode.Clear();
	}
	
	// get slot object
	private EvriViaUnitSlot CreateUnitSlot(UIGrid grid, ref List<EvriViaUnitSlot> listUnitSlot)
	{
		EvriViaUnitSlot unitSlot = null;
		
		if (listUnitSlotTemp.Count != 0)
		{
			int nIdx = listUnitSlotTemp.Count - 1;
			unitSlot = listUnitSlotTemp[nIdx];
			listUnitSlotTemp.Remove(unitSlot);
			
			// The pooled unit slot is reparented and reset the same way as item slots in Create.
			unitSlot.transform.parent			= grid.transform;
			unitSlot.transform.localPosition	= Vector3.zero;			
		}
		else
		{
			if (goEnemySlotResource == null)
			{
				goEnemySlotResource = EvriViaResourceManager.Load<GameObject>("UI/Battle/Obj_EnemySlot");
			}
			
			GameObject goObj	= NGUITools.AddChild(grid.gameObject, goEnemySlotResource);
			unitSlot			= goObj.GetComponent<EvriViaUnitSlot>();
		}
		
		// make active obj
		if (!unitSlot.gameObject.activeSelf)
		{
			unitSlot.gameObject.SetActive(true);
		}
		
		listUnitSlot.Add(unitSlot);
		
		return unitSlot;
	}
	
	private void DeleteUnitSlot()
	{
		// Returns only the schedule-reward unit slots to the pool.
		for (int i = 0; i < listUnitSlot.Count; i++)
		{
			listUnitSlot[i].gameObject.SetActive(false);
			listUnitSlotTemp.Add(listUnitSlot[i]);
		}
		
		listUnitSlot.Clear();
	}	

	// reposition
	private void Reposition()
	{	
		// Cells are named "000", "001" and so on in Set. The zero padding keeps "010" after "009";
		// an unpadded "10" would sort before "9".
		gridCell.sorting				= UIGrid.Sorting.Alphabetic;
		gridCell.hideInactive			= true;
		// After each layout, the scroll view snaps back to its start so the list shows from the
		// first episode.
		gridCell.onReposition			= delegate{ scrollView.ResetPosition(); };
		
		gridCell.Reposition();		
		// Also asks the grid for another layout on its next update.
		gridCell.repositionNow			= true;
	}
	
	#endregion
	
	/// <summary>
	/// Builds cells for one schedule. Callers clear first through InitData, as
	/// _OnCompleteStageScenario does, because CreateCell appends to the active list.
	/// </summary>
	public void Set(int gdSpecialDungeonScheduleId)
	{
		this.gdSpecialDungeonScheduleId = gdSpecialDungeonScheduleId;
		
		GdSpecialDungeonSchedule gdSpecialDungeonSchedule = DataManager.instance.GdSpecialDungeonScheduleInfo[gdSpecialDungeonScheduleId];
		
		// set episode
		GdQuest[] gdQuests = GdQuest.GetGdQuestList(gdSpecialDungeonSchedule.gdStage.questId);
		// A stage without quests leaves the panel empty: no cells, no rewards and no reposition.
		if (gdQuests.Length == 0)
		{
			return;
		}
		
		UdEventDungeon ud = new UdEventDungeon();		
		EvriViaEventDungeonInfo_Cell.ClearType type = EvriViaEventDungeonInfo_Cell.ClearType.Ing;
		
		for(int i = 0; i < gdQuests.Length; i++)
		{
			EvriViaEventDungeonInfo_Cell cell = CreateCell();
			cell.gameObject.name = string.Format("{0:000}", i);
			// A quest without a user record is shown locked. Otherwise its stored int is cast to
			// ClearType (0 Ing, 1 Clear, 3 Complete, 4 Lock).
			if (DataManager.instance.UdEventDungeonInfo.TryGetValue(gdQuests[i].id, out ud))
			{
				type = (EvriViaEventDungeonInfo_Cell.ClearType)ud.clearType;
			}
			else
			{
				type = EvriViaEventDungeonInfo_Cell.ClearType.Lock;
			}
			
			cell.Set(i, gdQuests[i], type);
		}
				
		// reward
		SetCompleteItem(gdSpecialDungeonSchedule.completeReward, gridRewardItem, ref listItem, ref listUnitSlot);
		
		
		// sort
		Reposition();
	}
	
	/// <summary>
	/// Adds one slot per drop-set entry of dropSetId to grid and appends it to the given active
	/// lists. Named entries get a press handler that shows a popup while held and hides it on
	/// release; the id line appears only in test builds.
	/// </summary>
	private void SetCompleteItem(int dropSetId, UIGrid grid, ref List<InventoryItemSlot> list, ref List<EvriViaUnitSlot> listUnitSlot)
	{
		GdDropSet[] gdDropSets = GdDropSet.GetDropSets(dropSetId);
		
		InventoryItemSlot itemSlot = null;
		EvriViaUnitSlot	  unitSlot = null;		
		
		GameObject _go = null;
		
		for(int i = 0; i < gdDropSets.Length; i++)
		{
			switch (gdDropSets[i].dropType) 
			{
			// Point and friendship drops show a generic icon through SetEtc and get no press
			// handler.
			case (int)EvriViaDefine.eDropType.Point:
			case (int)EvriViaDefine.eDropType.NPCFriendship:			// npc친밀도
				itemSlot		= Create(grid, ref list);
				itemSlot.SetEtc(gdDropSets[i].dropType, -1, false);
				itemSlot.SetSize(74);
				_go				= itemSlot.gameObject;
				break;
				
			case (int)EvriViaDefine.eDropType.Item:
			case (int)EvriViaDefine.eDropType.PickMaterial:
				// item
				GdItem gdItem	= DataManager.instance.GdItemInfo[gdDropSets[i].dropId];
				itemSlot		= Create(grid, ref list);
				itemSlot.SetItem(DataManager.instance.GdItemInfo[gdDropSets[i].dropId], -1, false);
				itemSlot.SetSize(74);
				_go				= itemSlot.gameObject;
				
				GameObject goBtn = itemSlot.iconButton.gameObject;
				// Assigning onPress replaces any handler a pooled slot kept from earlier use.
				UIEventListener.Get(goBtn).onPress = ( goValue, isPress) =>
				{
					if (isPress)
					{
						EvriViaUIManager.Inst.ShowPressPopup(goBtn
														  ,gdItem.name
														  ,gdItem.getPlace
														  ,EvriViaConfiguration.isTestBuild ? "id : " + gdItem.id.ToString() : string.Empty);
					}
					else
					{
						EvriViaUIManager.Inst.HidePressPopup();
					}					
				};					
				
				break;
				
			case (int)EvriViaDefine.eDropType.Equip:
				// equip
				GdEquip gdEquip	= DataManager.instance.GdEquipInfo[gdDropSets[i].dropId];
				itemSlot		= Create(grid, ref list);
				itemSlot.SetItem(gdEquip, 0, false, 0, false);
				itemSlot.SetSize(74);
				_go				= itemSlot.gameObject;
				
				goBtn = itemSlot.iconButton.gameObject;
				UIEventListener.Get(goBtn).onPress = ( goValue, isPress) =>
				{
					if (isPress)
					{
						EvriViaUIManager.Inst.ShowPressPopup(goBtn
														  ,gdEquip.equipName
														  ,string.Empty
														  ,EvriViaConfiguration.isTestBuild ? "id : " + gdEquip.id.ToString() : string.Empty);
					}
					else
					{
						EvriViaUIManager.Inst.HidePressPopup();
					}					
				};					
				
				break;
				
			// Units use the separate unit-slot pool, and the press handler sits on the slot's root
			// object rather than on an icon button.
			case (int)EvriViaDefine.eDropType.Unit:
				GdUnit gdUnit	= DataManager.instance.GdUnitInfo[gdDropSets[i].dropId];
				unitSlot		= CreateUnitSlot(grid, ref listUnitSlot);
				unitSlot.Set(gdUnit);
				unitSlot.SetSize(74);
				_go				= unitSlot.gameObject;
				
				goBtn = unitSlot.gameObject;
				UIEventListener.Get(goBtn).onPress = ( goValue, isPress) =>
				{
					if (isPress)
					{
						EvriViaUIManager.Inst.ShowPressPopup(goBtn
														  ,gdUnit.unitName
														  ,gdUnit.descriptionUnit
														  ,EvriViaConfiguration.isTestBuild ? "id : " + gdUnit.id.ToString() : string.Empty);
					}
					else
					{
						EvriViaUIManager.Inst.HidePressPopup();
					}					
				};					
				
				break;
				
			case (int)EvriViaDefine.eDropType.Structure:			// structure
				GdTownStructure gdTownStructure	= DataManager.instance.GdTownStructureInfo[gdDropSets[i].dropId];
				itemSlot						= Create(grid, ref list);
				itemSlot.SetItem(DataManager.instance.GdTownStructureInfo[gdDropSets[i].dropId], false);
				itemSlot.SetSize(74);
				_go								= itemSlot.gameObject;
				
				goBtn = itemSlot.iconButton.gameObject;
				UIEventListener.Get(goBtn).onPress = ( goValue, isPress) =>
				{
					if (isPress)
					{
						EvriViaUIManager.Inst.ShowPressPopup(goBtn
														  ,gdTownStructure.structureName
														  ,gdTownStructure.infoText
														  ,EvriViaConfiguration.isTestBuild ? "id : " + gdTownStructure.id.ToString() : string.Empty);
					}
					else
					{
						EvriViaUIManager.Inst.HidePressPopup();
					}					
				};					

				break;
				
			// continue skips the naming below, so names follow drop-set indexes with gaps: entries
			// [Item, unknown, Equip] are named "0" and "2".
			default:
				Debug.LogError(string.Format("type Error! {0}", gdDropSets[i].dropType));
				continue;
			}

			_go.name = i.ToString();
		}
	}
	
	#region button callback

	public void OnClickGuide()
	{
		// Opens the guide in the in-app web view with a localized title.
		GlobalFunc.ShowRENRELIAWebView("http://game.example/bravery/_renrelia/wv/info/detail?docid=10168289&page=1", LocalizationManager.GT_Etc("menu_notification_webview"));
	}

	public void OnClose()
	{
		Hide();
	}
	
	/// <summary>
	/// Called from a cell's click handler; locked cells never call it because their onClick is
	/// null.
	/// </summary>
	public void OnSelectObj(EvriViaEventDungeonInfo_Cell cell)
	{
		if (currentCell != null)
		{
			currentCell.SetSelect(false);
		}

		// The previous selection's episode slots go back to the pool before the new quest's
		// rewards are added.
		DeleteEpisodeItem();
		
		currentCell = cell;
		currentCell.SetSelect(true);
		
		SetCellInfo(currentCell.GdQuestId);
	}
	
	private void SetCellInfo(int questId)
	{
		GdQuest gdQuest = DataManager.instance.GdQuestInfo[questId];
		GdQuestSub gdQuestSub = new GdQuestSub();
		int[] subQuestId = gdQuest.GetSubQuestId();
		Transform trans = null;
		UISprite sprite = null;
		UILabel label = null;
		
		UdEventDungeon ud = new UdEventDungeon();
		if (!DataManager.instance.UdEventDungeonInfo.TryGetValue(gdQuest.id, out ud))
		{
		}
		
		int[] subQuestClearId = ud.GetClearSubQuestId();
		
		// The row count is capped by both the sub-quest ids and the available rows. With questMode
		// 0, those rows are hidden instead.
		for (int i = 0; i < Mathf.Min(subQuestId.Length, goQuest.Length); i++)
		{
			if (gdQuest.questMode == 0)
			{
				goQuest[i].SetActive(false);
			}
			else
			{
				goQuest[i].SetActive(true);
				
				trans			= goQuest[i].transform.FindChild("Sprite_Check");
				sprite			= trans.GetComponent<UISprite>();
				// The check shows when the cleared id at the same index equals the sub-quest id.
				// For example, ids [5,6] with cleared [5,0] check only row 0.
				sprite.gameObject.SetActive(subQuestClearId[i] == subQuestId[i]);
				
				gdQuestSub		= DataManager.instance.GdQuestSubInfo[subQuestId[i]];

				trans			= goQuest[i].transform.FindChild("Label_Text");
				label			= trans.GetComponent<UILabel>();
				label.text		= gdQuestSub.subQuestName;
			}
		}
		
		// Fills the episode grid, which DeleteEpisodeItem emptied in OnSelectObj.
		SetCompleteItem(gdQuest.questCompleteReward, gridEpisodeItem, ref listItemEpisode, ref listUnitSlotEpisode);	
	}
	
	public void OnEnter()
	{		
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		if (currentCell == null)
		{			
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("eventdungeon_please_select"));
			return;
		}
		
		GdQuest gdQuest = DataManager.instance.GdQuestInfo[currentCell.GdQuestId];
		
		// A questMode other than 0 opens the sub-stage panel with this quest as the special stage;
		// mode 0 asks the server to start the run.
		if (gdQuest.questMode != 0)
		{
#region story
			
			GdQuest	gdSpecial = DataManager.instance.GdQuestInfo[currentCell.GdQuestId];
			EvriViaSubStageInfo subUI = (EvriViaSubStageInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SubStageInfo);
			if (subUI != null)
			{
				Global.SetGameMode(GameMode.EventDungeon);			
				Global.SetCurrentModeStageID(gdSpecial.stageId, gdSpecial.id);
				
				EvriViaSubStageInfo render = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo) as EvriViaSubStageInfo;
				render.SubStageIdx = gdSpecial.id.ToString();
				render.ShowSubPanel(EvriViaSubStageInfo.STATE.SPECIAL_STAGE);
			}			
#endregion			
		}
		else
		{
#region battle
			// On success, the first temporary quest supplies the stage UUID and quest id that
			// _CompleteStageScenario sends back when reporting the clear.
			NetworkManager.StartEventDungeon(DataManager.instance.UdUserInfo.sNo, this.gdSpecialDungeonScheduleId, gdQuest.id, 0, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) 
			{ 
				NetworkManager.StartEventDungeonResult result = res.GetData<NetworkManager.StartEventDungeonResult>();
				
				if (result.Code.Equals("0"))
				{
					Global.stageUUID = result.UdQuestTemporary[0].uuid;

					Global.SetModeStageID(GameMode.EventDungeon, result.UdQuestTemporary[0].questId, 1);
					
		            DataManager.instance.UdStaminaInfo = result.UdStamina;

					EvriViaUserPointManager.Init(result.CurrentDate);
					EvriViaUserPointManager.Init(result.CurrentDate);
					
					// The load callback hides the world UI and disables the world camera. A failed
					// load goes straight to the clear report; the completion callback reports it
					// normally.
					EvriViaScenarioUI.Show(gdQuest.GetQuestScenario(), delegate(bool load)
					{
						// hide ui
						EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj).FadeInOut( false, 0.1f, null );
						EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Obj_WorldButton);
						EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Obj_WorldStageLabel);
						EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.EventDungeonCategory).SetActive(false);
						
						EvriViaWorldMapController.sharedInstance.DisableCamera();

						if (load == false)
						{
							Debug.LogError(string.Format("Failed to load scenario \"{0}\".", gdQuest.GetQuestScenario()));
							this._CompleteStageScenario();
						}
					}, delegate(bool complete)
					{
						this._CompleteStageScenario();
					}
					);

					
		        }		
		        else 
		        {
		            NetworkManager.APIError(result.Code);
					// On a start error, this panel fades back in.
					FadeInOut(true, 0.3f, null);			
		        }
			});
#endregion
		}		

	}

	/// <summary>
	/// Reports the clear with the schedule id, the stage id and UUID stored by OnEnter, and the
	/// kill counts. Every response code ends in _OnCompleteStageScenario.
	/// </summary>
	private void _CompleteStageScenario()
	{
		bool bTutorial = DataManager.instance.UdUserInfo.statusTutorial == 13;				// 튜토리얼 마지막 스텝임 
		
		NetworkManager.ClearedEventDungeon(DataManager.instance.UdUserInfo.sNo, this.gdSpecialDungeonScheduleId, Global.GetModeStageID(GameMode.EventDungeon), Global.stageUUID, string.Empty, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) 
		{ 
			NetworkManager.ClearedEventDungeonResult result = res.GetData<NetworkManager.ClearedEventDungeonResult>();
			
			if (result.Code.Equals("0"))
			{				
				DataManager.instance.UdUserInfo 		= result.UdUser;				
				DataManager.instance.UpdateUdUnitInfo(result.UdUnit, false);
				DataManager.instance.UpdateUdItemInfo(result.UdItem, false);
				DataManager.instance.UpdateUdEquipInfo(result.UdEquip, false);
				DataManager.instance.UpdateUdScrollInfo(result.UdScroll);
				DataManager.instance.UpdateUdEventDungeonInfo(result.UdEventDungeon);

				// A null SendMail counts as "N".
				if ((result.SendMail ?? "N").Equals("Y"))
				{
					Global.NewMail = true;
				}
				
				// reward
				GdQuest	gdSpecial = DataManager.instance.GdQuestInfo[Global.GetModeStageID(GameMode.EventDungeon)];
				
				EvriViaPopupCompleteReward popUI = (EvriViaPopupCompleteReward)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Popup_CompleteReward);
				popUI.Set(result.storyReward, result.completeReward, gdSpecial.questName);

				// reset new mark
				EvriViaCtrlBtn gameCtrlBtn = EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton);
				if (gameCtrlBtn != null)
				{
					gameCtrlBtn.RefreshNewMark();
				}
				
		        // 유저 레벨업 체크
		        if (result.UserRankUp.rankUp > 0) {	// 레벨업
		            EvriViaAppTracker.TraceLevelUp(result.UserRankUp.userRank);
		        }				
			}
			else if (result.Code.Equals("1093"))
			{
				EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj).FadeInOut(true);
			}
			else
			{
				NetworkManager.APIError(result.Code);
			}
			
			this._OnCompleteStageScenario();
		}
		);																		
	}
	
	/// <summary>
	/// Restores the world UI hidden in OnEnter and rebuilds the panel, so cells show clear states
	/// from the updated UdEventDungeonInfo.
	/// </summary>
	private void _OnCompleteStageScenario()
	{		
		// show ui
		EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.EventDungeonCategory).SetActive(true);
		EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.WorldMapStageObj).FadeInOut( true, 0.0f, null );
		
		// InitData before Set empties the pools and the selection; without it, a second set of
		// cells would be appended.
		this.InitData();
		this.Set(this.gdSpecialDungeonScheduleId);
		
		// worldbtn
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldButton, false);
		EvriViaCtrlBtn ctrlBtn = EvriViaUIManager.Inst.GetUI<EvriViaCtrlBtn>(EvriViaUIManager.Kind.Obj_WorldButton);
		// The stage label returns only in the 3D camera view.
		if (ctrlBtn.nowCam == EvriViaCtrlBtn.CAM.Cam3D)
		{
			EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldStageLabel, false);    		
		}

		EvriViaWorldMapController.sharedInstance.EnableCamera();
		EvriViaWorldMapController.sharedInstance.CompleteStageScenario();
	}


	#endregion
}
