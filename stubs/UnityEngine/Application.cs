// Stands in for UnityEngine.Application, Time, Input and Debug (Unity 4) on the host: a desktop player, English system
// language, data path beside the Resources root; time from the real clock frame by frame; mouse and keys as the host sets
// them for a frame (touches too: the first is also seen as the mouse, as a phone's player does); log lines to standard output.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer = 2, IPhonePlayer = 8, Android = 11 }
	public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, Korean = 23 }
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static void LoadLevel(string name) { Engine.s_PendingLevel = name; }
		public static void Quit() { Engine.Quit = true; }
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string dataPath { get { return Path.GetDirectoryName(Path.GetFullPath(Engine.ResourcesRoot).TrimEnd('/', '\\')); } }
		public static string persistentDataPath { get { return dataPath; } }
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		internal static int frameCount;
	}

	public struct Touch { public Vector2 position; }

	public static class Input
	{
		internal static Vector3 s_Mouse;
		internal static bool[] s_Set = new bool[3], s_Now = new bool[3], s_Prev = new bool[3];
		internal static Touch[] s_SetTouches = new Touch[0], s_Touches = new Touch[0];
		internal static HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>(), s_Keys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return s_Mouse; } }
		public static bool GetMouseButton(int button) { return s_Now[button]; }
		public static bool GetMouseButtonDown(int button) { return s_Now[button] && !s_Prev[button]; }
		public static bool GetMouseButtonUp(int button) { return !s_Now[button] && s_Prev[button]; }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

		internal static void BeginFrame()
		{
			s_Prev = s_Now;
			s_Now = (bool[])s_Set.Clone();
			s_Touches = s_SetTouches;
			s_Keys = s_PendingKeys;
			s_PendingKeys = new HashSet<KeyCode>();
		}
		internal static void Reset()
		{
			s_Mouse = Vector3.zero;
			s_Set = new bool[3]; s_Now = new bool[3]; s_Prev = new bool[3];
			s_SetTouches = new Touch[0]; s_Touches = new Touch[0];
			s_PendingKeys.Clear(); s_Keys.Clear();
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception)
		{
			Engine.Exceptions.Add(exception);
			Console.WriteLine("Exception: " + exception);
		}
	}
}
