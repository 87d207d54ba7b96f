/*
 * Copies one dragon row from a BSON node into plain fields and prints them back as JSON text.
 */
using Kernys.Bson;
using SimpleJSON;

public struct DragonStruct
{
	public string Name;
	public int SaleGold;
	public int SaleDia;
	public int Period;
	public int OutputTime;
	public int RewardGold;
	public int RewardDia;
	public int RewardExp;
	
	/// <summary>
	/// Only Name uses the language-suffixed key. The sale prices, period, output time and the three
	/// reward amounts are read as 32-bit integers under fixed keys.
	/// </summary>
	public DragonStruct (BSONObject node)
	{
		Name = node ["Name_" + Extern.GetLanguage ()].stringValue;
		SaleGold = node ["SaleGold"].int32Value;
		SaleDia = node ["SaleDia"].int32Value;
		Period = node ["Period"].int32Value;
		OutputTime = node ["OutputTime"].int32Value;
		RewardGold = node ["RewardGold"].int32Value;
		RewardDia = node ["RewardDia"].int32Value;
		RewardExp = node ["RewardExp"].int32Value;
	}
	
	/// <summary>
	/// Every field is added as a string value, the numbers included.
	/// </summary>
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("Name", Name.ToString ());
		_json.Add ("SaleGold", SaleGold.ToString ());
		_json.Add ("SaleDia", SaleDia.ToString ());
		_json.Add ("Period", Period.ToString ());
		_json.Add ("OutputTime", OutputTime.ToString ());
		_json.Add ("RewardGold", RewardGold.ToString ());
		_json.Add ("RewardDia", RewardDia.ToString ());
		_json.Add ("RewardExp", RewardExp.ToString ());

		return _json.ToString ();
	}
}
