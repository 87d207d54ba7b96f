// The task board, the gold mine, the harbor, the mart hall and the cashier.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a player1 village through the edit, drives it with taps and checks both the
/// screen and the saved account. Start values follow from the sums below: 5000 gold and 100 gems.
/// </summary>
public class MartTests : IDisposable
{
	// the task board's orders are static: each test starts and ends without them, as a new start of the program does
	public MartTests() { Extern.m_Task = null; }
	public void Dispose() { Extern.m_Task = null; }

	/// <summary>
	/// The time `seconds` from now in the saved account's format. At(-5) is five seconds ago, so a
	/// cooldown or finish is already due. The invariant culture keeps the separators the same on
	/// every machine.
	/// </summary>
	static string At(int seconds) { return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

	/// <summary>
	/// An entry for an id already present is replaced, which is how Restart can add a building
	/// back.
	/// </summary>
	static void Build(JsonObject a, params int[] ids)
	{
		foreach (int id in ids) a["building"][id.ToString()] = JsonNode.Parse("{\"building_id\":" + id + ",\"level\":1,\"finish\":\"\"}");
	}

	/// <summary>
	/// Every order is worth 5 exp and 20 gold, which is where 5,020 gold and 805 exp come from.
	/// With a null kind all three lists stay empty and item and count are ignored.
	/// </summary>
	static JsonNode Order(int slot, string kind, int item, int count, string cooldown = "")
	{
		var order = JsonNode.Parse("{\"slot\":" + slot + ",\"exp\":5,\"gold\":20,\"cooldown\":\"" + cooldown + "\",\"resource\":[],\"tool\":[],\"treasure\":[]}");
		if (kind != null) order[kind].AsArray().Add(JsonNode.Parse("{\"item\":" + item + ",\"count\":" + count + "}"));
		return order;
	}

	// a guest of the mart: SHOPPING 0, COUNTER 1, SHIP_WAIT 2, wishing one resource
	static JsonNode Customer(string id, int step, int item, string finish = "")
	{
		// The id and finish go into the JSON as they are, so they must hold no quote.
		return JsonNode.Parse("{\"guest_id\":\"" + id + "\",\"step\":" + step + ",\"guest_type\":0,\"wish\":{\"resource\":[{\"item\":" + item +
			",\"count\":1}],\"tool\":[],\"treasure\":[]},\"finish\":\"" + finish + "\"}");
	}

	// the mart open (hall, cashier and harbor built) with its guests and the next ship
	static void Mart(JsonObject a, string ship, params JsonNode[] guests)
	{
		// The ids are the hall, the cashier and the harbor, which the tests tap as Building_121,
		// 122 and 123.
		Build(a, 121, 122, 123);
		var all = new JsonObject();
		// Guests are keyed by guest_id, so a second guest with the same id replaces the first.
		foreach (JsonNode guest in guests) all[(string)guest["guest_id"]] = guest;
		a["mart"] = new JsonObject { ["ship"] = ship, ["gold"] = 0, ["exp"] = 0, ["guest"] = all };
	}

	/// <summary>
	/// This is null while no guest with that id is shown yet.
	/// </summary>
	static Guest Guest(string id) { return MartManager.GetPtr().m_Guest.FirstOrDefault(g => g.m_ID == id); }

	static JsonNode Saved(Game game, string guest) { return game.Account("player1")["mart"]["guest"][guest]; }

	// a chief at level 13 (no level tutorial) whose village the edit sets up
	static Game Village(Action<JsonObject> edit) { return Game.Village(a => { a["chief"]["lv"] = 13; a["chief"]["exp"] = 800; edit(a); }); }

	// adds the requests waiting for an answer to `recv` to `sent`
	static void Requests(string recv, HashSet<UnityEngine.Object> sent)
	{
		// A request without a callback never matches. A set keeps one request seen in several
		// polls from counting twice.
		sent.UnionWith(UnityEngine.Object.FindObjectsOfType(typeof(Request)).Where(r => ((Request)r).RecvFun?.Method.Name == recv));
	}

	static int Chief(Game game, string key) { return (int)game.Account("player1")["chief"][key]; }

	[Fact]
	public void TaskBoardDelivery()
	{
		using var game = Village(a =>
		{
			Build(a, 115);
			// Order 3 has no items and a cooldown that ran out five seconds ago.
			a["board"] = new JsonObject { ["0"] = Order(0, "resource", 1002, 1), ["1"] = Order(1, "tool", 3002, 2), ["2"] = Order(2, "resource", 1003, 1), ["3"] = Order(3, null, 0, 0, At(-5)) };
			// Three of 1002 make order 0 (one wanted) ready, shown as "3/1".
			a["resource"] = JsonNode.Parse("{\"1002\":3}");
		});
		game.Run("click Building_115");
		Assert.NotNull(GameObject.Find("TaskBoardBoxBg"));
		var sent = new HashSet<UnityEngine.Object>();	// order 3's cooldown has ended: a new order, asked for once
		game.Until(() => { Requests("RecvTaskBoardCoolDownPacket", sent); return Extern.m_Task[3].m_CoolTime.Ticks == 0; });
		// Another second, then one more look, so a second request for order 3 would be in the set.
		game.Run("wait 1");
		Requests("RecvTaskBoardCoolDownPacket", sent);
		Assert.Single(sent);
		Assert.NotEqual(0, Extern.m_Task[3].m_Res.Count + Extern.m_Task[3].m_Tool.Count);
		Assert.Equal("3/1", GameObject.Find("TaskBoardCell_0").transform.Find("res_1002/ItemCnt").GetComponent<UILabel>().text);
		game.Until(() => Game.Label("TutorialBg/Text") == "Hand in the listed items for gold and exp.");	// the first time: the board's tutorial
		game.Run("wait 0.5", "click NextBtn");
		Assert.True(WorldManager.GetPtr().m_TutorialManager == null);
		Assert.Equal("1", Extern.m_Config.m_BuildingTutorial["115"].Value);

		game.Run("click OkBtn");	// order 0 is ready: the item goes, exp and gold come, a new order takes its place
		// 5000 + 20.
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,020");
		Assert.Equal(2, (int)game.Account("player1")["resource"]["1002"]);
		// 800 + 5.
		Assert.Equal(805, Chief(game, "exp"));
		Assert.NotEqual(5, (int)game.Account("player1")["board"]["0"]["exp"]);	// the server's orders are worth an even exp

		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TaskBoardDiscardAndShort()	// a discarded order's cooldown bought off with gems; an order short of its item
	{
		using var game = Village(a =>
		{
			Build(a, 115);
			a["board"] = new JsonObject { ["0"] = Order(0, "resource", 1002, 1), ["1"] = Order(1, "tool", 3002, 2), ["2"] = Order(2, "resource", 1003, 1), ["3"] = Order(3, "resource", 1004, 1) };
		});
		game.Run("click Building_115", "wait 3", "click NextBtn", "click TaskCell_1", "click GarbageBtn");
		game.Until(() => Extern.m_Task[1].m_CoolTime.Ticks > 0);
		// The discarded order's items are emptied in the save.
		Assert.Equal("0", game.Account("player1")["board"]["1"]["tool"].AsArray().Count.ToString());
		game.Until(() => Game.Label("OkDia") == "x1");	// the cooldown's price

		game.Run("click OkBtn");
		// 100 - 1.
		game.Until(() => Game.Label("Top_Interface/DiaCnt") == "99");
		Assert.Equal(99, Chief(game, "dia"));
		Assert.Equal("", game.Account("player1")["board"]["1"]["cooldown"].ToString());
		Assert.Equal(0, Extern.m_Task[1].m_CoolTime.Ticks);

		game.Run("click TaskCell_3", "click OkBtn");	// no grain: the missing item for gems
		Assert.NotNull(GameObject.Find("NotEnoughBoxBg"));
		Assert.Equal("x1", Game.Label("labelDia"));
		game.Run("click BuyBtn");
		// 5000 + 20 for the order. Gems are 99 - 1 for the missing item, and exp is 800 + 5.
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,020");
		Assert.Equal(98, Chief(game, "dia"));
		Assert.Equal(805, Chief(game, "exp"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GoldMineInfo()
	{
		using var game = Village(a => { Build(a, 133); a["gold_mine"] = At(-40); });
		game.Run("click Building_133");	// no gold yet: the mine's box with its rate
		Assert.NotNull(GameObject.Find("GoldMineBoxBg"));
		// At level 1 the rate is 3600 an hour, one gold a second: 180 seconds pile up x180.
		Assert.Equal("3600", Game.Label("GoldMineBoxBg/Count"));
		Assert.Equal("1000", Game.Label("MaxGoldCnt"));
		game.Run("click UpgradeBtn", "click AcceptBtn");	// level 2 doubles the rate
		game.Until(() => GameObject.Find("UpgradeCompleteBoxBg") != null);
		// At 7200 an hour, a minute is 120 gold, the x120 below.
		Assert.Equal("7200", Game.Label("GoldMineBoxBg/Count"));
		Assert.Equal(2, (int)game.Account("player1")["building"]["133"]["level"]);
		game.Run("click UpgradeCompleteBoxBg/OkBtn", "click GoldMineBoxBg/CloseBtn");
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null, 45);	// a minute's gold
		Assert.Equal("x120", GameObject.Find("BuildingStorage(Clone)").GetComponentInChildren<UILabel>().text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GoldMineCollect()	// normal, then doubled after the ad; the pile stops at max_gold
	{
		using var game = Village(a => { Build(a, 133); a["gold_mine"] = At(-180); });
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null);
		Assert.Equal("x180", GameObject.Find("BuildingStorage(Clone)").GetComponentInChildren<UILabel>().text);
		game.Run("click Building_133", "click NormalBtn");
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,180");
		Assert.Equal(5180, Chief(game, "gold"));

		// An hour at one a second would be 3600, but the pile stops at the 1000 shown as
		// MaxGoldCnt.
		game.Restart("player1", a => a["gold_mine"] = At(-3600));
		game.LogIn();
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null);
		Assert.Equal("x1000", GameObject.Find("BuildingStorage(Clone)").GetComponentInChildren<UILabel>().text);
		game.Run("click Building_133", "click DoubleBtn");
		// The double of the 1000 pile: 5180 + 2000.
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "7,180");
		Assert.Equal(7180, Chief(game, "gold"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ShipArrives()
	{
		using var game = Village(a =>
		{
			// The ship was due five seconds ago. g1 is waiting for it, and g3 stands at the
			// counter for an hour.
			Mart(a, At(-5), Customer("g1", 2, 1002), Customer("g3", 1, 1004, At(3600)));
			a["building"]["123"]["finish"] = At(-60);	// the harbor's new level was done while away: MART is sent again
		});
		game.Until(() => GameObject.Find("Ship(Clone)") != null);	// the ship was due
		JsonObject saved = game.Account("player1")["mart"]["guest"].AsObject();
		Assert.False(saved.ContainsKey("g1"));	// the served guest sails away
		Assert.Equal(3, saved.Count);	// new guests fill the hall
		var ids = saved.Select(p => p.Key).OrderBy(id => id).ToList();
		game.Until(() => MartManager.GetPtr().m_Guest.Select(g => g.m_ID).OrderBy(id => id).SequenceEqual(ids), 40);
		// Once the harbor's level is done and MART has come back, the count must still be three.
		game.Until(() => WorldManager.GetPtr().m_BuildingDic[BuildingNames.HARBOR].m_FinishTime.Ticks == 0);
		game.Run("wait 2");
		Assert.Equal(3, MartManager.GetPtr().m_Guest.Count);	// no guest twice
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType(typeof(Guest)).Length);
		game.Until(() => GameObject.Find("BuildingAlert(Clone)/Time") != null, 40);	// the ship has left: the harbor counts down to the next
		Assert.Matches("^[0-9]+s$", Game.Label("BuildingAlert(Clone)/Time"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CallShipNow()	// the mart is open only with the hall built too; a call short of gems, then one paid
	{
		using var game = Village(a =>
		{
			Mart(a, At(3600), Customer("g1", 2, 1002), Customer("g3", 1, 1004, At(3600)));
			// Without the hall the mart stays closed.
			a["building"].AsObject().Remove("121");
		});
		game.Run("click Building_123");
		Assert.Equal(string.Format(Extern.GetMsg("MART_OPEN_CONDITION"), "Harbor"), Game.Label("MsgBoxBg/Text"));
		Assert.Null(GameObject.Find("HarborBoxBg"));

		// Five gems are fewer than the twelve the call costs.
		game.Restart("player1", a => { Build(a, 121); a["chief"]["dia"] = 5; });
		game.LogIn();
		game.Run("click Building_123");
		game.Until(() => Game.Label("TutorialBg/Text") == "Call the ship to bring customers.");	// the first time: the harbor's tutorial
		game.Run("wait 0.5", "click NextBtn");
		Assert.Equal("1", Extern.m_Config.m_BuildingTutorial["123"].Value);
		// g1 and g3 out of five.
		Assert.Equal("2/5", Game.Label("HarborBoxBg/GuestCnt"));
		Assert.Equal("x12", Game.Label("CallShipBtn/DiaCnt"));	// an hour to wait: 12 gems
		game.Run("click CallShipBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		// The server refuses, and its code is shown.
		Assert.Equal("Network error 3303", Game.Label("MsgBoxBg/Text"));
		game.Run("click OkBtn", "click PostBtn");	// the mail's 10 gems
		game.Until(() => GameObject.Find("PostBoxBg") != null);
		game.Run("click ReceiveBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		game.Run("click OkBtn", "click PostBoxBg/CloseBtn", "wait 0.5", "click Building_123", "click CallShipBtn");
		game.Until(() => GameObject.Find("Ship(Clone)") != null);
		// 5 + 10 from the mail - 12 for the call.
		game.Until(() => Game.Label("Top_Interface/DiaCnt") == "3");
		Assert.Equal(3, Chief(game, "dia"));
		Assert.False(game.Account("player1")["mart"]["guest"].AsObject().ContainsKey("g1"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ServeFromHall()	// also a guest whose item is short
	{
		using var game = Village(a =>
		{
			Mart(a, At(3600), Customer("g1", 0, 1002), Customer("g2", 0, 1003), Customer("g3", 1, 1004, At(3600)));
			a["resource"] = JsonNode.Parse("{\"1002\":3}");
		});
		game.Run("click Building_121");
		// g1 and g2 are shopping. g3 is at the counter.
		Assert.Equal("2/3", Game.Label("GuestCnt"));	// the shopping guests
		Assert.Equal("3/1", Game.Label("cell_0/ItemCnt"));
		game.Run("click MartCell_0");
		game.Until(() => Game.Label("ExpBar/ExpCnt") == "21/130");
		// 3 - 1.
		Assert.Equal(2, (int)game.Account("player1")["resource"]["1002"]);
		Assert.Equal(1, (int)Saved(game, "g1")["step"]);
		game.Until(() => WorldManager.GetPtr().m_CashierBuilding.m_GuestList.Contains(Guest("g1")), 40);	// to the counter

		game.Run("click Building_121");
		Assert.Equal("1/3", Game.Label("GuestCnt"));
		game.Run("click MartCell_0");	// no wood: gems for it
		Assert.NotNull(GameObject.Find("NotEnoughBoxBg"));
		game.Run("click BuyBtn");
		game.Until(() => Guest("g2").m_Buy);
		// 100 - 1 for the missing item.
		Assert.Equal(99, Chief(game, "dia"));
		Assert.Equal(1, (int)Saved(game, "g2")["step"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ServeByTap()
	{
		using var game = Village(a =>
		{
			Mart(a, At(3600), Customer("g1", 0, 1002));
			a["resource"] = JsonNode.Parse("{\"1002\":3}");
		});
		game.Run("click Guest_g1");
		Assert.Equal("x3", Game.Label("HaveCnt"));
		Assert.Equal("x1", Game.Label("ServiceGiveBoxBg/ExpCnt"));
		game.Run("click ServiceGiveBoxBg/AcceptBtn");
		game.Until(() => Guest("g1").m_Buy && GameObject.Find("ServiceGiveBoxBg") == null);
		Assert.Equal(1, (int)Saved(game, "g1")["step"]);
		Assert.Equal(2, (int)game.Account("player1")["resource"]["1002"]);
		// 800 + 1, the x1 shown.
		Assert.Equal(801, Chief(game, "exp"));

		string finish = (string)Saved(game, "g1")["finish"];
		game.Run("click Guest_g1", "click ServiceGiveBoxBg/AcceptBtn");	// on his way to the counter: refused, nothing moves
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		Assert.Equal("Network error 1001", Game.Label("MsgBoxBg/Text"));
		Assert.Equal(finish, (string)Saved(game, "g1")["finish"]);
		Assert.Equal(2, (int)game.Account("player1")["resource"]["1002"]);
		Assert.Equal(801, Chief(game, "exp"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CashierIncome()
	{
		// g3 finished two seconds ago, so he has paid.
		using var game = Village(a => Mart(a, At(3600), Customer("g3", 1, 1004, At(-2))));
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null);	// the guest has paid
		Assert.Equal("x8", GameObject.Find("BuildingStorage(Clone)").GetComponentInChildren<UILabel>().text);
		Assert.Equal(2, (int)Saved(game, "g3")["step"]);
		game.Run("click Building_122");
		// 5000 + the x8 pile. The mart's own gold goes back to 0.
		game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,008");
		Assert.Equal(5008, Chief(game, "gold"));
		Assert.Equal(0, (int)game.Account("player1")["mart"]["gold"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CounterList()	// a guest leaves while the list is open, then a ticket for the next one's game
	{
		using var game = Village(a =>
		{
			// g4 leaves in 45 seconds, within the 60 waited below.
			Mart(a, At(3600), Customer("g4", 1, 1002, At(45)), Customer("g3", 1, 1004, At(3600)));
			a["chief"]["ticket"] = 1;
		});
		game.Run("click Building_122");
		Assert.Equal("1/" + Extern.MAX_TICKET, Game.Label("TicketCnt"));
		Assert.NotNull(GameObject.Find("CounterCell_1"));
		game.Until(() => GameObject.Find("CounterCell_1") == null, 60);	// g4's time is up
		Assert.Empty(Engine.Exceptions);
		game.Run("click CounterCell_0");	// g3
		// The one ticket is spent.
		game.Until(() => WorldManager.GetPtr().m_Chief.m_Ticket.INT == 0);
		Assert.Equal(0, Chief(game, "ticket"));
		Assert.Equal("g3", Extern.m_GuestID);
		Assert.True(Guest("g3").m_IsPlayMiniGame);
		Assert.Equal(MiniGameTypes.CASHIER, WorldManager.GetPtr().m_PlayingMiniGameType);	// the game itself is CashierGame's
		game.Until(() => UnityEngine.Object.FindObjectOfType(typeof(CasherGameManager)) != null);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CounterWithoutTickets()	// no ticket, or the ticket button: the shop's tickets
	{
		using var game = Village(a =>
		{
			Mart(a, At(3600), Customer("g3", 1, 1004, At(3600)));
			a["chief"]["ticket"] = 0;
		});
		game.Run("click Building_122", "click MiniGameBtn");
		Assert.Null(GameObject.Find("CounterBoxBg"));
		Assert.Contains("Ticket", Game.Label("ShopTitle"));
		game.Run("click ShopBoxBg/CloseBtn", "wait 1", "click Building_122", "click CounterCell_0");
		Assert.Null(GameObject.Find("CounterBoxBg"));
		Assert.Contains("Ticket", Game.Label("ShopTitle"));
		Assert.Equal(0, Chief(game, "ticket"));
		Assert.Empty(Engine.Exceptions);
	}
}
