/*
 * Builds the post-battle damage summary panel: one pooled slot per hero and per enemy, each
 * showing the damage that unit dealt. On each refresh, every list reuses slots it already made,
 * clones the hidden prefab for any it lacks, and hides the slots it doesn't need. Each slot's name
 * is set to a sort key, because the grids sort their children alphabetically by name. The enemy
 * list is filled in one of three ways, chosen by the game mode. Once both lists are filled, every
 * active slot gets the same maximum damage and starts its tween, so all bars share one scale.
 */
using UnityEngine;

public class EvriViaBattleUIDamageInfo : EvriViaUI
{
	/////////////////////////////////////////////////////////////////////////////////////
	// public
	/////////////////////////////////////////////////////////////////////////////////////
	public UILabel heroInfoLabel;
	public UILabel enemyInfoLabel;
	public EvriViaBattleUIDamageInfoHeroSlot heroSlotPrefab;
	public EvriViaBattleUIDamageInfoHeroSlot enemySlotPrefab;
	public UIScrollView enemySlotScrollView;
	public UIGrid heroSlotGrid;
	public UIGrid enemySlotGrid;

	/////////////////////////////////////////////////////////////////////////////////////
	// private
	/////////////////////////////////////////////////////////////////////////////////////
	private System.Collections.Generic.List<EvriViaBattleUIDamageInfoHeroSlot> _heroSlots = new System.Collections.Generic.List<EvriViaBattleUIDamageInfoHeroSlot>();
	private System.Collections.Generic.List<EvriViaBattleUIDamageInfoHeroSlot> _enemySlots = new System.Collections.Generic.List<EvriViaBattleUIDamageInfoHeroSlot>();

	/////////////////////////////////////////////////////////////////////////////////////
	// implements
	/////////////////////////////////////////////////////////////////////////////////////
	public override void Show()
	{
		base.Show();
		// Labels and slots are rebuilt each time the panel opens, so it reflects the statistics at
		// that moment.
		Localize();
		Refresh();
	}

	public override void Back()
	{
		Hide();
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// public
	/////////////////////////////////////////////////////////////////////////////////////
	public void Localize()
	{
		heroInfoLabel.text 	= LocalizationManager.GT_Etc("331", false);
		enemyInfoLabel.text = LocalizationManager.GT_Etc("332", false);
	}

	public void Refresh()
	{
		// Order matters: _ShowTweens reads the active flags and damage values that the two passes
		// before it set.
		_ShowHeros();
		_ShowEnemies();
		_ShowTweens();
	}

	/////////////////////////////////////////////////////////////////////////////////////
	// private
	/////////////////////////////////////////////////////////////////////////////////////
	private void _ShowHeros()
	{
		// The prefab only serves as a template; clones go under its parent so they land in the
		// same grid.
		heroSlotPrefab.gameObject.SetActive(false);

		var playManager = EvriViaController.sharedInstance.playManager;
		var myParty = playManager.myParty;
		var sumUnitData = EvriViaStatisticsManager.GetPartySumUnitData(myParty);

		var damageStr = ((int)sumUnitData.damageDealt).ToString();
		var digits = damageStr.Length;
		var divY = 1;

		// divY shrinks per-unit damage so the sort key below stays within nine digits: a total of
		// 1,500,000,000 has 10 digits, so divY = 10 and each unit's damage is divided by 10.
		if (digits > 9)
		{
			int power = digits - 9;
			divY = (int)Mathf.Pow(10, power);
		}

		for(int i = 0; i < playManager.heroCount; i++)
		{
			var unit = myParty.members[i];
			var unitData = EvriViaStatisticsManager.GetUnitData(unit.id);

			// A zero total gives 0% instead of dividing by zero; 250 out of 1000 gives 25.
			var damagePercentage = (sumUnitData.damageDealt > 0) ? (float)(unitData.damageDealt / sumUnitData.damageDealt) * 100.0f : 0.0f;
			EvriViaBattleUIDamageInfoHeroSlot slot = null;

			// Reuse the pooled slot at this index, or clone the prefab when the pool is too short.
			if(_heroSlots.Count > i)
			{
				slot = _heroSlots[i];
			}
			else
			{
				var go = NGUITools.AddChild(heroSlotPrefab.transform.parent.gameObject, heroSlotPrefab.gameObject);
				slot = go.GetComponent<EvriViaBattleUIDamageInfoHeroSlot>();
				_heroSlots.Add(slot);
			}

			// Sort key for the alphabetic grid: at 25% the first field is 7500, so higher shares
			// sort first; then higher damage (smaller 999999999 minus the scaled damage); then
			// party index.
			slot.name = string.Format("Slot(#{0:00000}_{1:000000000}_{2:000})", (100.0f - damagePercentage) * 100, 999999999 - (int)(unitData.damageDealt / divY), (i + 1));
			slot.gameObject.SetActive(true);
			slot.damage = (float)unitData.damageDealt;
			slot.percentage = damagePercentage;
			// order scales the slot's tween delay, so in Arena all slots animate together and
			// otherwise they start one after another.
			slot.order = (Global.gameMode == GameMode.Arena) ? 0 : i;
			slot.Set(DataManager.instance.GetUdUnitOfUnit(unit));
		}

		// Hide slots left over from an earlier, larger party.
		for(int i = playManager.heroCount; i < _heroSlots.Count; i++)
			_heroSlots[i].gameObject.SetActive(false);

		heroSlotGrid.hideInactive = true;
		heroSlotGrid.sorting = UIGrid.Sorting.Alphabetic;
		heroSlotGrid.Reposition();
	}

	private void _ShowEnemies()
	{
		// Without an enemy prefab, no enemy list is built.
		if(enemySlotPrefab == null)
			return;

		enemySlotPrefab.gameObject.SetActive(false);

		int count = 0;

		if(Global.gameMode == GameMode.Dimension)
		{
			count = _ShowEnemiesDimension();
		}
		else if(Global.gameMode == GameMode.Arena)
		{
			count = _ShowEnemiesArena();
		}
		else
		{
			count = _ShowEnemiesQuest();
		}

		// After the Arena pass this loop does nothing, since that pass returns the full pool size
		// and hides its own leftovers.
		for(int i = count; i < _enemySlots.Count; i++)
			_enemySlots[i].gameObject.SetActive(false);

		if(enemySlotGrid != null)
		{
			enemySlotGrid.hideInactive = true;
			enemySlotGrid.sorting = UIGrid.Sorting.Alphabetic;
			enemySlotGrid.Reposition();
		}
		if(enemySlotScrollView != null)
		{
			// Scroll back to the start after the slot set has changed.
			enemySlotScrollView.ResetPosition();
		}
	}

	private int _ShowEnemiesDimension()
	{
		var playManager = EvriViaController.sharedInstance.playManager;
		var otherParty = playManager.otherParty;
		// Dimension mode casts the play mode; this path assumes the mode is EvriViaModeDimension.
		var npcParty = ((EvriViaModeDimension)playManager.mode).npcParty;

		int numEnemy = 0;

		double mxdmg = 0;

		for(int i = 0; i < otherParty.members.Count; i++)
		{
			var unit2 = otherParty.members[i];
			var data2 = EvriViaStatisticsManager.GetUnitData(unit2.id);
			mxdmg = System.Math.Max(mxdmg, data2.damageDealt);
		}

		for(int i = 0; i < npcParty.Length; i++)
		{
			// Empty NPC entries (id 0) are skipped and spawn no unit; slots and units are indexed
			// by the count of shown enemies.
			if(npcParty[i].id == 0)
				continue;

			EvriViaBattleUIDamageInfoHeroSlot slot = null;
			var unit = otherParty.members[numEnemy];
			var unitData = EvriViaStatisticsManager.GetUnitData(unit.id);

			if(_enemySlots.Count > numEnemy)
			{
				slot = _enemySlots[numEnemy];
			}
			else
			{
				var go = NGUITools.AddChild(enemySlotPrefab.transform.parent.gameObject, enemySlotPrefab.gameObject);
				slot = go.GetComponent<EvriViaBattleUIDamageInfoHeroSlot>();
				_enemySlots.Add(slot);
			}

			slot.gameObject.SetActive(true);
			// Named by the NPC entry's index, so the grid keeps party order.
			slot.name = string.Format("Slot(#{0:000})", (i + 1));
			slot.damage = (float)unitData.damageDealt;
			slot.order = i;
			slot.Set(npcParty[i]);

			++numEnemy;
		}

		return numEnemy;
	}

	/// <summary>
	/// Same ranking as the hero list, but every slot gets order 0, so all bars start at once.
	/// </summary>
	private int _ShowEnemiesArena()
	{
		var playManager = EvriViaController.sharedInstance.playManager;
		var parter = playManager.otherParty;
		var sumUnitData = EvriViaStatisticsManager.GetPartySumUnitData(parter);

		var damageStr = ((int)sumUnitData.damageDealt).ToString();
		var digits = damageStr.Length;
		var divY = 1;

		if (digits > 9)
		{
			int power = digits - 9;
			divY = (int)Mathf.Pow(10, power);
		}

		for(int i = 0; i < parter.Count; i++)
		{
			var unit = parter.members[i];
			var unitData = EvriViaStatisticsManager.GetUnitData(unit.id);

			var damagePercentage = (sumUnitData.damageDealt > 0) ? (float)(unitData.damageDealt / sumUnitData.damageDealt) * 100.0f : 0.0f;
			EvriViaBattleUIDamageInfoHeroSlot slot = null;

			if(_enemySlots.Count > i)
			{
				slot = _enemySlots[i];
			}
			else
			{
				var go = NGUITools.AddChild(enemySlotPrefab.transform.parent.gameObject, enemySlotPrefab.gameObject);
				slot = go.GetComponent<EvriViaBattleUIDamageInfoHeroSlot>();
				_enemySlots.Add(slot);
			}

			slot.name = string.Format("Slot(#{0:00000}_{1:000000000}_{2:000})", (100.0f - damagePercentage) * 100, 999999999 - (int)(unitData.damageDealt / divY), (i + 1));
			slot.gameObject.SetActive(true);
			slot.damage = (float)unitData.damageDealt;
			slot.percentage = damagePercentage;
			slot.order = 0;
			slot.Set(DataManager.instance.GetUdUnitOfUnit(unit));
		}

		// Hidden here, since the returned count is the pool size and the caller's hiding loop
		// would skip these.
		for(int i = parter.Count; i < _enemySlots.Count; i++)
			_enemySlots[i].gameObject.SetActive(false);

		enemySlotGrid.hideInactive = true;
		enemySlotGrid.sorting = UIGrid.Sorting.Alphabetic;
		enemySlotGrid.Reposition();

		return _enemySlots.Count;
	}

	private int _ShowEnemiesQuest()
	{
		var playManager = EvriViaController.sharedInstance.playManager;
		var otherParty = playManager.otherParty;
		var numEnemy = playManager.enemyCount;
		int numSlot = 0;

		// Walks only the first enemyCount members of the other party.
		for(int i = 0; i < numEnemy; i++)
		{
			var gdNpc = DataManager.instance.GetGdNpcOfUnit(otherParty.members[i]);

			// Entries with no NPC data get no slot; the returned count is the number of slots shown.
			if(gdNpc.id != 0)
			{
				EvriViaBattleUIDamageInfoHeroSlot slot = null;
				var unitData = EvriViaStatisticsManager.GetUnitData(otherParty.members[i].id);
				if(_enemySlots.Count > numSlot)
				{
					slot = _enemySlots[numSlot];
				}
				else
				{
					var go = NGUITools.AddChild(enemySlotPrefab.transform.parent.gameObject, enemySlotPrefab.gameObject);
					slot = go.GetComponent<EvriViaBattleUIDamageInfoHeroSlot>();
					_enemySlots.Add(slot);
				}

				slot.gameObject.SetActive(true);

				var npcType = gdNpc.npcType;

				// NPC types of 90 and above get key 0 and sort before the rest; ties are broken by
				// party index.
				slot.name = string.Format("Slot({0},#{1:000})", (npcType >= 90) ? 0 : 1, (i + 1));
				slot.damage = (float)unitData.damageDealt;
				slot.order = i;
				slot.Set(gdNpc, otherParty.members[i].level);
				++numSlot;
			}
		}

		return numSlot;
	}

	/// <summary>
	/// Uses one maximum across both sides: with a hero at 500 and an enemy at 1000, the hero's bar
	/// fills to 0.5. Only active slots count, so hidden pooled slots with stale damage don't affect
	/// the scale.
	/// </summary>
	private void _ShowTweens()
	{
		float maxDamage = 0;

		for(int i = 0; i < _heroSlots.Count; i++)
			if(_heroSlots[i].gameObject.activeSelf)
				maxDamage = Mathf.Max(maxDamage, _heroSlots[i].damage);

		for(int i = 0; i < _enemySlots.Count; i++)
			if(_enemySlots[i].gameObject.activeSelf)
				maxDamage = Mathf.Max(maxDamage, _enemySlots[i].damage);

		for(int i = 0; i < _heroSlots.Count; i++)
		{
			if(_heroSlots[i].gameObject.activeSelf)
			{
				_heroSlots[i].maxDamage = maxDamage;
				_heroSlots[i].ShowTween();
			}
		}

		for(int i = 0; i < _enemySlots.Count; i++)
		{
			if(_enemySlots[i].gameObject.activeSelf)
			{
				_enemySlots[i].maxDamage = maxDamage;
				_enemySlots[i].ShowTween();
			}
		}
	}
}
