/*
 * Holds one main quest. InitQuest reads the id, state and current count from the server row, then
 * takes the goal count, action type, needed item, NPC, title, text and rewards from the scenario
 * quest table entry for that id.
 */
using UnityEngine;
using SimpleJSON;

// a main quest: progress from the server row {quest_id, state, count}, texts and rewards from the Quest table
public class QuestData
{
	public int m_ID;
	public QUEST_STATE m_State;
	public int m_CurCnt;
	public int m_MaxCnt;
	public MAIN_QUEST_TYPE m_QuestType;
	public int m_ItemID;
	public int m_NpcID;
	public string m_Title;
	public string m_Explain;
	public int m_Exp;
	public int m_Gold;
	public int m_Dia;
	public int m_Ticket;

	/// <summary>
	/// InitQuest does not set these UI references; they stay null until something else fills them.
	/// </summary>
	public GameObject m_Cell;
	public UISprite m_StateIcon;

	public void InitQuest(JSONNode data)
	{
		m_ID = data["quest_id"].AsInt;
		m_State = (QUEST_STATE)data["state"].AsInt;
		m_CurCnt = data["count"].AsInt;

		ScenarioStruct info = Extern.m_Parse.GetScenrioQuest(m_ID);
		m_MaxCnt = info.Count;
		m_QuestType = (MAIN_QUEST_TYPE)info.Action;
		m_ItemID = info.RequirItem;
		m_NpcID = info.Npc;
		m_Title = info.Title;
		m_Explain = info.Text;
		m_Exp = info.RewardExp;
		m_Gold = info.RewardGold;
		m_Dia = info.RewardDia;
		m_Ticket = info.RewardTicket;
	}
}
