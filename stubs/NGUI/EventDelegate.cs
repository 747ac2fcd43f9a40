// Replaces NGUI: EventDelegate, a callback or a (target, method name, parameters) call run later.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public object value;
	}

	readonly Callback mCallback;
	readonly MonoBehaviour mTarget;
	readonly MethodInfo mMethod;

	/// <summary>One entry per parameter of the named method (null for a callback).</summary>
	public readonly Parameter[] parameters;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	/// <summary>Finds the instance method by name on the target's real type or its bases, private ones
	/// too; parameters get one entry per parameter of that method.</summary>
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = target.GetType(); t != null && mMethod == null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(flags))
				if (m.Name == methodName) { mMethod = m; break; }
		parameters = new Parameter[mMethod.GetParameters().Length];
		for (int i = 0; i < parameters.Length; i++) parameters[i] = new Parameter();
	}

	/// <summary>Calls the callback, or the named method with each parameter value converted to its
	/// parameter's type (e.g. an int for a float).</summary>
	public void Execute()
	{
		if (mCallback != null) { mCallback(); return; }
		ParameterInfo[] infos = mMethod.GetParameters();
		object[] args = new object[infos.Length];
		for (int i = 0; i < args.Length; i++)
			args[i] = ConvertTo(parameters[i].value, infos[i].ParameterType);
		mMethod.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, args, null);
	}

	/// <summary>Runs every delegate of the list; the list may be changed by the calls.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate del in list.ToArray()) del.Execute();
	}

	public override string ToString()
	{
		return mMethod != null ? mTarget.GetType().Name + "/" + mMethod.Name : mCallback.Method.Name;
	}

	static object ConvertTo(object value, Type type)
	{
		return value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
	}
}
