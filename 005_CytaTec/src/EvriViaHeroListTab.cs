/*
 * Gathers the units of one class for a single tab and creates one slot object per unit under an
 * NGUI grid. Init stores the hero information panel that each new slot is bound to, so it must run
 * before Add. Add filters by class, skips units already held, and clones the slot template.
 * Refresh lays the grid out after all adds.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaHeroListTab : MonoBehaviour
{
	public CytaTec.JobType	jopType;

	public UIGrid	grid;
	public GameObject slot;

	private List<GdUnit>	units;	// sorted
	private EvriViaHeroInformation _heroInfo;

	//---------------------------------------------------------------------------------------------

	public void Init(EvriViaHeroInformation heroInfo)
	{
		_heroInfo = heroInfo;
	}

	//---------------------------------------------------------------------------------------------

	public void Add(GdUnit unit)
	{
		// The unit's classType and the tab's job type are compared as integers, so they must share
		// one numbering.
		if ((int)unit.classType != (int)jopType)
			return;

		if (units == null)
			units = new List<GdUnit>();

		if (units != null)
		{
			if (unit.id == 3)
			{
				Debug.Log("");
			}

			// A unit already in the list is not added again, so it never gets a second slot.
			if (!units.Contains(unit))
			{
				units.Add(unit);
				_AddUnit(unit);
			}
		}
	}

	//---------------------------------------------------------------------------------------------

	private void _AddUnit(GdUnit unit)
	{
		if (grid != null && slot != null)
		{
			// The template is made inactive before cloning, so the clone starts hidden and is
			// turned on only if it carries an EvriViaHeroDicSlot.
			slot.SetActive(false);

			var obj = NGUITools.AddChild(grid.gameObject, slot.gameObject);
			obj.transform.localPosition = Vector3.zero;

			var heroSlot = obj.GetComponent<EvriViaHeroDicSlot>();
			if (heroSlot != null)
			{
				heroSlot.Set(unit, _heroInfo);
				heroSlot.gameObject.SetActive(true);
				// Names the slot as grade, max grade and zero-padded id. For example, grade 3, max
				// grade 5 and id 42 give "3_5_00042".
				heroSlot.gameObject.name = string.Format("{0:0}_{1:0}_{2:00000}",
					unit.unitGrade,
					unit.unitMaxGrade,
					unit.id);
			}
		}
	}

	//---------------------------------------------------------------------------------------------

	public void Refresh()
	{
		if (grid != null)
			grid.Reposition();
	}
}
