/*
 * Holds one game tip, its localized text and the level range in which it applies, read from a BSON
 * node.
 */
using Kernys.Bson;
using SimpleJSON;

public struct GameTip
{
	public int No;
	public int MinLv;
	public int MaxLv;
	public string Text;
	
	public GameTip (BSONObject node)
	{
		No = node ["No"].int32Value;
		MinLv = node ["Lvmin"].int32Value;
		MaxLv = node ["Lvmax"].int32Value;
		Text = node ["text_" + Extern.GetLanguage ()].stringValue;
	}
	
	/// <summary>
	/// Both bounds are inclusive. With MinLv 3 and MaxLv 5, levels 3 and 5 return true and level 6
	/// returns false.
	/// </summary>
	public bool IsVaild (int lv)
	{
		if (lv >= MinLv) {
			if (lv <= MaxLv) {
				return true;
			}
		}
		return false;
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("No", No.ToString ());
		_json.Add ("MinLv", MinLv.ToString ());
		_json.Add ("MaxLv", MaxLv.ToString ());
		_json.Add ("Text", Text.ToString ());
		return _json.ToString ();
	}
}
