/*
 * Reads one item definition from a BSON node. It checks the item type against ItemTypes, copies
 * the localized name and the numeric fields, and collects the non-zero entries of the GetIndex
 * array. ToString prints them back as JSON text.
 */
using System;
using System.Collections.Generic;
using Kernys.Bson;
using SimpleJSON;

public struct ItemStruct
{
	public string Name;
	public ItemTypes Type;
	public int OpenLv;
	public int Gold;
	public int Dia;
	public int Exp;
	public int GetType;
	public List<int> GetIndex;
	
	public ItemStruct (BSONObject node)
	{
		// An enum cast does not validate its value, so an undefined ItemType throws
		// NotDefinedItemException before any field is set.
		if (!Enum.IsDefined(typeof(ItemTypes), node ["ItemType"].int32Value)) {
			throw new NotDefinedItemException ("UnDefined ItemTypes => " + node ["ItemType"].int32Value);
		}
		Name = node ["Name_" + Extern.GetLanguage ()].stringValue;
		Type = (ItemTypes)node ["ItemType"].int32Value;
		OpenLv = node ["OpenLv"].int32Value;
		Gold = node ["Gold"].int32Value;
		Dia = node ["Dia"].int32Value;
		Exp = node ["Exp"].int32Value;
		GetType = node ["GetType"].int32Value;
		GetIndex = new List<int> ();
		BSONArray _arr = node ["GetIndex"] as BSONArray;
		for (int i = 0; i < _arr.Count; i++) {
			// Zero entries are skipped, so a GetIndex array of [4, 0, 7] gives the list [4, 7].
			if (_arr [i].int32Value == 0) {
				continue;
			}
			GetIndex.Add (_arr [i].int32Value);
		}
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("Name", Name);
		_json.Add ("Type", Type.ToString ());
		_json.Add ("OpenLv", OpenLv.ToString ());
		_json.Add ("Gold", Gold.ToString ());
		_json.Add ("Dia", Dia.ToString ());
		_json.Add ("Exp", Exp.ToString ());
		_json.Add ("GetType", GetType.ToString ());
		foreach (int node in GetIndex) {
			_json ["GetIndex"].Add (node.ToString ());
		}
		return _json.ToString ();
	}
}
