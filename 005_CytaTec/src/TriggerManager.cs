/*
 * Keeps skill runners per unit for each side, keyed by unit id and then skill id, built by
 * AddSkillTrigger from Global.skillTriggerData. While the play manager is in battle, Update counts
 * down a shared cooldown per side and updates every skill with that side's progress. Callers look
 * skills up, press them, reset or shorten them, and keep loose values in a string-keyed variable
 * table. Init builds the tables and subscribes to controller events, which later drop dead enemy
 * units, reset revived units' active skills and stop ally actions at round clear.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerManager : MonoBehaviour
{
	public event EvriViaUnit.SkillEventDelegate callStartSkill;
	
	// for parsing
	private TriggerEvent _triggerEvent;
	private TriggerCondition _triggerCondition;
	private TriggerAction _triggerAction;
	
	// skill player
	private Dictionary<int, Dictionary<int, EvriViaSkillBase>> _enemySkillList = new Dictionary<int, Dictionary<int, EvriViaSkillBase>>();
	/// <summary>
	/// The ally or enemy table is chosen by the side of the built skill's unit; the outer key is
	/// the unitId given to AddSkillTrigger.
	/// </summary>
	private Dictionary<int, Dictionary<int, EvriViaSkillBase>> _allySkillList = new Dictionary<int, Dictionary<int, EvriViaSkillBase>>();
	
	// dynamic variables
	private Dictionary<string, object> _dynamicVariables;

	private bool _start;

	// global cooldown
	private float _allyGlobalCooldown;
	private float _enemyGlobalCooldown;
	/// <summary>
	/// Length in seconds of the shared pause each side gets after StartSkill; the progress fields
	/// run from 1 down to 0, and -1 means no pause.
	/// </summary>
	private const float globalCooldown = 2.5f;

	private float _allyGlobalCooldownProgress;
	private float _enemyGlobalCooldownProgress;

	private EvriViaPlayManager _playManager;
	/// <summary>
	/// Fetched from the controller on first use and cached.
	/// </summary>
	public EvriViaPlayManager playManager
	{
		get
		{
			if(_playManager == null)
			{
				_playManager = EvriViaController.sharedInstance.playManager;
			}

			return _playManager;
		}
	}

	/// <summary>
	/// A MonoBehaviour constructor runs outside the normal Unity lifecycle, so Init runs in Awake
	/// instead, where EvriViaController.sharedInstance can be reached.
	/// </summary>
	public TriggerManager()
	{
	}

	/// <summary>
	/// Init reaches EvriViaController.sharedInstance, so the controller must exist when this
	/// component wakes.
	/// </summary>
	private void Awake()
	{
		Init();
	}

	/// <summary>
	/// Calling Init again discards all registered skills and variables; each handler is removed
	/// before being added, so repeated calls leave one subscription each.
	/// </summary>
	public void Init()
	{
		_dynamicVariables = new Dictionary<string, object>();

		_triggerEvent = new TriggerEvent();
		_triggerCondition = new TriggerCondition();
		_triggerAction = new TriggerAction();

		_allySkillList = new Dictionary<int, Dictionary<int, EvriViaSkillBase>>();
		_enemySkillList = new Dictionary<int, Dictionary<int, EvriViaSkillBase>>();

		EvriViaController.sharedInstance.onUnitDie -= _OnUnitDie;
		EvriViaController.sharedInstance.onUnitRevive -= _OnUnitRevive;
		EvriViaController.sharedInstance.onRoundClear -= _OnRoundClear;

		EvriViaController.sharedInstance.onUnitDie += _OnUnitDie;
		EvriViaController.sharedInstance.onUnitRevive += _OnUnitRevive;
		EvriViaController.sharedInstance.onRoundClear += _OnRoundClear;
	}
	
	public void AddSkillTrigger( int id, int level, int unitId )
	{
		EvriViaSkill skill;
		if(Global.skillTriggerData.TryGetValue(id, out skill))
		{
			// Unknown ids and skills with no action data at this level register nothing, and their
			// sub skills are not followed.
			if(skill.GetActionTriggerData(level).Count <= 0)
			{
				return;
			}

			var dataSet = new SkillTriggerDataSet();

			// The trigger list is ordered event, then conditions, then actions; the event entry is
			// added only when both its class and method names are set.
			if(!string.IsNullOrEmpty(skill.skillEventData.methodName) && !string.IsNullOrEmpty(skill.skillEventData.className))
			{
				dataSet.GetTriggerDataList().Add(skill.GetEventTriggerData(level));
			}

			foreach(var triggerData in skill.GetConditionTriggerData(level))
			{
				dataSet.GetTriggerDataList().Add(triggerData);
			}
			foreach(var triggerData in skill.GetActionTriggerData(level))
			{
				dataSet.GetTriggerDataList().Add(triggerData);
			}
			
			dataSet.name = skill.GetName();
			dataSet.dialog = skill.GetDialog();
			dataSet.icon = skill.iconName;
			dataSet.id = skill.id;
			dataSet.characterIdx = unitId;
			dataSet.level = level;
			dataSet.maxLevel = skill.maxLevel;
			dataSet.cooldown = skill.GetCooldown(level);
			dataSet.waitingTime = skill.GetWaitingTime(level);
			dataSet.movable = skill.movable;
			dataSet.skillPhases = skill.GetSkillPhases();
			dataSet.cost = skill.GetCost(level);
			dataSet.isActiveSkill = skill.isActiveSkill;

			var skillAttackInfo = TriggerUtility.GetSkillAttackInfo( skill.damage, skill.trueDamage, skill.GetSkillAttackInfo(), level, skill.maxLevel );
			skillAttackInfo.aggro = skill.aggro;

			var s = new EvriViaSkillBase(dataSet, skillAttackInfo, skill.hitEffect);
			
			// from skill data
			if( s.linkedSkill == 0 ) 
			{
				s.linkedSkill = skill.linkedSkill;
			}
			s.stopTime = skill.stopTime;
			
			Dictionary<int, EvriViaSkillBase> dictionary = null;
			
			// The side comes from the unit the built skill reports, not from unitId.
			if(s.unit.IsMyParty())
			{
				if(!_allySkillList.ContainsKey(unitId))
				{
					_allySkillList.Add(unitId, new Dictionary<int, EvriViaSkillBase>());
				}
				dictionary = _allySkillList[unitId];
			}
			else
			{
				if(!_enemySkillList.ContainsKey(unitId))
				{
					_enemySkillList.Add(unitId, new Dictionary<int, EvriViaSkillBase>());
				}
				dictionary = _enemySkillList[unitId];
			}
			
			if( dictionary != null )
			{
				// A second registration of the same skill id for a unit is ignored, and the first
				// runner stays.
				if(!dictionary.ContainsKey(dataSet.id))
				{
					dictionary.Add(dataSet.id, s);
				}
			}
			
			// Sub skills register under the same unit and level, following the chain one id at a
			// time.
			if( skill.subSkillId > 0 ) 
			{
				AddSkillTrigger(skill.subSkillId, level, unitId);
			}
		}
	}
	
	public bool AddDynamicVariable( string key, object value )
	{
		// Returns false and keeps the old value when the key exists; SetDynamicVariable overwrites
		// instead.
		if(!_dynamicVariables.ContainsKey(key))
		{
			_dynamicVariables.Add(key, value);

			return true;
		}

		return false;
	}

	public void SetDynamicVariable( string key, object value )
	{
		if(_dynamicVariables.ContainsKey(key))
		{
			_dynamicVariables[key] = value;
		}
		else
		{
			_dynamicVariables.Add(key, value);
		}
	}

	public object GetDynamicVariable(string key)
	{
		object v = null;

		// A missing key gives null, the same result as a key stored with null.
		_dynamicVariables.TryGetValue(key, out v);

		return v;
	}

	public bool RemoveDynamicVariable(string key)
	{
		if(_dynamicVariables.ContainsKey(key))
		{
			_dynamicVariables.Remove(key);

			return true;
		}

		return false;
	}

	public void ResetDynamicVariables()
	{
		_dynamicVariables.Clear();
		_dynamicVariables = new Dictionary<string, object>();
	}

	public TriggerEvent GetTriggerEvent()
	{
		return _triggerEvent;
	}

	public TriggerCondition GetTriggerCondition()
	{
		return _triggerCondition;
	}

	public TriggerAction GetTriggerAction()
	{
		return _triggerAction;
	}

	private void Start()
	{
		_start = true;
	}

	private void Update()
	{
		// Nothing counts down before Start or outside battle.
		if(_start && playManager.inBattle)
		{
			var dt = Time.deltaTime;
			// Global cooldowns use Time.deltaTime, while skills also receive the play manager's
			// delta as a separate argument.
			var sdt = playManager.deltaTime;
			// reduce global cooldown
			if(_allyGlobalCooldown > 0.0f)
			{
				_allyGlobalCooldown -= dt;
				// Progress is the remaining fraction: 1.25 seconds left of 2.5 gives 0.5. A last
				// step below zero is clamped to 0, and on the next frame the else branch reports
				// -1.
				_allyGlobalCooldownProgress = _allyGlobalCooldown / globalCooldown;
				
				if(_allyGlobalCooldownProgress < 0f)
				{
					_allyGlobalCooldownProgress = 0f;
				}
			}
			else
			{
				_allyGlobalCooldownProgress = -1f;
			}
			
			if(_enemyGlobalCooldown > 0.0f)
			{
				_enemyGlobalCooldown -= dt;
				_enemyGlobalCooldownProgress = _enemyGlobalCooldown / globalCooldown;
				
				if(_enemyGlobalCooldownProgress < 0f)
				{
					_enemyGlobalCooldownProgress = 0f;
				}
			}
			else
			{
				_enemyGlobalCooldownProgress = -1f;
			}

			// Keys are copied so the outer dictionaries are not enumerated directly while skills
			// update.
			List<int> allyUnitIndexes = new List<int>(_allySkillList.Keys);
			List<int> enemyUnitIndexes = new List<int>(_enemySkillList.Keys);

			for(int i = 0, len = allyUnitIndexes.Count; i < len; ++i)
			{
				var skillSet = _allySkillList[allyUnitIndexes[i]];
				foreach(var skill in skillSet)
				{
					skill.Value.Update(dt, _allyGlobalCooldownProgress, sdt);
				}
			}
			
			for(int i = 0, len = enemyUnitIndexes.Count; i < len; ++i)
			{
				var skillSet = _enemySkillList[enemyUnitIndexes[i]];
				foreach(var skill in skillSet)
				{
					skill.Value.Update(dt, _enemyGlobalCooldownProgress, sdt);
				}
			}
		}
	}
	
	public void StartSkill(bool myParty)
	{
		if(myParty)
		{
			// Starting a skill pauses only its own side, and the next Update reports progress
			// counting down from 1.
			_allyGlobalCooldown = globalCooldown;
			_allyGlobalCooldownProgress = 1.0f;
		}
		else
		{
			_enemyGlobalCooldown = globalCooldown;
			_enemyGlobalCooldownProgress = 1.0f;
		}
	}
	
	public void StartSkillForced(EvriViaUnit me, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
	{
		if(callStartSkill != null)
		{
			callStartSkill(me, skillID, info, isCritical);
		}
	}

	public void StartSkillForced(EvriViaUnit unit, int fromId, int targetId, Vector3 position, EvriViaUnit target)
	{
		// The ally table is searched first, and the enemy table only when the unit has no ally
		// entry; the lookups below follow the same rule.
		if(_allySkillList.ContainsKey(unit.id))
		{
			var skillSet = _allySkillList[unit.id];
			if(skillSet.ContainsKey(targetId))
			{
				// The runner learns which skill chained into it before being pressed, overwriting
				// any linked skill from data.
				skillSet[targetId].linkedSkill = fromId;
				skillSet[targetId].ButtonPressed(position, target, false);
			}
		}
		else if(_enemySkillList.ContainsKey(unit.id))
		{
			var skillSet = _enemySkillList[unit.id];
			if(skillSet.ContainsKey(targetId))
			{
				skillSet[targetId].linkedSkill = fromId;
				skillSet[targetId].ButtonPressed(position, target, false);
			}
		}
	}

	public void RemoveSkillUnit(int unitIndex)
	{
		if(_allySkillList.ContainsKey(unitIndex))
		{
			_allySkillList.Remove(unitIndex);
		}
		else if(_enemySkillList.ContainsKey(unitIndex))
		{
			_enemySkillList.Remove(unitIndex);
		}
	}

	public EvriViaSkillBase GetSkill(int unitIndex, int skillId)
	{
		if(_allySkillList.ContainsKey(unitIndex))
		{
			var skillSet = _allySkillList[unitIndex];
			if(skillSet.ContainsKey(skillId))
			{
				return skillSet[skillId];
			}
		}
		else if(_enemySkillList.ContainsKey(unitIndex))
		{
			var skillSet = _enemySkillList[unitIndex];
			if(skillSet.ContainsKey(skillId))
			{
				return skillSet[skillId];
			}
		}
		
		// Also null when the unit is in the ally table without this skill, since the enemy table
		// is then not checked.
		return null;
	}

	public void ActiveSkillReset(int unitIndex)
	{
		if(_allySkillList.ContainsKey(unitIndex))
		{
			var skillSet = _allySkillList[unitIndex];
			foreach(var skill in skillSet)
			{
				if(skill.Value.isActiveSkill == true)
				{
					skill.Value.Reset();
				}
			}
		}
		else if(_enemySkillList.ContainsKey(unitIndex))
		{
			var skillSet = _enemySkillList[unitIndex];
			foreach(var skill in skillSet)
			{
				if(skill.Value.isActiveSkill == true)
				{
					skill.Value.Reset();
				}
			}
		}
	}

	/// <summary>
	/// Only ally skills are reduced; the default passes the largest possible reduction.
	/// </summary>
	public void ReduceAllCooldown(float sec = float.MaxValue)
	{
		var allyUnitIndexes = new List<int>(_allySkillList.Keys);

		for(int i = 0, len = allyUnitIndexes.Count; i < len; ++i)
		{
			var skillSet = _allySkillList[allyUnitIndexes[i]];
			foreach(var skill in skillSet)
			{
				skill.Value.ReduceCooldown(sec);
			}
		}
	}

	private void _OnUnitDie(EvriViaUnit me, EvriViaUnit from)
	{
	}

	private void _OnUnitRevive(EvriViaUnit me)
	{
		// A revived unit gets its active skills reset.
		ActiveSkillReset(me.id);
	}

	private void _OnRoundClear(int round)
	{
		var enemyUnitIndexes = new List<EvriViaUnit>(playManager.otherParty.members);

		foreach(var unitIndex in enemyUnitIndexes)
		{
			// Enemy units dead at round clear lose their skill table; living ones keep theirs.
			if(!unitIndex.isAlive)
			{
				RemoveSkillUnit(unitIndex.id);
			}
		}
		
		var ums = new List<EvriViaUnit>(playManager.myParty.members);
		foreach(var unitIndex in ums)
		{
			if(_allySkillList.ContainsKey(unitIndex.id))
			{
				var skillSet = _allySkillList[unitIndex.id];
				foreach(var skill in skillSet)
				{
					// Only active ally skills have their running actions stopped; other skills are
					// left as they are.
					if(skill.Value.isActiveSkill == true)
					{
						skill.Value.StopAllAction();
					}
				}
			}
		}
	}
}
