// The task board, the gold mine, the harbor, the mart hall and the cashier (notes/jobs.md J40-J48, J84 for 115 and 123).
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class MartTests : IDisposable
{
	// the task board's orders are static: each test starts and ends without them, as a new start of the program does
	public MartTests() { Extern.m_Task = null; }
	public void Dispose() { Extern.m_Task = null; }

	static string At(int seconds) { return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

	static void Build(JsonObject a, params int[] ids)
	{
		foreach (int id in ids) a["building"][id.ToString()] = JsonNode.Parse("{\"building_id\":" + id + ",\"level\":1,\"finish\":\"\"}");
	}

	static JsonNode Order(int slot, string kind, int item, int count, string cooldown = "")
	{
		var order = JsonNode.Parse("{\"slot\":" + slot + ",\"exp\":5,\"gold\":20,\"cooldown\":\"" + cooldown + "\",\"resource\":[],\"tool\":[],\"treasure\":[]}");
		if (kind != null) order[kind].AsArray().Add(JsonNode.Parse("{\"item\":" + item + ",\"count\":" + count + "}"));
		return order;
	}

	// a new chief whose village the edit sets up, at level 13 (no level tutorial), logged in with the day's reward box closed
	static Game Village(Action<JsonObject> edit)
	{
		var game = new Game();
		Title(game);
		game.Run(Game.SignUp.Skip(1).ToArray());
		game.Until(() => GameObject.Find("ProfileBoxBg") != null);
		game.Run(Game.NameChief);
		game.Until(Game.InVillage);
		game.Run("wait 2");	// the server has saved the new village
		LogIn(game, edit);
		return game;
	}

	static void LogIn(Game game, Action<JsonObject> edit)
	{
		game.Restart("player1", a => { a["chief"]["lv"] = 13; a["chief"]["exp"] = 800; edit(a); });
		Title(game);
		game.Run("click Title", "click LoginBtn");
		game.Until(Game.InVillage);
		game.Until(() => GameObject.Find("LoginRewardBoxBg") != null);
		game.Run("click LoginRewardBoxBg/CloseBtn", "wait 3");
	}

	// the title is ready for a tap (a loaded machine may take longer than the logo's 3 s)
	static void Title(Game game)
	{
		game.Until(() => Application.loadedLevelName == "Title" && Game.Label("Info") == Extern.GetMsg("PLAY_GAME"), 30);
	}

	static int Requests(string recv)
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(Request)).Count(r => ((Request)r).RecvFun?.Method.Name == recv);
	}

	static int Chief(Game game, string key) { return (int)game.Account("player1")["chief"][key]; }

	[Fact]
	public void TaskBoardDelivery()	// J40, J84 (115)
	{
		using var game = Village(a =>
		{
			Build(a, 115);
			a["board"] = new JsonObject { ["0"] = Order(0, "resource", 1002, 1), ["1"] = Order(1, "tool", 3002, 2), ["2"] = Order(2, "resource", 1003, 1), ["3"] = Order(3, null, 0, 0, At(-5)) };
			a["resource"] = JsonNode.Parse("{\"1002\":3}");
		});
		game.Run("click Building_115");
		Assert.NotNull(GameObject.Find("TaskBoardBoxBg"));
		int most = 0;	// order 3's cooldown has ended: a new order, asked for once
		game.Until(() => { most = Math.Max(most, Requests("RecvTaskBoardCoolDownPacket")); return Extern.m_Task[3].m_CoolTime.Ticks == 0; });
		Assert.Equal(1, most);
		Assert.NotEqual(0, Extern.m_Task[3].m_Res.Count + Extern.m_Task[3].m_Tool.Count);
		Assert.Equal("3/1", GameObject.Find("TaskBoardCell_0").transform.Find("res_1002/ItemCnt").GetComponent<UILabel>().text);
		game.Until(() => Game.Label("TutorialBg/Text") == "Hand in the listed items for gold and exp.");	// the first time: the board's tutorial
		game.Run("wait 0.5", "click NextBtn");
		Assert.True(WorldManager.GetPtr().m_TutorialManager == null);
		Assert.Equal("1", Extern.m_Config.m_BuildingTutorial["115"].Value);

		game.Run("click OkBtn");	// order 0 is ready: the item goes, exp and gold come, a new order takes its place
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,020");
		Assert.Equal(2, (int)game.Account("player1")["resource"]["1002"]);
		Assert.Equal(805, Chief(game, "exp"));
		Assert.NotEqual("[{\"item\":1002,\"count\":1}]", game.Account("player1")["board"]["0"]["resource"].ToJsonString());

		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TaskBoardDiscardAndShort()	// J40: a discarded order's cooldown bought off with gems; an order short of its item
	{
		using var game = Village(a =>
		{
			Build(a, 115);
			a["board"] = new JsonObject { ["0"] = Order(0, "resource", 1002, 1), ["1"] = Order(1, "tool", 3002, 2), ["2"] = Order(2, "resource", 1003, 1), ["3"] = Order(3, "resource", 1004, 1) };
		});
		game.Run("click Building_115", "wait 3", "click NextBtn", "click TaskCell_1", "click GarbageBtn");
		game.Until(() => Extern.m_Task[1].m_CoolTime.Ticks > 0);
		Assert.Equal("0", game.Account("player1")["board"]["1"]["tool"].AsArray().Count.ToString());
		game.Until(() => Game.Label("OkDia") == "x1");	// the cooldown's price

		game.Run("click OkBtn");
		game.Until(() => Game.Label("Top_Interface/DiaCnt") == "99");
		Assert.Equal(99, Chief(game, "dia"));
		Assert.Equal("", game.Account("player1")["board"]["1"]["cooldown"].ToString());
		Assert.Equal(0, Extern.m_Task[1].m_CoolTime.Ticks);

		game.Run("click TaskCell_3", "click OkBtn");	// no grain: the missing item for gems
		Assert.NotNull(GameObject.Find("NotEnoughBoxBg"));
		Assert.Equal("x1", Game.Label("labelDia"));
		game.Run("click BuyBtn");
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,020");
		Assert.Equal(98, Chief(game, "dia"));
		Assert.Equal(805, Chief(game, "exp"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GoldMineInfo()	// J41
	{
		using var game = Village(a => { Build(a, 133); a["gold_mine"] = At(-40); });
		game.Run("click Building_133");	// no gold yet: the mine's box with its rate
		Assert.NotNull(GameObject.Find("GoldMineBoxBg"));
		Assert.Equal("3600", Game.Label("GoldMineBoxBg/Count"));
		Assert.Equal("1000", Game.Label("MaxGoldCnt"));
		game.Run("click UpgradeBtn", "click AcceptBtn");	// level 2 doubles the rate
		game.Until(() => GameObject.Find("UpgradeCompleteBoxBg") != null);
		Assert.Equal("7200", Game.Label("GoldMineBoxBg/Count"));
		Assert.Equal(2, (int)game.Account("player1")["building"]["133"]["level"]);
		game.Run("click UpgradeCompleteBoxBg/OkBtn", "click GoldMineBoxBg/CloseBtn");
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null, 45);	// a minute's gold
		Assert.Equal("x120", GameObject.Find("BuildingStorage(Clone)").GetComponentInChildren<UILabel>().text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GoldMineCollect()	// J42: normal, then doubled after the ad; the pile stops at max_gold
	{
		using var game = Village(a => { Build(a, 133); a["gold_mine"] = At(-180); });
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null);
		Assert.Equal("x180", GameObject.Find("BuildingStorage(Clone)").GetComponentInChildren<UILabel>().text);
		game.Run("click Building_133", "click NormalBtn");
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,180");
		Assert.Equal(5180, Chief(game, "gold"));

		LogIn(game, a => a["gold_mine"] = At(-3600));
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null);
		Assert.Equal("x1000", GameObject.Find("BuildingStorage(Clone)").GetComponentInChildren<UILabel>().text);
		game.Run("click Building_133", "click DoubleBtn");
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "7,180");
		Assert.Equal(7180, Chief(game, "gold"));
		Assert.Empty(Engine.Exceptions);
	}
}
