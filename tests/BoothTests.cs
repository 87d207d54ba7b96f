// The booth, the other players' carts, the pterosaur nest and the merchant.
// Other players are other accounts of the same server: a test saves a second account that sells.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class BoothTests
{
	/// <summary>
	/// Local time shifted by the given seconds, written in the invariant culture so the server can
	/// parse it. A negative count gives a past time, as the merchant test uses for a visit that has
	/// already begun.
	/// </summary>
	static string Date(int seconds) { return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

	/// <summary>
	/// A cart record as the server stores it. The tests use state 1 for an empty cart, 2 for goods
	/// on sale and 3 for goods sold. Only the column named by kind gets the item, and only when
	/// item is not 0; the others stay 0. The name field holds the buyer.
	/// </summary>
	static JsonNode Cart(string user, int slot, int state, string kind = "resource", int item = 0, int count = 0, int gold = 0, string buyer = "")
	{
		var cart = new JsonObject { ["user_id"] = user, ["slot_id"] = slot, ["state"] = state, ["count"] = count, ["gold"] = gold, ["ad_time"] = "",
			["resource"] = 0, ["tool"] = 0, ["treasure"] = 0, ["fb_id"] = "", ["name"] = buyer };
		if (item != 0) cart[kind] = item;
		return cart;
	}

	/// <summary>
	/// A merchant wish of one item in one kind, with the other two kinds left as empty arrays so
	/// each kind can still be read.
	/// </summary>
	static JsonNode Wish(string kind, int item, int count)
	{
		var wish = new JsonObject { ["resource"] = new JsonArray(), ["tool"] = new JsonArray(), ["treasure"] = new JsonArray() };
		((JsonArray)wish[kind]).Add(new JsonObject { ["item"] = item, ["count"] = count });
		return wish;
	}

	// another chief, Ann, whose booth sells the given carts
	static JsonObject Seller(params JsonNode[] carts)
	{
		// The second account gets the booth (building 117) at level 1. Its carts are keyed by
		// their index as a string, so the first cart passed is slot "0".
		JsonObject a = Game.NewAccount("seller", "Ann");
		a["building"]["117"] = JsonNode.Parse("{\"building_id\":117,\"level\":1,\"finish\":\"\"}");
		a["cart"] = new JsonObject();
		for (int i = 0; i < carts.Length; i++) a["cart"][i.ToString()] = carts[i];
		return a;
	}

	// a new chief's village with the booth, the cart, the nest and the merchant built, some goods, then `edit`, and the day's
	// login reward waiting (its box holds the level tutorial back); logged in
	static Game Start(Action<JsonObject> edit, params JsonObject[] others)
	{
		// The flag is static and would otherwise carry over from an earlier test run in the same
		// process.
		Extern.m_BoothAlert = false;	// a new start of the program
		return Game.Village(a =>
		{
			// 117 is the booth, 118 the other players' carts, 119 the nest and 130 the merchant,
			// as the clicks in the tests below show.
			foreach (int id in new[] { 117, 118, 119, 130 })
				a["building"][id.ToString()] = JsonNode.Parse("{\"building_id\":" + id + ",\"level\":1,\"finish\":\"\"}");
			// Five of resource 1001 and twelve of 1002. The buy test counts on the five (5 + 3 =
			// 8) and the sale test on the twelve.
			a["resource"] = JsonNode.Parse("{\"1001\":5,\"1002\":12}");
			a["tool"] = JsonNode.Parse("{\"3001\":2}");
			a["treasure"] = JsonNode.Parse("{\"2001\":1}");
			a.Remove("daily_date");
			edit(a);
		}, others);
	}

	/// <summary>
	/// A box counts as open while its background object can be found by name.
	/// </summary>
	static bool Open(string bg) { return GameObject.Find(bg) != null; }

	/// <summary>
	/// p != null also skips popups that have been destroyed, since a destroyed Object compares
	/// equal to null.
	/// </summary>
	static bool Popup(string name) { return Extern.m_PopupList.Any(p => p != null && p.name == name); }

	// taps through a building tutorial until it ends
	static void EndTutorial(Game game)
	{
		// Loops until the world manager drops its tutorial manager. Each pass taps only while a
		// NextBtn is on screen, so the loop ends once the tutorial has closed.
		game.Until(() =>
		{
			if (GameObject.Find("NextBtn") != null) game.Run("click NextBtn", "wait 0.5");	// the first tap ends the typing
			return WorldManager.GetPtr().m_TutorialManager == null;
		});
	}

	/// <summary>
	/// Both read the village's in-memory chief, not the saved account. The tests wait on these and
	/// then check the save through game.Account.
	/// </summary>
	static int Gold() { return WorldManager.GetPtr().m_Chief.m_Gold.INT; }
	static int Dia() { return WorldManager.GetPtr().m_Chief.m_Dia.INT; }

	[Fact]
	public void MyBoothCollectsSoldGold()
	{
		// A cart already sold: two of 1001 for 30 gold. Its state 3 is what raises the booth alert
		// at login.
		using var game = Start(a => a["cart"] = new JsonObject { ["0"] = Cart("player1", 0, 3, "resource", 1001, 2, 30, "Ann") });
		game.Until(() => GameObject.Find("BoothAlert(Clone)") != null);	// the server's event flag: something sold
		game.Run("click Building_117");
		// Opening the booth clears the alert, so the test waits for both the box and the alert to
		// be gone before checking the flag.
		game.Until(() => Open("BoothBoxBg") && GameObject.Find("BoothAlert(Clone)") == null);
		Assert.False(Extern.m_BoothAlert);
		Assert.Equal("x2", Game.Label("cell_0/ItemCnt"));
		Assert.Equal("Ann", Game.Label("cell_0/BuyerName"));
		Assert.Equal("x30", Game.Label("cell_0/PriceBg_0/PriceCnt"));
		Assert.True(GameObject.Find("cell_0/SoldOut").GetComponent<UISprite>().enabled);

		game.Run("click BoothGrid/cell_0");
		// The sold cart's 30 gold is added to the starting 5000. The cell then empties and the
		// saved cart goes back to state 1.
		game.Until(() => Gold() == 5030);
		Assert.Equal("", Game.Label("cell_0/ItemCnt"));
		Assert.Equal(Extern.GetMsg("CART_MSG"), Game.Label("cell_0/text"));
		JsonObject saved = game.Account("player1");
		Assert.Equal(5030, (int)saved["chief"]["gold"]);
		Assert.Equal(1, (int)saved["cart"]["0"]["state"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PutItemOnSale()
	{
		using var game = Start(a => { });
		game.Run("click Building_117");
		game.Until(() => Open("TutorialBg"));
		game.Until(() => Game.Label("TutorialBg/Text") == "Put your goods on sale here.");
		EndTutorial(game);
		Assert.Equal("1", Extern.m_Config.m_BuildingTutorial["117"].Value);

		// The sell box should stay open with no message box, because no item is chosen after the
		// tab change.
		game.Run("click BoothGrid/cell_0", "wait 0.5", "click item_1002", "click TabBtn_1", "click SellBtn", "wait 1");	// the resource chosen, then the tab changed: nothing is chosen
		Assert.False(Open("MsgBoxBg"));
		Assert.True(Open("BoothSellBoxBg"));
		game.Run("click TabBtn_0", "click item_1002");
		Assert.Equal("10", Game.Label("AddItem"));	// ten of the twelve held, at half the top price (ceil(10 / 2) / 2)
		Assert.Equal("2", Game.Label("AddPrice"));
		game.Run("hold ItemMinus 1.5");	// held: after a second it repeats each frame, down to one
		Assert.Equal("1", Game.Label("AddItem"));
		// From one item, two plus clicks make three, and the price goes up one. The total then
		// reads 9, which the cart shows and the save stores.
		game.Run("click ItemPlus", "click ItemPlus", "click PricePlus");
		Assert.Equal("9", Game.Label("TotalPrice"));
		game.Run("click SellBtn");
		game.Until(() => !Open("BoothSellBoxBg"));
		Assert.Equal("x3", Game.Label("cell_0/ItemCnt"));
		Assert.Equal("x9", Game.Label("cell_0/PriceBg_0/PriceCnt"));
		// Twelve held minus the three put on sale leaves nine, both in the village and in the
		// saved account.
		Assert.Equal(9, WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)1002));
		JsonObject saved = game.Account("player1");
		Assert.Equal(9, (int)saved["resource"]["1002"]);
		Assert.Equal(2, (int)saved["cart"]["0"]["state"]);
		Assert.Equal(1002, (int)saved["cart"]["0"]["resource"]);
		Assert.Equal(3, (int)saved["cart"]["0"]["count"]);
		Assert.Equal(9, (int)saved["cart"]["0"]["gold"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SellMoreThanHeld()	// the server lists only what the account holds
	{
		using var game = Start(a => a["resource"]["1002"] = 3);
		// The tutorial is marked done ahead of time, so the booth opens straight into its box
		// without one.
		Extern.m_Config.CompleteBuildingTutorial(117);
		WorldManager.GetPtr().m_Chief.m_InvenRes[(ResourceItems)1002].INT = 12;	// the village thinks it holds more than it does
		game.Run("click Building_117");
		game.Until(() => Open("BoothBoxBg"));
		game.Run("click BoothGrid/cell_0", "wait 0.5", "click item_1002", "click SellBtn");
		game.Until(() => Open("MsgBoxBg"));
		// The server refuses the sale with error 1004. The sell box stays open, and the save keeps
		// three items and an empty cart in state 1.
		Assert.Equal("Network error 1004", Game.Label("MsgBoxBg/Text"));
		Assert.True(Open("BoothSellBoxBg"));
		JsonObject saved = game.Account("player1");
		Assert.Equal(3, (int)saved["resource"]["1002"]);
		Assert.Equal(1, (int)saved["cart"]["0"]["state"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AdvertiseThenDiscard()
	{
		// A cart on sale: two of 1001 for 20 gold, with no ad_time, so the first advert is free.
		using var game = Start(a => a["cart"] = new JsonObject { ["0"] = Cart("player1", 0, 2, "resource", 1001, 2, 20) });
		game.Run("click Building_117");
		game.Until(() => Open("BoothBoxBg"));
		game.Run("click BoothGrid/cell_0", "click AdvertiseBtn");	// free the first time
		game.Until(() => !Open("AdvertiseBoxBg") && Game.Label("cell_0/time") != "");
		// Still 100 gems, since the free advert costs none.
		Assert.Equal(100, Dia());

		game.Run("click BoothGrid/cell_0", "click AdvertiseBtn");	// during the cooldown, for gems
		Assert.True(Popup("ComfirmAdvertiseBox(Clone)"));
		Assert.Equal("x1", Game.Label("ComfirmAdvertiseBoxBg/DiaCnt"));
		game.Run("click ComfirmBtn");
		// The paid advert costs the one gem shown, 100 - 1 = 99, and the server stores an ad_time.
		game.Until(() => !Open("ComfirmAdvertiseBoxBg") && Dia() == 99);
		Assert.NotEqual("", (string)game.Account("player1")["cart"]["0"]["ad_time"]);

		game.Run("wait 1", "click PriceBg_0", "click GarbageBtn");
		Assert.True(Popup("GarbageBox(Clone)"));
		Assert.Equal("x4", Game.Label("GarbageBoxBg/GoldCnt"));	// a fifth of the goods' value
		game.Run("click ComfirmBtn");
		// The discard pays the 4 gold shown (20 / 5) onto 5000. The cart goes back to state 1 in
		// the save.
		game.Until(() => !Open("GarbageBoxBg") && Gold() == 5004);
		Assert.Equal("", Game.Label("cell_0/ItemCnt"));
		JsonObject saved = game.Account("player1");
		Assert.Equal(1, (int)saved["cart"]["0"]["state"]);
		Assert.Equal(99, (int)saved["chief"]["dia"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AddBoothSlot()
	{
		using var game = Start(a => a["cart"] = new JsonObject { ["0"] = Cart("player1", 0, 2, "resource", 1001, 2, 20) });
		game.Run("click Building_117");
		game.Until(() => Open("BoothBoxBg"));
		Assert.Equal("x20", Game.Label("cell_2/PriceBg_2/PriceCnt"));	// the next slot costs 20 gold
		game.Run("click BoothGrid/cell_2");
		Assert.Equal(Extern.GetMsg("UPGRADE_SLOT"), Game.Label("MsgBoxBg/Text"));
		game.Run("click YesBtn");
		// Buying the slot takes 20 from 5000 and raises the booth to level 2, so cell_2 becomes an
		// empty cart.
		game.Until(() => Gold() == 4980);
		Assert.Equal(2, WorldManager.GetPtr().m_BuildingDic[BuildingNames.BOOTH].m_Lv);
		Assert.Equal(Extern.GetMsg("CART_MSG"), Game.Label("cell_2/text"));
		Assert.Equal("x1", Game.Label("cell_3/PriceBg_3/PriceCnt"));	// the one after costs a gem
		Assert.Equal(2, (int)game.Account("player1")["building"]["117"]["level"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BrowseOtherCarts()
	{
		// The seller's only cart is empty (state 1), so the carts building finds nothing and says
		// so.
		using var game = Start(a => { }, Seller(Cart("seller", 0, 1)));
		game.Run("click Building_118");
		game.Until(() => Open("MsgBoxBg"));
		Assert.Equal(Extern.GetMsg("NOT_FIND_ITEM"), Game.Label("MsgBoxBg/Text"));

		// The seller account is rewritten with a selling cart, three of 1001 for 12 gold. The
		// player logs in again so the carts list is fetched anew.
		game.Restart("seller", a => a["cart"]["0"] = Cart("seller", 0, 2, "resource", 1001, 3, 12));
		game.LogIn();
		game.Run("click Building_118");
		game.Until(() => Open("UserCartBoxBg"));
		Assert.Equal("Ann", Game.Label("cell_btn_0/UserName"));
		Assert.Equal("x3", Game.Label("cell_btn_0/ItemCnt"));
		Assert.Equal("x12", Game.Label("cell_btn_0/PriceCnt"));
		// Only the one selling cart is listed.
		Assert.Null(GameObject.Find("cell_btn_1"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void BuyFromAnotherBooth()	// also an item sold meanwhile
	{
		using var game = Start(a => { }, Seller(Cart("seller", 0, 2, "resource", 1001, 3, 12)));
		game.Run("click Building_118");
		game.Until(() => Open("UserCartBoxBg"));
		game.Run("click UserCartGrid/cell_btn_0");
		game.Until(() => Open("BuyUserCartBg"));
		Assert.Equal("Ann", Game.Label("BuyUserCartBg/UserName"));
		game.Run("click BuyUserCartGrid/cell_btn_0");
		Assert.Equal("Buy Dino Bone x3 for 12 gold?", Game.Label("MsgBoxBg/Text"));
		game.Run("click YesBtn");
		// 5000 - 12 = 4988 gold and 5 + 3 = 8 of 1001. The seller's cart turns to state 3 with the
		// buyer's chief name stored in it.
		game.Until(() => Gold() == 4988);
		Assert.Equal(8, WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)1001));
		Assert.Equal("", Game.Label("BuyUserCartGrid/cell_btn_0/ItemCnt"));
		JsonObject seller = game.Account("seller");
		Assert.Equal(3, (int)seller["cart"]["0"]["state"]);
		Assert.Equal("Rex", (string)seller["cart"]["0"]["name"]);
		Assert.Equal(8, (int)game.Account("player1")["resource"]["1001"]);

		// the list still offers it (as an older view would): the server answers 4200, the booth comes again, sold out
		var box = UnityEngine.Object.FindObjectOfType(typeof(BuyUserCartBox)) as BuyUserCartBox;
		// Forcing the local copy back to selling makes the box offer the sold cart again. The
		// server's refusal is then checked: gold stays 4988 both in the village and in the save.
		box.m_CartList[0].m_State = CART_STATE.SELLING;
		game.Run("click BuyUserCartGrid/cell_btn_0", "click YesBtn");
		game.Until(() => Open("MsgBoxBg"));
		Assert.Equal(Extern.GetMsg("SOLD_OUT"), Game.Label("MsgBoxBg/Text"));
		game.Until(() => GameObject.Find("BuyUserCartGrid/cell_btn_0/BuyerName") != null);
		Assert.Equal("Rex", Game.Label("BuyUserCartGrid/cell_btn_0/BuyerName"));
		Assert.True(GameObject.Find("BuyUserCartGrid/cell_btn_0/SoldOut").GetComponent<UISprite>().enabled);
		Assert.Equal(4988, Gold());
		Assert.Equal(4988, (int)game.Account("player1")["chief"]["gold"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void NestRechargeWithGems()
	{
		// The nest's time is ten minutes ahead, so the nest starts charging. Its countdown reads 9
		// minutes and some seconds once a little time has passed.
		using var game = Start(a => a["nest_time"] = Date(600));
		game.Until(() => WorldManager.GetPtr().m_PterosaurBuilding.m_State == BuildingState.CHARGE);
		game.Run("click Building_119");
		game.Until(() => Open("PterosaurBoxBg"));
		Assert.Equal("x2", Game.Label("PterosaurBoxBg/DiaCnt"));
		Assert.StartsWith("9m", Game.Label("FindTime"));
		game.Run("click AcceptBtn");
		Assert.Equal(Extern.GetMsg("RESET_DINO_FIND"), Game.Label("MsgBoxBg/Text"));
		game.Run("click YesBtn");
		// The recharge costs the two gems shown (100 - 2), after which the nest is ready and its
		// time saved as now or earlier.
		game.Until(() => Dia() == 98);
		Assert.Equal(Extern.GetMsg("PTEROSAUR_FIND"), Game.Label("Balloon/labelBalloon"));
		Assert.Equal(BuildingState.READY, WorldManager.GetPtr().m_PterosaurBuilding.m_State);
		Assert.True(DateTime.Parse((string)game.Account("player1")["nest_time"], CultureInfo.InvariantCulture) <= DateTime.Now);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SearchMarketWithNest()
	{
		// The seller offers one of tool 3001 for 15 gold. The search picks that tool in the nest's
		// find box.
		using var game = Start(a => { }, Seller(Cart("seller", 0, 2, "tool", 3001, 1, 15)));
		game.Until(() => WorldManager.GetPtr().m_PterosaurBuilding.m_State == BuildingState.READY);
		game.Run("click Building_119");
		game.Until(() => Open("PterosaurBoxBg"));
		game.Run("click AcceptBtn");
		game.Until(() => Open("PterosaurFindBoxBg"));
		game.Run("click TabBtn_1", "click item_3001", "click TabBtn_0", "click FindBtn");	// the tool chosen, then the tab changed
		game.Until(() => Open("UserCartBoxBg"));
		Assert.Equal("Ann", Game.Label("cell_btn_0/UserName"));
		Assert.Equal("x15", Game.Label("cell_btn_0/PriceCnt"));
		// A search sends the nest back to charging and moves its saved time into the future.
		Assert.Equal(BuildingState.CHARGE, WorldManager.GetPtr().m_PterosaurBuilding.m_State);
		Assert.True(DateTime.Parse((string)game.Account("player1")["nest_time"], CultureInfo.InvariantCulture) > DateTime.Now);
		game.Run("click UserCartGrid/cell_btn_0");	// on to buying it
		game.Until(() => Open("BuyUserCartBg"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MerchantAway()
	{
		// The merchant visits in ten minutes and leaves in seventy, so it is away and its off box
		// opens. Each slot wants one item of a different kind.
		using var game = Start(a => a["merchant"] = new JsonObject { ["visit_time"] = Date(600), ["left_time"] = Date(4200),
			["state_0"] = 0, ["item_0"] = Wish("resource", 1002, 2), ["state_1"] = 0, ["item_1"] = Wish("tool", 3001, 1), ["state_2"] = 0, ["item_2"] = Wish("treasure", 2001, 1) });
		game.Run("click Building_130");
		game.Until(() => Open("MerchantOffBoxBg"));
		Assert.Equal("x2", Game.Label("labelDia"));
		Assert.Equal("x500", Game.Label("Slot_0/labelGold"));
		game.Run("click SlotBtn_0");
		// Paying the slot's 500 gold leaves 4500. The slot then shows the twelve held against the
		// two wanted, and its saved state becomes 2.
		game.Until(() => Gold() == 4500);
		Assert.Equal("12/2", Game.Label("Slot_0/labelItemCnt"));
		Assert.Equal("", Game.Label("Slot_0/labelGold"));
		game.Run("click CallMerchantBtn");
		// Calling the merchant early costs the two gems shown, brings the merchant in and saves a
		// visit time of now or earlier.
		game.Until(() => Dia() == 98 && !Open("MerchantOffBoxBg"));
		Assert.NotNull(GameObject.Find("MerchantDino(Clone)"));
		JsonObject saved = game.Account("player1");
		Assert.Equal(2, (int)saved["merchant"]["state_0"]);
		Assert.True(DateTime.Parse((string)saved["merchant"]["visit_time"], CultureInfo.InvariantCulture) <= DateTime.Now);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TradeWithMerchant()	// short of an item
	{
		// The visit began a minute ago and ends in 59 minutes, so the merchant is present at
		// login. The treasure slot wants two while only one is held.
		using var game = Start(a => a["merchant"] = new JsonObject { ["visit_time"] = Date(-60), ["left_time"] = Date(3540),
			["state_0"] = 0, ["item_0"] = Wish("resource", 1002, 2), ["state_1"] = 0, ["item_1"] = Wish("tool", 3001, 1), ["state_2"] = 0, ["item_2"] = Wish("treasure", 2001, 2) });
		Assert.NotNull(GameObject.Find("MerchantDino(Clone)"));
		game.Run("click Building_130");
		game.Until(() => Open("MerchantOnBoxBg") && Open("TutorialBg"));
		EndTutorial(game);
		Assert.Equal("x10", Game.Label("labelCompleteReward"));
		game.Run("click SlotBtn_0");
		game.Until(() => Game.Label("Slot_0/Reward_Bg/labelXp") == "");
		game.Run("click SlotBtn_1");
		game.Until(() => Game.Label("Slot_1/Reward_Bg/labelXp") == "");
		// The completion reward stays disabled until every slot has been filled.
		Assert.False(GameObject.Find("Complete_Reward").GetComponent<UIButton>().isEnabled);

		game.Run("click SlotBtn_2");	// one treasure of two: the other for a gem
		game.Until(() => Open("NotEnoughBoxBg"));
		Assert.Equal("x1", Game.Label("NotEnoughBoxBg/BuyBtn/labelDia"));
		game.Run("click BuyBtn");
		// The missing treasure is bought for one gem: 100 - 1 = 99.
		game.Until(() => Game.Label("Slot_2/Reward_Bg/labelXp") == "" && Dia() == 99);
		game.Until(() => WorldManager.GetPtr().m_Chief.m_Exp.INT == 5);	// 2 + 1 + 2
		Assert.Equal(5070, Gold());

		game.Run("click Complete_Reward");
		// The completion reward adds the ten gems shown: 99 + 10 = 109.
		game.Until(() => !Open("MerchantOnBoxBg") && Dia() == 109);
		JsonObject saved = game.Account("player1");
		Assert.Equal(109, (int)saved["chief"]["dia"]);
		Assert.Equal(5, (int)saved["chief"]["exp"]);
		// The one treasure held is handed over, so none is left. The slots go back to state 0, and
		// the next visit is set in the future.
		Assert.Equal(0, (int)saved["treasure"]["2001"]);
		Assert.Equal(0, (int)saved["merchant"]["state_0"]);
		Assert.True(DateTime.Parse((string)saved["merchant"]["visit_time"], CultureInfo.InvariantCulture) > DateTime.Now);
		Assert.Equal(BuildingState.COMPLETE, WorldManager.GetPtr().m_HotelBuilding.m_State);
		Assert.Empty(Engine.Exceptions);
	}
}
