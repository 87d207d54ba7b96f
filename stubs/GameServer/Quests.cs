// Stands in for the game server's QUEST_*, BOARD_*, MISSION_*, ACHIEVEMENT_REWARD and POST commands: story and daily
// quests, the task board's orders, the shared weekly-style mission, achievement rewards and the mailbox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MongoDB.Bson;

namespace GameServer
{
	partial class Call
	{
		const int BOARD_SLOTS = 4, BOARD_COOLDOWN = 60, MISSION_TIME = 120, MISSION_PERSONAL = 5, MISSION_TOTAL = 20, MISSION_SUPPLY = 10;

		// ---- story quests (Quest "require"): A.quest = {id: {quest_id, state, count}}, A.quest_done = [ids]
		// every quest of the chief's level whose previous quest is done is given, once
		List<JsonNode> NewQuests()
		{
			JsonObject quests = O(A, "quest");
			var done = ((JsonArray)(A["quest_done"] ??= new JsonArray())).Select(x => (int)x).ToList();
			var added = new List<JsonNode>();
			foreach (BsonDocument r in Tables.Rows(T["Quest"]["require"]))
			{
				int no = Tables.I(r, "no"), pre = Tables.I(r, "prequest");
				if (Tables.I(r, "level") > G(C, "lv") || quests[no.ToString()] != null || done.Contains(no) || (pre != 0 && !done.Contains(pre)))
					continue;
				quests[no.ToString()] = new JsonObject { ["quest_id"] = no, ["state"] = Code.Q_NEW, ["count"] = 0 };
				added.Add(quests[no.ToString()]);
			}
			return added;
		}

		int QUEST_SCENRIO()
		{
			Out["quest"] = Arr(O(A, "quest").Select(p => p.Value));
			return Code.OK;
		}

		int QUEST_SCENRIO_COMPLETE()
		{
			JsonNode q = O(A, "quest")[N("quest_id").ToString()];
			if (q == null)
				return Code.REQUEST;
			Inc(q, "count", N("count"));
			if (G(q, "count") >= Tables.I(Tables.Find(T["Quest"]["require"], "no", N("quest_id")), "typecount"))
				q["state"] = Code.Q_COMPLETE;
			Out["quest"] = q.DeepClone();
			return Code.OK;
		}

		int QUEST_SCENRIO_REWARD()
		{
			JsonNode q = O(A, "quest")[N("quest_id").ToString()];
			if (q == null || G(q, "state") != Code.Q_COMPLETE)
				return Code.REQUEST;
			BsonDocument r = Tables.Find(T["Quest"]["require"], "no", N("quest_id"));
			Exp(Tables.I(r, "exp"));
			Inc(C, "gold", Tables.I(r, "gold"));
			Inc(C, "dia", Tables.I(r, "dia"));
			Inc(C, "ticket", Tables.I(r, "minigameticket"));
			O(A, "quest").Remove(N("quest_id").ToString());
			((JsonArray)(A["quest_done"] ??= new JsonArray())).Add(N("quest_id"));
			Money();
			Out["quest"] = new JsonObject { ["quest_id"] = N("quest_id"), ["state"] = Code.Q_REWARD, ["count"] = G(q, "count") };
			Out["new_quest"] = Arr(NewQuests());
			return Code.OK;
		}

		// ---- daily quests (Quest "repeat"): A.daily = {refresh, quest: {id: DQROW}}, new each midnight
		JsonObject Daily()
		{
			JsonObject daily = O(A, "daily");
			if (P(daily["refresh"]) <= Now)
			{
				daily["refresh"] = D(Now.Date.AddDays(1));
				daily["quest"] = new JsonObject();
			}
			JsonObject quests = O(daily, "quest");
			foreach (BsonDocument r in Tables.Rows(T["Quest"]["repeat"]).Where(r => Tables.I(r, "level") <= G(C, "lv") && quests[Tables.I(r, "no").ToString()] == null))
				quests[Tables.I(r, "no").ToString()] = new JsonObject { ["quest_id"] = Tables.I(r, "no"), ["state"] = Code.Q_NEW, ["count"] = 0 };
			return daily;
		}

		int QUEST_DAILY()
		{
			Time();
			Out["refresh"] = Daily()["refresh"].ToString();
			Out["quest"] = Arr(O(Daily(), "quest").Select(p => p.Value));
			return Code.OK;
		}

		int QUEST_DAILY_COMPLETE()
		{
			JsonNode q = O(Daily(), "quest")[N("quest_id").ToString()];
			if (q == null)
				return Code.REQUEST;
			Inc(q, "count", N("count"));
			// the client counts quest 7 up to 10 whatever the table says
			int max = N("quest_id") == 7 ? 10 : Tables.I(Tables.Find(T["Quest"]["repeat"], "no", N("quest_id")), "count");
			if (G(q, "state") < Code.Q_COMPLETE && G(q, "count") >= max)
				q["state"] = Code.Q_COMPLETE;
			Out["quest"] = q.DeepClone();
			return Code.OK;
		}

		int QUEST_DAILY_REWARD()
		{
			JsonNode q = O(Daily(), "quest")[N("quest_id").ToString()];
			if (q == null || G(q, "state") != Code.Q_COMPLETE)
				return Code.REQUEST;
			Inc(C, "dia", Tables.I(Tables.Find(T["Quest"]["repeat"], "no", N("quest_id")), "dia"));
			q["state"] = Code.Q_REWARD;
			Time();
			Money();
			Out["quest"] = q.DeepClone();
			return Code.OK;
		}

		// ---- the task board: A.board = {slot: TASKROW}; an order is one or two items for their exp and gold
		JsonObject Task(int slot, string cooldown)
		{
			var task = new JsonObject { ["slot"] = slot, ["exp"] = 0, ["gold"] = 0, ["cooldown"] = cooldown, ["resource"] = new JsonArray(), ["tool"] = new JsonArray(), ["treasure"] = new JsonArray() };
			for (int i = cooldown.Length > 0 ? 2 : Random(0, 2); i < 2; i++)
			{
				var item = AnyItem("resource", "tool");
				if (((JsonArray)task[item.kind]).Any(r => G(r, "item") == item.id))
					continue;
				((JsonArray)task[item.kind]).Add(new JsonObject { ["item"] = item.id, ["count"] = item.count });
				Inc(task, "exp", ItemValue(item, "Exp") * item.count);
				Inc(task, "gold", ItemValue(item, "Gold") * item.count);
			}
			O(A, "board")[slot.ToString()] = task;
			return task;
		}

		int BOARD_TASKBOARD()
		{
			for (int i = 0; i < BOARD_SLOTS; i++)
				if (O(A, "board")[i.ToString()] == null)
					Task(i, "");
			Out["board"] = Arr(O(A, "board").Select(p => p.Value));
			return Code.OK;
		}

		JsonObject Board() { return O(A, "board")[N("slot_id").ToString()] as JsonObject; }

		int BOARD_TASKBOARD_COMPLETE()
		{
			JsonObject task = Board();
			if (task == null)
				return Code.REQUEST;
			var items = KINDS.SelectMany(k => ((JsonArray)task[k]).Select(r => (k, G(r, "item"), G(r, "count")))).ToArray();
			int result = Charge(0, 0, N("require_dia"), items);
			if (result != Code.OK)
				return result;
			Exp(Percent(Code.TASK_BOARD, G(task, "exp")));
			Inc(C, "gold", G(task, "gold"));
			Out["board"] = Task(N("slot_id"), "").DeepClone();
			Time();
			Money();
			return Code.OK;
		}

		int BOARD_TASKBOARD_DISCARD()
		{
			Out["board"] = Task(N("slot_id"), D(Now.AddSeconds(BOARD_COOLDOWN))).DeepClone();
			Time();
			return Code.OK;
		}

		int BOARD_TASKBOARD_COOLDOWN()
		{
			int result = Charge(0, 0, N("require_dia"));
			if (result != Code.OK)
				return result;
			Out["board"] = Task(N("slot_id"), "").DeepClone();
			Time();
			Money();
			return Code.OK;
		}

		// ---- the chiefs' mission: every MISSION_TIME*2 seconds a mission for all accounts; supply items for MISSION_TIME,
		// then collect the gems for as long again (an account keeps its drive until then). A.mission = {start_date, my_count, rewarded}
		JsonObject Mission()
		{
			long period = DateTimeOffset.Now.ToUnixTimeSeconds() / (MISSION_TIME * 2);
			DateTime start = DateTimeOffset.FromUnixTimeSeconds(period * MISSION_TIME * 2).LocalDateTime;
			if (A["mission"]?["start_date"] != null && P(A["mission"]["start_date"]).AddSeconds(MISSION_TIME * 2) > Now)
				period = new DateTimeOffset(start = P(A["mission"]["start_date"])).ToUnixTimeSeconds() / (MISSION_TIME * 2);
			var texts = Tables.Rows(T["mission_reward"]["mission_id"]).ToList();
			var rewards = T["mission_reward"]["mission_reward"].AsBsonDocument.Names.ToList();
			var items = Tables.Rows(T["Items"]["resource"]).ToList();
			if (texts.Count == 0 || rewards.Count == 0 || items.Count == 0)
				return new JsonObject();
			JsonObject mine = O(A, "mission");
			if (mine["start_date"]?.ToString() != D(start))
				A["mission"] = mine = new JsonObject { ["start_date"] = D(start), ["my_count"] = 0, ["rewarded"] = 0 };
			int cur = Srv.Accounts().Where(a => a["mission"]?["start_date"]?.ToString() == D(start)).Sum(a => G(a["mission"], "my_count"));
			return new JsonObject
			{
				["rewarded"] = G(mine, "rewarded"), ["mission_id"] = Tables.I(texts[(int)(period % texts.Count)], "mission_id"),
				["item"] = Tables.I(items[(int)(period % items.Count)], "No"), ["type"] = Code.ITEM_RESOURCE,
				["total_count"] = MISSION_TOTAL, ["personal_count"] = MISSION_PERSONAL, ["reward_id"] = int.Parse(rewards[(int)(period % rewards.Count)]),
				["start_date"] = D(start), ["end_date"] = D(start.AddSeconds(MISSION_TIME)), ["reward_date"] = D(start.AddSeconds(MISSION_TIME * 2)),
				["cur_count"] = cur, ["my_count"] = G(mine, "my_count")
			};
		}

		int MISSION()
		{
			Out["mission"] = Mission();
			return Code.OK;
		}

		// the chief supplies MISSION_SUPPLY of the item (the client's GetLimitCnt), a count of his share
		int MISSION_PERFORM()
		{
			JsonObject m = Mission();
			if (m.Count == 0)
				return Code.REQUEST;
			if (Have("resource", G(m, "item")) < MISSION_SUPPLY || G(m, "my_count") >= G(m, "personal_count") || P(m["end_date"]) <= Now)
				return Code.ITEM;
			Give("resource", G(m, "item"), -MISSION_SUPPLY);
			Inc(A["mission"], "my_count", 1);
			Money();
			Out["mission"] = Mission();
			return Code.OK;
		}

		int MISSION_RECENT()
		{
			string start = O(A, "mission")["start_date"]?.ToString();
			Out["recents"] = new JsonArray(Srv.Accounts().Where(a => a["mission"]?["start_date"]?.ToString() == start && G(a["mission"], "my_count") > 0)
				.Select(a => (JsonNode)new JsonObject { ["lv"] = G(a["chief"], "lv"), ["count"] = G(a["mission"], "my_count"), ["name"] = a["chief"]["name"].ToString(), ["fb_id"] = "" }).ToArray());
			return Code.OK;
		}

		// the gems the client shows: the table's gem at the chief's share times its multiplier at everyone's share
		int MISSION_REWARD()
		{
			JsonObject m = Mission();
			if (m.Count == 0 || G(m, "rewarded") == 1 || P(m["end_date"]) > Now)
				return Code.REQUEST;
			var rows = Tables.Rows(T["mission_reward"]["mission_reward"][G(m, "reward_id").ToString()]).ToList();
			int At(string key, int percent) { return Tables.I(rows.TakeWhile(r => percent >= Tables.I(r, "percent")).LastOrDefault(), key); }
			int me = Math.Min(100, G(m, "my_count") * 100 / G(m, "personal_count")), all = Math.Min(100, G(m, "cur_count") * 100 / G(m, "total_count"));
			Inc(C, "dia", At("gem", me) * At("multi", all));
			A["mission"]["rewarded"] = 1;
			Money();
			return Code.OK;
		}

		// ---- achievements: A.achievement = {id: {level, count}}; a level's reward from the Achievement table
		int ACHIEVEMENT_REWARD()
		{
			BsonDocument a = Tables.Find(T["Achievement"]["achievement"], "no", N("achievement_id"));
			BsonDocument r = Tables.Find(T["Achievement"]["reward"], "level", N("level"));
			JsonObject mine = O(O(A, "achievement"), N("achievement_id").ToString());
			if (a == null || r == null || N("level") != G(mine, "level") + 1)	// each level's reward once
				return Code.REQUEST;
			int type = Tables.I(a, "lvrewardtype");
			Reward(Tables.I(r, "type_" + type), Tables.I(r, "count_" + type));
			mine["level"] = N("level");
			Money();
			Out["achievement"] = new JsonObject { ["id"] = N("achievement_id"), ["level"] = N("level"), ["count"] = G(mine, "count") };
			return Code.OK;
		}

		// ---- the mailbox: A.post = [{post_id, msg_id, expire_date, reward_type, reward_count, new}]
		int POST()
		{
			var post = ((JsonArray)A["post"]).ToList();
			foreach (JsonNode p in post)
				p["new"] = 0;
			Time();
			Out["post_count"] = post.Count;
			Out["post"] = Arr(post.Skip(N("start")).Take(Math.Max(0, N("end"))));
			return Code.OK;
		}

		// a mail's reward, claimed from the PostBox
		int POST_REWARD()
		{
			JsonNode post = ((JsonArray)A["post"]).FirstOrDefault(p => p["post_id"].ToString() == S("post_id"));
			if (post == null)
				return Code.REQUEST;
			Reward(G(post, "reward_type"), G(post, "reward_count"));
			((JsonArray)A["post"]).Remove(post);
			Money();
			return Code.OK;
		}
	}
}
