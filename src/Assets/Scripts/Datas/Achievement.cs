/*
 * Holds one achievement row read from a BSON node, with its title and comment picked by the
 * language suffix from Extern.GetLanguage. The per-level counts and rewards start empty and are
 * filled afterwards through SetCount and SetReward. ToString renders everything as JSON text.
 */
using System.Collections.Generic;
using System.Linq;
using Kernys.Bson;
using SimpleJSON;

public struct MyAchievement
{
	public int ID;
	public string Title;
	public string Coment;
	public Dictionary<int, int> Counts;
	public Dictionary<int,KeyValuePair<DailyRewardItems, int>> Rewards;
	public int MaxLv;
	
	public MyAchievement(BSONObject node)
	{
		ID = node["no"].int32Value;
		Title = node["title_" + Extern.GetLanguage()].stringValue;
		Coment = node["coment_" + Extern.GetLanguage()].stringValue;
		Counts = new Dictionary<int, int>();
		Rewards = new Dictionary<int, KeyValuePair<DailyRewardItems, int>>();
		MaxLv = 0;
	}
	
	/// <summary>
	/// MaxLv becomes the largest level key, so counts {1:10, 2:50, 3:200} give MaxLv 3. An empty
	/// dictionary makes Max throw InvalidOperationException.
	/// </summary>
	public void SetCount(Dictionary<int,int> count)
	{
		Counts = count;
		MaxLv = Counts.Keys.ToList().Max();
	}
	
	public void SetReward(Dictionary<int, KeyValuePair<DailyRewardItems, int>> reward)
	{
		Rewards = reward;
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("ID", ID.ToString ());
		_json.Add ("Title", Title.ToString ());
		_json.Add ("Coment", Coment.ToString ());
		foreach(KeyValuePair<int, int> node in Counts)
		{
			_json ["Counts"].Add (node.Key + "lv Count is " + node.Value);
		}
		foreach(KeyValuePair<int, KeyValuePair<DailyRewardItems, int>> node in Rewards)
		{
			_json ["Reward"].Add (node.Key + "lv Reward is " + node.Value.Key + ": " + node.Value.Value);
		}
		
		return _json.ToString ();
	}
}
