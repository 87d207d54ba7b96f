// Stands in for the game server's BUILDING_*, WORKER_*, INSTITUTE_* and PET_* commands: buildings opened and upgraded,
// workers at work and their harvests, research, pets and the mini-game rewards kept in the portal buildings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MongoDB.Bson;

namespace GameServer
{
	partial class Call
	{
		// ---- buildings: A.building = {id: {building_id, level, finish}}
		JsonObject Building(int id)
		{
			return (JsonObject)(O(A, "building")[id.ToString()] ?? new JsonObject { ["building_id"] = id, ["level"] = 0, ["finish"] = "" }).DeepClone();
		}

		int Lv(int id) { return G(A["building"]?[id.ToString()], "level"); }

		void SetBuilding(int id, int level, string finish)
		{
			O(A, "building")[id.ToString()] = new JsonObject { ["building_id"] = id, ["level"] = level, ["finish"] = finish };
		}

		int Volume(int id, int lv) { return Tables.I(T.Upgrade(id, lv), "Volume"); }

		int BUILDING()
		{
			Time();
			Out["building"] = new JsonArray(Tables.Rows(T["Buildings"]["Open"]).Select(r => (JsonNode)Building(Tables.I(r, "No"))).ToArray());	// the unbuilt too, at level 0
			return Code.OK;
		}

		int BUILDING_REPAIR()
		{
			int id = N("building_id");
			BsonDocument open = T.Open(id);
			int result = Charge(Tables.I(open, "OpenGold"), 0, N("require_dia"), Res(open, "OpenRes", 4));
			if (result != Code.OK)
				return result;
			SetBuilding(id, Lv(id), D(Now.AddSeconds(Tables.I(open, "OpenTime"))));
			Money();
			Out["building"] = new JsonObject { ["datetime"] = D(Now), ["finish"] = O(A, "building")[id.ToString()]["finish"].ToString() };
			return Code.OK;
		}

		int BUILDING_COMPLETE()
		{
			int id = N("building_id");
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			SetBuilding(id, Math.Max(1, Lv(id)), "");
			if (id == Code.GOLD_MINE)
				A["gold_mine"] = D(Now);
			Money();
			Out["building"] = new JsonObject { ["level"] = Lv(id) };
			return Code.OK;
		}

		int BUILDING_UPGRADE()
		{
			int id = N("building_id"), level = N("level");
			BsonDocument row = T.Upgrade(id, level);
			if (row == null)
				return Code.REQUEST;
			int result = Charge(Tables.I(row, "ExpandGold"), Tables.I(row, "ExpandDia"), N("require_dia"), Res(row, "ExpandRes", 4));
			if (result != Code.OK)
				return result;
			SetBuilding(id, level, "");
			Money();
			Out["building"] = new JsonObject { ["level"] = level };
			return Code.OK;
		}

		// ---- the mini-games of HUNTERS_HUT, PICKAXE and SAW: a ticket, then a reward kept in the building until collected
		static string Storage(int building)
		{
			return building == Code.HUNTERS_HUT ? "hunt" : building == Code.PICKAXE ? "mine" : building == Code.SAW ? "wood" : null;
		}

		int BUILDING_GAME_CONFIRM()
		{
			if (G(C, "ticket") <= 0)
				return Code.TICKET;
			Inc(C, "ticket", -1);
			Out["game_id"] = Guid.NewGuid().ToString("N");
			Out["chief"] = Chief();
			return Code.OK;
		}

		// the production's rewards, once per hit, and its treasure by chance; doubled after an ad
		JsonObject GameResult(int times)
		{
			BsonDocument p = T.Production(N("resource_id"));
			int hits = Math.Max(1, N("success"));
			int[] res = Tables.Ints(p, "Reward2"), counts = Tables.Ints(p, "Reward2Count");
			var rows = new JsonArray(res.Select((id, i) => (JsonNode)new JsonObject { ["item"] = id, ["count"] = counts[i] * hits * times }).Where(r => G(r, "item") != 0).ToArray());
			return new JsonObject { ["exp"] = Tables.I(p, "Reward1") * hits * times, ["gold"] = 0, ["resource"] = rows, ["treasure"] = Treasure(p, times) };
		}

		JsonArray Treasure(BsonDocument p, int times)
		{
			int[] ids = Tables.Ints(p, "Random1"), percent = Tables.Ints(p, "RandomPercent"), counts = Tables.Ints(p, "Random1Count");
			return new JsonArray(ids.Select((id, i) => (id, i)).Where(t => t.id != 0 && Random(0, 100) < percent[t.i])
				.Select(t => (JsonNode)new JsonObject { ["item"] = t.id, ["count"] = counts[t.i] * times }).ToArray());
		}

		int BUILDING_GAME_RESULTPRE()
		{
			Out["game_result"] = GameResult(1);
			return Code.OK;
		}

		int BUILDING_GAME_RESULT()
		{
			Inc(C, "ticket", -Math.Min(N("continue"), G(C, "ticket")));	// a ticket for each continue
			Out["chief"] = Chief();
			if (N("success") == 0)
				return Code.OK;
			JsonObject result = GameResult(N("is_adv") == 1 ? 2 : 1);
			JsonObject store = O(O(A, "storage"), Storage(N("building_id")));
			JsonObject old = store["result"] as JsonObject;
			if (old != null)
			{
				Inc(result, "exp", G(old, "exp"));
				foreach (string kind in new[] { "resource", "treasure" })
					foreach (JsonNode row in (JsonArray)old[kind])
						((JsonArray)result[kind]).Add(row.DeepClone());
			}
			store["source"] = N("resource_id");
			store["result"] = result;
			Out["game_result"] = result.DeepClone();
			return Code.OK;
		}

		int BUILDING_STORAGE()
		{
			foreach (string key in new[] { "hunt", "mine", "wood" })
				O(O(A, "storage"), key)["source"] ??= 0;
			Out["storage"] = O(A, "storage").DeepClone();
			return Code.OK;
		}

		int BUILDING_COLLECT()
		{
			JsonObject store = O(O(A, "storage"), Storage(N("building_id")));
			if (store["result"] is JsonObject result)
			{
				Exp(G(result, "exp"));
				foreach (string kind in new[] { "resource", "treasure" })
					foreach (JsonNode row in (JsonArray)result[kind])
						Give(kind, G(row, "item"), G(row, "count"));
			}
			store.Clear();
			store["source"] = 0;
			Money();
			return Code.OK;
		}

		// gold piles up at the upgrade table's Volume a minute, up to the config's max_gold
		int BUILDING_GOLD_MINE()
		{
			Time();
			Out["collect_time"] = A["gold_mine"].ToString();
			return Code.OK;
		}

		int BUILDING_GOLD_MINE_COLLECT()
		{
			int minutes = (int)(Now - P(A["gold_mine"])).TotalMinutes;
			int.TryParse(T.Config("max_gold"), out int max);
			int gold = Math.Min(minutes * Volume(Code.GOLD_MINE, Lv(Code.GOLD_MINE)), max);
			Inc(C, "gold", gold * (N("is_adv") == 1 ? 2 : 1));
			A["gold_mine"] = D(Now);
			Time();
			Out["collect_time"] = A["gold_mine"].ToString();
			Out["chief"] = Chief();
			return Code.OK;
		}

		// ---- workers: A.worker = {id: {worker_id, hp, building, product, tool, finish_time}}
		void NewWorker(BsonDocument row)
		{
			int id = Tables.I(row, "No");
			O(A, "worker")[id.ToString()] = new JsonObject { ["worker_id"] = id, ["hp"] = Tables.I(row, "HP"), ["building"] = Code.BONEFIRE, ["product"] = 0, ["tool"] = 0, ["finish_time"] = "" };
		}

		JsonObject Worker(int id) { return (JsonObject)O(A, "worker")[id.ToString()]; }

		int WORKER()
		{
			Time();
			Out["worker"] = Arr(O(A, "worker").Select(p => p.Value));
			return Code.OK;
		}

		int WORKER_ADD()
		{
			BsonDocument row = T.Worker(N("worker_id"));
			if (row == null || Worker(N("worker_id")) != null)
				return Code.REQUEST;
			int result = Charge(Tables.I(row, "GetGold"), Tables.I(row, "GetDia"), 0);
			if (result != Code.OK)
				return result;
			NewWorker(row);
			Money();
			Out["worker"] = Worker(N("worker_id")).DeepClone();
			return Code.OK;
		}

		// research shortens a make time by the institute level's bonus (mutations have no institute row)
		int MakeTime(string group, int id, int time)
		{
			int lv = G(O(A, "institute")[group + id], "level");
			int[] bonus = Tables.Ints(T.Institute(group, id) ?? new BsonDocument(), "UpgradeBonus");
			return lv >= 2 && lv - 2 < bonus.Length ? time - (int)(time * bonus[lv - 2] / 100.0f) : time;
		}

		// jobs of a building run one after another (the hunting ground's side by side)
		IEnumerable<JsonObject> Busy(int building)
		{
			return O(A, "worker").Select(p => (JsonObject)p.Value).Where(w => G(w, "building") == building && P(w["finish_time"]) > Now);
		}

		int WORKER_RESOURCE()
		{
			int building = N("building_id"), id = N("resource_id");
			BsonDocument p = T.Production(id);
			JsonObject w = Worker(N("worker_id"));
			if (p == null || w == null)
				return Code.REQUEST;
			int result = Charge(0, 0, N("require_dia"), ("tool", Tables.I(p, "Tool1"), Tables.I(p, "Tool1Count")), ("tool", Tables.I(p, "Tool2"), Tables.I(p, "Tool2Count")));
			if (result != Code.OK)
				return result;
			// the time the client shows: Extern.GetAdjustTime (a beginner's jobs take 22 s, 14 s with the speed-up ad)
			int time = MakeTime("production", id, Tables.I(p, "WorkTime"));
			bool adv = G(A, "adv_expiretime") > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			time = G(A, "dragon_times") >= 50 ? (adv ? time : (int)(time * 1.5f)) : (adv ? 14 : 22);
			DateTime start = building == Code.HUNTING_GROUND ? Now : Busy(building).Select(x => P(x["finish_time"])).DefaultIfEmpty(Now).Max();
			w["building"] = building;
			w["product"] = id;
			w["tool"] = 0;
			w["finish_time"] = D(start.AddSeconds(time));
			Inc(A, "dragon_times", 1);
			if (A["special_dino"] is JsonArray wanted && wanted.FirstOrDefault(x => (int)x == id) is JsonNode hunted)
				wanted.Remove(hunted);
			Money();
			Out["worker"] = new JsonObject { ["worker_id"] = N("worker_id"), ["datetime"] = D(Now), ["building"] = building, ["product"] = id, ["finish_time"] = w["finish_time"].ToString() };
			Out["dragon_times"] = G(A, "dragon_times");
			return Code.OK;
		}

		int WORKER_TOOL()
		{
			int building = N("building_id"), id = N("tool_id");
			BsonDocument r = T.ToolRecipe(id);
			JsonObject w = Worker(N("worker_id"));
			if (r == null || w == null)
				return Code.REQUEST;
			int result = Charge(0, 0, N("require_dia"), Res(r, "MakeRes", 3));
			if (result != Code.OK)
				return result;
			// Extern.GetAdjustToolTime: a beginner's first 20 tools take 30 s
			int time = G(A, "tool_times") < 20 ? 30 : MakeTime("tool", id, Tables.I(r, "MakeTime"));
			DateTime start = Busy(building).Select(x => P(x["finish_time"])).DefaultIfEmpty(Now).Max();
			w["building"] = building;
			w["product"] = 0;
			w["tool"] = id;
			w["finish_time"] = D(start.AddSeconds(time));
			Inc(A, "tool_times", 1);
			Money();
			Out["tool_times"] = G(A, "tool_times");
			Out["worker"] = new JsonObject { ["worker_id"] = N("worker_id"), ["building"] = building, ["tool"] = id, ["finish_time"] = w["finish_time"].ToString(), ["datetime"] = D(Now) };
			return Code.OK;
		}

		// the job ends now; the jobs queued behind it in the building move up as much (degree_time)
		int WORKER_COMPLETE()
		{
			JsonObject w = Worker(N("worker_id"));
			if (w == null)
				return Code.REQUEST;
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			DateTime finish = P(w["finish_time"]);
			int degree = finish > Now ? -(int)(finish - Now).TotalSeconds : 0;
			int building = G(w, "building");
			foreach (JsonObject x in (building == Code.HUNTING_GROUND ? new[] { w } : Busy(building)).ToList())
				x["finish_time"] = D(P(x["finish_time"]).AddSeconds(degree));
			Time();
			Money();
			Out["worker"] = new JsonObject { ["worker_id"] = N("worker_id"), ["degree_time"] = degree };
			return Code.OK;
		}

		int WORKER_COLLECT()
		{
			JsonObject w = Worker(N("worker_id"));
			if (w == null)
				return Code.REQUEST;
			var wanted = (JsonArray)(A["special_dino"] ??= new JsonArray());
			if (G(w, "product") != 0)
			{
				BsonDocument p = T.Production(G(w, "product"));
				int[] res = Tables.Ints(p, "Reward2"), counts = Tables.Ints(p, "Reward2Count");
				for (int i = 0; i < res.Length; i++)
					Give("resource", res[i], counts[i] + Bonus(G(w, "building")));
				foreach (JsonNode t in Treasure(p, 1))
					Give("treasure", G(t, "item"), G(t, "count"));
				Exp(Tables.I(p, "Reward1"));
				// a hunted dinosaur now and then brings a wanted one to the field
				var mutations = Tables.Rows(T["ProductionList"]["mutation"]).Where(r => Tables.I(r, "OpenLv") <= G(C, "lv") && !wanted.Any(x => (int)x == Tables.I(r, "No"))).ToList();
				if (T["ProductionList"]["dino"].AsBsonDocument.Values.Any(r => Tables.I(r.AsBsonDocument, "No") == G(w, "product")) && mutations.Count > 0 && Random(0, 3) == 0)
					wanted.Add(Tables.I(Pick(mutations), "No"));
			}
			else if (G(w, "tool") != 0)
			{
				BsonDocument r = T.ToolRecipe(G(w, "tool"));
				Give("tool", G(w, "tool"), Math.Max(1, Tables.I(r, "OutPut")) + Bonus(G(w, "building")));
				Exp(Tables.I(r, "Exp"));
			}
			w["building"] = Code.BONEFIRE;
			w["product"] = 0;
			w["tool"] = 0;
			w["finish_time"] = "";
			Money();
			Out["worker"] = new JsonObject { ["worker_id"] = N("worker_id"), ["building"] = Code.BONEFIRE };
			Out["special_dino"] = wanted.DeepClone();
			return Code.OK;
		}

		// ---- research: A.institute = {"production<id>" or "tool<id>": {product, level, finish_time}}; level 1 is no research
		static string Group(int type) { return type == Code.ITEM_TOOL ? "tool" : "production"; }

		JsonObject Research(string group, int id)
		{
			return (JsonObject)(O(A, "institute")[group + id] ??= new JsonObject { ["product"] = id, ["level"] = 1, ["finish_time"] = "" });
		}

		int INSTITUTE()
		{
			JsonArray Rows(string group)
			{
				return new JsonArray(Tables.Rows(T["Institute"][group]).Select(r => (JsonNode)Research(group, Tables.I(r, "No")).DeepClone()).ToArray());
			}
			Time();
			Out["institute"] = new JsonObject { ["resource"] = Rows("production"), ["tool"] = Rows("tool") };
			return Code.OK;
		}

		int INSTITUTE_START()
		{
			string group = Group(N("type"));
			BsonDocument row = T.Institute(group, N("product"));
			int i = N("level") - 2;
			int[] money = Tables.Ints(row ?? new BsonDocument(), "UpgradeMoney");
			if (row == null || i < 0 || i >= money.Length)
				return Code.REQUEST;
			int At(string key) { int[] a = Tables.Ints(row, key); return i < a.Length ? a[i] : 0; }
			int result = Charge(money[i], 0, N("require_dia"), ("resource", At("UpgradeRes1"), At("UpgradeRes1Count")), ("resource", At("UpgradeRes2"), At("UpgradeRes2Count")));
			if (result != Code.OK)
				return result;
			JsonObject r = Research(group, N("product"));
			r["finish_time"] = D(Now.AddSeconds(At("UpgradeTime")));
			Time();
			Money();
			Out["institute"] = new JsonObject { ["product"] = N("product"), ["level"] = G(r, "level"), ["finish"] = r["finish_time"].ToString() };
			return Code.OK;
		}

		int INSTITUTE_END()
		{
			JsonObject r = Research(Group(N("type")), N("product"));
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			if (r["finish_time"].ToString().Length > 0)
				Inc(r, "level", 1);
			r["finish_time"] = "";
			Money();
			Out["institute"] = new JsonObject { ["product"] = N("product"), ["level"] = G(r, "level") };
			return Code.OK;
		}

		// ---- pets: A.pet = {id: {pet_id, next_time}}; an egg each Gifttime
		int PET()
		{
			Time();
			Out["pet"] = Arr(O(A, "pet").Select(p => p.Value));
			return Code.OK;
		}

		int PET_BUY()
		{
			BsonDocument row = T.Pet(N("pet_id"));
			if (row == null)
				return Code.REQUEST;
			int result = Charge(Tables.I(row, "SaleGold"), Tables.I(row, "SaleDia"), 0);
			if (result != Code.OK)
				return result;
			JsonObject pet = new JsonObject { ["pet_id"] = N("pet_id"), ["next_time"] = D(Now.AddSeconds(Tables.I(row, "Gifttime"))) };
			O(A, "pet")[N("pet_id").ToString()] = pet;
			Money();
			Out["pet"] = pet.DeepClone();
			return Code.OK;
		}

		int PET_PLAY()
		{
			JsonNode pet = O(A, "pet")[N("pet_id").ToString()];
			if (pet == null)
				return Code.REQUEST;
			pet["next_time"] = D(P(pet["next_time"]).AddSeconds(-N("seconds")));
			Out["pet"] = pet.DeepClone();
			return Code.OK;
		}

		// one of the rewards of the pet's gift box type
		int PET_REWARD()
		{
			JsonNode pet = O(A, "pet")[N("pet_id").ToString()];
			if (pet == null)
				return Code.REQUEST;
			BsonDocument row = T.Pet(N("pet_id"));
			var rewards = Tables.Rows(T["Pets"]["reward"]).Where(r => Tables.I(r, "Giftboxtype") == Tables.I(row, "Giftboxtype")).ToList();
			int type = rewards.Count > 0 ? Tables.I(Pick(rewards), "Rewardtype") : Code.GOLD_ITEM;
			int count = (type == Code.GOLD_ITEM ? 100 : type == Code.EXP ? 20 : type == Code.GEM ? 2 : 1) + Bonus(Code.PET);
			Reward(type, count);
			pet["next_time"] = D(Now.AddSeconds(Tables.I(row, "Gifttime")));
			Out["pet"] = pet.DeepClone();
			Out["reward"] = new JsonObject { ["type"] = type, ["count"] = count };
			Money();
			return Code.OK;
		}
	}
}
