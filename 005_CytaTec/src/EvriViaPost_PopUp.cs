/*
 * Shows a reward summary for one or more received mails. Set adds up currencies and groups items
 * across the mails, turns the totals into an ordered list of EvriViaPost_PopUpCell.CellData, and
 * loads that list into a reuse grid. It also writes a success message into labelCount. Show hides
 * the list until Set fills it, and the Back and Close paths both call okHandler.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaPost_PopUp : EvriViaUI 
{
	public GameObject panelList;
	public UIReuseGrid grid;
	public EvriViaPost_PopUpCell cell;
	public UILabel labelCount;
	/// <summary>
	/// Called from both Back and Close. Back hides first and then calls it; Close calls it first
	/// and then hides.
	/// </summary>
	public System.Action okHandler;

	public override void Show()
	{
		base.Show ();

		SoundManager.PlaySFX("Snd_SE_Open_Popup");

		// Until Set runs, the list panel and the scroll prefab stay hidden and the grid is cleared
		// with null data.
		if(panelList != null)
		{
			panelList.SetActive(false);
		}
		grid.m_ScrollViewPrefab.SetActive(false);
		grid.InitData(null);
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Back()
	{
		base.Back();

		Hide();
		if(okHandler != null)
			okHandler();
	}

	public void Set(UdMail udMail)
	{
		// A single mail counts as one received out of one and selects the single-success message.
		Set(new UdMail[]{udMail}, 1, 1, true);
	}

	public void Set(UdMail[] mails, int getCount, int totalCount, bool single)
	{
		panelList.SetActive(true);

		// 설정할 데이터 모음
		System.Int64 friendshipPoint = 0L;
		System.Int64 gold = 0L;
		System.Int64 diaBonus = 0L;
		System.Int64 stamina = 0L;
		Dictionary<int, UdMailItemInfo> itemDic = new Dictionary<int, UdMailItemInfo>();
		List<UdMailItemInfo> equipList = new List<UdMailItemInfo>();
		List<UdEquip> fixedEquipList = new List<UdEquip>();
		List<UdMailItemInfo> unitList = new List<UdMailItemInfo>();
		List<UdMailItemInfo> townStructureList = new List<UdMailItemInfo>();

		// 데이터 모음
		foreach(UdMail mail in mails)
		{
			// Currencies are summed over all mails, and diamonds add both the bonus and the paid
			// amount. For example, mails with gold 100 and 50 produce one Gold cell of 150.
			friendshipPoint += mail.mailFriendshipPoint;
			gold += mail.mailGold;
			diaBonus += (mail.mailDiaBonus + mail.mailDiaPay);
			stamina += mail.mailStamina;

			// Only the first item entry of each mail is read. Entries with the same id are merged
			// by adding their counts, so id 5 with counts 2 and 3 becomes one cell of 5. The
			// updated value is written back to the dictionary, which keeps the change if
			// UdMailItemInfo is a value type.
			UdMailItemInfo[] udGdItemInfos = mail.GetMailGdItemInfos();
			if(udGdItemInfos.Length > 0)
			{
				int itemId = udGdItemInfos[0].id;
				if(itemDic.Count > 0 && itemDic.ContainsKey(itemId))
				{
					UdMailItemInfo itemdata = itemDic[itemId];
					itemdata.count += udGdItemInfos[0].count;
					itemDic[itemId] = itemdata;
				}
				else
				{
					itemDic.Add(itemId, udGdItemInfos[0]);
				}
			}

			UdEquip fixedUdEquip = mail.GetMailFixedUdEquip();
			// A mail with a nonzero fixed-equip sequence adds only that equip, and its template
			// equip list is skipped.
			if(fixedUdEquip.equipSeq != 0L)
			{
				fixedEquipList.Add(fixedUdEquip);
			}
			else
			{
				UdMailItemInfo[] udGdEquipInfos = mail.GetMailGdEquipInfos();
				equipList.AddRange(udGdEquipInfos);
			}

			UdMailItemInfo[] udGdUnitInfos = mail.GetMailGdUnitInfos();
			unitList.AddRange(udGdUnitInfos);

			UdMailItemInfo[] udGdTownStructureInfos = mail.GetMailGdTownStructureInfos();
			townStructureList.AddRange(udGdTownStructureInfos);
		}

		// 설정
		List<EvriViaPost_PopUpCell.CellData> cellDatas = new List<EvriViaPost_PopUpCell.CellData>();
		// Cells are built in this order: nonzero currencies, merged items, fixed equips, template
		// equips, units, then town structures. Each equip, unit and structure gets its own cell
		// with count 1.
		if (friendshipPoint > 0L)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.FriendshipPoint, 0, 0L, friendshipPoint));
		}
		if(gold > 0L)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.Gold, 0, 0L, gold));
		}
		if(diaBonus > 0L)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.Dia, 0, 0L, diaBonus));
		}
		if(stamina > 0L)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.Stamina, 0, 0L, stamina));
		}
		// Item
		foreach(KeyValuePair<int, UdMailItemInfo> pair in itemDic)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.Item, pair.Value.id, 0L, pair.Value.count));
		}
		// Equip
		foreach(UdEquip equip in fixedEquipList)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.Equip, equip.equipId, equip.equipSeq, 1L));
		}
		foreach(UdMailItemInfo info in equipList)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.Equip, info.id, 0L, 1L));
		}
		// Unit
		foreach(UdMailItemInfo info in unitList)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.Unit, info.id, 0L, 1L));
		}
		// TownStructure
		foreach(UdMailItemInfo info in townStructureList)
		{
			cellDatas.Add(new EvriViaPost_PopUpCell.CellData(EvriViaPost_PopUpCell.CellData.Type.TownStructure, info.id, 0L, 1L));
		}

		if(grid != null)
		{
			// The grid is emptied first, so cells from an earlier Set do not remain.
			grid.ClearItem(false);

			for(int i = 0;i < cellDatas.Count;i++)
			{
				cellDatas[i].Index = i;
				grid.AddItem(cellDatas[i]);
			}
			grid.UpdateAllCellData();
			grid.m_ReuseScrollView.ResetPosition();
		}

		string message = string.Empty;
		// The multi-mail message is formatted with totalCount as {0} and getCount as {1}.
		if(single)
		{
			message = LocalizationManager.GT_Etc("mail_reward_success");
		}
		else
		{
			message = string.Format(LocalizationManager.GT_Etc("mail_reward_total_success_part"), totalCount, getCount);
		}
		labelCount.text = message;
	}

	public void Close()
	{
		SoundManager.PlaySFX("WindowClose");

		if(okHandler != null)
			okHandler();
		Hide();
	}
}
