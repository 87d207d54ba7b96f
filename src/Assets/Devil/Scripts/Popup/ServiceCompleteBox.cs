/*
 * Popup for a guest whose order is ready, offering to start the cashier mini game. Init
 * instantiates the prefab, runs the cashier buff check on the background and computes the gold
 * reward from the guest's wish. It then wires both buttons, fills the labels, spawns the guest's
 * animated skin and registers the popup. Update refreshes the ticket count, the ticket timer and
 * the guest's finish countdown once per second, and closes the popup when the guest's time runs
 * out. Accepting sends a confirm request; a zero result stores the server's game ID and chief data
 * and switches to the mini game before closing.
 */
using UnityEngine;

public class ServiceCompleteBox : MonoBehaviour
{
    private GameObject		m_BoxObj;
    private GameObject		m_BoxBgObj;
	private UIPanel			m_BoxPanel;
	private Guest			m_Guest;
	private UILabel			m_labelTicket;
	private UILabel			m_labelTicketTime;
	private UILabel			m_labelFinishTime;
    private int             m_Gold;

    // Update time
    float m_UpdateTime;

    // Use this for initialization
    void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {
        // Resets to zero instead of subtracting one second, so the leftover fraction is dropped.
        // With 0.6 s frames, for example, the labels refresh at 1.2 s, 2.4 s and so on.
        m_UpdateTime += Time.deltaTime;
        if(m_UpdateTime >= 1.0f)
        {
            m_UpdateTime = 0.0f;
            
            UpdateLabel();
        }
    }

    public void InitServiceCompleteBox(Guest guest)
    {
        m_Guest = guest;
        GameObject window = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/ServiceCompleteBox")) as GameObject;
        m_BoxObj.transform.parent = window.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		m_BoxBgObj = GameObject.Find("ServiceCompleteBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
        BuffManager.GetPtr().CheckBuff(BuildingNames.JURASSIC_MART_CASHIER , m_BoxBgObj , new Vector3(-220.0f , 180.0f , 0.0f));
		Extern.AppearBox(m_BoxBgObj);

        // SetInfo must run before InitLabel, because the GoldCnt label shows m_Gold.
        SetInfo();
		InitButton();
		InitLabel();
		InsertBone();
        Extern.AddPopupList(m_BoxObj);
    }

	void DeleteServiceCompleteBox()
	{
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
		Destroy(gameObject);
	}

	void Close()
	{
		if(m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj , this.gameObject , "DeleteServiceCompleteBox");
		}
	}

	void InitButton()
	{
		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton btn in buttons)
		{
			if(btn.name.Equals("CancelBtn"))
			{
				EventDelegate onClick = new EventDelegate(Close);
				EventDelegate.Add(btn.onClick , onClick);
			}
			else if(btn.name.Equals("AcceptBtn"))
			{
				EventDelegate onClick = new EventDelegate(ClickAcceptBtn);
				EventDelegate.Add(btn.onClick , onClick);
			}
		}
	}

	void ClickAcceptBtn() // Game 으로 넘어갑니다
	{
		// Proceeds only while at least one second remains before the guest's finish time;
		// otherwise the click does nothing. Extern.m_GuestID is set before sending because
		// SendMartGameConfirmPacket reads it.
		if(Extern.GetRemainderTimeFromSecond(m_Guest.m_FinishTime) >= 1)
		{
			Extern.m_GuestID = m_Guest.m_ID;
			SendMartGameConfirmPacket();
		}
	}
	
	void SetInfo()
	{
		// Looks up the wished item's base gold in the table for its item type. MartManager then
		// scales it by guest type and wished quantity. For any other item type, m_Gold stays 0.
		switch(m_Guest.m_Type)
		{
		case ITEM_TYPE.RESOURCE :
			ItemStruct R = Extern.m_Parse.GetResource((ResourceItems)m_Guest.m_Wish.Key);
            m_Gold = MartManager.GetPtr().GetMartGold(m_Guest.m_GuestType , R.Gold , m_Guest.m_Wish.Value);
			break;
			
		case ITEM_TYPE.TOOL :
			ItemStruct T = Extern.m_Parse.GetTool((ToolItems)m_Guest.m_Wish.Key);
            m_Gold = MartManager.GetPtr().GetMartGold(m_Guest.m_GuestType , T.Gold , m_Guest.m_Wish.Value);
			break;
			
		case ITEM_TYPE.TREASURE :
			ItemStruct O = Extern.m_Parse.GetTreasure((TreasureItems)m_Guest.m_Wish.Key);
            m_Gold = MartManager.GetPtr().GetMartGold(m_Guest.m_GuestType , O.Gold , m_Guest.m_Wish.Value);
			break;
		}
	}

	void InitLabel()
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach (UILabel label in labels)
		{
			if(label.name.Equals("AskText"))
			{
				label.text = Extern.GetMsg("COUNTER_GAME");
			}
			else if(label.name.Equals("GoldCnt"))
			{
				// Guest type 0 always shows the buff-adjusted text. Other guest types show the
				// plain gold in green markup, e.g. "[00FF00]x50[-]", unless the cashier buff count
				// is nonzero.
				if(m_Guest.m_GuestType == 0)
				{
                    label.text = BuffManager.GetPtr().BuffBonusPercent(BuildingNames.JURASSIC_MART_CASHIER , m_Gold);
                }
				else
				{
					if(BuffManager.GetPtr().BuffBonusCount(BuildingNames.JURASSIC_MART_CASHIER) == 0)
					{
						label.text = "[00FF00]x" + m_Gold + "[-]";
					}
					else
					{
                        label.text = BuffManager.GetPtr().BuffBonusPercent(BuildingNames.JURASSIC_MART_CASHIER , m_Gold);
					}
				}
			}
			else if(label.name.Equals("TicketCnt"))
			{
				// These three labels are only cached here. UpdateLabel writes to all of them, so
				// the prefab must contain each name.
				m_labelTicket = label;
			}
			else if(label.name.Equals("TicketTime"))
			{
				m_labelTicketTime = label;
			}
			else if(label.name.Equals("FinishTime"))
			{
				m_labelFinishTime = label;
			}
		}
        // Fills the cached labels at once instead of leaving them blank for up to a second until
        // Update runs.
        UpdateLabel();
	}

	void UpdateLabel()
	{
		m_labelTicket.text = WorldManager.GetPtr().m_Chief.m_Ticket.INT + "/" + Extern.MAX_TICKET;
		
		// At or above Extern.MAX_TICKET, the refill timer text is cleared.
		if(WorldManager.GetPtr().m_Chief.m_Ticket.INT >= Extern.MAX_TICKET)
		{
			m_labelTicketTime.text = "";
		}
		else
		{
			m_labelTicketTime.text = Extern.GetRemainderTimeFromString(WorldManager.GetPtr().m_Chief.m_TicketUpdateTime);
		}
		
		m_labelFinishTime.text = Extern.GetRemainderTimeFromString(m_Guest.m_FinishTime);
		
		// A negative remainder means the guest's time is up, so the popup closes itself. Close
		// does nothing if the background was not found.
		if(Extern.GetRemainderTimeFromSecond(m_Guest.m_FinishTime) < 0)
		{
			Close();
		}
	}

	void InsertBone()
	{
		GameObject gameObj = GameObject.Find("ServiceCompleteBone");
		// The skin number picks the prefab, so skin 3 loads CasherGuest_3. The model is turned 180
		// degrees on Y, placed at (-250, -250), put on the SMOOTH layer and idles on wait_0.
		GameObject boneObj = Instantiate(Resources.Load("Over100/Prefabs/Casher/CasherGuest_" + m_Guest.m_Skin)) as GameObject;
		boneObj.transform.parent = gameObj.transform;
		boneObj.transform.localScale = new Vector3(1.0f , 1.0f , 1.0f);
		boneObj.transform.localPosition = new Vector3(-250.0f , -250.0f , 0.0f);
		boneObj.transform.localRotation = Quaternion.Euler(0.0f , 180.0f , 0.0f);
		boneObj.layer = LayerMask.NameToLayer("SMOOTH");
		
		SmoothMoves.BoneAnimation bone = boneObj.GetComponent<SmoothMoves.BoneAnimation>();
		bone.Play("wait_0");
	}

	void SendMartGameConfirmPacket()
	{
		// Each confirm request gets a new GameObject named Request. The guest_id field comes from
		// Extern.m_GuestID, which ClickAcceptBtn sets just before this call.
		Request request = new GameObject("Request").AddComponent<Request>();
		request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		request.JsonInsertString(Extern.m_GuestID, "guest_id");
		request.JsonAsk(Network.CMD.MART_GAME_COMFIRM, false);
		request.RecvFun = RecvMartGameConfirmPacket;
	}
	
	void RecvMartGameConfirmPacket(Request req)
	{
		SimpleJSON.JSONNode recvBuf = req.GetRecvBuf();
		int recvResult = recvBuf["result"].AsInt;
		switch(recvResult)
		{
		// Result 0 is success. The guest is marked as playing, and its remaining finish time is
		// passed to the mini game. Any other code goes to Network.NetError and the popup stays
		// open.
		case 0	:
			Extern.m_MiniGameID = recvBuf["output"]["game_id"].Value;
			WorldManager.GetPtr().m_Chief.SetUpdateTicket(recvBuf["output"]["chief"]);
			m_Guest.m_IsPlayMiniGame = true;
			WorldManager.GetPtr().GoMiniGame(MiniGameTypes.CASHIER , m_Guest.m_Skin , Extern.GetRemainderTimeFromSecond(m_Guest.m_FinishTime));
			Close();
			break;
		default :
			Network.GetPtr().NetError(recvResult);
			break;
		}
	}
}
