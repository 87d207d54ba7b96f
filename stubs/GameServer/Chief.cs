// Stands in for the game server's ACCOUNT_* and CHIEF_* commands: log-in, a new village, the chief, tickets, levels,
// daily buffs and rewards.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using MongoDB.Bson;

namespace GameServer
{
	partial class Call
	{
		const int TICKET_TIME = 600, TICKET_MAX = 10, ADV_TIME = 1800;	// TICKET_MAX: Extern.MAX_TICKET

		int ACCOUNT_SESSION()
		{
			string user = S("username"), pass = S("password");
			if (S("unionid").Length > 0)	// WeChat: one account per union id, made at its first sign-in
			{
				user = "wechat-" + S("unionid");
				if (Srv.Account(user) == null)
					Srv.AddAccount(NewAccount(user, pass));
			}
			JsonObject a = Srv.Account(user);
			if (N("logintype") == 0)
			{
				if (a != null)
					return Code.NAME_TAKEN;
				Srv.AddAccount(a = NewAccount(user, pass));
			}
			else if (a == null || a["password"].ToString() != pass)
				return Code.WRONG_LOGIN;
			A = a;
			Touched.Add(a);
			Session s = Srv.OpenSession(user);
			Out["session_key"] = s.Key;
			Out["encrypt_key"] = s.EncryptKey;
			Out["guid"] = a["guid"].ToString();
			Out["dragon_times"] = G(a, "dragon_times");
			Out["tool_times"] = G(a, "tool_times");
			Out["is_create"] = G(a, "named") == 1 ? 0 : 1;
			return Code.OK;
		}

		// a village as the static data opens it at level 1
		JsonObject NewAccount(string user, string pass)
		{
			A = new JsonObject
			{
				["username"] = user, ["password"] = pass, ["guid"] = Guid.NewGuid().ToString(), ["named"] = 0,
				["chief"] = new JsonObject
				{
					["lv"] = 1, ["exp"] = 0, ["gold"] = 5000, ["dia"] = 100, ["ticket"] = TICKET_MAX, ["ticket_update"] = D(Now.AddSeconds(TICKET_TIME)),
					["name"] = user, ["user_id"] = user, ["v_point"] = 0, ["v_count"] = 0, ["bonus_expire_date"] = ""
				},
				["adv_expiretime"] = 0, ["dragon_times"] = 0, ["tool_times"] = 0, ["gold_mine"] = D(Now),
				["post"] = new JsonArray(new JsonObject { ["post_id"] = "1", ["msg_id"] = 0, ["expire_date"] = D(Now.AddDays(30)), ["reward_type"] = Code.GEM, ["reward_count"] = 10, ["new"] = 1 })
			};
			foreach (BsonDocument r in Tables.Rows(T["Buildings"]["Open"]).Where(r => Tables.I(r, "OpenLv") <= 1 && Tables.I(r, "BeginLv") >= 1))
				SetBuilding(Tables.I(r, "No"), Tables.I(r, "BeginLv"), "");
			var free = Tables.Rows(T["WorkerHut"]).Where(r => Tables.I(r, "No") < 100 && Tables.I(r, "GetGold") == 0 && Tables.I(r, "GetDia") == 0).ToList();
			foreach (BsonDocument r in free.Count > 0 ? free : Tables.Rows(T["WorkerHut"]).Take(1).ToList())
				NewWorker(r);
			NewQuests();
			return A;
		}

		int ACCOUNT_NEW_USER()
		{
			if (G(A, "named") == 1)
				return Code.NEW_USER_DONE;
			C["name"] = S("name");
			A["named"] = 1;
			return Code.OK;
		}

		int ACCOUNT_ADD_ADVTIME()
		{
			A["adv_expiretime"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ADV_TIME;
			Out["adv_expiretime"] = G(A, "adv_expiretime");
			return Code.OK;
		}

		int CHIEF()
		{
			if (A["left_date"]?.ToString() != Now.ToString("yyyy-MM-dd"))
			{
				A["left_date"] = Now.ToString("yyyy-MM-dd");
				A["left_num"] = 5;	// free gems a day
			}
			Time();
			Out["chief"] = Chief();
			foreach (string kind in KINDS)
				Out[kind] = Inventory(kind);
			Out["left_num"] = G(A, "left_num");
			Out["adv_expiretime"] = G(A, "adv_expiretime");
			bool sold = O(A, "cart").Any(p => G(p.Value, "state") == Code.CART_SOLD_OUT);
			bool post = ((JsonArray)A["post"]).Count > 0;	// mail held is mail not taken (POST_REWARD removes it)
			Out["event_flag"] = (sold ? Code.FLAG_CART_SELL : 0) | (post ? Code.FLAG_POST : 0);
			return Code.OK;
		}

		// tickets come back one each TICKET_TIME up to TICKET_MAX; the next time is always ahead
		int CHIEF_CHARGE()
		{
			DateTime next = P(C["ticket_update"]);
			while (next <= Now)
			{
				if (G(C, "ticket") < TICKET_MAX)
					Inc(C, "ticket", 1);
				next = next.AddSeconds(TICKET_TIME);
			}
			C["ticket_update"] = D(next);
			Time();
			Out["chief"] = Chief();
			return Code.OK;
		}

		int CHIEF_LEVEL_UP()
		{
			int lv = G(C, "lv");
			BsonDocument next = T.Level(lv + 1);
			if (next == null || G(C, "exp") < Tables.I(T.Level(lv), "ExpTotalVolume"))
				return Code.REQUEST;
			C["lv"] = lv + 1;
			Inc(C, "gold", Tables.I(next, "RewardGold"));
			Inc(C, "dia", Tables.I(next, "RewardDia"));
			Out["chief"] = Chief();
			Out["building"] = new JsonArray(Tables.Rows(T["Buildings"]["Open"]).Where(r => Tables.I(r, "OpenLv") == lv + 1)
				.Select(r => (JsonNode)Building(Tables.I(r, "No"))).ToArray());
			Out["quest"] = Arr(NewQuests());
			return Code.OK;
		}

		// one buff of the BuffEvent table a day, until midnight, kept with the account (A.buff = {date, buff_id}; 0: none), and
		// its row's Value: a count on the count days, a percent on the gold and task board days
		int CHIEF_BUFF()
		{
			var buffs = Tables.Rows(T["BuffEvent"]).ToList();
			if (A["buff"]?["date"]?.ToString() != Now.ToString("yyyy-MM-dd"))
				A["buff"] = new JsonObject { ["date"] = Now.ToString("yyyy-MM-dd"), ["buff_id"] = buffs.Count == 0 ? 0 : Tables.I(buffs[Now.DayOfYear % buffs.Count], "No") };
			BsonDocument row = Tables.Find(T["BuffEvent"], "No", G(A["buff"], "buff_id"));
			Time();
			Out["expire"] = D(Now.Date.AddDays(1));
			Out["buffs"] = row == null ? new JsonArray() : new JsonArray(new JsonObject { ["buff_id"] = Tables.I(row, "No"), ["value"] = Tables.I(row, "Value") });
			return Code.OK;
		}

		// the buildings of each day as BuffManager maps them (the hunting ground's dinos on the smithy's day, as DinoInfoBox shows them)
		static readonly int[][] BUFF_BUILDINGS = { new[] { 108, 109, 113 }, new[] { 107, 112 }, new[] { 110, 111, 114 }, new[] { Code.PET },
			new[] { Code.HARBOR }, new[] { Code.JURASSIC_MART_CASHIER }, new[] { Code.TASK_BOARD } };

		// the day's bonus at a building: count + it (BuffManager.BuffBonusCount), or count × (1 + it/100) (BuffBonusPercent)
		int Bonus(int building)
		{
			int day = A["buff"]?["date"]?.ToString() == Now.ToString("yyyy-MM-dd") ? G(A["buff"], "buff_id") : 0;
			return day > 0 && BUFF_BUILDINGS[day - 1].Contains(building) ? Tables.I(Tables.Find(T["BuffEvent"], "No", day), "Value") : 0;
		}

		int Percent(int building, int count) { return (int)Math.Ceiling(count * (1.0f + Bonus(building) / 100.0f)); }

		// the login calendar: days claimed, and the day last claimed
		int CHIEF_DAILYINFO()
		{
			if (A["daily_date"]?.ToString() == Now.ToString("yyyy-MM-dd"))
				return Code.DAILY_DONE;
			Time();
			Out["day"] = G(A, "daily_day");
			return Code.OK;
		}

		int CHIEF_DAILY()
		{
			if (A["daily_date"]?.ToString() == Now.ToString("yyyy-MM-dd"))
				return Code.DAILY_DONE;
			int day = G(A, "daily_day") % 28 + 1;
			A["daily_day"] = G(A, "daily_day") + 1;
			A["daily_date"] = Now.ToString("yyyy-MM-dd");
			BsonDocument row = Tables.Find(T["Daily"]["daily"], "day", day);
			Reward(Tables.I(row, "rewardtype"), Tables.I(row, "rewardcount") * (N("is_adv") == 1 ? 2 : 1));
			Time();
			Money();
			Out["day"] = day;
			return Code.OK;
		}

		int CHIEF_ADS()
		{
			Reward(N("item"), N("count"));
			Money();
			return Code.OK;
		}

		// the orc's chest: a treasure the chief can hold, or exp
		int CHIEF_OAK()
		{
			var treasures = Tables.Rows(T["Items"]["treasure"]).Where(r => Tables.I(r, "OpenLv") <= G(C, "lv")).ToList();
			int item = treasures.Count > 0 && Random(0, 2) == 0 ? Tables.I(Pick(treasures), "No") : 0;
			int count = item == 0 ? 10 * G(C, "lv") : 1;
			if (item == 0)
				Exp(count);
			else
				Give("treasure", item, count);
			Out["reward"] = new JsonObject { ["treasure_item"] = item, ["treasure_count"] = count };
			Money();
			return Code.OK;
		}

		// the wanted dinosaurs in the field
		int CHIEF_SPECAIL()
		{
			Out["special_dino"] = ((JsonArray)(A["special_dino"] ??= new JsonArray())).DeepClone();
			return Code.OK;
		}

		// DailyRewardItems GEM, GOLD, TICKET, EXP
		void Reward(int type, int count)
		{
			switch (type)
			{
				case Code.GEM: Inc(C, "dia", count); break;
				case Code.GOLD_ITEM: Inc(C, "gold", count); break;
				case Code.TICKET_ITEM: Inc(C, "ticket", count); break;
				case Code.EXP: Exp(count); break;
			}
		}
	}
}
