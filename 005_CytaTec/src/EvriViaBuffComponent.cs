using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffAirborne : EvriViaBuffComponent
{
	#region Public fields

	/// <summary>
	/// Airbornes myself or target
	/// </summary>
	public bool airborneLayBack;

	/// <summary>
	/// The unit is knockbacked, it has airborne state.
	/// Its value is distance how far to be knockbacked.
	/// </summary>
	private float _length;

	/// <summary>
	/// A height how high the airborne from the ground.
	/// </summary>
	public float airborneHeight = 2.0f;

	/// <summary>
	/// A time how long the airborne lives
	/// </summary>
	public float airborneDuration = float.MaxValue;

	/// <summary>
	/// A time how long the unit hangs in an air after the airborne is gone.
	/// Its time affect to unit's status to be unable to play animations to dissapear.
	/// </summary>
	public float airborneFlightTime = -1f;

	/// <summary>
	/// Airborne target position.
	/// </summary>
	public Vector3 targetPos = new Vector3(float.NaN, 0f, 0f);

	#endregion
	#region Public Properties

	/// <summary>
	/// Knockback length;
	/// </summary>
	public float airborneLength
	{
		// NaN marks "no knockback length" and is read as 0.
		get { return (float.IsNaN(_length)) ? 0f : _length; }
	}

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		// The airborne time is limited to the buff's duration; the flight time is kept between
		// 0.05 and the airborne time.
		airborneDuration = Mathf.Clamp(airborneDuration, 0f, duration);
		airborneFlightTime = Mathf.Clamp(airborneFlightTime, 0.05f, airborneDuration);
		// A non-zero length means knockback; otherwise the unit is lifted toward targetPos.
		if (!float.IsNaN(_length) && _length != 0f)
		{
			// Knockback
			to.ccManager.Knockback(from, _length, airborneHeight, airborneDuration, airborneFlightTime, airborneLayBack);
		}
		else
		{
			// Airbore
			if (float.IsNaN(targetPos.x) || float.IsNaN(targetPos.y) || float.IsNaN(targetPos.z))
			{
				// A NaN position means none was set, so the unit is lifted where it stands.
				targetPos = to.cachedTransform.position;
			}
			to.ccManager.Airborne(from, targetPos, airborneHeight, airborneDuration, airborneFlightTime, airborneLayBack);
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// Unit be cancelled if the unit is still in airborne state.
	/// </summary>
	public override void End()
	{
	}

	/// <summary>
	/// Set Airborne target unit.
	/// </summary>
	/// <param name="unit">Target unit to be airbornes.</param>
	public void SetTarget(EvriViaUnit unit)
	{
		if (unit != null)
		{
			targetPos = unit.cachedTransform.position;
			_length = 0f;
		}
	}

	/// <summary>
	/// Set Airborne target position.
	/// </summary>
	/// <param name="pos">Target position to be airbornes.</param>
	public void SetTarget(Vector3 pos)
	{
		targetPos = pos;
		_length = 0f;
	}

	/// <summary>
	/// Set Knockback length
	/// </summary>
	/// <param name="length">Length to knockback</param>
	public void Knockback(float length, float height = 0f, float flight = -1f, bool layBack = false)
	{
		if (length == 0f)
		{
			// 0 is stored as NaN so that Start takes the airborne branch instead of a zero-length
			// knockback.
			length = float.NaN;
		}
		_length = length;
		airborneHeight = height;
		if (flight > 0f)
		{
			airborneFlightTime = flight;
		}
		else
		{
			airborneFlightTime = airborneDuration;
		}
		airborneLayBack = layBack;
	}

	/// <summary>
	/// Set Knockback 
	/// </summary>
	/// <param name="unit">Target unit to be knockback.</param>
	/// <param name="from">Target unit that knockback target from.</param>
	/// <param name="length">Length to knockback</param>
	public void Knockback(EvriViaUnit unit, EvriViaUnit from, float length)
	{
		if (unit != null && from != null)
		{
			// When a unit knocks itself back, it goes backward along its own facing.
			Vector3 axis = unit.cachedTransform.forward * -1f;	// * -1f is NOT a bug!!!
			if (unit != from)
			{
				axis = (unit.cachedTransform.position - from.cachedTransform.position).normalized;
			}
			targetPos = unit.cachedTransform.position + axis * length;
			_length = 0f;
		}
	}
	
	/// <summary>
	/// Set Knockback 
	/// </summary>
	/// <param name="unit">Target unit to be knockback.</param>
	/// <param name="axis">Knockback axis</param>
	/// <param name="length">Length to knockback</param>
	public void Knockback(EvriViaUnit unit, Vector3 axis, float length)
	{
		if (unit != null)
		{
			targetPos = unit.cachedTransform.position + axis.normalized * length;
			_length = 0f;
		}
	}
	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffBleed : EvriViaBuffComponent
{
	#region Public fields

	/// <summary>
	/// Makes sure the flag is added only once, even if the buff is disabled and enabled again.
	/// </summary>
	private bool _start;

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		if (!_start)
		{
			_start = true;
			// The flag is added to debuffType, and the buff's OnEnable reads it after the
			// components have started.
			if ((buff.currentDebuff & EvriViaUnit.DebuffType.Bleed) == 0)
			{
				buff.debuffType |= EvriViaUnit.DebuffType.Bleed;
			}
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffBurn : EvriViaBuffComponent
{
	#region Public fields

	private bool _start;

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		if (!_start)
		{
			_start = true;
			if ((buff.currentDebuff & EvriViaUnit.DebuffType.Burn) == 0)
			{
				buff.debuffType |= EvriViaUnit.DebuffType.Burn;
			}
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffCharm : EvriViaBuffComponent
{
	#region Public fields

	private bool _charmed;
	private Color _originalRuneColor = Color.green;

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		if (from != null)
		{
			if (!from.isCharmed && !to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Charmed))
			{
				// Any other charm on the target is removed first, so it has one charmer at a time.
				to.RemoveAllBuffComponents(typeof(EvriViaBuffCharm), this);
				to.charmer = from;
				
				_charmed = true;
				
				// Temporary
				if (to.partyRune != null)
				{
					var renderer = to.partyRune.GetComponentInChildren<Renderer>();
					if (renderer != null)
					{
						// renderer.material gives this renderer its own material, so the tint does
						// not spread to other runes.
						var material = renderer.material;
						if (material.HasProperty("_TintColor"))
						{
							_originalRuneColor = material.GetColor("_TintColor");
							material.SetColor("_TintColor", Color.red);
						}
						renderer.material = material;
					}
				}
			}
			else
			{
				Debug.LogWarning("BuffCharm : Only unit is not charmed can charm others.");
				// A unit that is already charmed cannot charm others, and the failure is reported
				// as a resist.
				buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Charmed] = true;
			}
		}
	}

	/// <summary>
	/// Returns true in case of buff hasn't been yet ended, otherwise false.
	/// </summary>
	/// <param name="deltaTime">Delta time</param>
	public override bool Update(float deltaTime)
	{
		if (_charmed)
		{
			// The charm ends once no ally of the target is both alive and uncharmed.
			var party = to.GetParty(true);
			int count = 0;
			for (int i = 0; i < party.members.Count; ++i)
			{
				var member = party.members[i];
				if (member.isAlive && !member.isCharmed)
				{
					count++;
				}
			}
			
			return (count > 0);
		}
		// A charm that never took hold returns false, which ends the buff at its next update.
		return false;
	}

	/// <summary>
	/// Called when the buff will be ended.
	/// </summary>
	public override void End()
	{
		if (_charmed)
		{
			// Temporary
			if (to.partyRune != null)
			{
				var renderer = to.partyRune.GetComponentInChildren<Renderer>();
				if (renderer != null)
				{
					var material = renderer.material;
					if (material.HasProperty("_TintColor"))
					{
						material.SetColor("_TintColor", _originalRuneColor);
					}
					renderer.material = material;
				}
			}

			to.charmer = null;
			_charmed = false;
		}
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public abstract class EvriViaBuffComponent
{
	#region Public properties

	/// <summary>
	/// A weak reference, so a component does not keep its buff alive; buff, from and to become null
	/// once the buff is collected.
	/// </summary>
	private WeakReference _buff;

	public EvriViaBuff buff
	{
		get { return _buff != null ? (EvriViaBuff)_buff.Target : null; }
		set { _buff = new WeakReference(value); }
	}

	/// <summary>
	/// To know who have this buff
	/// </summary>
	public EvriViaUnit from
	{
		get { return buff != null ? buff.from : null; }
	}

	/// <summary>
	/// Who receiver
	/// </summary>
	public EvriViaUnit to
	{
		get { return buff != null ? buff.to : null; }
	}

	/// <summary>
	/// Delay
	/// </summary>
	public float delay
	{
		get { return buff != null ? buff.delay : 0f; }
	}

	/// <summary>
	/// Duration
	/// </summary>
	public float duration
	{
		get { return buff != null ? buff.duration : 0f; }
	}

	/// <summary>
	/// Time elapsed
	/// </summary>
	public float currentTime
	{
		get { return buff != null ? buff.currentTime : 0f; }
	}

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public abstract void Start();

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public abstract void End();

	/// <summary>
	/// Returns true in case of buff hasn't been yet ended, otherwise false.
	/// </summary>
	/// <param name="deltaTime">Delta time</param>
	public virtual bool Update(float deltaTime)
	{
		return true;
	}

	/// <summary>
	/// This method return a buffer(mono instance) that affected by this buff.
	/// </summary>
	/// <param name="unit">Teget unit to calculate.</param>
	/// <param name="coefficientBuffer">Percentages of later affect to other components<param>
	/// <param name="constantBuffer">Values of later affect to other components<param>
	public virtual void CalculateBuffStats(EvriViaUnit unit, 
	                                       ref CytaTec.StatBuffer coefficientBuffer, 
	                                       ref CytaTec.StatBuffer constantBuffer)
	{
	}
	
	/// <summary>
	/// This method will be called if new buff have overlapping buffs.
	/// </summary>
	/// <param name="other">Buff to be overlapped</param>
	public virtual void Combine(EvriViaBuffComponent other)
	{
		// Dummy
	}

	/// <summary>
	/// A copy, clone or deep copy of the component.
	/// </summary>
	public virtual EvriViaBuffComponent Clone()
	{
		// Shallow copy: reference fields and state flags such as the started markers are copied as
		// they are.
		EvriViaBuffComponent copy = (EvriViaBuffComponent)this.MemberwiseClone();
		return copy;
	}
	#endregion
}
