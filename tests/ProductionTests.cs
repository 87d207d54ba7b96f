// Production, tools, harvest, hunting, research and workers.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives production, tool-making, harvests, hunting, research and hiring through taps on a saved
/// village, then checks both the saved account and the live game objects. Every test builds its
/// account through Village, which applies the shared defaults before the test's own edit and then
/// waits out the level tutorial. Worker and Build write records straight into the account JSON, and
/// At supplies finish times relative to now, so a job can start out running, nearly done or already
/// over. Int reads account numbers with a missing node counted as zero. Server replies and worker
/// walks land over several frames, so the tests poll with game.Until rather than assert at once.
/// </summary>
public class ProductionTests
{
	// a saved village at chief level 5 with the starting buildings and worker 1 idle; `edit` adds what the test needs. Jobs take
	// 4 s (dragon_times 50), tools 3 s (tool_times 20).
	static Game Village(Action<JsonObject> edit)
	{
		// edit runs after the defaults, so a test can override them: ProduceAtFarm and Hunt set
		// dragon_times back to 0.
		Game game = Game.Village(a =>
		{
			a["chief"]["lv"] = 5;
			a["chief"]["exp"] = 100;
			a["dragon_times"] = 50;
			a["tool_times"] = 20;
			// An empty quest object lets a test add a quest by key, as CollectHarvest does with
			// a["quest"]["4"], without indexing a null node.
			a["quest"] = new JsonObject();
			edit(a);
		});
		game.Run("wait 3");	// level 5's tutorial (the harbor) has typed its page
		return game;
	}

	/// <summary>
	/// The offset may be negative: At(-10) gives a finish ten seconds in the past, so that job is
	/// over when the village loads.
	/// </summary>
	static string At(int seconds) { return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss"); }
	/// <summary>
	/// Writing by id replaces any earlier record for the same building, so one id never yields two
	/// buildings.
	/// </summary>
	static void Build(JsonObject a, int id) { a["building"][id.ToString()] = new JsonObject { ["building_id"] = id, ["level"] = 1, ["finish"] = "" }; }
	/// <summary>
	/// The finish time sets the job's stage at load: At(60) or At(90) leaves it running, while
	/// At(-10) leaves a harvest waiting, as the tests using it check.
	/// </summary>
	static JsonNode Worker(int id, int building, int product, int tool, string finish)
	{
		return new JsonObject { ["worker_id"] = id, ["hp"] = 100, ["building"] = building, ["product"] = product, ["tool"] = tool, ["finish_time"] = finish };
	}

	/// <summary>
	/// A null node reads as 0, so a resource or tool the account never held compares as zero
	/// instead of throwing; parsing ToString also accepts a number stored as a string.
	/// </summary>
	static int Int(JsonNode n) { return n == null ? 0 : int.Parse(n.ToString()); }
	static bool Open(string bg) { return GameObject.Find(bg) != null; }
	/// <summary>
	/// Looked up anew on each read, so the tests always see the worker object now held under id 1.
	/// </summary>
	static Worker Worker1 { get { return Extern.m_WorkerDic[1]; } }

	[Fact]
	public void ProduceAtFarm()	// the grain's research at its top level (the crop's time a fifth of a stage each second)
	{
		using var game = Village(a =>
		{
			Build(a, 120);
			a["tool"] = new JsonObject { ["3004"] = 1 };
			a["dragon_times"] = 0;	// 22 s
			a["institute"] = JsonNode.Parse("{\"production401\":{\"product\":401,\"level\":3,\"finish_time\":\"\"}}");
		});
		game.Run("click Building_120");
		Assert.Equal("Farm 1", Game.Label("ProductBoxBg/LabelTitle"));
		game.Run("click cell_0/btn_401");
		game.Until(() => Int(game.Account("player1")["worker"]["1"]["building"]) == 120);
		Assert.Equal(401, Int(game.Account("player1")["worker"]["1"]["product"]));
		// The one tool 3004 placed in the account is spent when the job starts.
		Assert.Equal(0, Int(game.Account("player1")["tool"]["3004"]));
		game.Until(() => GameObject.Find("Crop_401(Clone)") != null, 30);	// the worker walked there and farms
		Assert.Equal(WorkerState.EMPLOY, Worker1.m_State);
		game.Until(() => Worker1.m_CurMotion == WorkerMotion.FARM_1, 25);	// it ripens in stages
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ProduceShortOfTools()	// without the pickaxe: NotEnoughBox, then the gems pay for it
	{
		using var game = Village(a => Build(a, 108));
		game.Run("click Building_108", "click cell_0/btn_101");
		game.Until(() => Open("NotEnoughBoxBg"));
		// The job is held back, so the worker is still at building 131, where the starting account
		// puts it.
		Assert.Equal(131, Int(game.Account("player1")["worker"]["1"]["building"]));
		// The gem label reads like "x20"; dropping the first character leaves the price, which
		// should come off the starting 100 gems.
		int dia = int.Parse(Game.Label("labelDia").Substring(1));
		game.Run("click BuyBtn");
		game.Until(() => Int(game.Account("player1")["worker"]["1"]["building"]) == 108);
		Assert.Equal(100 - dia, Int(game.Account("player1")["chief"]["dia"]));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MakeTools()
	{
		using var game = Village(a => { Build(a, 112); a["resource"] = new JsonObject { ["1002"] = 1 }; a["tool_times"] = 0; });	// 30 s
		game.Run("click Building_112", "click cell_0/btn_3001");
		// Polling on the tool id shows the order reached the account before the other fields are
		// checked.
		game.Until(() => Int(game.Account("player1")["worker"]["1"]["tool"]) == 3001);
		JsonObject account = game.Account("player1");
		Assert.Equal(112, Int(account["worker"]["1"]["building"]));
		Assert.Equal(0, Int(account["resource"]["1002"]));
		// One order raises tool_times from the 0 set above to 1.
		Assert.Equal(1, Int(account["tool_times"]));
		game.Until(() => Worker1.m_CurMotion == WorkerMotion.SMITHY, 30);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FinishProductionWithGems()
	{
		// Sixty seconds remain on the job, so the only way to end it now is the gem button.
		using var game = Village(a => { Build(a, 108); a["worker"]["1"] = Worker(1, 108, 101, 0, At(60)); });
		game.Run("click Building_108");
		Assert.True(GameObject.Find("ProductBoxBg/CompleteBtn").GetComponent<UIButton>().isEnabled);
		game.Run("click ProductBoxBg/CompleteBtn");
		// Gems falling below the starting 100 show the early finish was paid.
		game.Until(() => Int(game.Account("player1")["chief"]["dia"]) < 100);
		game.Until(() => !Open("ProductBoxBg"));
		game.Until(() => Worker1.m_CurMotion == WorkerMotion.HARVEST_WAIT, 30);	// the harvest is ready at once
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void OpenAnotherSlot()
	{
		using var game = Village(a => Build(a, 108));
		game.Run("click Building_108");
		Assert.Equal("x20", Game.Label("slot_1/OpenCost/Cost"));
		game.Run("click slot_1");
		Assert.Equal(Extern.GetMsg("UPGRADE_SLOT"), Game.Label("MsgBoxBg/Text"));
		game.Run("click YesBtn");
		game.Until(() => Int(game.Account("player1")["building"]["108"]["level"]) == 2);
		// The slot costs gold: 5000 - 20 = 4980.
		Assert.Equal(4980, Int(game.Account("player1")["chief"]["gold"]));	// the price shown
		game.Run("wait 0.5");
		Assert.Equal("x1", Game.Label("slot_2/OpenCost/Cost"));	// the next slot's price
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void RecipeInfo()
	{
		using var game = Village(a => { Build(a, 108); Build(a, 112); });
		game.Run("click Building_108", "click Icon/btn_101");
		Assert.Equal("Rock", Game.Label("ResourceInfoBoxBg/ResourceName"));
		// The product box is faded to alpha 0 while the info box covers it; closing the info box
		// brings it back to 1.
		Assert.Equal(0f, GameObject.Find("ProductBox(Clone)").GetComponent<UIPanel>().alpha);
		game.Run("click ResourceInfoBoxBg/CloseBtn", "wait 1");
		Assert.False(Open("ResourceInfoBoxBg"));
		Assert.Equal(1f, GameObject.Find("ProductBox(Clone)").GetComponent<UIPanel>().alpha);
		game.Run("click ProductBoxBg/CloseBtn", "wait 1", "click Building_112", "click Icon/btn_3001");
		Assert.Equal("Stone Axe", Game.Label("ToolInfoBoxBg/ProductName"));
		// The held count sits inside NGUI colour markup ([FF0000] ... [-]), so it is drawn in red
		// against the needed 1.
		Assert.Equal("[FF0000]0/[-]1", Game.Label("ToolInfoBoxBg/Scroll/Grid/cell_0/Cnt"));	// a rock is needed, none held
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CollectHarvest()	// the harvest waiting at login counts toward its quest once, as it is collected
	{
		using var game = Village(a =>
		{
			Build(a, 108);
			// The job ended ten seconds before load, so the harvest is already waiting.
			a["worker"]["1"] = Worker(1, 108, 101, 0, At(-10));
			a["quest"]["4"] = new JsonObject { ["quest_id"] = 4, ["state"] = 1, ["count"] = 0 };	// mine the rock once
			// Quests 1 to 3 are marked done, leaving quest 4 active.
			a["quest_done"] = new JsonArray(1, 2, 3);
		});
		Assert.Equal(WorkerMotion.HARVEST_WAIT, Worker1.m_CurMotion);
		game.Run("wait 2");
		// Two seconds after load the count is still 0, so merely having the harvest waiting does
		// not count toward the quest.
		Assert.Equal(0, Int(game.Account("player1")["quest"]["4"]["count"]));
		game.Run("click Worker_1");
		game.Until(() => Int(game.Account("player1")["resource"]["1002"]) == 2);
		// Collecting gives 2 rocks and 5 exp (100 to 105).
		Assert.Equal(105, Int(game.Account("player1")["chief"]["exp"]));
		game.Until(() => Int(game.Account("player1")["quest"]["4"]["count"]) == 1);
		game.Until(() => GameObject.Find("ResourceInven(Clone)") != null);	// the harvest flies to the warehouse gauge
		Assert.Equal(WorkerState.IDLE, Worker1.m_State);
		// Once its harvest is collected, the worker returns to the bonfire, idle.
		Assert.Equal(BuildingNames.BONEFIRE, Worker1.m_Building);
		game.Until(() => GameObject.Find("ResourceInven(Clone)") == null);
		Assert.Equal(105, WorldManager.GetPtr().m_Chief.m_Exp.INT);
		Assert.Equal(1, Int(game.Account("player1")["quest"]["4"]["count"]));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Hunt()	// then another dinosaur with no idle worker left
	{
		using var game = Village(a => { Build(a, 107); a["dragon_times"] = 0; });	// a beginner's hunt takes 22 s
		// prey is the first field dinosaur whose CheckRequireTool passes, and other is the last
		// one that is not prey; First and Last throw if no dinosaur qualifies.
		Dinosaur prey = DinosaurManager.GetPtr().m_FieldDino.First(d => d.CheckRequireTool()), other = DinosaurManager.GetPtr().m_FieldDino.Last(d => d != prey);
		// Renaming the scene objects gives the click commands fixed names to find.
		prey.m_Obj.name = "Prey";
		other.m_Obj.name = "Other";
		game.Run("click Prey");
		Assert.Equal(string.Format(Extern.GetMsg("ASK_HUNTING"), prey.m_szName), Game.Label("AskHuntingBoxBg/labelExplain"));
		game.Run("click AskHuntingBoxBg/InfoBtn");
		Assert.Equal(prey.m_szName, Game.Label("DinoInfoBoxBg/DinoName"));
		Assert.Equal(0f, GameObject.Find("AskHuntingBox(Clone)").GetComponent<UIPanel>().alpha);
		game.Run("click DinoInfoBoxBg/CloseBtn", "wait 1");
		Assert.False(Open("DinoInfoBoxBg"));
		Assert.Equal(1f, GameObject.Find("AskHuntingBox(Clone)").GetComponent<UIPanel>().alpha);	// shown again
		game.Run("click AcceptBtn");
		game.Until(() => Int(game.Account("player1")["worker"]["1"]["building"]) == 107);
		Assert.Equal(prey.m_ID, Int(game.Account("player1")["worker"]["1"]["product"]));
		// The dinosaur turns to FIGHT only once the worker has walked to it.
		game.Until(() => prey.m_CurMotion == DINO_MOTION.FIGHT, 30);
		Assert.Equal(WorkerMotion.HUNTING, Worker1.m_CurMotion);

		// Worker 1 is now busy hunting, so accepting a second hunt finds no idle worker.
		game.Run("click Other", "click AcceptBtn");
		Assert.Equal(Extern.GetMsg("LACK_WORKER"), Game.Label("MsgBoxBg/Text"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FinishHuntWithGems()	// the dead dinosaur leaves the field
	{
		// Worker 1 starts out hunting dinosaur 305 with 90 s left.
		using var game = Village(a => { Build(a, 107); a["worker"]["1"] = Worker(1, 107, 305, 0, At(90)); });
		// Single throws unless exactly one field dinosaur has a worker attached.
		Dinosaur prey = DinosaurManager.GetPtr().m_FieldDino.Single(d => d.m_Worker != null);
		game.Until(() => prey.m_CurMotion == DINO_MOTION.FIGHT, 30);
		prey.m_Obj.name = "Prey";
		game.Run("click Prey");
		Assert.Equal(string.Format(Extern.GetMsg("HUNTING"), prey.m_szName), Game.Label("CompleteBoxBg/labelExplain"));
		game.Run("click CompleteBtn");
		game.Until(() => Int(game.Account("player1")["chief"]["dia"]) < 100);
		game.Until(() => Worker1.m_CurMotion == WorkerMotion.HARVEST_WAIT, 30);
		game.Until(() => prey == null, 10);
		// After the kill the field still holds five dinosaurs, none of them null.
		Assert.Equal(5, DinosaurManager.GetPtr().m_FieldDino.Count);
		Assert.All(DinosaurManager.GetPtr().m_FieldDino, d => Assert.True(d != null));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ResearchShortOfGold()	// with 5 gold of 10: NotEnoughBox, then the gems pay for it
	{
		using var game = Village(a => { Build(a, 116); a["chief"]["gold"] = 5; });
		game.Run("click Building_116", "click TabBtn_1", "click btn_101");
		Assert.Equal("Rock", Game.Label("InstituteInfoBoxBg/InstituteName"));
		game.Run("click InstituteBtn");
		game.Until(() => Open("NotEnoughBoxBg"));
		game.Run("click BuyBtn");
		// The null-conditional chain keeps polling until the research record exists and has a
		// finish time written.
		game.Until(() => game.Account("player1")["institute"]?["production101"]?["finish_time"]?.ToString().Length > 0);
		Assert.True(Int(game.Account("player1")["chief"]["dia"]) < 100);
		game.Until(() => WorldManager.GetPtr().m_InstituteDic[101].m_Lv == 2);	// and it runs its 3 s
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FinishResearchWithGems()
	{
		using var game = Village(a =>
		{
			Build(a, 116);
			// The research has 60 s left, so CompleteBtn pays gems to end it early.
			a["institute"] = JsonNode.Parse("{\"production101\":{\"product\":101,\"level\":1,\"finish_time\":\"" + At(60) + "\"}}");
		});
		game.Run("click Building_116", "click TabBtn_1", "click btn_101");
		Assert.Equal(string.Format(Extern.GetMsg("INSTITUTE"), "Rock"), Game.Label("CompleteBoxBg/labelExplain"));	// the resource recipe
		game.Run("click CompleteBtn");
		game.Until(() => Int(game.Account("player1")["institute"]["production101"]["level"]) == 2);
		game.Until(() => WorldManager.GetPtr().m_InstituteDic[101].m_Lv == 2);
		Assert.Equal(Int(game.Account("player1")["chief"]["dia"]).ToString(), Game.Label("DiaCnt"));	// the gems leave the HUD too
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ResearchEndsAfterHire()	// with a worker hired in this session
	{
		using var game = Village(a =>
		{
			Build(a, 116);
			a["institute"] = JsonNode.Parse("{\"production101\":{\"product\":101,\"level\":1,\"finish_time\":\"" + At(25) + "\"}}");
		});
		// The make time is read before the hire, to compare against the value after it.
		Assert.Equal(3, WorldManager.GetPtr().GetMakeTime(101, ITEM_TYPE.RESOURCE, 3));
		// Building_128 is the worker hut, and btn_2 offers worker 2.
		game.Run("click Building_128", "click CellBg/btn_2", "click BuyBtn");
		game.Until(() => Extern.m_WorkerList.Count == 2);
		// The research ends 25 s after load, inside the 40 s wait.
		game.Until(() => WorldManager.GetPtr().m_InstituteDic[101].m_Lv == 2, 40);
		game.Run("wait 1");	// the WORKER reply updates both workers
		Assert.Equal(2, WorldManager.GetPtr().GetMakeTime(101, ITEM_TYPE.RESOURCE, 3));	// shorter now
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Hire()
	{
		using var game = Village(a => { });
		game.Run("click Building_128", "click CellBg/btn_2");
		Assert.Equal("Mala", Game.Label("BuyWorkerBoxBg/WorkerName"));
		// The label is shown with gems, but the hire is paid in gold: 5000 - 50 = 4950.
		Assert.Equal("x50", Game.Label("labelDia"));
		game.Run("click BuyBtn");
		game.Until(() => game.Account("player1")["worker"]["2"] != null);
		Assert.Equal(4950, Int(game.Account("player1")["chief"]["gold"]));
		game.Until(() => Extern.m_WorkerList.Count == 2, 30);	// out of the hut's door
		// The list and the dictionary must share one worker object, not two copies.
		Assert.Same(Extern.m_WorkerList[1], Extern.m_WorkerDic[2]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void HireShortOfGold()	// with 10 gold of 50
	{
		using var game = Village(a => a["chief"]["gold"] = 10);
		game.Run("click Building_128", "click CellBg/btn_2", "click BuyBtn");
		game.Until(() => Open("MsgBoxBg"));
		// A refused hire changes nothing: no worker 2, gold still 10 and one worker in the list.
		Assert.Null(game.Account("player1")["worker"]["2"]);
		Assert.Equal(10, Int(game.Account("player1")["chief"]["gold"]));
		Assert.Single(Extern.m_WorkerList);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void WorkerProfile()
	{
		using var game = Village(a => { Build(a, 108); a["worker"]["1"] = Worker(1, 108, 101, 0, At(60)); });
		game.Run("click Building_128", "click cell_0/btn_1");
		Assert.Equal("Ugo", Game.Label("WorkerInfoBoxBg/WorkerName"));
		Assert.Equal("Ugo works hard.", Game.Label("WorkerInfoBoxBg/labelExplain"));
		// The state sprite for the worker's current place stays white while the others are tinted.
		Assert.Equal(Color.white, GameObject.Find("State_2").GetComponent<UISprite>().color);	// at the mine
		Assert.NotEqual(Color.white, GameObject.Find("State_0").GetComponent<UISprite>().color);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Chat()	// an idle worker and a guest waiting for the ship
	{
		using var game = Village(a =>
		{
			Build(a, 122);
			Build(a, 123);
			a["mart"] = JsonNode.Parse("{\"ship\":\"2099-01-01 00:00:00\",\"gold\":0,\"exp\":0,\"guest\":{\"g1\":{\"guest_id\":\"g1\",\"step\":2," +
				"\"guest_type\":0,\"wish\":{\"resource\":[],\"tool\":[],\"treasure\":[]},\"finish\":\"\"}}}");
		});
		game.Run("click Guest_g1");
		string said = Game.Label("Guest_g1/TalkBalloon(Clone)/Talk");
		// Message tables use the keys "0" through Count - 1, so this range covers every English
		// ship-wait line.
		Assert.Contains(said, Enumerable.Range(0, Extern.m_ShipWaitMsg.Count).Select(i => Extern.m_ShipWaitMsg[i.ToString()]["en"].Value));
		// The tap is repeated at each poll until the worker's balloon appears.
		game.Until(() => { game.Run("click Worker_1"); return GameObject.Find("Worker_1/TalkBalloon(Clone)") != null; });
		Assert.Contains(Game.Label("Worker_1/TalkBalloon(Clone)/Talk"), Enumerable.Range(0, Extern.m_TalkMsg.Count).Select(i => Extern.m_TalkMsg[i.ToString()]["en"].Value));
		Assert.Empty(Engine.Exceptions);
	}
}
