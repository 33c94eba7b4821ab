/*
 * Lists scheduled event dungeons in a scrolling grid, one cell per entry returned by
 * GdSpecialDungeonSchedule.GetDungeonSchedule(3). Cells are pooled: InitData and Hide deactivate
 * every shown cell into a spare list, and building the list reuses spares before instantiating new
 * ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaEventDungeon : EvriViaUI
{
	public UIGrid grid;
	public UIScrollView scrollView;
	public GameObject goCellResource;

	private List<EvriViaEventDungeon_Cell> list = new List<EvriViaEventDungeon_Cell>();
	private List<EvriViaEventDungeon_Cell> listTemp = new List<EvriViaEventDungeon_Cell>();

	private EvriViaEventDungeon_Cell CreateEventCell()
	{
		EvriViaEventDungeon_Cell cell = null;

		if (listTemp.Count > 0)
		{
			int index = listTemp.Count - 1;
			cell = listTemp[index];

			listTemp.Remove(cell);
		}
		else
		{
			GameObject tGo = NGUITools.AddChild(grid.gameObject, goCellResource);
			cell = tGo.GetComponent<EvriViaEventDungeon_Cell>();
		}

		if (!cell.gameObject.activeSelf)
		{
			cell.gameObject.SetActive(true);
		}


		list.Add(cell);
		return cell;

	}

	private void DeleteUnitSlot()
	{
		for (var i = 0; i < list.Count; i++)
		{
			list[i].gameObject.SetActive(false);
			listTemp.Add(list[i]);
		}

		list.Clear();
	}

	public override void InitData()
	{
		base.InitData();

		DeleteUnitSlot();
		Init();
	}

	public override void Hide()
	{
		base.Hide();
		DeleteUnitSlot();

		SoundManager.PlaySFX("WindowClose");
	}

	public override void Back()
	{
		base.Back();
		// Going back also runs Hide, so it plays the close sound and returns the cells to the
		// pool.
		Hide();
	}

	public void Reposition()
	{
		grid.sorting = UIGrid.Sorting.Alphabetic;
		// Pooled cells are inactive, so leaving them out of the layout avoids gaps; the scroll
		// view is reset once layout finishes.
		grid.hideInactive = true;
		grid.onReposition = () =>
		{
			scrollView.ResetPosition();
		};

		grid.Reposition();
		grid.repositionNow = true;

	}

	void Init()
	{
		GdSpecialDungeonSchedule[] eventList = GdSpecialDungeonSchedule.GetDungeonSchedule(3);
		EvriViaEventDungeon_Cell cell = null;

		for (int i = 0; i < eventList.Length; ++i)
		{
			cell = CreateEventCell();

			// Zero-padded names such as 000 and 001 make the alphabetic grid sort follow schedule
			// order.
			cell.gameObject.name = string.Format("{0:000}", i);
			cell.Set(eventList[i]);
		}

		Reposition();
	}

	public void OnClose()
	{
		Hide();
	}
}
