/*
 * Reads one day's reward entry from a BSON node, checks that its reward type is a defined
 * DailyRewardItems value, and prints it as JSON text.
 */
using System;
using Kernys.Bson;
using SimpleJSON;

public struct DailyReward
{
	public int Day;
	public DailyRewardItems RewardType;
	public int RewardCount;
	
	public DailyReward (BSONObject node)
	{
		// A plain enum cast would accept any integer, so this check rejects an undefined type with
		// NotDefinedItemException before the cast.
		if (!Enum.IsDefined(typeof(DailyRewardItems), node ["rewardtype"].int32Value)) {
			throw new NotDefinedItemException ("UnDefined RewardType Item => " + node ["rewardtype"].int32Value);
		}
		Day = node ["day"].int32Value;
		RewardType = (DailyRewardItems)node ["rewardtype"].int32Value;
		RewardCount = node ["rewardcount"].int32Value;
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("Day", Day.ToString ());
		_json.Add ("RewardType", RewardType.ToString ());
		_json.Add ("RewardCount", RewardCount.ToString ());
		
		return _json.ToString ();
	}
}
