// Stands in for the game server's MART_*, MERCHANT_*, CART_* and SHOP_* commands: guests by ship and the cashier,
// the merchant's three wishes, booths and the other players' carts, the pterosaur nest, the shop and the UFO.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MongoDB.Bson;

namespace GameServer
{
	partial class Call
	{
		const int COUNTER_TIME = 20, MERCHANT_WAIT = 120, MERCHANT_STAY = 3600, MERCHANT_HINT_GOLD = 500,
			PROMOTION_TIME = 300, NEST_TIME = 60, UFO_WAIT = 60, UFO_STAY = 300;

		// an item the chief can hold, as (kind, id, count)
		(string kind, int id, int count) AnyItem(params string[] kinds)
		{
			var items = kinds.SelectMany(k => Tables.Rows(T["Items"][k]).Where(r => Tables.I(r, "OpenLv") <= G(C, "lv")).Select(r => (k, Tables.I(r, "No")))).ToList();
			if (items.Count == 0)
				items = kinds.SelectMany(k => Tables.Rows(T["Items"][k]).Select(r => (k, Tables.I(r, "No")))).ToList();
			var item = Pick(items);
			return (item.k, item.Item2, Random(1, 4));
		}

		// {resource: [], tool: [], treasure: []} holding the one item
		static JsonObject Wish((string kind, int id, int count) item)
		{
			JsonObject w = new JsonObject { ["resource"] = new JsonArray(), ["tool"] = new JsonArray(), ["treasure"] = new JsonArray() };
			((JsonArray)w[item.kind]).Add(new JsonObject { ["item"] = item.id, ["count"] = item.count });
			return w;
		}

		static (string kind, int id, int count) Wished(JsonNode wish)
		{
			string kind = KINDS.First(k => ((JsonArray)wish[k]).Count > 0);
			return (kind, G(wish[kind][0], "item"), G(wish[kind][0], "count"));
		}

		int ItemValue((string kind, int id, int count) item, string key) { return Tables.I(T.ItemRow(item.kind, item.id), key); }

		// ---- mart: A.mart = {ship, gold, exp, guest: {id: GUESTROW}}; open once HARBOR and JURASSIC_MART_CASHIER are built
		JsonObject Mart { get { return O(A, "mart"); } }

		int ShipTime()
		{
			return Math.Max(10, Volume(Code.HARBOR, Lv(Code.HARBOR)) - Tables.I(Tables.Find(T["Daily"]["VIP"], "VIPLv", G(Chief(), "v_lv")), "martboattime") * 60);
		}

		int MART()
		{
			if (Lv(Code.HARBOR) < 1 || Lv(Code.JURASSIC_MART_CASHIER) < 1)
				return Code.MART_SHIP;
			if (Mart["ship"] == null)
				Mart["ship"] = D(Now.AddSeconds(ShipTime()));
			Time();
			Out["storage"] = new JsonObject { ["gold"] = G(Mart, "gold"), ["exp"] = G(Mart, "exp") };
			Out["guest"] = Arr(O(Mart, "guest").Select(p => p.Value));
			Out["ship"] = Mart["ship"].ToString();
			return Code.OK;
		}

		// the ship takes the served guests and brings new ones up to the hall's capacity
		int MART_ARRIVAL()
		{
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			JsonObject guests = O(Mart, "guest");
			var left = guests.Where(p => G(p.Value, "step") == Code.SHIP_WAIT).Select(p => p.Key).ToList();
			foreach (string id in left)
				guests.Remove(id);
			int room = Math.Max(1, Volume(Code.JURASSIC_MART_HALL, Math.Max(1, Lv(Code.JURASSIC_MART_HALL)))) - guests.Count;
			var income = new List<JsonNode>();
			for (int i = 0; i < room; i++)
			{
				Inc(A, "guests", 1);
				string id = "guest" + G(A, "guests") + "abcdef0123456789"[Random(0, 16)];
				guests[id] = new JsonObject { ["guest_id"] = id, ["step"] = Code.SHOPPING, ["guest_type"] = G(A, "guests") % 5 == 0 ? 1 : 0, ["wish"] = Wish(AnyItem(KINDS)), ["finish"] = "" };
				income.Add(guests[id]);
			}
			Mart["ship"] = D(Now.AddSeconds(ShipTime()));
			Money();
			Time();
			Out["income_guest"] = Arr(income);
			Out["left_guest"] = new JsonArray(left.Select(id => (JsonNode)id).ToArray());
			Out["next_arrival"] = Mart["ship"].ToString();
			return Code.OK;
		}

		JsonObject Guest() { return O(Mart, "guest")[S("guest_id")] as JsonObject; }

		// the guest gets the wished item (exp for the chief) and goes to the counter
		int MART_GIVE()
		{
			JsonObject g = Guest();
			if (g == null || G(g, "step") != Code.SHOPPING)	// a guest already served is not served again
				return Code.REQUEST;
			var item = Wished(g["wish"]);
			int result = Charge(0, 0, N("require_dia"), item);
			if (result != Code.OK)
				return result;
			Exp((int)Math.Ceiling(ItemValue(item, "Exp") * (G(g, "guest_type") == 0 ? 0.5 : 1.0)) * item.count);	// as MartManager.GetMartExp
			g["step"] = Code.COUNTER;
			g["finish"] = D(Now.AddSeconds(COUNTER_TIME));
			Time();
			Money();
			Out["guest"] = new JsonObject { ["guest_id"] = S("guest_id"), ["finish"] = g["finish"].ToString() };
			return Code.OK;
		}

		// the guest pays at the counter (the price the client shows, MartManager.GetMartGold) and waits for the ship
		int MART_COMPLETE()
		{
			JsonObject g = Guest();
			if (g == null)
				return Code.REQUEST;
			if (G(g, "step") == Code.COUNTER)
			{
				var item = Wished(g["wish"]);
				Inc(Mart, "gold", Percent(Code.JURASSIC_MART_CASHIER, (int)Math.Ceiling(ItemValue(item, "Gold") * (G(g, "guest_type") == 0 ? 0.8 : 1.6)) * item.count * (N("is_adv") == 1 ? 2 : 1)) + G(g, "bonus") * (N("is_adv") == 1 ? 2 : 1));
				g["step"] = Code.SHIP_WAIT;
				g["finish"] = "";
			}
			Money();
			Out["guest"] = new JsonObject { ["guest_id"] = S("guest_id"), ["finish"] = "" };
			Out["storage"] = new JsonObject { ["gold"] = G(Mart, "gold"), ["exp"] = G(Mart, "exp") };
			return Code.OK;
		}

		int MART_COLLECT()
		{
			Inc(C, "gold", G(Mart, "gold"));
			Exp(G(Mart, "exp"));
			Mart["gold"] = 0;
			Mart["exp"] = 0;
			Out["chief"] = Chief();
			return Code.OK;
		}

		int MART_GAME_COMFIRM()
		{
			return BUILDING_GAME_CONFIRM();	// a ticket for the cashier game, as for the others
		}

		// a won cashier game serves the guest at once, with a bonus of a tenth of the price a grade (doubled after an ad,
		// with the price, at MART_COMPLETE)
		int MartGame(int times)
		{
			JsonObject g = Guest();
			if (g == null)
				return Code.REQUEST;
			var item = Wished(g["wish"]);
			int bonus = (int)Math.Ceiling(ItemValue(item, "Gold") * 0.8) * item.count * N("grade") / 10;
			if (times > 0)
			{
				g["finish"] = D(Now);
				g["bonus"] = bonus;
			}
			Out["chief"] = Chief();
			Out["guest"] = new JsonObject { ["guest_id"] = S("guest_id"), ["finish"] = g["finish"].ToString() };
			Out["storage"] = new JsonObject { ["bonus"] = bonus * times };
			return Code.OK;
		}

		int MART_GAME_RESULTPRE() { return MartGame(1); }

		int MART_GAME_RESULT() { Inc(C, "ticket", -Math.Min(N("continue"), G(C, "ticket"))); return MartGame(N("grade") == 0 ? 0 : N("is_adv") == 1 ? 2 : 1); }

		// ---- the merchant: A.merchant = {visit_time, left_time, state_<i>, item_<i>}
		JsonObject Merchant { get { return O(A, "merchant"); } }

		void NewMerchant(DateTime visit)
		{
			A["merchant"] = new JsonObject { ["visit_time"] = D(visit), ["left_time"] = D(visit.AddSeconds(MERCHANT_STAY)) };
			for (int i = 0; i < 3; i++)
			{
				Merchant["state_" + i] = Code.M_NONE;
				Merchant["item_" + i] = Wish(AnyItem(KINDS));
			}
		}

		void MerchantOut()
		{
			Time();
			Out["merchant"] = Merchant.DeepClone();
		}

		int MERCHANT()
		{
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			if (A["merchant"] == null || P(Merchant["left_time"]) <= Now)
				NewMerchant(Now.AddSeconds(MERCHANT_WAIT));
			if (N("require_dia") > 0)
			{
				Merchant["visit_time"] = D(Now);
				Merchant["left_time"] = D(Now.AddSeconds(MERCHANT_STAY));
			}
			Money();
			MerchantOut();
			return Code.OK;
		}

		int MERCHANT_HINT()
		{
			int result = Charge(MERCHANT_HINT_GOLD, 0, 0);
			if (result != Code.OK)
				return result;
			Merchant["state_" + N("slot")] = Code.M_SHOW_ITEM_COUNT;
			Money();
			MerchantOut();
			return Code.OK;
		}

		// the wished items for exp and gold, as the client shows them (half the item's Exp and Gold a piece)
		int MERCHANT_REWARD()
		{
			var item = Wished(Merchant["item_" + N("slot")]);
			int result = Charge(0, 0, N("require_dia"), item);
			if (result != Code.OK)
				return result;
			Exp((int)Math.Ceiling(ItemValue(item, "Exp") * 0.5) * item.count);
			Inc(C, "gold", (int)Math.Ceiling(ItemValue(item, "Gold") * 0.5) * item.count);
			Merchant["state_" + N("slot")] = Code.M_COMPLETE;
			Money();
			MerchantOut();
			return Code.OK;
		}

		// the gems the client shows: the sooner after his visit, the more (MerchantManager.GetRewardDia)
		int MERCHANT_COMPLETE()
		{
			if (Enumerable.Range(0, 3).Any(i => G(Merchant, "state_" + i) != Code.M_COMPLETE))
				return Code.REQUEST;
			double stay = (Now - P(Merchant["visit_time"])).TotalSeconds;
			Inc(C, "dia", stay < 1200 ? 10 : stay < 2400 ? 8 : stay < 3600 ? 6 : 5);
			NewMerchant(Now.AddSeconds(MERCHANT_WAIT));
			Money();
			MerchantOut();
			return Code.OK;
		}

		// ---- booths: A.cart = {slot: CARTROW}; the booth's upgrade Volume is its number of open slots
		JsonObject Cart(JsonObject account, int slot)
		{
			JsonObject carts = O(account, "cart");
			return (JsonObject)(carts[slot.ToString()] ??= new JsonObject
			{
				["user_id"] = account["chief"]["user_id"].ToString(), ["slot_id"] = slot, ["state"] = Code.CART_CLOSE, ["count"] = 0, ["gold"] = 0,
				["ad_time"] = "", ["resource"] = 0, ["tool"] = 0, ["treasure"] = 0, ["fb_id"] = "", ["name"] = ""
			});
		}

		static (string kind, int id, int count) CartItem(JsonObject cart)
		{
			string kind = KINDS.FirstOrDefault(k => G(cart, k) != 0) ?? "resource";
			return (kind, G(cart, kind), G(cart, "count"));
		}

		void Empty(JsonObject cart)
		{
			foreach (string k in KINDS)
				cart[k] = 0;
			cart["state"] = Code.CART_CLOSE;
			cart["count"] = 0;
			cart["gold"] = 0;
			cart["ad_time"] = "";
			cart["name"] = "";
		}

		int CART()
		{
			JsonObject owner = Srv.Account(S("user_id"));
			if (owner == null)
				return Code.REQUEST;
			int slots = Math.Max(1, Volume(Code.BOOTH, G(owner["building"]?[Code.BOOTH.ToString()], "level")));
			Time();
			Out["promotion"] = owner["promotion"]?.ToString() ?? "";
			Out["cart"] = Arr(Enumerable.Range(0, slots).Select(i => Cart(owner, i)));
			if (owner != A)
				Touched.Add(owner);
			return Code.OK;
		}

		int CART_SELL()
		{
			JsonObject cart = Cart(A, N("slot_id"));
			var item = (Code.TAB[N("item_type")], N("item_id"), N("count"));
			int result = Charge(0, 0, 0, item);
			if (result != Code.OK)
				return result;
			Empty(cart);
			cart[item.Item1] = item.Item2;
			cart["count"] = item.Item3;
			cart["gold"] = N("gold");
			cart["state"] = Code.CART_SELLING;
			Out["cart"] = cart.DeepClone();
			Money();
			return Code.OK;
		}

		// buying from another player's booth: the item for the price; the seller's slot is sold out until collected
		int CART_BUY()
		{
			JsonObject seller = Srv.Account(S("user_id"));
			JsonObject cart = seller == null ? null : Cart(seller, N("slot_id"));
			if (cart == null || G(cart, "state") != Code.CART_SELLING)
				return Code.CART_GONE;
			var item = CartItem(cart);
			int result = Charge(G(cart, "gold"), 0, 0);
			if (result != Code.OK)
				return result;
			Give(item.kind, item.id, item.count);
			cart["state"] = Code.CART_SOLD_OUT;
			cart["name"] = C["name"].ToString();
			seller["event_flag"] = G(seller, "event_flag") | Code.FLAG_CART_SELL;
			Touched.Add(seller);
			Money();
			O(Out, "chief")["add_gold"] = G(cart, "gold");
			return Code.OK;
		}

		int CART_COLLECT()
		{
			JsonObject cart = Cart(A, N("slot_id"));
			int gold = G(cart, "state") == Code.CART_SOLD_OUT ? G(cart, "gold") : 0;
			Inc(C, "gold", gold);
			if (gold > 0 || G(cart, "state") == Code.CART_SOLD_OUT)
				Empty(cart);
			Out["cart"] = cart.DeepClone();
			Money();
			O(Out, "chief")["add_gold"] = gold;
			return Code.OK;
		}

		// an advert: free once each PROMOTION_TIME, or for gems
		int CART_PROMOTION()
		{
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			JsonObject cart = Cart(A, N("slot_id"));
			cart["ad_time"] = D(Now.AddSeconds(PROMOTION_TIME));
			A["promotion"] = D(Now.AddSeconds(PROMOTION_TIME));
			Time();
			Out["cart"] = cart.DeepClone();
			Out["promotion"] = A["promotion"].ToString();
			Money();
			return Code.OK;
		}

		// a withdrawn listing pays back a fifth of the items' value, as the client shows
		int CART_DESTORY()
		{
			JsonObject cart = Cart(A, N("slot_id"));
			if (G(cart, "state") == Code.CART_SELLING)
			{
				var item = CartItem(cart);
				Inc(C, "gold", (int)Math.Ceiling(ItemValue(item, "Gold") * item.count / 5d));
			}
			Empty(cart);
			Out["cart"] = cart.DeepClone();
			Money();
			return Code.OK;
		}

		// the other players' listings, as USERCART rows {user_id, name, fb_id, item, count, gold}
		JsonArray Listings(Func<(string kind, int id, int count), bool> match)
		{
			return new JsonArray(Srv.Accounts().Where(a => a != A).SelectMany(a => O(a, "cart").Select(p => (JsonObject)p.Value))
				.Where(c => G(c, "state") == Code.CART_SELLING && match(CartItem(c))).Take(20)
				.Select(c => (JsonNode)new JsonObject { ["user_id"] = c["user_id"].ToString(), ["name"] = Srv.Account(c["user_id"].ToString())["chief"]["name"].ToString(), ["fb_id"] = "", ["item"] = CartItem(c).id, ["count"] = G(c, "count"), ["gold"] = G(c, "gold") }).ToArray());
		}

		int CART_VIEW()
		{
			Time();
			Out["cart"] = Listings(i => true);
			return Code.OK;
		}

		// ---- the pterosaur nest: a search each NEST_TIME
		int CART_NEST()
		{
			Time();
			Out["nest_time"] = A["nest_time"]?.ToString() ?? D(Now);
			return Code.OK;
		}

		int CART_NEST_RESET()
		{
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			A["nest_time"] = D(Now);
			Money();
			return CART_NEST();
		}

		int CART_NEST_FIND()
		{
			A["nest_time"] = D(Now.AddSeconds(NEST_TIME));
			string kind = Code.TAB[N("item_type")];
			Out["cart"] = Listings(i => i.kind == kind && i.id == N("item_id"));
			return CART_NEST();
		}

		// ---- the shop (MySource_Shop GLOBAL_ANDROID): gems by payment or by ad, gold and tickets for gems
		// gems (Item 0) are bought; gold (1) and tickets (2) exchanged
		BsonDocument Product(bool gems)
		{
			return Tables.Rows(T["Shop"]["GLOBAL_ANDROID"]).FirstOrDefault(r => (Tables.I(r, "Item") == 0) == gems && Tables.I(r, "ProductNo") == N("product_no") && Tables.I(r, "Version") == N("version"));
		}

		int Count(BsonDocument row)
		{
			return Tables.I(row, "BasicCount") + Tables.I(row, G(C, "v_count") == 0 ? "FirstBonus" : "SecondBonus");
		}

		int SHOP_FREE_BUY()
		{
			BsonDocument row = Product(true);
			if (row == null || G(A, "left_num") <= 0)
				return Code.REQUEST;
			Inc(A, "left_num", -1);
			Inc(C, "dia", Count(row));
			Inc(C, "v_count", 1);
			Inc(C, "v_point", Tables.I(row, "VipPoint"));
			Money();
			Out["left_num"] = G(A, "left_num");
			return Code.OK;
		}

		// a payment starts in the store (IAP); the payload names the product
		int SHOP_INFO()
		{
			BsonDocument row = Product(true);
			if (row == null)
				return Code.REQUEST;
			Out["payload"] = new JsonObject { ["user_id"] = C["user_id"].ToString(), ["product_no"] = N("product_no"), ["version"] = N("version") }.ToJsonString();
			Out["sig_code"] = row.GetValue("SigCode", "").ToString();
			return Code.OK;
		}

		// the store's receipt for a paid purchase (IAP): the product named by SHOP_INFO's payload
		int SHOP_BUY()
		{
			JsonNode payload = JsonNode.Parse(S("payload"));
			In["product_no"] = G(payload, "product_no");
			In["version"] = G(payload, "version");
			BsonDocument row = Product(true);
			if (row == null)
				return Code.REQUEST;
			Inc(C, "dia", Count(row));
			Inc(C, "v_count", 1);
			Inc(C, "v_point", Tables.I(row, "VipPoint"));
			Money();
			return Code.OK;
		}

		int SHOP_EXCHANGE()
		{
			BsonDocument row = Product(false);
			if (row == null)
				return Code.REQUEST;
			int result = Charge(0, (int)row.GetValue("Price", 0).ToDouble(), 0);
			if (result != Code.OK)
				return result;
			Reward(Tables.I(row, "Item") == 1 ? Code.GOLD_ITEM : Code.TICKET_ITEM, Count(row));
			Money();
			return Code.OK;
		}

		// ---- the UFO: lands at open, leaves at close, sells gold, tickets and a treasure for gems
		JsonObject Ufo { get { return O(A, "ufo"); } }

		void UfoOut()
		{
			Time();
			Out["open"] = Ufo["open"].ToString();
			Out["close"] = Ufo["close"].ToString();
		}

		int SHOP_UFO_STORE()
		{
			if (Ufo["close"] == null || P(Ufo["close"]) <= Now)
			{
				var treasure = AnyItem("treasure");
				A["ufo"] = new JsonObject
				{
					["open"] = D(Now.AddSeconds(UFO_WAIT)), ["close"] = D(Now.AddSeconds(UFO_WAIT + UFO_STAY)),
					["products"] = new JsonArray(
						new JsonObject { ["no"] = 1, ["gem"] = 5, ["item_type"] = 1, ["item_no"] = 0, ["item_count"] = 500 },
						new JsonObject { ["no"] = 2, ["gem"] = 5, ["item_type"] = 2, ["item_no"] = 0, ["item_count"] = 3 },
						new JsonObject { ["no"] = 3, ["gem"] = 10, ["item_type"] = 3, ["item_no"] = treasure.id, ["item_count"] = 1 })
				};
			}
			UfoOut();
			Out["interval"] = UFO_WAIT;
			Out["products"] = Ufo["products"].DeepClone();
			return Code.OK;
		}

		int SHOP_UFO_BUY()
		{
			JsonNode p = ((JsonArray)Ufo["products"])?.FirstOrDefault(x => G(x, "no") == N("product_id"));
			if (p == null)
				return Code.REQUEST;
			int result = Charge(0, G(p, "gem"), 0);
			if (result != Code.OK)
				return result;
			if (G(p, "item_type") == 0)
				Reward(Code.GEM, G(p, "item_count"));
			else if (G(p, "item_type") == 1)
				Reward(Code.GOLD_ITEM, G(p, "item_count"));
			else if (G(p, "item_type") == 2)
				Reward(Code.TICKET_ITEM, G(p, "item_count"));
			else
				Give("treasure", G(p, "item_no"), G(p, "item_count"));
			Ufo["close"] = D(Now);
			Money();
			UfoOut();
			return Code.OK;
		}
	}
}
