using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Defines buff
/// </summary>
public class EvriViaBuff
{
	#region Public enumerations

	/// <summary>
	/// Defines buff's type
	/// </summary>
	public enum BuffType
	{
		Buff,
		Debuff,
		Aura
	}

	/// <summary>
	/// Defines how to disperse buff
	/// </summary>
	public enum DispelType
	{
		Enable,
		Disable,
		Passive,
		InRound
	}

	/// <summary>
	/// Defines how to duplicate the buff
	/// </summary>
	public enum DuplicateOption
	{
		/// <summary>
		/// UseCurrent, Append, Expand, Overwrite and Overlap are applied by the unit's AddBuff;
		/// this class only stores the option.
		/// </summary>
		UseCurrent,
		Append,
		Expand,
		Overwrite,
		Overlap,
	}

	/// <summary>
	/// Extra bits of the unit's buff flags, after the stat bits: attack and spell power raised by a coefficient.
	/// </summary>
	public enum ExtBuffType
	{
		Berserk = CytaTec.StatType.Count,
		Arcane,
	}
	#endregion
	#region Public Fields

	/// <summary>
	/// Who give the buff
	/// </summary>
	public EvriViaUnit from;

	/// <summary>
	/// Who receive the buff
	/// </summary>
	public EvriViaUnit to;

	/// <summary>
	/// Buff's duplicate option
	/// </summary>
	public DuplicateOption duplicateOption = DuplicateOption.Append;

	/// <summary>
	/// A paricle effect prefab name.
	/// </summary>
	public string effectName;

	/// <summary>
	/// An effect dummy point
	/// </summary>
	public string effectDummy;

	/// <summary>
	/// A buff name
	/// </summary>
	public string buffName;

	public string buffIcon;

	/// <summary>
	/// Defines type of debuff.
	/// It may have much more than one.
	/// </summary>
	public EvriViaUnit.DebuffType debuffType;

	/// <summary>
	/// Defines type of buff
	/// </summary>
	public BuffType buffType;

	/// <summary>
	/// Defines how to disperse buff
	/// </summary>
	public DispelType dispelType;

	public float aggro;
	#endregion
	#region Private members

	/// <summary>
	/// Buff's Id
	/// </summary>
	private int _id;

	/// <summary>
	/// Just a unique seq of the buff
	/// </summary>
	private int _seq;

	/// <summary>
	/// An effective time
	/// </summary>
	private float _minDuration = 0.0f;
	private float _maxDuration = 0.0f;

	/// <summary>
	/// The buff will start after delay
	/// </summary>
	private float _currentTime = 0.0f;

	/// <summary>
	/// Delay time
	/// </summary>
	private float _delay = 0.0f;

	/// <summary>
	/// An enabled value
	/// </summary>
	private bool _enabled = true;

	/// <summary>
	/// Is buff been started?
	/// </summary>
	protected bool _started = false;

	/// <summary>
	/// An actual buff's duration
	/// </summary>
	private float _duration = -1.0f;

	/// <summary>
	/// An actual overlap value
	/// </summary>
	private int _overlap = 1;

	/// <summary>
	/// CC flags
	/// </summary>
	private bool[] _resistedCCFlags = new bool[(int)EvriViaUnit.CrowdControlType.Count];

	/// <summary>
	/// A collection of components
	/// </summary>
	protected List<EvriViaBuffComponent> _components = new List<EvriViaBuffComponent>();
	#endregion
	#region Constructors

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="newId">buff's id</param>
	public EvriViaBuff(int newId)
	{
		_id = newId;
	}

	#endregion
	#region Public properties

	/// <summary>
	/// Returns buff id
	/// </summary>
	public int id
	{
		get { return _id; }
	}

	/// <summary>
	/// Returns buff seq
	/// </summary>
	public int seq
	{
		get { return _seq; }
		set { _seq = value; }
	}

	/// <summary>
	/// Toggling before Start only stores the flag; OnEnable/OnDisable run only after Start and only
	/// on a real change.
	/// </summary>
	public bool enabled
	{
		get { return _enabled; }
		set
		{
			if (_enabled != value)
			{
				_enabled = value;
				if (_started)
				{
					if (_enabled)
						OnEnable();
					else
						OnDisable();
				}
			}
		}
	}

	/// <summary>
	/// Set duration randomly in range of (min, max)
	/// </summary>
	/// <param name="min">Minimum time</param>
	/// <param name="max">Maximum time</param>
	public void SetDuration(float min, float max)
	{
		// Negative limits become 0. A max of 0 turns off the random range in Start, which then
		// uses the min.
		_minDuration = Mathf.Clamp(min, 0f, float.MaxValue);
		_maxDuration = Mathf.Clamp(max, 0f, float.MaxValue);
	}

	public float duration
	{
		get
		{
			// A negative duration means "not set yet" and falls back to the minimum.
			if (_duration < 0f)
			{
				_duration = _minDuration;
			}

			return _duration;
		}
		set
		{
			// Setting duration also sets the minimum, so Start keeps it unless a max above 0 was
			// set, in which case Start picks at random.
			_duration = Mathf.Clamp(value, 0f, float.MaxValue);
			_minDuration = _duration;
		}
	}

	/// <summary>
	/// Returns the current time
	/// </summary>
	public float currentTime
	{
		// Time counted after the delay. Example: delay 1.5, raw time 2.0 gives 0.5; raw time 1.0
		// gives 0.
		get { return Mathf.Clamp(_currentTime - _delay, 0f, float.MaxValue); }
	}
	
	/// <summary>
	/// Delay value
	/// </summary>
	public float delay
	{
		get
		{
			return _delay;
		}
		set
		{
			_delay = Mathf.Clamp(value, 0f, float.MaxValue);
		}
	}

	/// <summary>
	/// Components amount
	/// </summary>
	public int numberOfComponents
	{
		get { return _components.Count; }
	}

	/// <summary>
	/// An actual overlap value
	/// </summary>
	public int overlap
	{
		get
		{
			return _overlap;
		}
		set
		{
			// An overlappedCount of 0 means no limit, so any value is kept. Otherwise, with a
			// limit of 3, setting 5 stores 3 and setting 0 stores 1.
			if (overlappedCount < 1)
			{
				_overlap = value;
			}
			else
			{
				_overlap = Mathf.Clamp(value, 1, Mathf.Max(1, overlappedCount));
			}
		}
	}

	public EvriViaUnit.DebuffType currentDebuff
	{
		get;
		set;
	}

	/// <summary>
	/// Gets flags to determine if buff created by this component has resisted CC
	/// </summary>
	public bool[] resistedCCFlags
	{
		get { return _resistedCCFlags; }
	}
	#endregion
	#region Public properties (IO)

	/// <summary>
	/// Maximum number of overlaps of the buff.
	/// </summary>
	public int overlappedCount;

	/// <summary>
	/// A reference variable for effect.
	/// </summary>
	public GameObject effect
	{
		get;
		private set;
	}

	public bool isDebuff
	{
		get;
		set;
	}

	public bool willBeOverwritten
	{
		get;
		set;
	}
	#endregion
	#region Public methods

	/// <summary>
	/// Add new component
	/// </summary>
	/// <param name="component">Component will be added</param>
	public void AddComponent(EvriViaBuffComponent component)
	{
		if (component != null)
		{
			if (_components.Contains(component))
			{
				return;
			}
		
			// A buff holds at most one component of each type; a new one replaces the old and ends
			// the old one if it is running.
			EvriViaBuffComponent alreadyComponent = GetComponent(component.GetType());
			if (alreadyComponent != null)
			{
				alreadyComponent.buff = null;
				_components.Remove(alreadyComponent);
				if (_started && _enabled)
				{
					alreadyComponent.End();
				}
			}
		
			component.buff = this;
			_components.Add(component);
			
			// Components added to a buff that is already running start at once to match the
			// others.
			if (_started && _enabled)
			{
				component.Start();
			}
		}
	}
	
	/// <summary>
	/// Remove component
	/// </summary>
	/// <param name="idx">Index of component will be removed</param>
	public void RemoveComponentAtIndex(int idx)
	{
		if (idx >= 0 && idx < _components.Count)
		{
			var component = _components[idx];
				component.buff = null;
			_components.RemoveAt(idx);
		}
	}
	
	/// <summary>
	/// Remove component by type
	/// </summary>
	/// <param name="type">type of component will be removed</param>
	public void RemoveComponent(System.Type type)
	{
		for (int i = 0; i < _components.Count; ++i)
		{
			if (_components[i].GetType().Equals(type))
			{
				if (_started && _enabled)
				{
					_components[i].End();
				}
				_components[i].buff = null;
				// Removing at i shifts the next item into i, which the loop then skips, so two
				// adjacent matches leave one behind.
				_components.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Check havent any component type
	/// </summary>
	/// <param name="type">Component type</param>
	public bool HasComponent(System.Type type)
	{
		if (type != null)
		{
			for (int i = 0; i < numberOfComponents; ++i)
			{
				if (GetComponentAtIndex(i).GetType().Equals(type))
					return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Return a component by type
	/// </summary>
	/// <param name="type">type of component will be finded</param>
	public EvriViaBuffComponent GetComponent(System.Type type)
	{
		for (int i = 0; i < numberOfComponents; ++i)
		{
			var comp = GetComponentAtIndex(i);
			if (comp.GetType().Equals(type))
			{
				return comp;
			}
		}
		return null;
	}

	/// <summary>
	/// Return a component at index.
	/// </summary>
	/// <param name="idx">Index of component will be removed</param>
	public EvriViaBuffComponent GetComponentAtIndex(int idx)
	{
		if (idx >= 0 && idx < _components.Count)
		{
			return _components[idx];
		}
		return null;
	}
	
	/// <summary>
	/// A copy, clone or deep copy of a buff
	/// </summary>
	public EvriViaBuff Clone()
	{
		// Shallow copy: the CC flags array, effect and units are shared with the original; only
		// the component list is rebuilt.
		EvriViaBuff copy = (EvriViaBuff)this.MemberwiseClone();
		// The copy needs its own list, or AddComponent would see the original's components and
		// change them.
		copy._components = new List<EvriViaBuffComponent>(_components.Count);
		for (int i = 0; i < _components.Count; ++i)
		{
			var compo = _components[i].Clone();
			compo.buff = copy;
			copy.AddComponent(compo);
		}
		
		return copy;
	}
	
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("[{0}]Buff(#{1}, {6}, time:{2}/{3}, overlap:({4}/{5}))", 
		                enabled ? "O" : "X", 
		                id, 
		                currentTime.ToString("0.0"), 
		                duration == 0f ? "∞" : duration.ToString("0.0s"),
		                overlap, 
		                overlappedCount == 0 ? "∞" : overlappedCount.ToString(),
		                buffName
						);
		return sb.ToString();
	}

	/// <summary>
	/// Called when the buff starts it's life.
	/// </summary>
	public virtual void Start()
	{
		_started = true;
		if (enabled)
		{
			OnEnable();
		}

		// Duration is fixed here: a random value in [min, max) when a max was set, otherwise the
		// min.
		if (_maxDuration > 0f)
		{
			_duration = UnityEngine.Random.Range(_minDuration, _maxDuration);
		}
		else
		{
			_duration = _minDuration;
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public virtual void End()
	{
		// Gives components one last update with zero time before they end, but only if the delay
		// had passed.
		if (enabled && _currentTime >= _delay)
		{
			_UpdateComponents(0f);
		}
		// Disabling before clearing _started is what lets OnDisable run and end the components.
		enabled = false;
		_started = false;
		_currentTime = 0.0f;
	}

	protected virtual void OnEnable()
	{
		// Kept so the debuff events fire only when the flags differ from those of the last enable.
		var previous = currentDebuff;

		for (int i = 0, amount = (int)EvriViaUnit.CrowdControlType.Count; i < amount; ++i)
		{
			// Cleared before the components start, because their Start sets these flags when the
			// target resists.
			_resistedCCFlags[i] = false;
		}

		for (int i = 0; i < numberOfComponents; ++i)
		{
			_components[i].Start();
		}

		if (!string.IsNullOrEmpty(effectName))
		{
			GameObject objectOfEffect = EvriViaResourceManager.Load<GameObject>(effectName);
			if (objectOfEffect != null)
			{
				effect = to.ShowEffect(string.Format("buff_{0}_{1}", id, effectName),
				                       objectOfEffect,
				                       0.0f,
				                       1.0f,
				                       effectDummy,
				                       0,
				                       true);

				// An effect on this bone is rotated so it lines up with the bone's axes.
				if ("Bip001".Equals(effectDummy))
				{
					effect.transform.localEulerAngles = new Vector3(0.0f, 90.0f, 90.0f);
				}
			}
		}

		currentDebuff = debuffType;
		if (currentDebuff != previous)
		{
			// Sends one event per set bit. Example: flags 0b101 send events for 1 and 4.
			for (int i = 1; i <= (int)currentDebuff; i <<= 1)
			{
				if (((int)currentDebuff & i) != 0)
				{
					to.SendAddDebuffEvent((EvriViaUnit.DebuffType)i);
				}
			}
		}

		// Runs after the components start so that resistances set during Start are reported.
		for (int i = 0, amount = (int)EvriViaUnit.CrowdControlType.Count; i < amount; ++i)
		{
			if (_resistedCCFlags[i])
			{
				to.SendResistCCEvent((EvriViaUnit.CrowdControlType)i);
			}
		}
	}

	protected virtual void OnDisable()
	{
		for (int i = 0; i < numberOfComponents; ++i)
		{
			_components[i].End();
		}

		if (effect != null)
		{
			to.HideEffect(string.Format("buff_{0}_{1}", id, effectName));
			effect = null;
		}
		
		// Remove debuff flag
		currentDebuff = EvriViaUnit.DebuffType.None;

		// Reset on every disable, so a buff that is enabled again starts without it.
		willBeOverwritten = false;
	}

	/// <summary>
	/// Returns true in case of aura's life hasn't been yet over, otherwise false.
	/// </summary>
	/// <param name="deltaTime">Delta time</param>
	public virtual bool Update(float deltaTime)
	{
		bool result = true;
		_currentTime += deltaTime;

		// The duration is counted from the raw start and includes the delay: with delay 1 and
		// duration 3 the buff acts for 2 seconds.
		if (_currentTime >= _delay)
		{
			if (_started)
			{
				result = _UpdateComponents(deltaTime);
			}
			
			// Ends buff if duration is over
			if (_duration > 0f && _currentTime >= _duration)
			{
				result = false;
			}
		}
		return result;
	}

	protected virtual bool _UpdateComponents(float deltaTime)
	{
		bool result = true;
		for (int i = 0, amount = numberOfComponents; i < amount; ++i)
		{
			// Short-circuits: once one component returns false, the ones after it are not updated
			// in that frame.
			result = result && _components[i].Update(deltaTime);
		}
		return result;
	}

	/// <summary>
	/// This method will be called if new buff have overlapping buffs.
	/// </summary>
	/// <param name="other">Buff to be overlapped</param>
	public virtual void Combine(EvriViaBuff other)
	{
		if (other.id == id)
		{
			// Matches components by position, so both buffs must have them in the same order; this
			// buff's count is the bound for both.
			for (int i = 0, amount = numberOfComponents; i < amount; ++i)
			{
				var nowComponent = _components[i];
				var otherComponent = other._components[i];
				
				if (nowComponent.GetType().Equals(otherComponent.GetType()))
				{
					nowComponent.Combine(otherComponent);
				}
			}
		}
	}

	/// <summary>
	/// This method return a buffer(mono instance) that affected by this buff.
	/// </summary>
	/// <param name="unit">Target unit to calculate.</param>
	/// <param name="coefficientBuffer">Percentages of later affect to other components<param>
	/// <param name="constantBuffer">Values of later affect to other components<param>
	public virtual void CalculateBuffStats(EvriViaUnit unit, 
	                                       ref CytaTec.StatBuffer coefficientBuffer, 
	                                       ref CytaTec.StatBuffer constantBuffer)
	{
		for (int i = 0, amount = numberOfComponents; i < amount; ++i)
		{
			_components[i].CalculateBuffStats(unit, ref coefficientBuffer, ref constantBuffer);
		}
	}

	/// <summary>
	/// Get a buff stat increment from original owner
	/// </summary>
	/// <param name="type">Target stat type</param>
	public double GetBuffStatIncrement(CytaTec.StatType type)
	{
		double increment = 0;
		// The buff's owner is same with target stat info's owner
		if (to != null)
		{
			for (int i = 0, amount = numberOfComponents; i < amount; ++i)
			{
				if (_components[i].GetType().Equals(typeof(EvriViaBuffStat)))
				{
					var stat = _components[i] as EvriViaBuffStat;
					// The coefficient scales the receiver's base stat and the constant is added.
					// Example: 0.1 × 200 + 5 gives 25.
					increment += stat.coefficientBuffer[type] * to.statInfo[type] + stat.constantBuffer[type];
				}
			}
		}
		return increment;
	}

	/// <summary>
	/// Bulk read version of BuffStatIncrements.
	/// </summary>
	/// <param name="buffer">Buffer any amount.</param>
	public void GetBuffStatIncrements(CytaTec.StatBuffer buffer)
	{
		if (to != null && buffer != null)
		{
			buffer.Clear();
			for (int i = 0, amount = numberOfComponents; i < amount; ++i)
			{
				if (_components[i].GetType().Equals(typeof(EvriViaBuffStat)))
				{
					var stat = _components[i] as EvriViaBuffStat;
					for (int j = 0, count = (int)CytaTec.StatType.Count; j < count; ++j)
					{
						var type = (CytaTec.StatType)j;
						buffer[type] += stat.coefficientBuffer[type] * to.statInfo[type] + stat.constantBuffer[type];
					}
				}
			}
		}
	}

	#endregion
}
