// Stands in for Kernys.Bson (BSONValue/BSONObject/BSONArray/SimpleBSON): BSON read through MongoDB.Bson into a tree of
// keyed objects, arrays and scalars, with the typed accessors JsonParse and the data structs read.
using System.Collections.Generic;
using System.Globalization;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Kernys.Bson
{
	public class BSONValue
	{
		readonly BsonValue m_Value;

		protected BSONValue() { }
		internal BSONValue(BsonValue value) { m_Value = value; }

		public virtual BSONValue this[string key] { get { throw new KeyNotFoundException(key); } }

		// Numbers convert to each other (truncated to int); a string holding a number reads as that number.
		public int int32Value
		{
			get { return m_Value.IsString ? int.Parse(m_Value.AsString, CultureInfo.InvariantCulture) : (int)m_Value.ToDouble(); }
		}
		public double doubleValue
		{
			get { return m_Value.IsString ? double.Parse(m_Value.AsString, CultureInfo.InvariantCulture) : m_Value.ToDouble(); }
		}
		public string stringValue
		{
			get { return m_Value.IsString ? m_Value.AsString : System.Convert.ToString(BsonTypeMapper.MapToDotNetValue(m_Value), CultureInfo.InvariantCulture); }
		}

		internal static BSONValue From(BsonValue v)
		{
			if (v.IsBsonDocument)
			{
				var obj = new BSONObject();
				foreach (BsonElement e in v.AsBsonDocument) obj.m_Dict[e.Name] = From(e.Value);
				return obj;
			}
			if (v.IsBsonArray)
			{
				var arr = new BSONArray();
				foreach (BsonValue x in v.AsBsonArray) arr.m_List.Add(From(x));
				return arr;
			}
			return new BSONValue(v);
		}
	}

	public class BSONObject : BSONValue
	{
		internal readonly OrderedDictionary<string, BSONValue> m_Dict = new OrderedDictionary<string, BSONValue>();

		public override BSONValue this[string key] { get { return m_Dict[key]; } }
		public ICollection<string> Keys { get { return m_Dict.Keys; } }
		public bool ContainsKey(string key) { return m_Dict.ContainsKey(key); }
	}

	public class BSONArray : BSONValue
	{
		internal readonly List<BSONValue> m_List = new List<BSONValue>();

		public BSONValue this[int index] { get { return m_List[index]; } }
		public int Count { get { return m_List.Count; } }
	}

	public static class SimpleBSON
	{
		public static BSONObject Load(byte[] bson)
		{
			return (BSONObject)BSONValue.From(BsonSerializer.Deserialize<BsonDocument>(bson));
		}
	}
}
