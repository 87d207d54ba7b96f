// Stands in for the game server's command handling: one Network.CMD applied to one account. The handlers (Chief.cs, Village.cs, Trade.cs, Quests.cs) are
// methods named as the command is; each reads the request's fields, changes the account and fills the reply's output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using MongoDB.Bson;

namespace GameServer
{
	partial class Call
	{
		internal readonly Server Srv;
		internal readonly Tables T;
		internal readonly string Cmd;
		internal readonly JsonObject In;
		internal readonly JsonObject Out = new JsonObject();
		internal JsonObject A;	// the account
		internal Session Login;
		internal readonly List<JsonObject> Touched = new List<JsonObject>();	// accounts to save
		internal readonly DateTime Now = DateTime.Now.AddTicks(-(DateTime.Now.Ticks % TimeSpan.TicksPerSecond));
		readonly Dictionary<string, Dictionary<int, int>> m_Added = new Dictionary<string, Dictionary<int, int>>();
		static readonly Random Rnd = new Random();
		static readonly string[] KINDS = { "resource", "tool", "treasure" };
		readonly JsonObject m_Before;	// the account before the command

		public Call(Server server, Session login, string cmd, JsonObject input)
		{
			Srv = server;
			T = server.T;
			Login = login;
			Cmd = cmd;
			In = input;
			A = login == null ? null : server.Account(login.User);
			if (A != null)
				Touched.Add(A);
			m_Before = (JsonObject)A?.DeepClone();
		}

		public int Run()
		{
			MethodInfo handler = GetType().GetMethod(Cmd, BindingFlags.NonPublic | BindingFlags.Instance);
			if (handler == null || (A == null && Cmd != "ACCOUNT_SESSION"))
				return Code.REQUEST;
			try { return Events((int)handler.Invoke(this, null)); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		// the events kept for the account since its last reply (EVENT_FLAG bits: a cart sold, new mail) go with its next one
		int Events(int result)
		{
			if (result == Code.OK && Login != null && G(A, "event_flag") != 0)
			{
				Out["event_flag"] = G(Out, "event_flag") | G(A, "event_flag");
				A["event_flag"] = 0;
			}
			return result;
		}

		// ---- request fields (numbers may come as numbers or as text)
		int N(string key) { int.TryParse(In[key]?.ToString(), out int v); return v; }
		string S(string key) { return In[key]?.ToString() ?? ""; }

		// ---- dates
		static string D(DateTime t) { return t.Ticks == 0 ? "" : t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
		static DateTime P(JsonNode n)
		{
			string s = n?.ToString() ?? "";
			return s.Length == 0 ? default(DateTime) : DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
		void Time() { Out["datetime"] = D(Now); }

		// ---- JSON state
		static int G(JsonNode o, string key) { JsonNode n = o?[key]; return n == null ? 0 : int.Parse(n.ToString()); }
		static void Inc(JsonNode o, string key, int add) { o[key] = G(o, key) + add; }
		static JsonObject O(JsonNode o, string key)
		{
			if (o[key] is JsonObject x)
				return x;
			JsonObject n = new JsonObject();
			o[key] = n;
			return n;
		}
		static JsonArray Arr(IEnumerable<JsonNode> rows) { return new JsonArray(rows.Select(r => r?.DeepClone()).ToArray()); }
		JsonObject C { get { return O(A, "chief"); } }

		// ---- items: A.resource / A.tool / A.treasure are {id: count}; every change is listed in the reply (MONEY, HARVEST)
		int Have(string kind, int id) { return G(A[kind], id.ToString()); }

		void Give(string kind, int id, int add)
		{
			if (id == 0 || add == 0)
				return;
			Inc(O(A, kind), id.ToString(), add);
			if (!m_Added.ContainsKey(kind))
				m_Added[kind] = new Dictionary<int, int>();
			m_Added[kind].TryGetValue(id, out int sum);
			m_Added[kind][id] = sum + add;
		}

		// pays gold, gems and items; with require_dia > 0 the gems stand in for what is missing
		int Charge(int gold, int dia, int requireDia, params (string kind, int id, int count)[] items)
		{
			dia += requireDia;
			if (requireDia == 0 && G(C, "gold") < gold)
				return Code.GOLD;
			if (G(C, "dia") < dia)
				return Code.DIA;
			if (requireDia == 0 && items.Any(i => i.id != 0 && Have(i.kind, i.id) < i.count))
				return Code.ITEM;
			Inc(C, "gold", -Math.Min(gold, G(C, "gold")));
			Inc(C, "dia", -dia);
			foreach (var i in items)
				Give(i.kind, i.id, -Math.Min(i.count, Have(i.kind, i.id)));
			return Code.OK;
		}

		// a warehouse without room for what the command brought refuses it all: the account stays as it was
		public int Room(int result)
		{
			string full = result == Code.OK && m_Before != null ? KINDS.Take(2).FirstOrDefault(Full) : null;
			if (full == null)
				return result;
			A.Clear();
			foreach (var p in m_Before)
				A[p.Key] = p.Value?.DeepClone();
			return full == "resource" ? Code.RESOURCE_FULL : Code.TOOL_FULL;
		}

		bool Full(string kind)
		{
			int warehouse = kind == "resource" ? Code.RESOURCE_WAREHOUSE : Code.TOOL_WAREHOUSE;
			return m_Added.TryGetValue(kind, out var added) && added.Values.Any(v => v > 0)
				&& O(A, kind).Sum(p => int.Parse(p.Value.ToString())) > Volume(warehouse, Math.Max(1, Lv(warehouse)));
		}

		// the costs a row lists as <prefix>1..n with <prefix>1Count..
		static (string, int, int)[] Res(BsonDocument row, string prefix, int n)
		{
			return Enumerable.Range(1, n).Select(i => ("resource", Tables.I(row, prefix + i), Tables.I(row, prefix + i + "Count"))).Where(r => r.Item2 != 0).ToArray();
		}

		void Exp(int add)
		{
			Inc(C, "exp", add);
		}

		// MONEY and HARVEST: the chief's totals and the items this command changed ({item, count: total, add: change})
		void Money()
		{
			Out["chief"] = Chief();
			foreach (string kind in KINDS)
			{
				if (!m_Added.ContainsKey(kind))
					continue;
				Out[kind] = new JsonArray(m_Added[kind].Select(p => (JsonNode)new JsonObject { ["item"] = p.Key, ["count"] = Have(kind, p.Key), ["add"] = p.Value }).ToArray());
			}
		}

		JsonObject Chief()
		{
			JsonObject c = (JsonObject)C.DeepClone();
			int point = G(C, "v_point");
			var vip = Tables.Rows(T["Daily"]["VIP"]).OrderBy(r => Tables.I(r, "VIPLv")).ToList();
			c["v_lv"] = Tables.I(vip.LastOrDefault(r => Tables.I(r, "start") <= point) ?? vip.FirstOrDefault(), "VIPLv");
			return c;
		}

		// every listed item of a kind, as rows {item, count}
		JsonArray Inventory(string kind)
		{
			return new JsonArray(O(A, kind).Where(p => int.Parse(p.Value.ToString()) > 0).Select(p => (JsonNode)new JsonObject { ["item"] = int.Parse(p.Key), ["count"] = int.Parse(p.Value.ToString()) }).ToArray());
		}

		static int Random(int min, int max) { return Rnd.Next(min, max); }

		// a row picked at random
		static T1 Pick<T1>(IList<T1> list) { return list[Rnd.Next(list.Count)]; }
	}
}
