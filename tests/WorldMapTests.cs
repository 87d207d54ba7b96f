// The village map, its HUD and its events.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class WorldMapTests
{
	static Camera MapCamera { get { return GameObject.Find("Main Camera").GetComponent<Camera>(); } }

	// until the camera stops, so that a tap hits what it aims at
	static void StillCamera(Game game)
	{
		Vector3 was = Vector3.zero;
		// Two equal readings one poll apart count as still; the lambda stores the position on
		// every call.
		game.Until(() => { bool still = MapCamera.transform.position == was; was = MapCamera.transform.position; return still; });
	}

	[Fact]
	public void ScrollAndZoom()
	{
		using var game = Game.Village(a => a["chief"]["lv"] = 13, false);	// no level tutorial at 13; the opening zoom still runs
		Assert.True(MapCamera.orthographicSize > 400);
		game.Run("pinch 1.2");	// a pinch during it: the zoom still ends at 350, and stays
		game.Until(() => MapCamera.orthographicSize <= 350, 10);
		game.Run("wait 0.5");
		Assert.InRange(MapCamera.orthographicSize, 348, 350);
		Vector3 start = MapCamera.transform.position;
		game.Run("drag -200 -100", "wait 0.5");
		Vector3 moved = MapCamera.transform.position;
		Assert.Equal(start.x + 200, moved.x, 1);	// the map follows the finger: the camera goes the other way
		Assert.Equal(start.y + 100, moved.y, 1);

		game.Run("pinch 3", "wait 0.5");
		// Pinch 3 would go past 180, so the size stops there.
		Assert.Equal(180, MapCamera.orthographicSize);	// zoomed in as far as MIN_ZOOM

		game.Run("click Building_131", "wait 2");	// a tap centres the camera on what it hits
		Vector3 fire = GameObject.Find("Building_131").transform.position;
		// The camera lands within 15 units of the building across, and about 100 units above it.
		Assert.InRange(MapCamera.transform.position.x - fire.x, -15, 15);
		Assert.InRange(MapCamera.transform.position.y - fire.y, 85, 115);

		game.Run("pinch 0.1", "pinch 0.1", "pinch 0.1", "wait 0.5");
		Assert.Equal(540, MapCamera.orthographicSize);	// out as far as MAX_ZOOM
		game.Run("drag 3000 3000", "wait 0.5");	// far past the corner: the camera stays inside the map
		// At size 540 the view is 180 taller than 360 on each side and, at 16:9, 320 wider. The
		// limits shrink to x = -(800 - 320) = -480 and y = -(580 - 180) = -400.
		float wide = (360f - 540) * 16f / 9f;
		Assert.Equal(-(800 + wide), MapCamera.transform.position.x, 1);
		Assert.Equal(-(580 + 360f - 540), MapCamera.transform.position.y, 1);
		Assert.Empty(Engine.Exceptions);
	}

	// the orc's timer ends now (instead of in 10-14 minutes), the orc stands on the map and is tapped
	static void TapOrc(Game game)
	{
		OakManager oak = OakManager.GetPtr();
		// The pending timer is cancelled first, so only the immediate call makes an orc.
		oak.CancelInvoke("CreateOakBox");
		oak.Invoke("CreateOakBox", 0);
		game.Until(() => GameObject.Find("Oak(Clone)") != null);
		game.Run("click Oak(Clone)");
		game.Until(() => GameObject.Find("OakEffectBox(Clone)") != null && Game.Label("ItemCnt") != "");	// the chest shows its reward 2 s later
	}

	[Fact]
	public void LevelUp()
	{
		using var game = Game.Village(a => { a["chief"]["lv"] = 4; a["chief"]["exp"] = 99; });	// one exp short of level 5
		// Up to 8 taps are tried, since a tap may give a treasure instead of exp.
		for (int i = 0; i < 8 && GameObject.Find("LevelUpBoxBg") == null; i++)	// the orc gives exp or a treasure
		{
			TapOrc(game);
			// The next tap waits until the chest is gone or the level-up box is up.
			game.Until(() => GameObject.Find("OakEffectBox(Clone)") == null || GameObject.Find("LevelUpBoxBg") != null, 10);
		}
		game.Until(() => GameObject.Find("LevelUpBoxBg") != null, 5);
		Assert.Equal("5", Game.Label("labelLv"));
		// Level 5 pays 50 gold and 1 gem: 5000 + 50 = 5050 and 100 + 1 = 101 below.
		Assert.Equal("+50", Game.Label("labelGold"));
		Assert.Equal("+1", Game.Label("labelDia"));
		Assert.Equal(3, GameObject.Find("LevelUpBoxBg").GetComponentsInChildren<UITexture>().Count(t => t.name == "LevelUpBuilding(Clone)"));	// level 5 opens three buildings
		JsonObject saved = game.Account("player1");
		Assert.Equal(5, (int)saved["chief"]["lv"]);
		Assert.Equal("5", Game.Label("Top_Interface/LvCnt"));	// the HUD follows
		// Level 5 starts at 100 exp and the bar shows 50 to go; a saved 130 shows as 30/50.
		Assert.Equal((int)saved["chief"]["exp"] - 100 + "/50", Game.Label("ExpBar/ExpCnt"));
		Assert.Equal(string.Format("{0:#,0}", (int)saved["chief"]["gold"]), Game.Label("Top_Interface/GoldCnt"));
		Assert.Equal(5050, (int)saved["chief"]["gold"]);
		Assert.Equal(101, (int)saved["chief"]["dia"]);

		game.Run("click OkBtn");
		game.Until(() => GameObject.Find("LevelUpBoxBg") == null);
		game.Until(() => GameObject.Find("TutorialBox(Clone)") != null, 5);	// CheckLevelTutorial: level 5's tutorial
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void VillagePlan()
	{
		using var game = Game.Village(a => a["chief"]["lv"] = 13);
		game.Run("click UserInfo");
		Assert.NotNull(GameObject.Find("VillageLvBoxBg"));
		Assert.Equal(new[] { "cell_2", "cell_5", "cell_30" }, GameObject.Find("LvGrid").GetComponentsInChildren<Transform>()
			.Where(t => t.parent != null && t.parent.name == "LvGrid").Select(t => t.name));	// the levels that open something, the top one too
		Assert.Equal("30", Game.Label("cell_30/LvCnt"));
		Assert.Equal(3, GameObject.Find("cell_5").GetComponentsInChildren<UILabel>().Count(l => l.name == "Name"));
		game.Run("click CloseBtn", "wait 0.5");
		Assert.Null(GameObject.Find("VillageLvBoxBg"));
		Assert.Empty(Extern.m_PopupList);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TicketRefill()
	{
		DateTime due = DateTime.Now.AddSeconds(-700);	// two tickets are due (one each 600 s), the next in 500 s
		using var game = Game.Village(a => { a["chief"]["ticket"] = 5; a["chief"]["ticket_update"] = due.ToString("yyyy-MM-dd HH:mm:ss"); });
		Chief chief = WorldManager.GetPtr().m_Chief;
		game.Until(() => chief.m_Ticket.INT == 7);
		JsonObject saved = game.Account("player1");
		Assert.Equal(7, (int)saved["chief"]["ticket"]);
		// The saved time and the chief's time agree to the second.
		Assert.Equal((string)saved["chief"]["ticket_update"], chief.m_TicketUpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
		// The update time is the next due one: 700 s ago plus 1200 s is 500 s from now.
		Assert.InRange((chief.m_TicketUpdateTime - DateTime.Now).TotalSeconds, 400, 600);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void OrcChest()
	{
		using var game = Game.Village(a =>	// the top level, where an orc's exp does not level up; its tutorial's farm-tool shop built
		{
			a["chief"]["lv"] = 30;
			a["chief"]["exp"] = 4350;
			a["building"]["132"] = JsonNode.Parse("{\"building_id\":132,\"level\":1,\"finish\":\"\"}");
		});
		TapOrc(game);
		Assert.Null(GameObject.Find("Oak(Clone)"));
		JsonObject saved = game.Account("player1");
		Chief chief = WorldManager.GetPtr().m_Chief;
		// The orc gives either treasure 2001 or exp, so each outcome has its own checks.
		if (saved["treasure"]["2001"] != null)
		{
			Assert.Equal("x1", Game.Label("ItemCnt"));
			Assert.Equal(1, chief.m_InvenTreasure[(TreasureItems)2001].INT);
		}
		else
		{
			Assert.Equal("x300", Game.Label("ItemCnt"));	// 10 exp a level
			// 4350 + 300 = 4650. The bar counts from the level-30 start of 4350, so it shows 300.
			Assert.Equal(4650, (int)saved["chief"]["exp"]);
			Assert.Equal("300/999999", Game.Label("ExpBar/ExpCnt"));
		}
		Assert.True(OakManager.GetPtr().IsInvoking("CreateOakBox"));	// armed again
		Assert.Empty(Engine.Exceptions);
	}

	// the day's buff icon stands over its building (Position), and that building's box shows the day's badge
	static void Badge(Game game, int buff, int building, string box)
	{
		Vector3 at = GameObject.Find("Building_" + building).transform.position;
		// The icon shares the building's x and stands 100 above it.
		Assert.Equal(at.x, GameObject.Find("Buff_" + buff).transform.position.x);
		Assert.Equal(at.y + 100, GameObject.Find("Buff_" + buff).transform.position.y);
		game.Run("click Building_" + building);
		game.Until(() => GameObject.Find(box + "/BuffState(Clone)") != null, 5);
		Assert.Equal(Extern.m_Parse.GetBuffEvent(buff).ToolTip, Game.Label("BuffState(Clone)/ToolTip"));
	}

	[Fact]
	public void DailyBuff()	// the badge's box, and what it shows arrives (a count day, then a percent day)
	{
		string past = DateTime.Now.AddSeconds(-10).ToString("yyyy-MM-dd HH:mm:ss");
		using var game = Game.Village(a =>	// the hunting day: a stone axe made at the smithy while away
		{
			a["chief"]["lv"] = 13;
			a["buff"]["buff_id"] = 2;
			a["building"]["112"] = JsonNode.Parse("{\"building_id\":112,\"level\":1,\"finish\":\"\"}");
			a["worker"]["1"] = JsonNode.Parse("{\"worker_id\":1,\"hp\":100,\"building\":112,\"product\":0,\"tool\":3001,\"finish_time\":\"" + past + "\"}");
		});
		game.Run("click Buff_2");
		Assert.Equal(Extern.m_Parse.GetBuffEvent(2).Text, Game.Label("BuffExplainBox(Clone)/Comment"));
		Assert.Equal("daily_2", GameObject.Find("BuffExplainBox(Clone)/BuffIcon").GetComponent<UISprite>().spriteName);
		game.Until(() => GameObject.Find("BuffExplainBox(Clone)") == null, 5);	// it goes after 1.5 s
		Badge(game, 2, 112, "ProductBoxBg");
		Assert.Equal("[00FFFF]x3[-]", Game.Label("cell_0/ProductCnt"));	// 1 + 2
		game.Run("click ProductBoxBg/CloseBtn", "wait 1", "click Worker_1");
		// Tapping the worker collects the axes made while away, 3 of them in the saved tool count.
		game.Until(() => (int?)game.Account("player1")["tool"]["3001"] == 3);

		game.Restart("player1", a =>	// the gold day: a guest at the counter pays 8 gold, 20 % more
		{
			a["buff"]["buff_id"] = 6;
			foreach (int id in new[] { 121, 122, 123 }) a["building"][id.ToString()] = JsonNode.Parse("{\"building_id\":" + id + ",\"level\":1,\"finish\":\"\"}");
			a["mart"] = JsonNode.Parse("{\"ship\":\"" + DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss") + "\",\"gold\":0,\"exp\":0,\"guest\":{\"g3\":{\"guest_id\":\"g3\","
				+ "\"step\":1,\"guest_type\":0,\"wish\":{\"resource\":[{\"item\":1004,\"count\":1}],\"tool\":[],\"treasure\":[]},\"finish\":\"" + DateTime.Now.AddSeconds(25).ToString("yyyy-MM-dd HH:mm:ss") + "\"}}}");
		});
		game.LogIn();
		Badge(game, 6, 122, "CounterBoxBg");
		// 8 gold plus 20 % is 9.6, shown as 10.
		Assert.Equal("[00FFFF]x10[-]", Game.Label("cell_0/GoldCnt"));
		game.Run("click CounterBoxBg/CloseBtn");
		// The guest finishes 25 s after the start, so 30 s is enough.
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null, 30);	// the guest has paid
		game.Run("click Building_122");
		// Collecting from the counter adds the 10 gold to 5000.
		game.Until(() => (int)game.Account("player1")["chief"]["gold"] == 5010);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void WantedDinosaur()
	{
		// special_dino names 501 as the wanted dinosaur.
		using var game = Game.Village(a => { a["chief"]["lv"] = 13; a["special_dino"] = new JsonArray(501); });
		game.Until(() => GameObject.Find("WantedBoxBg") != null, 5);
		Assert.Equal(Extern.GetMsg("WANTED_MSG"), Game.Label("WantedBoxBg/Text"));
		Assert.NotNull(GameObject.Find("WantedBone/Dinosaur_501(Clone)"));
		Assert.Contains(DinosaurManager.GetPtr().m_FieldDino, d => d.m_ID == 501);	// the wanted one walks the field
		game.Run("click OkBtn", "wait 3");
		Assert.Null(GameObject.Find("WantedBoxBg"));
		Vector3 hut = GameObject.Find("Building_104").transform.position;	// HUNTERS_HUT, beyond the left edge that the camera may reach
		// At size 350 the view is 10 short of 360 vertically, which is 17.8 across at 16:9. The
		// left limit is -(800 + 17.8) = -817.8, and the camera stops there.
		Assert.Equal(-(800 + (360 - 350) * 16f / 9f), MapCamera.transform.position.x, 1);
		// Vertically the camera aims 150 below the hut, within 15.
		Assert.InRange(MapCamera.transform.position.y - (hut.y - 150), -15, 15);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GanJinManMan()
	{
		using var game = Game.Village(a => { a["chief"]["lv"] = 13; a["dragon_times"] = 49; a["tool_times"] = 20; });
		game.Run("click GanJinManManBtn");
		Assert.NotNull(GameObject.Find("GanJinManManBg"));
		game.Run("click GanJinManManBg/CancelBtn");
		Assert.Null(GameObject.Find("GanJinManManBox(Clone)"));

		game.Restart("player1", a => a["dragon_times"] = 50);	// enough use of both: the panel has nothing more to say
		game.LogIn();
		// At 50 dragon uses the button is gone, while UserInfo stays.
		Assert.Null(GameObject.Find("GanJinManManBtn"));
		Assert.NotNull(GameObject.Find("UserInfo"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void LevelTutorial()
	{
		using var game = Game.Village(a => { });	// a new chief at level 1: the hunting ground's tutorial
		game.Until(() => GameObject.Find("TutorialBg") != null, 5);
		Assert.Equal("Chief Ugo", Game.Label("NpcName"));
		Assert.Equal(1, Extern.m_Config.m_TutorialStep.INT);	// saved as done once it starts
		string welcome = "Welcome, chief Rex! Our village needs food.";
		game.Until(() => Game.Label("TutorialBg/Text").Length > 0);
		// Assert.StartsWith takes the prefix first, so the text typed so far must begin the full
		// page.
		Assert.StartsWith(Game.Label("TutorialBg/Text"), welcome);	// typed letter by letter
		game.Run("click NextBtn");	// a tap while typing shows the whole page
		Assert.Equal(welcome, Game.Label("TutorialBg/Text"));
		game.Run("wait 0.5", "click NextBtn");
		game.Until(() => Game.Label("TutorialBg/Text") == "Tap the hunting ground to build it first.", 5);
		game.Run("wait 0.5", "click NextBtn");	// the focus page: the box hides, the mark stands on the hunting ground, the others are locked
		StillCamera(game);	// it went there
		// Alpha 0 hides the box while the focus page lasts; the mark stands 20 above the hunting
		// ground.
		Assert.Equal(0, GameObject.Find("TutorialBox(Clone)").GetComponent<UIPanel>().alpha);
		Vector3 ground = GameObject.Find("Building_107").transform.position;
		Assert.Equal(ground.y + 20, GameObject.Find("Map_Focus(Clone)").transform.position.y);
		var buildings = WorldManager.GetPtr().m_BuildingDic;
		// Only the hunting ground stays tappable while the focus page lasts.
		Assert.All(buildings.Values, b => Assert.Equal(b.m_ID != BuildingNames.HUNTING_GROUND, b.m_NotClick));
		game.Run("click Building_101");	// locked: nothing opens
		Assert.Empty(Extern.m_PopupList);
		StillCamera(game);	// it centred on the town hall

		game.Run("click Building_107");	// the step is done: the repair box opens, the village is free again
		Assert.Null(GameObject.Find("TutorialBox(Clone)"));
		Assert.Null(GameObject.Find("Map_Focus(Clone)"));
		Assert.NotNull(GameObject.Find("AskRepairBoxBg"));
		Assert.All(buildings.Values, b => Assert.False(b.m_NotClick));
		Assert.Empty(Engine.Exceptions);

		// With the hunting ground built, the next start resumes at step 2.
		game.Restart("player1", a => a["building"]["107"] = JsonNode.Parse("{\"building_id\":107,\"level\":1,\"finish\":\"\"}"));
		game.LogIn();	// a later start goes on from the next step
		game.Until(() => GameObject.Find("TutorialBg") != null, 5);
		game.Run("wait 0.5", "click NextBtn");
		Assert.Equal("Now send a worker to hunt a dinosaur.", Game.Label("TutorialBg/Text"));
		Assert.Equal(2, Extern.m_Config.m_TutorialStep.INT);
		Assert.Empty(Engine.Exceptions);
	}
}
