// Stands in for the Unity player: starts the game server stand-in (or uses the one GAME_SERVER_URL names), loads scene
// "Logo", runs frames about 30 a second and carries out the typed commands of README.md as a player's taps, drags, pinches
// and keys. Program and the tests drive the game through it: new Host(url), Start(), Run(command), Frame(), Quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

public class Host
{
	readonly GameServer.Server m_Server;
	bool m_Quit;
	readonly Stopwatch m_Clock = Stopwatch.StartNew();

	public bool Quit { get { return m_Quit || Engine.Quit; } }

	// serverUrl: a running server stand-in; null starts one on a free port with its accounts in GAME_SERVER_DATA
	public Host(string serverUrl = null)
	{
		AppDomain.CurrentDomain.Load("Assembly-CSharp");	// the game's scripts, found by name as the player finds them
		if (string.IsNullOrEmpty(serverUrl))
		{
			m_Server = new GameServer.Server(Engine.ResourcesRoot);
			serverUrl = m_Server.Start(0);
		}
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);	// Network reads it at each send
	}

	public void Start()
	{
		Engine.Reset();
		Engine.SceneLoader = Scenes.Build;
		Engine.LoadScene("Logo");
	}

	public void Stop()
	{
		m_Server?.Stop();
	}

	// one frame, paced to about 30 a second
	public void Frame()
	{
		Engine.Frame();
		int rest = 33 - (int)m_Clock.ElapsedMilliseconds;
		if (rest > 0) Thread.Sleep(rest);
		m_Clock.Restart();
	}

	public void Wait(float seconds)
	{
		var wait = Stopwatch.StartNew();
		while (wait.Elapsed.TotalSeconds < seconds && !Quit) Frame();
	}

	// carries out one typed command; returns what it shows
	public string Run(string line)
	{
		string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		string arg = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
		case "wait":
			if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return "wait: seconds?";
			Wait(seconds);
			return "";
		case "click":
			return Click(string.Join(" ", words.Skip(1)));
		case "type":
			UIInput input = GameObject.Find(arg)?.GetComponent<UIInput>();	// the active object ("a/b" narrows it)
			if (input == null) return "no input " + arg;
			input.value = words.Length > 2 ? words[2] : "";
			return "";
		case "key":
			if (arg != "escape") return "unknown key " + arg;
			Engine.PressKey(KeyCode.Escape);
			Frame();
			return "";
		case "hold":
			UIEventTrigger held = GameObject.Find(arg)?.GetComponent<UIEventTrigger>();	// a UI button pressed S seconds, then lifted
			if (held == null || words.Length < 3 || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float hold)) return "hold: NAME S?";
			EventDelegate.Execute(held.onPress);
			Wait(hold);
			EventDelegate.Execute(held.onRelease);
			return "";
		case "drag":
			string[] drag = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
			if (drag.Length < 3 || !float.TryParse(drag[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
				|| !float.TryParse(drag[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy)) return "drag: DX DY [NAME]?";
			return Drag(dx, dy, drag.Length > 3 ? drag[3] : null);
		case "pinch":
			if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) || f <= 0) return "pinch: factor?";
			Pinch(f);
			return "";
		case "show":
			return Show();
		case "quit":
			m_Quit = true;
			return "";
		}
		return "unknown command " + words[0];
	}

	static bool UnderUIRoot(GameObject go)
	{
		for (Transform t = go.transform; t != null; t = t.parent) if (t.name == "UI Root") return true;
		return false;
	}

	// a UI object with a collider or button gets NGUI's click; anything else a mouse press and release at its screen position
	public string Click(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) return "no object " + name;
		bool ui = UnderUIRoot(go);
		if (ui && (go.GetComponent<Collider>() != null || go.GetComponent<UIButton>() != null))
		{
			UICamera.hoveredObject = go;
			try { UICamera.Click(go); } catch (Exception e) { UnityEngine.Debug.LogException(e); }	// logged, and the game goes on, as in Unity
			Frame();
			UICamera.hoveredObject = null;
			return "";
		}
		StillCamera();
		NothingInFront(go);
		Engine.SetMouse(ScreenPosition(go), true);
		Frame();
		NothingInFront(go);	// held while a walker passes in front, as the release is aimed too
		Engine.SetMouse(ScreenPosition(go), false);	// the camera may have moved
		Frame();
		return "";
	}

	// a player taps what stands still: the map's camera first ends its move (at most 3 s)
	void StillCamera()
	{
		Camera cam = Camera.main;
		for (int i = 0; cam != null && i < 90; i++)
		{
			Vector3 at = cam.transform.position;
			float size = cam.orthographicSize;
			Frame();
			if (cam.transform.position == at && cam.orthographicSize == size) return;
		}
	}

	// nor taps what walks past in front of go (a dinosaur, a worker): it waits until go is the first thing under it (at most 3 s)
	void NothingInFront(GameObject go)
	{
		for (int i = 0; Camera.main != null && i < 90; i++)
		{
			if (!Physics.Raycast(Camera.main.ScreenPointToRay(ScreenPosition(go)), out RaycastHit hit, 1000f)) return;
			for (Transform t = hit.collider.transform; t != null; t = t.parent) if (t == go.transform) return;
			Frame();
		}
	}

	// where go (its collider, if it has one) stands on the screen, through the UI camera or the world's
	static Vector3 ScreenPosition(GameObject go)
	{
		Collider target = go.GetComponentInChildren<Collider>();
		Transform at = target != null ? target.transform : go.transform;
		Camera cam = UnderUIRoot(go) ? GameObject.Find("UI Root").transform.Find("Camera").GetComponent<Camera>() : Camera.main ?? GameObject.Find("Bg Camera")?.GetComponent<Camera>();
		return cam.WorldToScreenPoint(at.position);
	}

	const int MOVE_FRAMES = 6;
	static readonly Vector2 SCREEN_CENTRE = new Vector2(640, 360);

	// one touch, also seen as the mouse, pressed at the screen's centre or on the object name, moved dx, dy pixels over a
	// few frames, then lifted; over a UI object NGUI sees the pointer on it
	public string Drag(float dx, float dy, string name = null)
	{
		Vector2 from = SCREEN_CENTRE;
		if (name != null)
		{
			GameObject go = GameObject.Find(name);
			if (go == null) return "no object " + name;
			from = ScreenPosition(go);
			if (UnderUIRoot(go)) UICamera.hoveredObject = go;
		}
		for (int i = 0; i <= MOVE_FRAMES; i++)
		{
			Engine.SetTouches(from + new Vector2(dx, dy) * ((float)i / MOVE_FRAMES));
			Frame();
		}
		Engine.SetTouches();
		Frame();
		UICamera.hoveredObject = null;
		return "";
	}

	// two touches about the screen's centre, 400 pixels apart, moved to 400·f apart over a few frames, then lifted
	public void Pinch(float f)
	{
		for (int i = 0; i <= MOVE_FRAMES; i++)
		{
			Vector2 half = new Vector2(200 * (1 + (f - 1) * i / MOVE_FRAMES), 0);
			Engine.SetTouches(SCREEN_CENTRE - half, SCREEN_CENTRE + half);
			Frame();
		}
		Engine.SetTouches();
		Frame();
	}

	// the open popups, each active label's name and text, each active button's name, where the map's camera looks and its zoom
	public static string Show()
	{
		var text = new StringBuilder();
		if (Extern.m_PopupList != null)
			text.AppendLine("popups: " + string.Join(", ", Extern.m_PopupList.Where(p => p != null).Select(p => p.name)));
		var buttons = new List<string>();
		foreach (GameObject root in Engine.Roots)
		{
			if (!root.activeInHierarchy) continue;
			foreach (UILabel label in root.GetComponentsInChildren<UILabel>()) text.AppendLine("label " + label.name + ": " + label.text);
			buttons.AddRange(root.GetComponentsInChildren<UIButton>().Select(b => b.name));
		}
		text.AppendLine("buttons: " + string.Join(", ", buttons));
		Camera map = GameObject.Find("Main Camera")?.GetComponent<Camera>();
		if (map != null) text.AppendLine(string.Format(CultureInfo.InvariantCulture, "map camera: ({0:0}, {1:0}) zoom {2:0}", map.transform.position.x, map.transform.position.y, map.orthographicSize));
		return text.ToString();
	}
}
