/*
 * Reads one banner's prefab URL, whose key carries the language suffix, and a shared open URL from
 * a BSON node, then turns them back into JSON text.
 */
using Kernys.Bson;
using SimpleJSON;

public struct Banners
{
	public string Prefab_url;
	public string Open_url;
	
	public Banners (BSONObject node)
	{
		// An absent key leaves the URL as string.Empty, so the entry is never read.
		if (node.ContainsKey ("prefab_url_" + Extern.GetLanguage ())) {
			Prefab_url = node ["prefab_url_" + Extern.GetLanguage ()].stringValue;
		} else {
			Prefab_url = string.Empty;
		}
			
		if (node.ContainsKey ("open_url")) {
			Open_url = node ["open_url"].stringValue;
		} else {
			Open_url = string.Empty;
		}
	}
	
	public override string ToString ()
	{
		JSONClass _json = new JSONClass();
		_json.Add ("Prefab_url", Prefab_url.ToString ());
		_json.Add ("Open_url", Open_url.ToString ());
		
		return _json.ToString ();
	}
}
