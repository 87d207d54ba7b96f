// Stands in for the game's Unity scenes (not in the tree): for each scene name, the objects its scripts look up,
// written in the prefab files' text form, with the scene's own script, and nothing more.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
	static readonly Dictionary<string, string> s_Scenes = new Dictionary<string, string>
	{
		["Logo"] = @"
LogoManager: LogoManager",

		["Title"] = @"
TitleManager: TitleManager
UI Root
  Camera: Camera UICamera
  Title: UISprite
  Version: UILabel
  Info: UILabel
  Login: UIButton UISprite BoxCollider
  Achievement: UIButton UISprite BoxCollider
  Controller: UIButton UISprite BoxCollider",

		["WorldMap"] = @"
WorldManager: WorldManager
Main Camera: Camera
Bg Camera: Camera
UI Root
  Camera: Camera UICamera
  MainUI_Panel: UIPanel
    UserInfo: UIButton BoxCollider
    Treasure: UIButton BoxCollider
    DiaPlus: UIButton BoxCollider
    GoldPlus: UIButton BoxCollider
    DailyQuest: UIButton BoxCollider
      QuestMark: UISprite
    PostBtn: UIButton BoxCollider
      NewPost: UISprite
    Setup: UIButton BoxCollider
    ChiefMission: UIButton UISprite BoxCollider
    HuntSpeedUp: UIButton BoxCollider
    GetDiaBtn: UIButton BoxCollider
    GanJinManManBtn: UIButton BoxCollider
    XpIcon: UISprite
    GoldIcon: UISprite
    DiaIcon: UISprite
    Label_SpeedUp: UILabel
  Top_Interface
    LvCnt: UILabel
    ExpBar: UIProgressBar
      ExpCnt: UILabel
    GoldCnt: UILabel
    DiaCnt: UILabel
    Name: UILabel
  MainQuestScroll: UIPanel UIScrollView
    Grid: UIGrid",
	};

	// Engine.SceneLoader: builds scene `name`
	public static void Build(string name)
	{
		var chain = new List<GameObject>();
		foreach (string line in s_Scenes[name].Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int depth = (line.Length - line.TrimStart(' ').Length) / 2, colon = line.IndexOf(':');
			var go = new GameObject((colon < 0 ? line : line.Substring(0, colon)).Trim());
			chain.RemoveRange(depth, chain.Count - depth);
			if (depth > 0) go.transform.parent = chain[depth - 1].transform;
			chain.Add(go);
			if (colon >= 0)
				foreach (string type in line.Substring(colon + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries)) go.AddComponent(type);
		}

		// NGUI's root: pixel units, scaled so that its orthographic camera (size 1) spans the screen's height
		GameObject uiRoot = GameObject.Find("UI Root");
		if (uiRoot != null)
		{
			uiRoot.transform.localScale = Vector3.one * (2f / Screen.height);
			uiRoot.transform.Find("Camera").GetComponent<Camera>().orthographicSize = 1f;
			foreach (Transform t in uiRoot.GetComponentsInChildren<Transform>()) t.gameObject.layer = LayerMask.NameToLayer("UI");
		}
		GameObject main = GameObject.Find("Main Camera");
		if (main != null) main.tag = "MainCamera";
	}
}
