/*
 * Turns one institute row of parallel per-level BSON arrays into a table of InstituteDetail costs
 * keyed by level. The recipe constructor first checks that every array matches the length of
 * UpgradeMoney. It then adds a zero-cost level 1 and one entry per array index, validating both
 * resource ids along the way. GetLevels, GetMaxLevel and GetLevel read that table.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Kernys.Bson;
using SimpleJSON;

public struct InstituteDetail
{
	public int Gold;
	public int m_Time;
	public List<KeyValuePair<ResourceItems,int>> ResourceItem;
	public float Bonus;
	
	public InstituteDetail(int gold, KeyValuePair<ResourceItems,int> resource1, KeyValuePair<ResourceItems,int> resource2, int time, float bonus)
	{
		Gold = gold;
		m_Time = time;
		ResourceItem = new List<KeyValuePair<ResourceItems,int>>();
		// A resource whose type is 0 is dropped, so ResourceItem holds zero, one or two pairs.
		if(resource1.Key != 0)
		{
			ResourceItem.Add(resource1);
		}
		if(resource2.Key != 0)
		{
			ResourceItem.Add(resource2);
		}
		Bonus = bonus;
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("Gold", Gold.ToString ());
		_json.Add ("Time", m_Time.ToString ());
		foreach(KeyValuePair<ResourceItems,int> node in ResourceItem)
		{
			_json ["ResourceItem"].Add (node.Key.ToString () + " > " + node.Value.ToString ());
		}
		_json.Add ("Bonus", Bonus.ToString ());
		return _json.ToString ();
	}
}

public struct InstituteRecipe
{
	public int ID;
	public string Name;
	public int OpenLv;
	public Dictionary<int, InstituteDetail> Upgrade;
	
	public InstituteRecipe (BSONObject node)
	{
		BSONArray _u = node ["UpgradeMoney"] as BSONArray;
		BSONArray _r1 = node ["UpgradeRes1"] as BSONArray;
		BSONArray _c1 = node ["UpgradeRes1Count"] as BSONArray;
		BSONArray _r2 = node ["UpgradeRes2"] as BSONArray;
		BSONArray _c2 = node ["UpgradeRes2Count"] as BSONArray;
		BSONArray _t = node ["UpgradeTime"] as BSONArray;
		BSONArray _b = node ["UpgradeBonus"] as BSONArray;
		
		// Each array holds one value per upgrade level. Any array whose length differs from
		// UpgradeMoney throws DataMalformedException naming both counts.
		if (_u.Count != _r1.Count) {
			throw new DataMalformedException ("Malformed Institute Data => " + node ["Name"].stringValue + 
				":" + _u.Count + "!=" + _r1.Count);
		}
		if (_u.Count != _c1.Count) {
			throw new DataMalformedException ("Malformed Institute Data => " + node ["Name"].stringValue + 
				":" + _u.Count + "!=" + _c1.Count);
		}
		if (_u.Count != _r2.Count) {
			throw new DataMalformedException ("Malformed Institute Data => " + node ["Name"].stringValue + 
				":" + _u.Count + "!=" + _r2.Count);
		}
		if (_u.Count != _c2.Count) {
			throw new DataMalformedException ("Malformed Institute Data => " + node ["Name"].stringValue + 
				":" + _u.Count + "!=" + _c2.Count);
		}
		if (_u.Count != _t.Count) {
			throw new DataMalformedException ("Malformed Institute Data => " + node ["Name"].stringValue + 
				":" + _u.Count + "!=" + _t.Count);
		}
		if (_u.Count != _b.Count) {
			throw new DataMalformedException ("Malformed Institute Data => " + node ["Name"].stringValue + 
				":" + _u.Count + "!=" + _b.Count);
		}
		
		ID = node ["No"].int32Value;
		Name = node ["Name_" + Extern.GetLanguage ()].stringValue;
		OpenLv = node ["OpenLv"].int32Value;
		Upgrade = new Dictionary<int, InstituteDetail> ();
		// Level 1 gets an entry with zero gold, time and bonus and NONE resources.
		Upgrade.Add (1, new InstituteDetail (0,
		                                     new KeyValuePair<ResourceItems, int> (ResourceItems.NONE, 0),
		                                     new KeyValuePair<ResourceItems, int> (ResourceItems.NONE, 0), 0, 0f));
		for (int i = 0; i < _u.Count; i++) {
			// Both resource ids are checked for each level before the cast, so an undefined one
			// throws NotDefinedItemException.
			if (!Enum.IsDefined(typeof(ResourceItems), _r1 [i].int32Value)) {
				throw new NotDefinedItemException ("UnDefined ResourceItems Item => " + _r1 [i].int32Value);
			}
			if (!Enum.IsDefined(typeof(ResourceItems), _r2 [i].int32Value)) {
				throw new NotDefinedItemException ("UnDefined ResourceItems Item => " + _r2 [i].int32Value);
			}
			// Array index i becomes level i + 2, so three entries give levels 2 to 4 beside level
			// 1. The bonus is read as a 32-bit integer and stored as a float.
			Upgrade.Add (i + 2, new InstituteDetail (_u [i].int32Value, 
			                                         new KeyValuePair<ResourceItems, int> ((ResourceItems)_r1 [i].int32Value, _c1 [i].int32Value), 
			                                         new KeyValuePair<ResourceItems, int> ((ResourceItems)_r2 [i].int32Value, _c2 [i].int32Value), 
			                                         _t [i].int32Value, _b [i].int32Value));
		}
	}
	
	public List<int> GetLevels ()
	{
		return Upgrade.Select (x => x.Key).ToList ();
	}
	
	/// <summary>
	/// After construction Upgrade always contains level 1, so Max has at least one key. With three
	/// array entries it returns 4.
	/// </summary>
	public int GetMaxLevel ()
	{
		return Upgrade.Select (x => x.Key).Max ();
	}
	
	/// <summary>
	/// A level outside the table, such as 0 or one above GetMaxLevel, throws
	/// NotDefinedItemException instead of returning a default detail.
	/// </summary>
	public InstituteDetail GetLevel (int lv)
	{
		if (Upgrade.ContainsKey (lv)) {
			return Upgrade [lv];
		}
		throw new NotDefinedItemException ("Not Defined GetInstituteLv at Static Data => " + lv);
	}
	
	/// <summary>
	/// Only ID, Name and OpenLv are printed. The Upgrade table is left out.
	/// </summary>
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("ID", ID.ToString ());
		_json.Add ("Name", Name);
		_json.Add ("OpenLv", OpenLv.ToString ());
		return _json.ToString ();
	}
}
