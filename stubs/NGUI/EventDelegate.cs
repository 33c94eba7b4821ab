// Stand-in for NGUI's EventDelegate: a callback either as a delegate or as a script + method name (called by
// reflection with its `parameters`; a view sets the latter form, see Resources.cs), and the static helpers that keep lists of them (Add/Set/Execute).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[Serializable]
	public class Parameter
	{
		/// <summary>An object argument as a view sets it (kept through Instantiate); other values are set by code.</summary>
		public UnityEngine.Object obj;
		/// <summary>As NGUI's: when set, the argument is that field's or property's value on obj at the call.</summary>
		public string field;
		[NonSerialized] object mValue;

		public object value
		{
			get
			{
				if (obj == null || string.IsNullOrEmpty(field)) return mValue ?? obj;
				var t = obj.GetType();
				var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				return f != null ? f.GetValue(obj) : t.GetProperty(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj, null);
			}
			set { mValue = value; }
		}

		public Parameter() { }
		public Parameter(object val) { value = val; }
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;

	[NonSerialized] Callback mCachedCallback;
	[NonSerialized] MethodInfo mMethod;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		mCachedCallback = call;
		if (call != null) { mTarget = call.Target as MonoBehaviour; mMethodName = call.Method.Name; }
	}

	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	/// <summary>One slot per argument of the named method, filled in order.</summary>
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null)
			{
				var m = FindMethod();
				int n = m != null ? m.GetParameters().Length : 0;
				mParameters = new Parameter[n];
				for (int i = 0; i < n; ++i) mParameters[i] = new Parameter();
			}
			return mParameters;
		}
	}

	public bool isValid { get { return mCachedCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

	MethodInfo FindMethod()
	{
		if (mMethod != null || mTarget == null || string.IsNullOrEmpty(mMethodName)) return mMethod;
		for (var t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
			foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == mMethodName) { mMethod = m; break; }
		return mMethod;
	}

	/// <summary>Calls the delegate, or the named method with the parameters' values; false when there is nothing to call.</summary>
	public bool Execute()
	{
		if (mCachedCallback != null) { mCachedCallback(); return true; }
		var m = mTarget != null ? FindMethod() : null;
		if (m == null) return false;
		var ps = m.GetParameters();
		var given = parameters;
		var args = new object[ps.Length];
		for (int i = 0; i < ps.Length; ++i)
		{
			var type = ps[i].ParameterType;
			object v = i < given.Length && given[i] != null ? given[i].value : null;
			if (v != null && !type.IsInstanceOfType(v) && v is IConvertible) v = Convert.ChangeType(v, type);
			if (v == null && type.IsValueType) v = Activator.CreateInstance(type);
			args[i] = v;
		}
		try { m.Invoke(mTarget, args); }
		catch (TargetInvocationException e) { throw e.InnerException; }
		return true;
	}

	bool Same(Callback call)
	{
		if (mCachedCallback != null) return mCachedCallback.Equals(call);
		return call != null && ReferenceEquals(mTarget, call.Target) && mMethodName == call.Method.Name;
	}

	public override bool Equals(object obj)
	{
		if (obj is Callback) return Same((Callback)obj);
		var d = obj as EventDelegate;
		if (d == null) return false;
		if (d.mCachedCallback != null) return Same(d.mCachedCallback);
		return ReferenceEquals(mTarget, d.mTarget) && mMethodName == d.mMethodName;
	}

	public override int GetHashCode() { return mMethodName == null ? 0 : mMethodName.GetHashCode(); }

	// ---- lists of delegates

	/// <summary>Runs each delegate of the list in order (over a copy, so handlers may change the list).</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (var del in list.ToArray()) if (del != null) del.Execute();
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (var d in list) if (d != null && d.isValid) return true;
		return false;
	}

	/// <summary>Replaces the list's delegates with this one.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		var d = new EventDelegate(callback);
		Set(list, d);
		return d;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	/// <summary>Adds the delegate unless the list already has it.</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		var d = new EventDelegate(callback);
		Add(list, d);
		return d;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null || ev == null) return;
		foreach (var d in list) if (d != null && d.Equals(ev)) return;
		list.Add(ev);
	}
}
