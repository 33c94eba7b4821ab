/*
 * One episode row: Set shows its number, title, story-or-battle sprites, clear and lock marks, and
 * a star per cleared sub-quest. It then wires the row's click to the info panel's OnSelectObj
 * unless the row is locked. GdQuestId records which quest the row stands for, so the panel can
 * look it up on selection.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaEventDungeonInfo_Cell : MonoBehaviour {

	public UILabel	labelEpisodeNumber;		// 에피소드 번호
	public UILabel	labelTitle;				// 타이틀
	public UISprite	spriteTypeText;			// 에피소드 타입 스프라이트
	public UISprite	spriteType;				// 에피소드 타입 배경	
	public UISprite spriteSelect;			// 선택 스프라이트
	public GameObject goClearObj;			// 완료 오브젝트
	public GameObject goLockObj;			// 잠김 오브젝트
	public GameObject[] goStar;	// 별 sprite
	
	/// <summary>
	/// Values arrive as an int cast from user data. Complete = 3 makes Lock 4, and only Complete
	/// shows goClearObj.
	/// </summary>
	public enum ClearType
	{
		Ing,
		Clear,
		Complete = 3,
		Lock,
	}
	
	// value
	private int			_gdQuestId;
	private ClearType	dungeonType		= ClearType.Ing;
	
	// cell object
	private List<InventoryItemSlot>		list		= new List<InventoryItemSlot>();
	private List<InventoryItemSlot>		listTemp	= new List<InventoryItemSlot>();
	
	private List<EvriViaUnitSlot>			listUnitSlot		= new List<EvriViaUnitSlot>();		// for reward item
	private List<EvriViaUnitSlot>			listUnitSlotTemp	= new List<EvriViaUnitSlot>();


#region get set method

	public int GdQuestId
	{
		get { return _gdQuestId; }
		set { _gdQuestId = value; }
	}

#endregion
	
	#region function
	
	// select 함
	public void SetSelect(bool isActive)
	{
		spriteSelect.gameObject.SetActive(isActive);
	}

	// set value
	// number : bonus stage number
	// gdQuest : info
	public void Set(int number, GdQuest gdQuest, ClearType type)
	{
		dungeonType				= type;
		goClearObj.SetActive(type == ClearType.Complete);
		goLockObj.SetActive(type == ClearType.Lock);

		_gdQuestId				= gdQuest.id;

		SetSelect(false);
		
		// number is 0-based, so the first row shows the localized word followed by 01.
		labelEpisodeNumber.text	= string.Format("{0} {1:00}", LocalizationManager.GT_Etc("eventdungeon_episode"), number + 1);
		labelTitle.text			= gdQuest.questNameKey;
		
		// story, battle
		spriteTypeText.spriteName = (gdQuest.questMode == 0) ? "Img_txt_story" : "Img_txt_battle"; 
		
		// story, gate
		spriteType.spriteName = (gdQuest.questMode == 0) ? "Img_icon_story" : "Img_raid_open"; 
				
		// clear 건수
		UdEventDungeon	ud				= new UdEventDungeon();
		if (!DataManager.instance.UdEventDungeonInfo.TryGetValue(gdQuest.id, out ud))
		{
		}
		
		int[]			subQuestClearId	= ud.GetClearSubQuestId();
		int				subQuestClear	= 0;

		int[]			subQuestId		= gdQuest.GetSubQuestId();
		int				subQuest		= 0;
		
		// Counts positions where both arrays hold the same nonzero id. For example, sub-quests
		// [11,12,13] with cleared [11,0,13] give 2, lighting goStar[0] and goStar[1].
		for(int i = 0; i < Mathf.Min(subQuestId.Length, subQuestClearId.Length); i++)
		{
			if (subQuestId[i] == subQuestClearId[i] && subQuestId[i] != 0 && subQuestClearId[i] != 0)
			{
				subQuestClear += 1;
			}
		}
		
		for(int i = 0; i < goStar.Length; i++)
		{
			goStar[i].SetActive(i < subQuestClear);
		}
					
		// onclick					
		if (type != ClearType.Lock)
		{
			UIEventListener.Get(this.gameObject).onClick = delegate(GameObject go) 
			{
				EvriViaEventDungeonInfo ev = EvriViaUIManager.Inst.GetUI<EvriViaEventDungeonInfo>(EvriViaUIManager.Kind.EventDungeon);
				ev.OnSelectObj(this);
				
				SoundManager.PlaySFX("Snd_UI_Button_Click");				
			};				
		}
		else
		{
			UIEventListener.Get(this.gameObject).onClick = null;
		}
	}
		
	#endregion

}
