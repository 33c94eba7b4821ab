/*
 * Builds six class tabs of heroes from the game's unit table once, then lets callers switch which
 * tab is visible. Init gives every tab the shared hero information panel and offers each table
 * unit to all tabs, and each tab keeps only its own class. It then lays out every grid, marks the
 * first Guardian slot as the default, and leaves only Guardian showing. The ShowTab methods hide
 * all tabs before turning one on, so at most one tab is active at a time. Any tab field left
 * unassigned is skipped everywhere.
 */
using UnityEngine;


public class EvriViaHeroList : MonoBehaviour
{
	public EvriViaHeroListTab	tabGuardian;
	public EvriViaHeroListTab tabPaladin;
	public EvriViaHeroListTab tabBerserker;
	public EvriViaHeroListTab	tabRogue;
	public EvriViaHeroListTab	tabMage;
	public EvriViaHeroListTab	tabPriest;

	public EvriViaHeroInformation	heroInfo;

	//---------------------------------------------------------------------------------------------

	private bool _init = false;

	//---------------------------------------------------------------------------------------------

	public void Init()
	{
		// Repeat calls return here, so the tabs are filled and reset to Guardian only on the first
		// call.
		if (_init)
			return;

		var oList = DataManager.instance.GdUnitInfo;

		if (tabGuardian != null) tabGuardian.Init(heroInfo);
		if (tabPaladin != null) tabPaladin.Init(heroInfo);
		if (tabBerserker != null) tabBerserker.Init(heroInfo);
		if (tabRogue != null) tabRogue.Init(heroInfo);
		if (tabMage != null) tabMage.Init(heroInfo);
		if (tabPriest != null) tabPriest.Init(heroInfo);

		// Init must reach each tab before any Add, so that the slots created during Add get the
		// info panel.
		for (int i = 0; i < oList.list.Length; i++)
		{
			// Units whose id is above 900000 are left out of every tab. For example, id 900001 is
			// skipped and id 900000 is kept.
			if (oList.list[i].id > 900000)
				continue;

			// Every unit is offered to all six tabs. Each tab's Add drops units whose class
			// doesn't match its own.
			if (tabGuardian != null) tabGuardian.Add(oList.list[i]);
			if (tabPaladin != null) tabPaladin.Add(oList.list[i]);
			if (tabBerserker != null) tabBerserker.Add(oList.list[i]);
			if (tabRogue != null) tabRogue.Add(oList.list[i]);
			if (tabMage != null) tabMage.Add(oList.list[i]);
			if (tabPriest != null) tabPriest.Add(oList.list[i]);
		}

        if (tabGuardian != null) 
        {
            tabGuardian.Refresh();

            // The Guardian grid's first child in the hierarchy is the slot marked as shown by
            // default.
            var child = tabGuardian.grid.transform.GetChild(0);
            var slot = child.GetComponent<EvriViaHeroDicSlot>();
            if (slot != null)
                slot.SetDefaultShown();
        }

		if (tabPaladin != null) tabPaladin.Refresh();
		if (tabBerserker != null) tabBerserker.Refresh();
		if (tabRogue != null) tabRogue.Refresh();
		if (tabMage != null) tabMage.Refresh();
		if (tabPriest != null) tabPriest.Refresh();

		HideAllTab();
		ShowTabGuardian();

		_init = true;
	}

	//---------------------------------------------------------------------------------------------

	public void HideAllTab()
	{
		if (tabGuardian != null) tabGuardian.gameObject.SetActive(false);
		if (tabPaladin != null) tabPaladin.gameObject.SetActive(false);
		if (tabBerserker != null) tabBerserker.gameObject.SetActive(false);
		if (tabRogue != null) tabRogue.gameObject.SetActive(false);
		if (tabMage != null) tabMage.gameObject.SetActive(false);
		if (tabPriest != null) tabPriest.gameObject.SetActive(false);
	}

	//---------------------------------------------------------------------------------------------

	public void ShowTabGuardian()
	{
		// Hiding every tab first guarantees that only the requested tab stays active.
		HideAllTab();
		if (tabGuardian != null) tabGuardian.gameObject.SetActive(true);
	}

	public void ShowTabPaladin()
	{
		HideAllTab();
		if (tabPaladin != null) tabPaladin.gameObject.SetActive(true);
	}

	public void ShowTabBerserker()
	{
		HideAllTab();
		if (tabBerserker != null) tabBerserker.gameObject.SetActive(true);
	}

	public void ShowTabRogue()
	{
		HideAllTab();
		if (tabRogue != null) tabRogue.gameObject.SetActive(true);
	}

	public void ShowTabMage()
	{
		HideAllTab();
		if (tabMage != null) tabMage.gameObject.SetActive(true);
	}

	public void ShowTabPriest()
	{
		HideAllTab();
		if (tabPriest != null) tabPriest.gameObject.SetActive(true);
	}
}
