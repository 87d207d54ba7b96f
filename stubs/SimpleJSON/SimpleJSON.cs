// Stands in for SimpleJSON (the old JSONNode/JSONClass/JSONArray/JSONData API): JSON text parsed with System.Text.Json,
// every scalar kept as its text, a missing key read as a lazy creator that inserts itself into its parent when used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text) { return JSONNode.Parse(text); }
	}

	public abstract class JSONNode
	{
		public virtual JSONNode this[int index] { get { return null; } }
		public virtual JSONNode this[string key] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual void Add(string key, JSONNode item) { }
		public virtual void Add(JSONNode item) { Add("", item); }

		public virtual int AsInt
		{
			get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
		}
		public virtual float AsFloat
		{
			get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
		}

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		public static implicit operator string(JSONNode n) { return n == null ? null : n.Value; }

		internal abstract void Write(Utf8JsonWriter w);

		public override string ToString()
		{
			var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				Write(w);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		public static JSONNode Parse(string text)
		{
			using (JsonDocument doc = JsonDocument.Parse(text))
				return FromElement(doc.RootElement);
		}

		// Numbers, true, false and null keep their JSON text; an empty string is dropped (read back as a missing key).
		static JSONNode FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				var obj = new JSONClass();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					JSONNode n = FromElement(p.Value);
					if (n != null) obj[p.Name] = n;
				}
				return obj;
			case JsonValueKind.Array:
				var arr = new JSONArray();
				foreach (JsonElement x in e.EnumerateArray())
				{
					JSONNode n = FromElement(x);
					if (n != null) arr.Add(n);
				}
				return arr;
			case JsonValueKind.String:
				string s = e.GetString();
				return s.Length == 0 ? null : new JSONData(s);
			default:
				return new JSONData(e.GetRawText());
			}
		}
	}

	public class JSONClass : JSONNode
	{
		readonly OrderedDictionary<string, JSONNode> m_Dict = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get { JSONNode n; return m_Dict.TryGetValue(key, out n) ? n : new JSONLazyCreator(this, key); }
			set { m_Dict[key] = value; }
		}
		// An object indexed by position gives its members in order, so a keyed object reads like an array.
		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < m_Dict.Count ? m_Dict.GetAt(index).Value : new JSONLazyCreator(this, null); }
		}
		public override int Count { get { return m_Dict.Count; } }
		public override void Add(string key, JSONNode item) { m_Dict[key] = item; }

		internal override void Write(Utf8JsonWriter w)
		{
			w.WriteStartObject();
			foreach (KeyValuePair<string, JSONNode> kv in m_Dict)
			{
				w.WritePropertyName(kv.Key);
				kv.Value.Write(w);
			}
			w.WriteEndObject();
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < m_List.Count ? m_List[index] : new JSONLazyCreator(this, null); }
		}
		public override int Count { get { return m_List.Count; } }
		public override void Add(string key, JSONNode item) { m_List.Add(item); }

		internal override void Write(Utf8JsonWriter w)
		{
			w.WriteStartArray();
			foreach (JSONNode n in m_List) n.Write(w);
			w.WriteEndArray();
		}
	}

	// A scalar: numbers and bools are kept as their text, and written back as JSON strings.
	public class JSONData : JSONNode
	{
		string m_Data;

		public JSONData(string value) { m_Data = value; }
		public override string Value { get { return m_Data; } set { m_Data = value; } }

		internal override void Write(Utf8JsonWriter w) { w.WriteStringValue(m_Data); }
	}

	// What a missing key or index reads as: "" and 0, until it is assigned, added to or read as a number,
	// which puts it (as an object, an array or "0") into its parent under its key.
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode m_Parent;
		readonly string m_Key;

		public JSONLazyCreator(JSONNode parent, string key) { m_Parent = parent; m_Key = key; }

		void Set(JSONNode node)
		{
			if (m_Parent == null) return;
			if (m_Key == null) m_Parent.Add(node);
			else m_Parent.Add(m_Key, node);
			m_Parent = null;
		}

		public override JSONNode this[int index]
		{
			get { return new JSONLazyCreator(this, null); }
		}
		public override JSONNode this[string key]
		{
			get { return new JSONLazyCreator(this, key); }
			set { Add(key, value); }
		}
		public override string Value { get { return ""; } set { Set(new JSONData(value)); } }

		public override void Add(string key, JSONNode item)
		{
			var obj = new JSONClass();
			obj.Add(key, item);
			Set(obj);
		}
		public override void Add(JSONNode item)
		{
			var arr = new JSONArray();
			arr.Add(item);
			Set(arr);
		}

		public override int AsInt { get { Set(new JSONData("0")); return 0; } }
		public override float AsFloat { get { Set(new JSONData("0")); return 0f; } }

		internal override void Write(Utf8JsonWriter w) { w.WriteStringValue(""); }
	}
}
