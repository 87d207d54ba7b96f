// Stands in for NGUI's event plumbing: EventDelegate (a callback, or a target script's method by name with its
// parameters), UIEventListener (per-object click delegate) and UIEventTrigger (press/release lists).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public Object obj;
		public System.Type expectedType;
	}

	Callback m_Callback;
	MonoBehaviour m_Target;
	MethodInfo m_Method;
	Parameter[] m_Parameters;

	public EventDelegate(Callback call) { m_Callback = call; }

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_Target = target;
		m_Method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			.FirstOrDefault(m => m.Name == methodName);
	}

	// One slot per parameter of the named method (filled in by the caller).
	public Parameter[] parameters
	{
		get
		{
			if (m_Parameters == null)
				m_Parameters = new Parameter[m_Method != null ? m_Method.GetParameters().Length : 0];
			return m_Parameters;
		}
	}

	public void Execute()
	{
		if (m_Callback != null) { m_Callback(); return; }
		if (m_Target == null || m_Method == null) return;
		object[] args = parameters.Select(p => p != null ? (object)p.obj : null).ToArray();
		try { m_Method.Invoke(m_Target, args); }
		catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
	}

	bool Same(EventDelegate other)
	{
		if (m_Callback != null) return m_Callback.Equals(other.m_Callback);
		return other.m_Callback == null && other.m_Target == m_Target && other.m_Method == m_Method;
	}

	// As NGUI: a delegate equal to one already in the list is not added twice.
	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (!list.Any(e => e.Same(ev))) list.Add(ev);
	}

	public static void Add(List<EventDelegate> list, Callback callback) { Add(list, new EventDelegate(callback)); }

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate ev in list.ToArray()) ev.Execute();
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public VoidDelegate onClick;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
}
