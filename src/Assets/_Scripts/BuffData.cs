using UnityEngine;
using SimpleJSON;

// a daily buff from the server row {buff_id, value}: texts from the BuffEvent table, and a world icon
// that BuffManager raycasts, standing over the building whose id is the table's Position
public class BuffData
{
	public int m_ID;
	public int m_Value;
	public string m_szToolTip;
	public string m_szComment;
	public GameObject m_Obj;

	public void InitBuffData(JSONNode data)
	{
		m_ID = data["buff_id"].AsInt;
		m_Value = data["value"].AsInt;

		BuffEvent info = Extern.m_Parse.GetBuffEvent(m_ID);
		m_szToolTip = info.ToolTip;
		m_szComment = info.Text;

		JSONNode pos = Extern.m_BuildingInfo[info.Position.ToString()]["pos"];
		m_Obj = Object.Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/BuffObj")) as GameObject;
		m_Obj.name = "Buff_" + m_ID;
		m_Obj.transform.position = new Vector3(pos["x"].AsFloat, pos["y"].AsFloat + 100, -pos["z"].AsInt - 1);
	}

	public void DeleteBuffData()
	{
		Object.Destroy(m_Obj);
	}
}
