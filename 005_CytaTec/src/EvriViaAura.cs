using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Defines buff
/// </summary>
public class EvriViaAura : EvriViaBuff
{
	#region Private members

	/// <summary>
	/// Area that affects by this inspired except owners
	/// </summary>
	public EvriViaUnit.TargetAreaInfo targetArea;

	/// <summary>
	/// Affected targets by this aura.
	/// </summary>
	private HashSet<EvriViaUnit> _unionTargets = new HashSet<EvriViaUnit>();
	/// <summary>
	/// Units currently holding a copy of this aura's buff; a unit stays in the set while out of
	/// range, with its copy disabled, until End removes it.
	/// </summary>
	private HashSet<EvriViaUnit> _appliedTargets = new HashSet<EvriViaUnit>();
	/// <summary>
	/// Scratch sets rebuilt and cleared on every Update, so nothing in them lasts past one frame.
	/// </summary>
	private HashSet<EvriViaUnit> _currentTargets = new HashSet<EvriViaUnit>();
	/// <summary>
	/// Snapshot of the components taken at Start; each new target receives clones of these, not the
	/// live components.
	/// </summary>
	private List<EvriViaBuffComponent> _copiedComponents = new List<EvriViaBuffComponent>();

	#endregion
	#region Constructors

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="newId"> The existing buff id</param>
	public EvriViaAura(int newId) : base(newId)
	{
		// A second aura with the same id replaces this one instead of stacking.
		duplicateOption = DuplicateOption.Overwrite;
	}

	#endregion
	#region Public properties

	private static EvriViaUnit[] _emptyUnitArray = new EvriViaUnit[0];
	
	/// <summary>
	/// A collection of affected targets by this aura.
	/// </summary>
	public EvriViaUnit[] targets
	{
		get
		{
			// With no receiver there is no centre to search from, so the aura affects nobody.
			if (to != null)
			{
				return to.FindTargets(targetArea, false);
			}
			return _emptyUnitArray;
		}
	}

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff starts it's life.
	/// </summary>
	public override void Start()
	{
		base.Start();

		// Cloning only once, at Start, means later component changes on the aura never reach
		// targets that join afterwards.
		for (int i = 0, amount = numberOfComponents; i < amount; ++i)
		{
			_copiedComponents.Add(GetComponentAtIndex(i).Clone());
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Leaves the copies in place but switched off, so re-enabling by id can bring them back
		// without re-adding them.
		foreach (var appliedTarget in _appliedTargets)
		{
			appliedTarget.DisableBuff(id);
		}
	}

	/// <summary>
	/// Returns true in case of aura's life hasn't been yet over, otherwise false.
	/// </summary>
	/// <param name="deltaTime">Delta time</param>
	public override bool Update(float deltaTime)
	{
		bool result = base.Update(deltaTime);

		// currentTime stays 0 until the delay has passed, so targets are not gathered during the
		// delay.
		if (currentTime > 0.0f)
		{
			// collect current targets
			var targetsInCircle = targets;
			for (int i = 0, amount = targetsInCircle.Length; i < amount; ++i)
			{
				_currentTargets.Add(targetsInCircle[i]);
			}

			// union of previously applied targets and current targets
			foreach (var affectedTarget in _appliedTargets)
			{
				_unionTargets.Add(affectedTarget);
			}
			for (int i = 0, amount = targetsInCircle.Length; i < amount; ++i)
			{
				_unionTargets.Add(targetsInCircle[i]);
			}

			// The union holds both units entering range and units that have left it, so one loop
			// can enable the first and disable the second.
			foreach (var commonTarget in _unionTargets)
			{
				// The aura holder runs the aura itself and never receives a copy.
				if (commonTarget != to)
				{
					if (_currentTargets.Contains(commonTarget))
					{
						if (!_appliedTargets.Contains(commonTarget))
						{
							// The copy has duration 0, so it never runs out on its own timer; only
							// the aura disables or removes it.
							var buff = new EvriViaBuff(id);
							// UseCurrent on the copy keeps a re-add from stacking on the target.
							buff.duplicateOption = EvriViaBuff.DuplicateOption.UseCurrent;
							buff.duration = 0;
							buff.enabled = true;
							buff.from = to;
							buff.to = commonTarget;

							for (int i = 0, amount = numberOfComponents; i < amount; ++i)
							{
								var component = _copiedComponents[i].Clone();
								buff.AddComponent(component);
							}

							// Only a unit that took the copy is recorded. One that already holds a
							// buff with this id refuses it, and that buff is not this aura's to
							// disable or remove.
							if (commonTarget.AddBuff(buff, to, 1, true) > 0)
							{
								_appliedTargets.Add(commonTarget);
							}
						}
						else
						{
							// The unit is back in range after leaving, so its existing copy is
							// switched on again rather than adding a second one.
							commonTarget.EnableBuff(id);
						}
					}
					else if (_appliedTargets.Contains(commonTarget))
					{
						// Out of range: the copy is only disabled, and the unit stays in
						// _appliedTargets.
						commonTarget.DisableBuff(id);
					}
				}
			}

			_currentTargets.Clear();
			_unionTargets.Clear();
		}

		return result;
	}

	protected override bool _UpdateComponents(float deltaTime)
	{
		// Only ally-side auras run their own components on the holder; other auras always report
		// alive here and end only by duration.
		if (targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Ally)
		{
			return base._UpdateComponents(deltaTime);
		}
		return true;
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
		base.End();
		foreach (var appliedTarget in _appliedTargets)
		{
			// Every applied target loses its copy, the giver's included.
			appliedTarget.RemoveBuff(id);
		}
		// Cleared so that a restarted aura rebuilds its target list from scratch.
		_appliedTargets.Clear();
	}

	/// <summary>
	/// A copy, clone or deep copy of the buff
	/// </summary>
	public new EvriViaAura Clone()
	{
		EvriViaAura copy = (EvriViaAura)base.Clone();
		return copy;
	}
	#endregion
}
