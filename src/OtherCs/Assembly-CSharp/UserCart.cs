using SimpleJSON;

// another player's cart from the server row {user_id, name, fb_id, item, count, gold}
public class UserCart
{
	public string m_UserID;
	public string m_UserName;
	public string m_FacebookID;
	public int m_ItemID;
	public int m_ItemCnt;
	public int m_Gold;

	public void InitUserCart(JSONNode data)
	{
		m_UserID = data["user_id"].Value;
		m_UserName = data["name"].Value;
		m_FacebookID = data["fb_id"].Value;
		m_ItemID = data["item"].AsInt;
		m_ItemCnt = data["count"].AsInt;
		m_Gold = data["gold"].AsInt;
	}
}
