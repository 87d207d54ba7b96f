/*
 * Shows the daily quest popup. InitDailyQuestBox builds it from a prefab, wires the cancel button,
 * fills the countdown label and fills a grid with one cell per entry of QuestManager's
 * m_DailyQuest. CreateScroll keeps each cell's button and diamond label in two lists that share
 * indices with m_DailyQuest, and UpdateCellInfo redraws them from quest state and the chief's
 * level. Clicking a completed cell sends a reward request, and the reply updates that quest and
 * redraws the cells. Update re-reads the countdown every second and starts closing the box once it
 * reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class DailyQuestBox : MonoBehaviour {
	
	private GameObject  m_BoxObj         = null;
	private GameObject  m_BoxBgObj       = null;
	private UILabel 	m_labelRefresh	 = null;
	
	//	每隔1秒刷新一次
	private float       m_UpdateTime = 0.0f;
	/// <summary>
	/// Both lists are filled in step during CreateScroll, so index i in each refers to
	/// m_DailyQuest[i]; UpdateCellInfo reads all three by that same index.
	/// </summary>
	private List<UIButton>  m_CellBtnList = null;
	private List<UILabel>   m_CellLabelList = null;
	
	void Start () {
		
	}

	void Update () {
		m_UpdateTime += Time.deltaTime;
		if(m_UpdateTime >= 1.0f){
			// The timer is reset to zero rather than reduced by one second, so any excess is
			// dropped: with 0.4 s frames the label refreshes at 1.2 s, then 2.4 s.
			m_UpdateTime = 0.0f;
			UpdateLabel();
		}
	}
	
	//	外部函数调用接口
	public void InitDailyQuestBox()
	{
		GameObject goRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Quest/DailyQuestBox")) as GameObject;
		m_BoxObj.transform.parent 		= goRoot.transform;
		m_BoxObj.transform.localScale 	= new Vector3(1, 1, 1);
		
		// The background is looked up by name across the whole scene, not under m_BoxObj; the same
		// object is later handed to Extern.DisAppearBox in Close.
		m_BoxBgObj = GameObject.Find("DailyQuestBoxBg");
		Extern.AppearBox(m_BoxBgObj);
		
		LocalizationImg();
		InitButton();
		// InitLabel stores m_labelRefresh, which every later UpdateLabel call writes to.
		InitLabel();
		CreateScroll();
		Extern.AddPopupList(m_BoxObj);
	}
	
	void LocalizationImg()
	{
		UISprite[] spList = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sp in spList)
		{
			if(sp.name.Equals("BoxTitle")){
				sp.spriteName = "daily_5_" + Extern.GetLanguage();
			}
		}
	}
	
	void Close()
	{
		if(m_BoxBgObj != null){
			// Close only starts the disappearance; DeleteDailyQuestBox is passed by name along
			// with this object and is never called directly in this class. With no background
			// object, nothing happens.
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteDailyQuestBox");
		}
	}
	
	void DeleteDailyQuestBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	void InitButton()
	{
		UIButton[] buttonList = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach(UIButton button in buttonList){
			if(button.name.Equals("CancelBtn")){
				EventDelegate ed = new EventDelegate(Close);
				EventDelegate.Add(button.onClick, ed);
			}
		}
	}
	
	void InitLabel()
	{
		// Takes the first UILabel found under the box as the countdown label, so this depends on
		// the prefab's child order; the cell labels don't exist yet because CreateScroll runs
		// afterwards.
		m_labelRefresh = m_BoxObj.GetComponentInChildren<UILabel>();
		UpdateLabel();
	}
	
	void UpdateLabel()
	{
		m_labelRefresh.text = string.Format(Extern.GetMsg("DAILY_QUEST_INFO"), Extern.GetRemainderTimeFromString(QuestManager.GetPtr().m_RefreshTime) );
		
		// Zero or negative remaining seconds call Close; since Update keeps calling this every
		// second, Close repeats each second until the box is gone.
		if(Extern.GetRemainderTimeFromSecond(QuestManager.GetPtr().m_RefreshTime) <= 0)
		{
			Close();
		}
	}
	
	void CreateScroll()
	{
		m_CellBtnList 	= new List<UIButton>();
		m_CellLabelList	= new List<UILabel>();
		
		UIGrid 			grid   = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel 		panel  = m_BoxObj.GetComponentInChildren<UIPanel>();
		
		
		int dailyQuestCount = QuestManager.GetPtr().m_DailyQuest.Count;
		for(int i=0; i<dailyQuestCount; i++){
			DailyQuest dailyQuest = QuestManager.GetPtr().m_DailyQuest[i];
			
			GameObject questCell = Instantiate(Resources.Load("Devil/Prefabs/Quest/DailyQuestCell")) as GameObject;
			// The unlock check below matches sprites against this same name, e.g. "cell_2".
			questCell.name                    = "cell_" + i;
			questCell.transform.parent        = grid.gameObject.transform;
			questCell.transform.localScale    = new Vector3(1, 1, 1);
			
			UISprite[] spList = questCell.GetComponentsInChildren<UISprite>();
			foreach(UISprite sp in spList){
				if(sp.name.Equals("QuestIcon")){
					sp.spriteName = "icon_" + dailyQuest.m_ID;
				}
				if(sp.name.Equals(questCell.name)){
					// Uses daily_0 when the chief's level has reached OpenLv: level 10 with OpenLv
					// 10 gives daily_0, and level 9 gives daily_1.
					if(WorldManager.GetPtr().m_Chief.m_Lv.INT >= dailyQuest.m_OpenLv){
						sp.spriteName = "daily_0";
					} else {
						sp.spriteName = "daily_1";
					}
				}
			}
			
			UILabel[] lbList = questCell.GetComponentsInChildren<UILabel>();
			foreach(UILabel lb in lbList){
				if(lb.name.Equals("QuestCnt")){
					// Progress as current over max, e.g. "3/5".
					lb.text = dailyQuest.m_CurCnt + "/" + dailyQuest.m_MaxCnt;
				}
				if(lb.name.Equals("QuestExplain")){
					lb.text = dailyQuest.m_Explain;
				}
				if(lb.name.Equals("DiaCnt")){
					// Each cell needs exactly one DiaCnt label and one UIButton for the two lists
					// to stay aligned with m_DailyQuest.
					m_CellLabelList.Add(lb);
				}
			}
			
			UIButton button = questCell.GetComponentInChildren<UIButton>();
			m_CellBtnList.Add(button);
		}
		// Grid layout and panel refresh run once, after every cell has been parented and filled.
		UpdateCellInfo();
		
		grid.Reposition();
		panel.Refresh();
	}
	
	void UpdateCellInfo()
	{
		for(int i=0; i<m_CellBtnList.Count; i++){
			DailyQuest dailyQuest = QuestManager.GetPtr().m_DailyQuest[i];
			UIButton button = m_CellBtnList[i];
			UILabel label = m_CellLabelList[i];
			
			if(dailyQuest.m_State == QUEST_STATE.REWARD)
			{
				label.text = string.Empty;
			}
			else if(WorldManager.GetPtr().m_Chief.m_Lv.INT >= dailyQuest.m_OpenLv)
			{
				// Unlocked quests that are not yet rewarded show the diamond reward, e.g. "x20".
				label.text = "x" + dailyQuest.m_RewardDia;
			}
			else if(!label.text.Equals("Lv" + dailyQuest.m_OpenLv))	// moved up once, not again at each refresh
			{
				label.text = "Lv" + dailyQuest.m_OpenLv;
				Vector3 pos = label.transform.localPosition;
				pos.y += 17;
				label.transform.localPosition = pos;
			}
			
			// Locked cells hide the button's sprite. Unlocked ones are disabled first, and only a
			// COMPLETE quest turns them back on.
			if(WorldManager.GetPtr().m_Chief.m_Lv.INT < dailyQuest.m_OpenLv)
			{
				UISprite sp = button.GetComponent<UISprite>();
				sp.enabled = false;
			} 
			else 
			{
				button.isEnabled = false;
				switch(dailyQuest.m_State)
				{
				case QUEST_STATE.COMPLETE:
					button.normalSprite = "daily_3";
					button.isEnabled = true;
					
					// The button is renamed to carry the quest id, e.g. "QuestCell_7", which
					// ClickDailyQuestCell parses back; the delegate's single parameter is bound to
					// this button's GameObject.
					button.name = "QuestCell_" + dailyQuest.m_ID;
					EventDelegate ed = new EventDelegate(this, "ClickDailyQuestCell");
					ed.parameters[0] = new EventDelegate.Parameter();
					ed.parameters[0].obj = button.gameObject;
					ed.parameters[0].expectedType = typeof(GameObject);
					EventDelegate.Add(button.onClick, ed);
					break;
				case QUEST_STATE.REWARD:
					button.normalSprite = "daily_4";
					break;
				default :
					button.normalSprite = "daily_2";
					break;
				}
			}
		}
	}
	
	void ClickDailyQuestCell(GameObject obj)
	{
		// Strips the prefix and converts the rest, so "QuestCell_7" gives 7; Convert.ToInt32
		// throws FormatException if what remains is not an integer.
		int questID = System.Convert.ToInt32(obj.name.Replace("QuestCell_", string.Empty));
		SendQuestDailyRewardPacket(questID);
	}
	
	void SendQuestDailyRewardPacket(int quest_id)
	{
		// Each request lives on its own new GameObject. The session key and quest id go into the
		// JSON body, and the reply is routed to RecvQuestDailyRewardPacket.
		Request req 	= (new GameObject("Request")).AddComponent <Request>();
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(quest_id, "quest_id");
		req.JsonAsk(Network.CMD.QUEST_DAILY_REWARD, false);
		
		req.RecvFun = RecvQuestDailyRewardPacket;
	}
	
	void RecvQuestDailyRewardPacket(Request req)
	{
		SimpleJSON.JSONNode res = req.GetRecvBuf();
		
		int result = res["result"].AsInt;
		// Result 0 is success; every other value is passed to Network's NetError.
		switch(result)
		{
		case 0 :
			Sound.Play(Sound.SND.GET);
			Extern.SetServerTime(res["output"]["datetime"].Value);
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(res["output"]);
			
			int quest_id = res["output"]["quest"]["quest_id"].AsInt;
			// Each entry with the returned quest_id takes the server's state and count, and
			// UpdateCellInfo then redraws every cell from the new data.
			for(int i=0; i<QuestManager.GetPtr().m_DailyQuest.Count; i++){
				if(QuestManager.GetPtr().m_DailyQuest[i].m_ID == quest_id){
					QuestManager.GetPtr().m_DailyQuest[i].m_State = (QUEST_STATE)res["output"]["quest"]["state"].AsInt;
					QuestManager.GetPtr().m_DailyQuest[i].m_CurCnt = res["output"]["quest"]["count"].AsInt;
				}
			}
			UpdateCellInfo();
			
			QuestManager.GetPtr().IsCompleteDailyQuest();
			// The achievement check is given a count of 1 for each claimed reward.
			AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.DAILY_QUEST, 1);
			break;
		default : 
			Network.GetPtr().NetError(result);
			break;
		}
	}
}
