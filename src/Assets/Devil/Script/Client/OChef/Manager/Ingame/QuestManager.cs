/*
 * Keeps the main and daily quest lists, draws one scroll-list cell per main quest, and syncs quest
 * progress with the server. SetMainQuest adds a quest and builds its cell. Clicking a cell opens a
 * quest box and moves a NEW quest to RUNNING. CheckMainQuest and CheckDailyQuest send progress
 * packets, and the two Recv handlers write the returned state and count back into the lists.
 * Update polls m_RefreshTime and requests the daily list when it is due. SetDailyQuest rebuilds
 * that list from the reply and sets the next due time.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;	// https://github.com/Bunny83/SimpleJSON
using System;
using System.Globalization;

public class QuestManager : MonoBehaviour {

	/// <summary>
	/// Cached instance returned by GetPtr.
	/// </summary>
	private static QuestManager m_Ptr = null;

	/// <summary>
	/// Entries must come through SetMainQuest, because that is where m_Cell and m_StateIcon are
	/// set. UpdateMainQuestState dereferences m_StateIcon for every entry.
	/// </summary>
	public List<QuestData> m_MainQuest;

	/// <summary>
	/// Time the next daily quest request is due. SetDailyQuest sets it from the server reply, and
	/// UpdateDailyQuest pushes it ten seconds ahead after each request.
	/// </summary>
	public DateTime m_RefreshTime;
	public List<DailyQuest> m_DailyQuest;

	/// <summary>
	/// Both lists are created here, so calls made after Awake find them non-null.
	/// </summary>
	void Awake ()
	{
		this.m_MainQuest = new List<QuestData>();
		this.m_DailyQuest = new List<DailyQuest>();
	}

	void Start ()
	{

	}

	/// <summary>
	/// Runs every frame, so the daily refresh check is a poll rather than a timer.
	/// </summary>
	void Update () {
		this.UpdateDailyQuest();
	}


	// -------------------- Get Function --------------------------------------------------------------------

	public static QuestManager GetPtr()
	{
		// Lookup order is the cached field, then a scene search, then a new GameObject carrying
		// the component. Later calls return the cached instance.
		if (m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(QuestManager)) as QuestManager;
		}
		if (m_Ptr == null)
		{
			m_Ptr = new GameObject("QuestManager").AddComponent(typeof(QuestManager)) as QuestManager;
		}
		
		return m_Ptr;
	}

	
	// -------------------- Init Function -------------------------------------------------------------------

    void UpdateDailyQuest()
    {
        if (this.m_DailyQuest != null)
        {
            // A remainder of zero or less means the refresh time has passed and a new daily list
            // is due.
            if (Extern.GetRemainderTimeFromSecond(this.m_RefreshTime) <= 0)
            {
                WorldManager.GetPtr().SendQuestDailyPacket();
                this.m_RefreshTime = Extern.GetCurTime().AddSeconds(10);	// asked once; the reply sets the real time
            }
        }
    }

	public void SetMainQuest(QuestData quest)
	{
		// The quest is added before InsertMainQuest runs, so the UpdateMainQuestState call inside
		// it also sets the new quest's icon.
		this.m_MainQuest.Add(quest);
		this.InsertMainQuest(quest);
	}

	public void SetDailyQuest(JSONNode json)
	{
		if (this.m_DailyQuest != null)
		{
			// The old list is cleared first. If the refresh string below does not match the
			// format, ParseExact throws and the list stays empty.
			this.m_DailyQuest.Clear();
		}
		
		Extern.SetServerTime(json["output"]["datetime"].Value);
		string refresh = json["output"]["refresh"].Value;
		// The reply must use the exact pattern year-month-day hour:minute:second in the invariant
		// culture.
		this.m_RefreshTime = DateTime.ParseExact(refresh, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		
		JSONNode quest = json["output"]["quest"];
		for (int i = 0; i < quest.Count; i++)
		{
			DailyQuest dq = new DailyQuest();
			dq.InitDailyQuest(quest[i]);
			// 일일 퀘스트 ID 7번에 해당하는 퀘스트는 10분 이상 찾아간 횟수를 Max갑스로 지정해서 클라이언트에서 처리한다.
			if(dq.m_ID == (int)DAILY_QUEST_TYPE.BOOTH_ADVERTISE)
			{
				dq.m_MaxCnt = 10;
			}
			this.m_DailyQuest.Add(dq);
		}

        // 레벨순 정렬
        this.m_DailyQuest.Sort(delegate(DailyQuest p1, DailyQuest p2) { return p1.m_OpenLv.CompareTo(p2.m_OpenLv); });
        // Runs after the level sort to refresh the daily completion mark for the new list.
        this.IsCompleteDailyQuest();
    }


	// -------------------- Main Quest ----------------------------------------------------------------------

	void InsertMainQuest(QuestData quest)
	{
		// Needs a scene object named MainQuestScroll that has a UIScrollView and a child UIGrid.
		GameObject scrollView = GameObject.Find("MainQuestScroll");
		UIScrollView sv = scrollView.GetComponent<UIScrollView>();

		UIGrid grid = scrollView.GetComponentInChildren<UIGrid>();
		
		GameObject cellObj = Instantiate(Resources.Load("Devil/Prefabs/Quest/MainQuestCell")) as GameObject;
		// The name carries the quest id, so quest 12 gives "cell_12". ClickMainQuestCell strips
		// "cell_" from the clicked object's name to get the id back.
		cellObj.name = "cell_" + quest.m_ID;
		cellObj.transform.parent = grid.gameObject.transform;
		cellObj.transform.localScale = new Vector3(1f, 1f, 1f);
		quest.m_Cell = cellObj;
		
		// Item Cell Button 이벤트 설정
		UIButton button = cellObj.GetComponentInChildren<UIButton>();
		// The handler is bound by method name with one GameObject parameter, the button's object,
		// which is passed in on click.
		EventDelegate onDragClick = new EventDelegate(this, "ClickMainQuestCell");
		onDragClick.parameters[0] = new EventDelegate.Parameter();
		onDragClick.parameters[0].obj = button.gameObject;
		onDragClick.parameters[0].expectedType = typeof(GameObject);
		EventDelegate.Add(button.onClick, onDragClick);
		
		
		UISprite[] stateIcon = cellObj.GetComponentsInChildren<UISprite>();
		// If several sprites are named StateIcon, the last one found is kept.
		foreach (UISprite temp in stateIcon)
		{
			if(temp.name.Equals("StateIcon"))
			{
				quest.m_StateIcon = temp;
			}
		}
		
		UITexture icon = cellObj.GetComponentInChildren<UITexture>();
        // Ids 301 to 307 pass 0.5 as the third argument, and every other id passes 0.7.
        if(this.IsDinoID(quest.m_ItemID))
        {
            Extern.ChangeUITextures(icon, "Devil/Textures/ProductIcon/icon_" + quest.m_ItemID, 0.5f);
        }
        else
        {
            Extern.ChangeUITextures(icon, "Devil/Textures/ProductIcon/icon_" + quest.m_ItemID, 0.7f);
        }
        
        this.UpdateMainQuestState();

		// The grid is relaid after the cell is parented, and the scroll view reset, so the new
		// cell is positioned. Dragging is turned off when the content fits.
		grid.Reposition();
		sv.ResetPosition();
        sv.disableDragIfFits = true;

    }

    /// <summary>
    /// The range is inclusive: 301 and 307 return true, and 300 and 308 return false.
    /// </summary>
    bool IsDinoID(int id)
    {
        int s_id = 301;
        int e_id = 307;
        if (id >= s_id && id <= e_id)
        {
            return true;
        }

        return false;
    }

	public void RemoveMainQuest(int quest_id)
	{
		// Only the first quest with a matching id is removed. An unknown id changes nothing.
		QuestData quest_data = null;
		for (int i = 0; i < m_MainQuest.Count; i++)
		{
			if (m_MainQuest[i].m_ID == quest_id)
			{
				quest_data = m_MainQuest[i];
				break;
			}
		}			
		
		if (null != quest_data)
		{
			GameObject scrollView = GameObject.Find("MainQuestScroll");
			UIScrollView sv = scrollView.GetComponent<UIScrollView>();
			UIGrid grid = scrollView.GetComponentInChildren<UIGrid>();
			
			List<Transform> child = grid.GetChildList();
			for (int i = 0; i < child.Count; i++)
			{
				if (child[i].gameObject == quest_data.m_Cell)
				{
					// The cell is detached before Destroy because Unity destroys objects at the
					// end of the frame. Detaching keeps it out of the Reposition call that
					// follows.
					child[i].gameObject.transform.parent = null;
					Destroy(child[i].gameObject);
					break;
				}
			}
			
			grid.Reposition();
			sv.ResetPosition();
			
			this.m_MainQuest.Remove(quest_data);
		}
	}

	void ClickMainQuestCell(GameObject obj)
	{
		// Convert.ToInt32 throws if the rest of the name is not an integer.
		int id = System.Convert.ToInt32(obj.name.Replace("cell_", string.Empty));
		for (int i = 0; i < m_MainQuest.Count ; i++)
		{
			if(id == m_MainQuest[i].m_ID)
			{
				this.CreateMainQuestBox(m_MainQuest[i]);

				// 메인 퀘스트수행중으로 상태 변경
				if(this.m_MainQuest[i].m_State == QUEST_STATE.NEW)
				{
					this.m_MainQuest[i].m_State = QUEST_STATE.RUNNING;
					this.UpdateMainQuestState();
				}

				break;
			}
		}
	}

	void CreateMainQuestBox(QuestData quest_data)
	{
		GameObject obj = new GameObject("MainQuestBox");
		// The box builds its own UI in InitMainQuestBox.
		MainQuestBox box = obj.AddComponent("MainQuestBox") as MainQuestBox;
		
		box.InitMainQuestBox(quest_data);
	}

	public void CreateDailyQuestBox()
	{
		GameObject obj = new GameObject("DailyQuestBox");
		DailyQuestBox box = obj.AddComponent("DailyQuestBox") as DailyQuestBox;
		
		box.InitDailyQuestBox();
	}

	/// <summary>
	/// NEW shows quest_4, RUNNING hides the icon, and COMPLETE shows quest_5. Any other state turns
	/// the icon on and keeps its previous sprite.
	/// </summary>
	void UpdateMainQuestState()
	{
		for (int i = 0; i < m_MainQuest.Count ; i++)
		{
			m_MainQuest[i].m_StateIcon.enabled = true;
			switch(m_MainQuest[i].m_State)
			{
			case QUEST_STATE.NEW:
				m_MainQuest[i].m_StateIcon.spriteName = "quest_4";
				break;
			case QUEST_STATE.RUNNING:
				m_MainQuest[i].m_StateIcon.enabled = false;
				break;
			case QUEST_STATE.COMPLETE:
				m_MainQuest[i].m_StateIcon.spriteName = "quest_5";
				break;
			}
		}
	}


	// -------------------- Main Quest Handler --------------------------------------------------------------

	public void CheckMainQuest(MAIN_QUEST_TYPE type, int item_id, int count = 1)
	{
		// Sends one packet for each matching quest that is not complete, so two matches send two
		// packets. The reply, not this call, changes the local state.
		for (int i = 0; i < m_MainQuest.Count ; i++)
		{
			if(m_MainQuest[i].m_QuestType == type && 
			   m_MainQuest[i].m_ItemID == item_id && 
			   m_MainQuest[i].m_State != QUEST_STATE.COMPLETE)
			{
				this.SendQuestScenrioCompletePacket(m_MainQuest[i].m_ID, count);
			}
		}
	}

	public void CheckDailyQuest(DAILY_QUEST_TYPE type)
	{
		// 튜토리얼이거나 레벨이 1레벨일 때는 일일 퀘스트 진행하지 않는다.
		if(WorldManager.GetPtr().m_TutorialManager || WorldManager.GetPtr().m_Chief.m_Lv.INT <= 1)
		{
			return;
		}

		// The enum value itself is sent as the quest id, always with a count of 1.
		this.SendQuestDailyCompletePacket((int)type, 1);
	}

	/// <summary>
	/// The mark is shown if at least one daily quest is complete. An empty list hides it.
	/// </summary>
	public void IsCompleteDailyQuest()
	{
		bool complete = false;
		for (int i = 0; i < m_DailyQuest.Count ; i++)
		{
			if(m_DailyQuest[i].IsComplete())
			{
				complete = true;
				break;
			}
		}

		WorldManager.GetPtr().ShowDailyQuestMark(complete);
	}


	// -------------------- Send Request --------------------------------------------------------------------

	void SendQuestScenrioCompletePacket(int quest_id, int count)
	{
		// Each request gets its own GameObject. The session key comes from the one stored by the
		// title screen login.
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(quest_id, "quest_id");
		req.JsonInsertInt(count, "count");
		req.JsonAsk(Network.CMD.QUEST_SCENRIO_COMPLETE, false);
		req.RecvFun = this.RecvQuestScenrioCompletePacket;
	}

	void SendQuestDailyCompletePacket(int quest_id, int count)
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(quest_id, "quest_id");
		req.JsonInsertInt(count, "count");
		req.JsonAsk(Network.CMD.QUEST_DAILY_COMPLETE, false);
		req.RecvFun = this.RecvQuestDailyCompletePacket;
	}



	// -------------------- Response Request ----------------------------------------------------------------

	void RecvQuestScenrioCompletePacket(Request req)
	{
		// A result of 0 is success, and any other code goes to NetError. Every entry with the
		// returned id is updated, since the loop does not stop at the first match.
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		switch (result)
		{
		case 0:
		{
			Sound.Play(Sound.SND.QUESTFINISH);

			int id = json["output"]["quest"]["quest_id"].AsInt;
			for (int i = 0 ; i < this.m_MainQuest.Count ; i++)
			{
				if(id == this.m_MainQuest[i].m_ID)
				{
					// The server's integer state is cast straight to QUEST_STATE.
					this.m_MainQuest[i].m_State = (QUEST_STATE)json["output"]["quest"]["state"].AsInt;
					this.m_MainQuest[i].m_CurCnt = json["output"]["quest"]["count"].AsInt;
				}
			}
			this.UpdateMainQuestState();
			break;
		}

		default:
		{
			Network.GetPtr().NetError(result);
			break;
		}
		}
	}

	/// <summary>
	/// Mirrors the main quest handler but works on the daily list, then refreshes the completion
	/// mark instead of the icons.
	/// </summary>
	void RecvQuestDailyCompletePacket(Request req)
	{
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		switch (result)
		{
		case 0:
		{
			Sound.Play(Sound.SND.QUESTFINISH);

			int id = json["output"]["quest"]["quest_id"].AsInt;
			for (int i = 0 ; i < this.m_DailyQuest.Count ; i++)
			{
				if(id == this.m_DailyQuest[i].m_ID)
				{
					this.m_DailyQuest[i].m_State = (QUEST_STATE)json["output"]["quest"]["state"].AsInt;
					this.m_DailyQuest[i].m_CurCnt = json["output"]["quest"]["count"].AsInt;
				}
			}

			this.IsCompleteDailyQuest();
			break;
		}
		default:
		{
			Network.GetPtr().NetError(result);
			break;
		}
		}
	}
}
