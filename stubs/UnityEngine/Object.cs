// Stands in for UnityEngine.Object (Unity 4): the base of engine objects. A destroyed object compares equal to null and
// converts to false; Destroy takes effect at the end of the frame; Instantiate deep-copies a GameObject tree.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Instantiate on an object that is neither a GameObject nor a Component uses MemberwiseClone,
	/// which runs no field initializer. The copy therefore keeps the original's m_Id and so its
	/// hash code. In Unity, every instantiated object gets an instance ID of its own.
	/// </summary>
	public class Object
	{
		static int s_NextId;
		internal readonly int m_Id = ++s_NextId;
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_Id; }
		public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go) go.transform.root.gameObject.m_Keep = true;
		}

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) return Engine.Clone(go, null);
			if (original is Component c) { var map = new Dictionary<Object, Object>(); Engine.Clone(c.gameObject, map); return map[c]; }
			var copy = (Object)original.MemberwiseClone();
			copy.m_Destroyed = false;
			return copy;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject root in Engine.s_Roots.ToArray())
				foreach (GameObject go in Engine.Walk(root, false))
				{
					if (type.IsInstanceOfType(go)) found.Add(go);
					foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
				}
			return found.ToArray();
		}
	}
}
