/*
 * Copies one buff event row from a BSON node, taking its name, text and tooltip in the current
 * language, and writes it back out as JSON text.
 */
using Kernys.Bson;
using SimpleJSON;

public struct BuffEvent
{
	public int No;
	public string Name;
	public string Text;
	public string ToolTip;
	public int Position;
	
	/// <summary>
	/// Only the three text keys carry the language suffix. No and Position are read under fixed
	/// keys.
	/// </summary>
	public BuffEvent (BSONObject node)
	{
		No = node ["No"].int32Value;
		Name = node ["Name_" + Extern.GetLanguage ()].stringValue;
		Text = node ["Text_" + Extern.GetLanguage ()].stringValue;
		ToolTip = node ["Tooltip_" + Extern.GetLanguage ()].stringValue;
		Position = node ["Position"].int32Value;
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("No", No.ToString ());
		_json.Add ("Name", Name.ToString ());
		_json.Add ("Text", Text.ToString ());
		_json.Add ("ToolTip", ToolTip.ToString ());
		_json.Add ("Position", Position.ToString ());
		
		return _json.ToString ();
	}
}
