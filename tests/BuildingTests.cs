// Buildings: locked info, build, finish, upgrade; the stock, where to get an item, gems for what is missing.
using System;
using System.Globalization;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts its own game from an edited save of player1 and drives it with typed commands,
/// and checks two things: what the screens show and what the server wrote back to the account file.
/// Because of that second check, each money or level change is asserted twice, once on the client
/// and once in the save.
/// </summary>
public class BuildingTests
{
	// a new chief (level 1) with the day's login reward waiting: its box holds the level tutorial back from the taps
	static Game Village(Action<JsonObject> edit) { return Game.Village(a => { a.Remove("daily_date"); edit(a); }); }

	/// <summary>
	/// The timestamp is local time in the same "yyyy-MM-dd HH:mm:ss" shape Game writes, so In(30)
	/// is a finish half a minute after the edit is made.
	/// </summary>
	static string In(int seconds) { return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

	/// <summary>
	/// Replaces any existing entry for the building, so it can both add a building the new account
	/// lacks and overwrite one it has.
	/// </summary>
	static void Set(JsonObject a, int building, int level, string finish)
	{
		// A nonempty finish marks work still running; level 0 with a finish is a first build, and
		// "" is settled.
		a["building"][building.ToString()] = new JsonObject { ["building_id"] = building, ["level"] = level, ["finish"] = finish };
	}

	static Building At(BuildingNames id) { return WorldManager.GetPtr().m_BuildingDic[id]; }

	/// <summary>
	/// Goes through Game.Account, which reparses the file on every call, so each read sees the
	/// server's latest write.
	/// </summary>
	static JsonNode Saved(Game game, int building) { return game.Account("player1")["building"][building.ToString()]; }

	[Fact]
	public void LockedBuildingInfo()
	{
		using var game = Village(a => { });
		game.Run("click Building_124");	// Farm 2 opens at level 5
		Assert.Equal("[Farm 2]", Game.Label("RockBuildingBoxBg/Name"));
		Assert.Equal("Opens at village level 5.", Game.Label("RockBuildingBoxBg/OpenLv"));
		Assert.Equal("lock_120", GameObject.Find("BuildingIcon").GetComponent<UISprite>().spriteName);
		game.Run("click RockBuildingBoxBg/OkBtn", "wait 0.5");
		Assert.Null(GameObject.Find("RockBuildingBoxBg"));
		// Every test ends this way, so an exception the engine caught and logged still fails the
		// test.
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BuildWithGold()
	{
		using var game = Village(a => { });
		Building hut = At(BuildingNames.HUNTERS_HUT);
		Assert.Equal(BuildingState.BROKEN, hut.m_State);	// unlocked, unbuilt: the repair balloon shows
		Assert.NotNull(GameObject.Find("RepairBalloon(Clone)"));
		game.Run("click Building_104");
		Assert.Equal("Build the Hunters' Hut?", Game.Label("AskRepairBoxBg/labelExplain"));
		Assert.Equal("x10", Game.Label("AskRepairBoxBg/RepairScroll/RepairGrid/cell_0/Cnt"));
		game.Run("click AskRepairBoxBg/CancelBtn", "wait 0.5");
		Assert.Null(GameObject.Find("AskRepairBoxBg"));

		game.Run("click Building_104", "click AcceptBtn");
		// The state flips only after the server answers, so frames must run until it does.
		game.Until(() => hut.m_State == BuildingState.REPAIR);
		Assert.NotNull(GameObject.Find("TimeGage(Clone)"));
		Assert.Null(GameObject.Find("AskRepairBoxBg"));
		// The new account starts with 5000 gold, minus the x10 price shown above, which leaves
		// 4990.
		Assert.Equal(4990, WorldManager.GetPtr().m_Chief.m_Gold.INT);
		Assert.NotEqual("", (string)Saved(game, 104)["finish"]);
		Assert.Equal(4990, (int)game.Account("player1")["chief"]["gold"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BuildShortOfAnItemPaidWithGems()
	{
		using var game = Village(a => { });
		game.Run("click Building_118");	// the bullock cart takes 2 resource 1003 (a gem each), none held
		// Red text marks the shortfall as held/needed, here 0 of 2.
		Assert.Equal("[FF0000]0/[-]2", Game.Label("AskRepairBoxBg/RepairScroll/RepairGrid/cell_1/Cnt"));
		game.Run("click AcceptBtn");
		Assert.Equal("x2", Game.Label("NotEnoughBoxBg/BuyBtn/labelDia"));
		Assert.Equal("2", Game.Label("NotEnoughBoxBg/NotEnoughScroll/NotEnoughGrid/cell_0/Cnt"));
		Assert.NotNull(GameObject.Find("res_1003"));	// its icon tells where to get it
		game.Run("click BuyBtn");
		game.Until(() => At(BuildingNames.BULLOCK_CART).m_State == BuildingState.REPAIR);
		Assert.Null(GameObject.Find("NotEnoughBoxBg"));
		Assert.Null(GameObject.Find("AskRepairBoxBg"));
		// 100 starting gems minus the 2 bought units gives 98.
		Assert.Equal(98, (int)game.Account("player1")["chief"]["dia"]);
		Assert.Equal(98, WorldManager.GetPtr().m_Chief.m_Dia.INT);
		Assert.NotEqual("", (string)Saved(game, 118)["finish"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PortalFinishesOnItsOwn()
	{
		using var game = Village(a => Set(a, 105, 0, In(30)));	// the pickaxe (a mini-game portal) is being built
		Building pickaxe = At(BuildingNames.PICKAXE);
		Assert.Equal(BuildingState.REPAIR, pickaxe.m_State);
		// The finish is 30 s away; the 45 s limit leaves slack for frame time.
		game.Until(() => pickaxe.m_State == BuildingState.COMPLETE, 45);
		Assert.Equal(1, pickaxe.m_Lv);
		Assert.NotNull(GameObject.Find("NewOpen(Clone)"));
		game.Run("wait 0.5");
		Assert.Equal(1, (int)Saved(game, 105)["level"]);
		// Finishing on time costs nothing: gems stay at the account's 100.
		Assert.Equal(100, (int)game.Account("player1")["chief"]["dia"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FinishNowWithGems()
	{
		using var game = Village(a => Set(a, 106, 0, In(600)));
		game.Run("click Building_106", "wait 0.5");	// the saw, a portal, in REPAIR
		Assert.Equal("Building the Saw.", Game.Label("CompleteBoxBg/labelExplain"));
		Assert.Equal("x2", Game.Label("CompleteBtn/labelDia"));	// 10 minutes at 5 minutes a gem
		game.Run("click CompleteBtn");
		game.Until(() => At(BuildingNames.SAW).m_State == BuildingState.COMPLETE);
		Assert.Null(GameObject.Find("CompleteBoxBg"));
		Assert.Equal(98, WorldManager.GetPtr().m_Chief.m_Dia.INT);
		Assert.Equal(1, (int)Saved(game, 106)["level"]);
		Assert.Equal(98, (int)game.Account("player1")["chief"]["dia"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FinishNowWithTooFewGems()	// the server refuses
	{
		// One gem against a price of 2.
		using var game = Village(a => { Set(a, 106, 0, In(600)); a["chief"]["dia"] = 1; });
		game.Run("click Building_106", "click CompleteBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		Assert.Equal("Network error 3303", Game.Label("MsgBoxBg/Text"));
		// A refused request changes nothing: the client stays in REPAIR and the save keeps level 0
		// and the single gem.
		Assert.Equal(BuildingState.REPAIR, At(BuildingNames.SAW).m_State);
		Assert.Equal(0, (int)Saved(game, 106)["level"]);
		Assert.Equal(1, (int)game.Account("player1")["chief"]["dia"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void UpgradeWarehouse()
	{
		// Exactly the x20 price, so the upgrade leaves 0 gold; with 0 gems, the next level's gem
		// cost is all shortfall.
		using var game = Village(a => { a["chief"]["gold"] = 20; a["chief"]["dia"] = 0; });
		game.Run("click Building_102", "click IncreaseBtn");
		Assert.Equal("50", Game.Label("UpgradeBoxBg/Before"));
		Assert.Equal("100", Game.Label("UpgradeBoxBg/After"));
		Assert.Equal("x20", Game.Label("UpgradeBoxBg/UpgradeScroll/UpgradeGrid/cell_0/Cnt"));
		game.Run("click AcceptBtn");
		game.Until(() => GameObject.Find("UpgradeCompleteBoxBg") != null);
		Assert.Equal("100", Game.Label("UpgradeCompleteBoxBg/After"));
		Assert.Equal(2, At(BuildingNames.RESOURCE_WAREHOUSE).m_Lv);
		Assert.Equal("0/100", Game.Label("InvenBoxBg/InvenCnt"));
		Assert.Equal(2, (int)Saved(game, 102)["level"]);
		Assert.Equal(0, (int)game.Account("player1")["chief"]["gold"]);
		game.Run("click UpgradeCompleteBoxBg/OkBtn", "wait 0.5");
		Assert.Null(GameObject.Find("UpgradeCompleteBoxBg"));

		game.Run("click IncreaseBtn", "click AcceptBtn");	// level 3 takes a gem more than the chief holds: the shortfall is offered
		Assert.Equal("x1", Game.Label("NotEnoughBoxBg/BuyBtn/labelDia"));
		game.Run("click NotEnoughBoxBg/CloseBtn", "wait 0.5");
		Assert.Null(GameObject.Find("NotEnoughBoxBg"));
		// Closing the shortfall box brings the upgrade box back fully visible rather than leaving
		// it faded.
		Assert.Equal(1f, GameObject.Find("UpgradeBox(Clone)").GetComponent<UIPanel>().alpha);
		game.Run("click UpgradeBoxBg/CancelBtn", "wait 0.5");
		Assert.Null(GameObject.Find("UpgradeBoxBg"));
		// Cancelling sends nothing, so the save still holds level 2.
		Assert.Equal(2, (int)Saved(game, 102)["level"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void StockAndWhereToGetAnItem()
	{
		using var game = Village(a =>
		{
			a["resource"] = new JsonObject { ["1001"] = 30, ["1002"] = 6 };
			a["treasure"] = new JsonObject { ["2001"] = 3 };
		});
		// 30 wood plus 6 stone are counted together against the warehouse's 50.
		Assert.Equal("icon_full_0", GameObject.Find("FullBalloon(Clone)").GetComponentInChildren<UISprite>().spriteName);	// 36 of 50
		game.Run("click Building_102");
		Assert.Equal("36/50", Game.Label("InvenBoxBg/InvenCnt"));
		Assert.Equal("30", Game.Label("res_1001/Cnt"));
		Assert.Equal("6", Game.Label("res_1002/Cnt"));

		game.Run("click res_1002");
		Assert.Equal("Stone", Game.Label("ExplainBoxBg/ItemName"));
		Assert.Equal("Found while working on: Rock", Game.Label("ExplainBoxBg/Explain"));

		game.Run("click InvenBoxBg/CloseBtn", "wait 0.5", "click Treasure");
		// Treasures show a bare count, not the held/capacity pair resources use.
		Assert.Equal("3", Game.Label("InvenBoxBg/InvenCnt"));
		Assert.Equal("3", Game.Label("treasure_2001/Cnt"));
		// The treasure view hides the capacity button, which the resource view uses for its
		// upgrade.
		Assert.False(GameObject.Find("IncreaseBtn").GetComponent<UISprite>().enabled);
		Assert.Empty(Engine.Exceptions);
	}

	// the pickaxe keeps a mini-game's stone for the chief
	static void StoneInPickaxe(JsonObject a, int held)
	{
		Set(a, 105, 1, "");
		a["resource"] = new JsonObject { ["1001"] = held };
		// A finished mine run waiting in storage: source 101, with 2 of item 1002 as its reward,
		// collected when the pickaxe is tapped.
		a["storage"] = JsonNode.Parse("{\"mine\":{\"source\":101,\"result\":{\"exp\":1,\"gold\":0,\"resource\":[{\"item\":1002,\"count\":2}],\"treasure\":[]}}}");
	}

	[Fact]
	public void NewKindFillsWarehouse()	// a new kind of item counts towards the full balloon
	{
		// 34 + 2 collected = 36, the same total that already shows the balloon in
		// StockAndWhereToGetAnItem.
		using var game = Village(a => StoneInPickaxe(a, 34));
		Assert.Null(GameObject.Find("FullBalloon(Clone)"));	// 34 of 50
		game.Run("click Building_105");
		game.Until(() => GameObject.Find("FullBalloon(Clone)") != null);
		Assert.Equal(2, (int)game.Account("player1")["resource"]["1002"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FullWarehouseRefuses()	// the server has no room, the player is told
	{
		// 49 + 2 would be 51, over the capacity of 50, so the server turns the collection down.
		using var game = Village(a => StoneInPickaxe(a, 49));
		game.Run("click Building_105");
		game.Until(() => GameObject.Find("FullInvenBoxBg") != null);
		Assert.Equal("The resource warehouse is full.", Game.Label("FullInvenBoxBg/labelExplain"));
		// Nothing was added, and the storage entry below is still there to be collected later.
		Assert.Null(game.Account("player1")["resource"]["1002"]);
		Assert.Equal(101, (int)game.Account("player1")["storage"]["mine"]["source"]);
		game.Run("click FullInvenBoxBg/OkBtn", "wait 0.5");
		Assert.Null(GameObject.Find("FullInvenBoxBg"));
		Assert.Empty(Engine.Exceptions);
	}
}
