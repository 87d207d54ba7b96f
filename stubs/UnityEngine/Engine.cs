// The engine stand-in's core: the scene (live root objects), the script life cycle, the frame loop and the host's side.
//
// Host-facing API (stubs/Player and the tests use only this):
//   string Engine.ResourcesRoot          the Resources root (default: the "Resources" folder beside the program). Application.dataPath
//                                        is its parent folder, so keep the folder's name "Resources" (Extern.GetFilePath adds it).
//   Action<string> Engine.SceneLoader    builds scene `name`: called by LoadScene and when an Application.LoadLevel takes effect,
//                                        after the old scene's objects are destroyed. While it runs, Awake/OnEnable are held back
//                                        and called once it returns, so that every object of the scene exists first (as in Unity).
//   void Engine.LoadScene(string name)   loads a scene now: destroys every object not kept by DontDestroyOnLoad, sets
//                                        Application.loadedLevelName, calls SceneLoader, then wakes the new objects.
//   void Engine.Frame()                  runs one frame at the real clock: Start of new scripts, FixedUpdate, physics and contacts,
//                                        Update, due Invokes, coroutines, LateUpdate, then Destroys and a pending LoadLevel.
//   bool Engine.Quit                     set by Application.Quit; the host ends its loop.
//   void Engine.Reset()                  destroys every object and resets the engine (time, input, scene, invokes, coroutines,
//                                        loaded resources, Quit, Exceptions) so that a test can start afresh.
//   void Engine.SetMouse(Vector3 screenPosition, bool pressed)   pointer for the next frames (left button); GetMouseButtonDown/Up
//                                        are derived from the change at the next Frame(). Screen is 1280x720, origin bottom left.
//   void Engine.SetTouches(params Vector2[] screenPositions)  touches for the next frames (none: all lifted); the first is
//                                        also the mouse pointer, pressed while any touch is down.
//   void Engine.PressKey(KeyCode key)    Input.GetKeyDown(key) is true during the next frame only.
//   GameObject[] Engine.Roots            the live root objects (active and inactive, kept ones too); walk transform children below.
//   List<Exception> Engine.Exceptions    every exception logged with Debug.LogException (script exceptions caught by the engine).
// Also: Camera.main is the first enabled camera on an active object tagged "MainCamera" (set GameObject.tag); layers known to
// LayerMask.NameToLayer: Default 0, TransparentFX 1, Ignore Raycast 2, Water 4, UI 5, SMOOTH 8, BG 9. Debug.Log writes the
// message to standard output, LogError "Error: ..." and LogException "Exception: ...". The engine state is static: one game
// per process at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static Action<string> SceneLoader;
		public static bool Quit;
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static GameObject[] Roots { get { return s_Roots.ToArray(); } }

		internal static readonly List<GameObject> s_Roots = new List<GameObject>();
		internal static readonly List<Component> s_Components = new List<Component>();     // live components but transforms
		internal static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static string s_PendingLevel;
		static bool s_Loading;
		internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();

		internal class Invocation { public MonoBehaviour owner; public string method; public float time, rate; }

		public static void SetMouse(Vector3 screenPosition, bool pressed) { Input.s_Mouse = screenPosition; Input.s_Set[0] = pressed; }
		public static void SetTouches(params Vector2[] screenPositions)
		{
			Input.s_SetTouches = Array.ConvertAll(screenPositions, p => new Touch { position = p });
			if (screenPositions.Length > 0) Input.s_Mouse = screenPositions[0];
			Input.s_Set[0] = screenPositions.Length > 0;
		}
		public static void PressKey(KeyCode key) { Input.s_PendingKeys.Add(key); }

		public static void LoadScene(string name)
		{
			foreach (GameObject root in s_Roots.ToArray()) if (!root.m_Keep) DestroyNow(root);
			s_Components.RemoveAll(c => c.m_Destroyed);
			Application.loadedLevelName = name;
			s_Loading = true;
			try { SceneLoader?.Invoke(name); }
			finally { s_Loading = false; }
			foreach (GameObject root in s_Roots.ToArray()) Refresh(root);
		}

		public static void Frame()
		{
			float now = (float)s_Clock.Elapsed.TotalSeconds;
			Time.deltaTime = now - Time.time;
			Time.time = now;
			Time.frameCount++;
			Input.BeginFrame();
			for (bool again = true; again; )
			{
				again = false;
				foreach (Component c in s_Components.ToArray())
					if (Running(c) && !c.m_Started)
					{
						c.m_Started = again = true;
						if (Call(c, "Start") is IEnumerator routine) StartCoroutine((MonoBehaviour)c, routine, null);
					}
			}
			Message("FixedUpdate");
			Physics.Step(Time.deltaTime);
			Message("Update");
			RunInvokes();
			RunCoroutines();
			Message("LateUpdate");
			while (s_DestroyQueue.Exists(e => e.Value <= Time.time))
			{
				var due = s_DestroyQueue.FindAll(e => e.Value <= Time.time);
				s_DestroyQueue.RemoveAll(e => e.Value <= Time.time);
				foreach (var e in due) DestroyNow(e.Key);
			}
			s_Components.RemoveAll(c => c.m_Destroyed);
			if (s_PendingLevel != null)
			{
				string level = s_PendingLevel;
				s_PendingLevel = null;
				LoadScene(level);
			}
		}

		public static void Reset()
		{
			foreach (GameObject root in s_Roots.ToArray()) DestroyNow(root);
			s_Roots.Clear(); s_Components.Clear(); s_DestroyQueue.Clear(); s_Invokes.Clear(); s_Coroutines.Clear();
			Resources.s_Cache.Clear();
			Physics.Reset();
			s_PendingLevel = null;
			Application.loadedLevelName = "";
			Quit = false;
			s_Clock.Restart();
			Time.time = Time.deltaTime = 0;
			Time.frameCount = 0;
			Input.Reset();
			Exceptions.Clear();
		}

		// ---- scripts

		static bool Running(Component c) { return c is MonoBehaviour && c.m_OnEnabled && !c.m_Destroyed; }
		static void Message(string method) { foreach (Component c in s_Components.ToArray()) if (Running(c) && c.m_Started) Call(c, method); }

		static readonly Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();
		// the method a message calls: by name, any visibility, no parameter (or one, preferred when there is an argument)
		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				var all = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
				found = all.OrderBy(m => m.GetParameters().Length == (withArg ? 1 : 0) ? 0 : 1).FirstOrDefault();
			}
			return s_Methods[key] = found;
		}
		// calls a script's method by name; an exception is logged and swallowed, as in Unity
		internal static object Call(Component c, string method, object arg = null)
		{
			MethodInfo m = FindMethod(c.GetType(), method, arg != null);
			if (m == null) return null;
			try { return m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}
		internal static bool Send(GameObject go, string method, object arg)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour && FindMethod(c.GetType(), method, arg != null) != null) { received = true; Call(c, method, arg); }
			return received;
		}

		// brings a live component's life cycle in line with its object: Awake when first active, then OnEnable/OnDisable
		internal static void Sync(Component c)
		{
			GameObject go = c.m_GameObject;
			if (c.m_Destroyed || !go.m_Live || s_Loading) return;
			if (go.activeInHierarchy && !c.m_Awoken) { c.m_Awoken = true; Call(c, "Awake"); }
			bool on = go.activeInHierarchy && (!(c is Behaviour b) || b.enabled) && !c.m_Destroyed;
			if (on && !c.m_OnEnabled) { c.m_OnEnabled = true; Call(c, "OnEnable"); }
			else if (!on && c.m_OnEnabled) { c.m_OnEnabled = false; Call(c, "OnDisable"); }
			if (!go.activeInHierarchy && c is MonoBehaviour) StopCoroutines(co => co.owner == (object)c);
		}
		internal static void Refresh(GameObject go)
		{
			if (!go.m_Live || s_Loading) return;
			foreach (GameObject g in Walk(go, true))
				foreach (Component c in g.m_Components.ToArray()) Sync(c);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in s_Invokes.OrderBy(i => i.time).ToArray())
			{
				if (!s_Invokes.Contains(i) || i.time > Time.time) continue;
				if (i.rate > 0) i.time += i.rate; else s_Invokes.Remove(i);
				if (i.owner.m_Destroyed) s_Invokes.Remove(i);
				else if (FindMethod(i.owner.GetType(), i.method, false) == null)
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Call(i.owner, i.method);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, method = method };
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}
		internal static void StopCoroutines(Predicate<Coroutine> which) { foreach (Coroutine co in s_Coroutines) if (which(co)) co.done = true; }
		static void Step(Coroutine co)
		{
			co.frame = Time.frameCount;
			try
			{
				if (!co.routine.MoveNext()) co.done = true;
				else if (co.routine.Current is WaitForSeconds w) co.until = Time.time + w.m_Seconds;
			}
			catch (Exception e) { co.done = true; Debug.LogException(e); }
		}
		static void RunCoroutines()
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.done || co.frame == Time.frameCount) continue;
				if (co.owner.m_Destroyed) { co.done = true; continue; }
				object wait = co.routine.Current;
				bool ready = wait is WaitForSeconds ? Time.time >= co.until : wait is WWW www ? www.isDone : wait is Coroutine other ? other.done : true;
				if (ready) Step(co);
			}
			s_Coroutines.RemoveAll(co => co.done);
		}

		// ---- objects

		// the object and its children, depth first; inactive ones (and all below them) only when asked for
		internal static List<GameObject> Walk(GameObject root, bool includeInactive)
		{
			var list = new List<GameObject>();
			if (includeInactive || root.activeInHierarchy) Collect(root, includeInactive, list);
			return list;
		}
		static void Collect(GameObject go, bool includeInactive, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform t in go.transform.m_Children.ToArray())
				if (includeInactive || t.gameObject.m_Active) Collect(t.gameObject, includeInactive, list);
		}

		// GameObject.Find: the first active object named `path`, or whose last parents match "a/b" ("/a/b" from a root)
		internal static GameObject Find(string path)
		{
			bool rooted = path.StartsWith("/");
			string[] parts = path.TrimStart('/').Split('/');
			foreach (GameObject root in s_Roots.ToArray())
				foreach (GameObject go in Walk(root, false))
				{
					Transform t = go.transform;
					int i = parts.Length - 1;
					for (; i >= 0 && t != null && t.name == parts[i]; i--) t = t.m_Parent;
					if (i < 0 && (!rooted || t == null)) return go;
				}
			return null;
		}

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		// a component type by name or full name, from the stand-ins and every loaded assembly built against them
		internal static Type FindType(string name)
		{
			if (s_Types.TryGetValue(name, out Type found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a != typeof(Component).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == "Stubs")) continue;
				Type t = a.GetType(name);
				if (t == null || !typeof(Component).IsAssignableFrom(t))
					t = a.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
				if (t != null) return s_Types[name] = t;
			}
			return null;
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			if (o is GameObject go)
			{
				if (!go.m_Live) { Debug.LogError("Destroying assets is not permitted: " + go.name); return; }
				List<GameObject> all = Walk(go, true);
				foreach (GameObject g in all)
					foreach (Component c in g.m_Components.ToArray())
						if (c.m_OnEnabled) { c.m_OnEnabled = false; Call(c, "OnDisable"); }
				foreach (GameObject g in all)
					foreach (Component c in g.m_Components.ToArray())
						if (c.m_Awoken) Call(c, "OnDestroy");
				foreach (GameObject g in all)
				{
					g.m_Destroyed = true;
					foreach (Component c in g.m_Components) c.m_Destroyed = true;
				}
				Transform t = go.transform;
				if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
				else s_Roots.Remove(go);
			}
			else if (o is Component c)
			{
				if (c is Transform) return;
				if (c.m_OnEnabled) { c.m_OnEnabled = false; Call(c, "OnDisable"); }
				if (c.m_Awoken) Call(c, "OnDestroy");
				c.m_Destroyed = true;
				c.m_GameObject.m_Components.Remove(c);
			}
			else o.m_Destroyed = true;
		}

		// Instantiate: copies the tree and its components; references to objects inside the tree point into the copy
		internal static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
		{
			map = map ?? new Dictionary<Object, Object>();
			GameObject root = CopyTree(src, null, map);
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = src.transform.position;
			root.transform.localRotation = src.transform.rotation;
			foreach (GameObject go in Walk(root, true))
			{
				go.m_Live = true;
				s_Components.AddRange(go.m_Components.Where(c => !(c is Transform)));
			}
			s_Roots.Add(root);
			Refresh(root);
			return root;
		}
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false) { m_Active = src.m_Active, layer = src.layer, tag = src.tag };
			Transform t = go.transform, st = src.transform;
			map[src] = go;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (parent != null) t.SetParentRaw(parent);
			foreach (Component c in src.m_Components)
				if (!(c is Transform))
				{
					var copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.m_GameObject = go;
					go.m_Components.Add(copy);
					map[c] = copy;
				}
			foreach (Transform child in st.m_Children) CopyTree(child.gameObject, t, map);
			return go;
		}
		static readonly object s_Keep = new object();
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly) continue;
					object v = CopyValue(f.GetValue(from), map);
					if (v != s_Keep) f.SetValue(to, v);
				}
		}
		// values, strings, engine objects (remapped) and arrays/lists of them are copied; other objects keep the copy's own
		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Array a)
			{
				var copy = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), map); if (e != s_Keep) copy.SetValue(e, i); }
				return copy;
			}
			if (v is IList list && v.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object item in list) { object e = CopyValue(item, map); copy.Add(e == s_Keep ? item : e); }
				return copy;
			}
			return s_Keep;
		}
	}
}
