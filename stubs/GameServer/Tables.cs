// Stands in for the game server's copy of the static tables: reads the MySource_*.txt files (base64 of BSON, as JsonParse
// reads them) from the Resources root for costs, durations, rewards and ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace GameServer
{
	class Tables
	{
		const int VERSION = 10100;	// Network.VERSION: rows of a later Ver are not in the game
		readonly string m_Root;
		readonly Dictionary<string, BsonDocument> m_Cache = new Dictionary<string, BsonDocument>();

		public Tables(string root)
		{
			m_Root = root;
		}

		public BsonDocument this[string name]
		{
			get
			{
				if (!m_Cache.TryGetValue(name, out BsonDocument doc))
				{
					byte[] bson = Convert.FromBase64String(File.ReadAllText(Path.Combine(m_Root, "MySource_" + name + ".txt")));
					m_Cache[name] = doc = BsonSerializer.Deserialize<BsonDocument>(bson);
				}
				return doc;
			}
		}

		public static int I(BsonDocument row, string key)
		{
			if (row == null || !row.TryGetValue(key, out BsonValue v))
				return 0;
			return v.IsString ? int.Parse(v.AsString) : v.ToInt32();
		}

		public static int[] Ints(BsonDocument row, string key)
		{
			if (!row.TryGetValue(key, out BsonValue v))
				return new int[0];
			return v.IsBsonArray ? v.AsBsonArray.Select(x => x.ToInt32()).ToArray() : new[] { v.ToInt32() };
		}

		// the rows of a group (a document of row documents), without those of a later version
		public static IEnumerable<BsonDocument> Rows(BsonValue group)
		{
			return group.AsBsonDocument.Values.Where(v => v.IsBsonDocument).Select(v => v.AsBsonDocument).Where(r => I(r, "Ver") <= VERSION);
		}

		public static BsonDocument Find(BsonValue group, string key, int id)
		{
			return Rows(group).FirstOrDefault(r => I(r, key) == id);
		}

		// "resource", "tool" or "treasure"
		public BsonDocument ItemRow(string kind, int id) { return Find(this["Items"][kind], "No", id); }
		public BsonDocument Production(int id) { return this["ProductionList"].Values.SelectMany(Rows).FirstOrDefault(r => I(r, "No") == id); }
		public BsonDocument ToolRecipe(int id) { return Find(this["ToolRecipe"], "No", id); }
		public BsonDocument Open(int building) { return Find(this["Buildings"]["Open"], "No", building); }
		public BsonDocument Worker(int id) { return Find(this["WorkerHut"], "No", id); }
		public BsonDocument Level(int lv) { return Find(this["LevelTable"], "Lv", lv); }
		public BsonDocument Pet(int id) { return Find(this["Pets"]["pet"], "No", id); }

		public BsonDocument Upgrade(int building, int lv)
		{
			string name = Code.UpgradeName(building);
			return name == null || !this["Buildings"]["Upgrade"].AsBsonDocument.Contains(name) ? null : Find(this["Buildings"]["Upgrade"][name], "Lv", lv);
		}

		// "production" or "tool"
		public BsonDocument Institute(string group, int id) { return Find(this["Institute"][group], "No", id); }

		public string Config(string key)
		{
			return this["Config"].TryGetValue(key, out BsonValue v) ? v.ToString() : "";
		}
	}
}
