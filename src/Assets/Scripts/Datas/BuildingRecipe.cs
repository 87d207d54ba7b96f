/*
 * Builds one building recipe from a BSON node. All four unlock resource slots are first checked
 * against ResourceItems, and then the scalar fields are copied. Non-empty slots become
 * resource-count pairs in OpenRes, and the optional ProductItem array is copied as plain integers.
 * ToString renders the scalar fields and the OpenRes pairs as JSON text.
 */
using System;
using System.Collections.Generic;
using Kernys.Bson;
using SimpleJSON;

public struct BuildingRecipe
{
	public int ID;
	public string Name;
	public string Coment;
	public int OpenLv;
	public int BeginLv;
	public int MaxLv;
	public int OpenGold;
	public List<KeyValuePair<ResourceItems,int>> OpenRes;
	public int OpenTime;
	public List<int> ProductItem;
	
	public BuildingRecipe (BSONObject node)
	{
		// All four slots are validated before any field is assigned, because a C# cast would turn
		// an undefined id into an enum value without checking it. An undefined id throws
		// NotDefinedItemException instead. A slot value of 0 passes only if ResourceItems defines
		// 0.
		if (!Enum.IsDefined(typeof(ResourceItems), node ["OpenRes1"].int32Value)) {
			throw new NotDefinedItemException ("UnDefined ResourceItems Item => " + node ["OpenRes1"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node ["OpenRes2"].int32Value)) {
			throw new NotDefinedItemException ("UnDefined ResourceItems Item => " + node ["OpenRes2"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node ["OpenRes3"].int32Value)) {
			throw new NotDefinedItemException ("UnDefined ResourceItems Item => " + node ["OpenRes3"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node ["OpenRes4"].int32Value)) {
			throw new NotDefinedItemException ("UnDefined ResourceItems Item => " + node ["OpenRes4"].int32Value);
		}
		ID = node ["No"].int32Value;
		Name = node ["Name_" + Extern.GetLanguage ()].stringValue;
		Coment = node ["Coment_" + Extern.GetLanguage ()].stringValue;
		OpenLv = node ["OpenLv"].int32Value;
		BeginLv = node ["BeginLv"].int32Value;
		MaxLv = node ["MaxLv"].int32Value;
		OpenGold = node ["OpenGold"].int32Value;
		OpenTime = node ["OpenTime"].int32Value;
		OpenRes = new List<KeyValuePair<ResourceItems, int>> ();
		// A slot id of 0 marks an empty slot and is skipped, so OpenRes keeps only the filled
		// slots, in slot order. For example, OpenRes1 = 5 with OpenRes1Count = 3 and every other
		// slot 0 leaves one pair (5, 3).
		if (node ["OpenRes1"].int32Value != 0) {
			OpenRes.Add (new KeyValuePair<ResourceItems, int> ((ResourceItems)node ["OpenRes1"].int32Value,
			                                                   node ["OpenRes1Count"].int32Value));
		}
		if (node ["OpenRes2"].int32Value != 0) {
			OpenRes.Add (new KeyValuePair<ResourceItems, int> ((ResourceItems)node ["OpenRes2"].int32Value,
			                                                   node ["OpenRes2Count"].int32Value));
		}
		if (node ["OpenRes3"].int32Value != 0) {
			OpenRes.Add (new KeyValuePair<ResourceItems, int> ((ResourceItems)node ["OpenRes3"].int32Value,
			                                                   node ["OpenRes3Count"].int32Value));
		}
		if (node ["OpenRes4"].int32Value != 0) {
			OpenRes.Add (new KeyValuePair<ResourceItems, int> ((ResourceItems)node ["OpenRes4"].int32Value,
			                                                   node ["OpenRes4Count"].int32Value));
		}
		
		ProductItem = new List<int> ();
		// ProductItem is optional. Without the key the list stays empty rather than null.
		if (node.ContainsKey ("ProductItem")) {
			BSONArray _arr = node ["ProductItem"] as BSONArray;
			for (int i = 0; i < _arr.Count; i++) {
				ProductItem.Add (_arr [i].int32Value);
			}
		}
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("ID", ID.ToString ());
		_json.Add ("Name", Name.ToString ());
		_json.Add ("Coment", Coment.ToString ());
		_json.Add ("OpenLv", OpenLv.ToString ());
		_json.Add ("BeginLv", BeginLv.ToString ());
		_json.Add ("MaxLv", MaxLv.ToString ());
		_json.Add ("OpenGold", OpenGold.ToString ());
		_json.Add ("OpenTime", OpenTime.ToString ());
		
		foreach(KeyValuePair<ResourceItems,int> node in OpenRes)
		{
			_json ["OpenRes"].Add (node.Key + ": " + node.Value.ToString ());
		}
		
		return _json.ToString ();
	}
}
