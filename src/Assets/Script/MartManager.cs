/*
 * Runs the harbor shop, where guests come by ship, wait, are served items and sail away. InitMart
 * resets every list and asks the server for the current guests and the next ship time. Update
 * checks that time every frame, and once it passes, an arrival request queues incoming guests in
 * m_NewGuest and departing IDs in m_LeftGuestID. The ship is then tweened in: departing guests
 * walk aboard and are removed, new guests step off one per second, and after 15 seconds the ship
 * leaves and m_bCallShip clears. Serving a guest goes CheckInven, then SendMartGivePacket, or
 * through the not-enough box paid with diamonds.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
public class MartManager : MonoBehaviour {
	
	/// <summary>
	/// Cached instance that GetPtr fills on first use.
	/// </summary>
	static MartManager m_Ptr = null;
	//CustomerWaitPos
	public Vector2[] m_ShipWaitPos = new Vector2[]{
		new Vector2(46,24),
		new Vector2(47,25),
		new Vector2(47,24),
		new Vector2(48,25),
		new Vector2(48,24),
		new Vector2(49,25),
		new Vector2(49,24),
		new Vector2(50,25),
		new Vector2(50,24),
		new Vector2(51,25),
		new Vector2(51,24),		
		new Vector2(52,25),
		new Vector2(52,24),
		new Vector2(53,25),
	};
	/// <summary>
	/// Keys are "x_y" of wait tiles reserved by GetWaitPos; the value is always 1 and only the
	/// key's presence matters.
	/// </summary>
	private Dictionary<string, int>			m_IsEmptyWaitPos;
	/// <summary>
	/// A default DateTime (Ticks 0) means no arrival is pending, so CheckShipTime does nothing.
	/// </summary>
	public DateTime 						m_ShipTime;
	public List<Guest> 						m_Guest;
	/// <summary>
	/// Guests from the arrival reply that are not yet in the scene; GetOutShip moves them into
	/// m_Guest.
	/// </summary>
	private List<Guest>						m_NewGuest;
	private List<string>					m_LeftGuestID;
	public int 								m_Gold;
	public int 								m_Exp;
	/// <summary>
	/// Filled by CheckInven with the shortfall for the guest's wished item and handed to
	/// NotEnoughBox.
	/// </summary>
	private List<KeyValuePair<ResourceItems, int>> m_NotEnoughResList;
	private List<KeyValuePair<ToolItems, int>> m_NotEnoughToolList;
	private List<KeyValuePair<TreasureItems, int>> m_NotEnoughTreasureList;
	private GameObject m_Ship;
	private SmoothMoves.BoneAnimation m_ShipBone;
	/// <summary>
	/// Read by SendMartGivePacket as the guest to serve, so it must be set before that call.
	/// </summary>
	public string m_ChoiceGuestID;
	
	/// <summary>
	/// Set when an arrival request is sent and cleared when the ship leaves or the request fails,
	/// so only one arrival runs at a time.
	/// </summary>
	public bool m_bCallShip;
	
	/// <summary>
	/// Returns the scene's MartManager, or creates one on a new GameObject if none exists.
	/// </summary>
	public static MartManager GetPtr()
	{
		if (m_Ptr == null) {
			m_Ptr = FindObjectOfType(typeof(MartManager)) as MartManager;
		}
		
		if (m_Ptr == null) {
			m_Ptr = new GameObject("MartManager").AddComponent (typeof(MartManager)) as MartManager;
		}
		return m_Ptr;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// 예외처리
		if (WorldManager.GetPtr().m_CashierBuilding == null) return;
		
		WorldManager.GetPtr().m_CashierBuilding.CheckFinishTime ();
		
		CheckShipTime ();
	}
	//init Mart
	// Guest, 배, 유효성, 타이머, 
	public void InitMart()
	{
		m_IsEmptyWaitPos = new Dictionary<string, int>();
		
		m_NotEnoughResList = new List<KeyValuePair<ResourceItems, int>>();
		m_NotEnoughToolList = new List<KeyValuePair<ToolItems, int>>();
		m_NotEnoughTreasureList = new List<KeyValuePair<TreasureItems, int>>();
		
		m_Guest = new List<Guest>();
		m_NewGuest = new List<Guest>();
		m_LeftGuestID = new List<string>();
		
		//Get Packet Init
		SendMartPacket ();
	}
	
	/// <summary>
	/// Linear search by ID; returns the updated guest, or null when no guest has that ID.
	/// </summary>
	public Guest SetGuestFinishTime(string id, string time)
	{
		for (int i = 0; i < m_Guest.Count; i++)
		{
			if (id.Equals (m_Guest[i].m_ID))
			{
				m_Guest[i].SetFinishTime(time);
				
				return m_Guest[i];
			}
		}
		
		return null;
	}
	
	//check Ship
	private void CheckShipTime()
	{
		if (m_ShipTime.Ticks <= 0) return;
		
		int remain_second = Extern.GetRemainderTimeFromSecond(m_ShipTime);
		
		if (remain_second < 0)
		{
			// Resetting first stops the next frame from firing again while the request is pending;
			// 0 diamonds are sent because the timer ran out on its own.
			m_ShipTime = new DateTime();
			SendMarkArrivalPacket(0);
		}
	}
	
	private void CreateShip()
	{
		//Sound
		Sound.Play(Sound.SND.SHIPPORT);
		if (m_Ship != null)
		{
			Destroy (m_Ship);
		}
		// Spawns at (-324, -976) and moves to (529, -450) over 3 seconds; iTween then calls
		// DoneArrivalShip by name on this object.
		m_Ship = Instantiate (Resources.Load("Devil/Prefabs/Mart/Ship")) as GameObject;
		
		m_Ship.transform.position = new Vector3(-324f, -976f, -10f);
		m_ShipBone = m_Ship.GetComponent <SmoothMoves.BoneAnimation>();
		m_ShipBone.Play ("move");
		
		iTween.MoveTo(m_Ship, iTween.Hash("x", 529, "y", -450, "time", 3, "easetype", "linear", "oncomplete", "DoneArrivalShip", "oncompletetarget", this.gameObject));		
		
	}
	
	private void DoneArrivalShip()
	{
		Building b = WorldManager.GetPtr().m_BuildingDic[BuildingNames.HARBOR];
		b.SetMotion(BuildingState.OPEN);
		
		m_ShipBone.Play ("wait");		
		
		for (int i = 0; i < m_LeftGuestID.Count; i++)
		{
			for (int j = 0; j < m_Guest.Count; j++)
			{
				if (m_Guest[j].m_ID.Equals(m_LeftGuestID[i]))
				{
					// Frees the guest's wait slot so GetWaitPos can hand it out again; the key
					// format must match the one built there.
					string key = m_Guest[j].m_CurTile.x + "_" + m_Guest[j].m_CurTile.y;
					
					if (m_IsEmptyWaitPos.ContainsKey(key)) m_IsEmptyWaitPos.Remove(key);
					
					Vector2 p = WorldManager.GetPtr().m_BuildingDic[BuildingNames.HARBOR].m_WorkerPoint;
					
					// GetInShip runs when the guest reaches the harbor's worker point, removing
					// it.
					m_Guest[j].SetTarget(p, GUEST_MOTION.HARVEST_RUN, GetInShip);
				}
			}
		}
		
		GetOutShip ();
		
		// The ship stays docked for 15 seconds before LeaveShip.
		Invoke ("LeaveShip", 15f);
	}
	
	private void LeaveShip()
	{
		Building b = WorldManager.GetPtr().m_BuildingDic[BuildingNames.HARBOR];
		b.SetMotion(BuildingState.CLOSE);
		
		if (m_Ship != null)
		iTween.MoveTo(m_Ship, iTween.Hash("x", -324, "y", -976, "time", 3, "easetype", "linear", "oncomplete", "DoneLeaveShip", "oncompletetarget", this.gameObject));
	}
	
	/// <summary>
	/// Clearing the flag lets CheckShipTime or a diamond call request the next ship.
	/// </summary>
	private void DoneLeaveShip()
	{
		m_bCallShip = false;
		
		Destroy (m_Ship);
	}
	
	private void GetInShip(Guest guest)
	{
		guest.DeleteGuest();
		m_Guest.Remove (guest);
	}
	
	//MiniGame Complete
	public void DoneMiniGame(string id)
	{
		for (int i = 0; i < m_Guest.Count; i++)
		{
			if (m_Guest[i].m_ID.Equals (id))
			{
				m_Guest[i].m_IsPlayMiniGame = false;
				break;
			}
		}
	}
	
	/// <summary>
	/// Returns the guest's reward gold, or 0 if no guest has that ID.
	/// </summary>
	public int SuccessMiniGame(string id, string time)
	{
		int gold = 0;
		for (int i = 0; i < m_Guest.Count; i++)
		{
			if (m_Guest[i].m_ID.Equals (id))
			{
				m_Guest[i].SetFinishTime(time);
				gold = m_Guest[i].m_RewardGold;
				break;
			}
		}
		
		return gold;
	}
	
	/// <summary>
	/// Spawns one queued guest per call and calls itself again after 1 second; with three queued
	/// guests they appear 0, 1 and 2 seconds after docking.
	/// </summary>
	private void GetOutShip()
	{
		if (m_NewGuest.Count <= 0) return;
		
		m_NewGuest[0].CreateGuestFromShip();
		m_Guest.Add (m_NewGuest[0]);
		m_NewGuest.Remove(m_NewGuest[0]);
		
		if (m_NewGuest.Count > 0)
		{
			Invoke ("GetOutShip", 1f);
		}
	}
	
	/// <summary>
	/// Type 0 guests count unless still in SHIP_WAIT, other types only at COUNTER; with max 5, two
	/// walking type 0 guests and one type 1 at the counter this returns 2, and it can go negative.
	/// </summary>
	public int GetVisitCustomerCount(int max_cnt)
	{
		int cnt = 0;
		
		for (int i = 0; i < m_Guest.Count; i++)
		{
			if (m_Guest[i].m_GuestType == 0)
			{
				if (m_Guest[i].m_Step != GUEST_STEP.SHIP_WAIT)
				{
					cnt++;
				}
			}
			else
			{
				if (m_Guest[i].m_Step == GUEST_STEP.COUNTER)
				{
					cnt++;
				}
			}
		}
		
		
		return max_cnt - cnt;
	}
	
	/// <summary>
	/// True while fewer guests than max_cnt have left SHIP_WAIT.
	/// </summary>
	public bool IsCallShipCondition(int max_cnt)
	{
		int cnt = 0;
		
		for (int i = 0; i < m_Guest.Count; i++)
		{
			if (m_Guest[i].m_Step != GUEST_STEP.SHIP_WAIT)
			{
				cnt++;
			}
		}
		if (max_cnt > cnt)
		return true;
		
		return false;
	}
	
	/// <summary>
	/// Returns the first of the 14 slots that is neither reserved nor occupied by a guest, and
	/// reserves it; Vector2.zero means none was free.
	/// </summary>
	public Vector2 GetWaitPos()
	{
		for (int i = 0; i < m_ShipWaitPos.Length; i++)
		{
			string key = m_ShipWaitPos[i].x + "_" + m_ShipWaitPos[i].y;
			
			if (!m_IsEmptyWaitPos.ContainsKey(key))
			{
				bool is_empty = true;
				//to Guest
				for (int j = 0; j < m_Guest.Count; j++)
				{
					if (m_Guest[j].m_CurTile.x == m_ShipWaitPos[i].x &&
					    m_Guest[j].m_CurTile.y == m_ShipWaitPos[i].y)
					{
						is_empty = false;
					}
				}
				if (is_empty)
				{
					m_IsEmptyWaitPos.Add (key, 1);
					
					return m_ShipWaitPos[i];
				}
			}
		}
		
		
		return Vector2.zero;
	}
	
	//Packet
	//첫 패킷 주문 요청
	public void SendMartPacket()
	{
		// Each request gets its own GameObject, and the reply comes back through RecvFun.
		Request req = new GameObject("Request").AddComponent ("Request") as Request;
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		
		req.JsonAsk(Network.CMD.MART, false);
		req.RecvFun = RecvMartPacket;
	}
	
	private void RecvMartPacket(Request req)
	{
		JSONNode recv_buf = req.GetRecvBuf();
		
		int result = recv_buf["result"].AsInt;
		
		switch (result)
		{
			case 0:
			{
				Extern.SetServerTime(recv_buf["output"]["datetime"].Value);
				m_Gold = recv_buf["output"]["storage"]["gold"].AsInt;
				m_Exp = recv_buf["output"]["storage"]["exp"].AsInt;
				JSONNode output_guest = recv_buf["output"]["guest"];
				
				for (int i = 0; i < output_guest.Count; i++)
				{
					// Guests already known, placed or queued, are skipped so a repeated MART reply
					// does not duplicate them.
					if (FindGuest(output_guest[i]["guest_id"].Value) != null || m_NewGuest.Exists(g => g.m_ID == output_guest[i]["guest_id"].Value)) continue;	// MART again after a build
					GameObject guest_obj = new GameObject("Guest");
					Guest guest = guest_obj.AddComponent (typeof(Guest)) as Guest;
					
					//guest
					guest.InitGuest(guest_obj, output_guest[i]);
					guest.CreateGuest();
					m_Guest.Add (guest);
				}
				//ship
				m_ShipTime = DateTime.ParseExact(recv_buf["output"]["ship"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			}
				break;
			
			// This result is accepted without raising a network error.
			case (int)Network.CMD_RESULT.MART_SHIP:
			{
				//MULTI ERROR
			}
				break;
				
			default:
			Network.GetPtr().NetError(result);
				break;
		}
	}
	
	//Ship Arrival
	public void SendMarkArrivalPacket(int dia)
	{
		if (m_bCallShip) return;
		m_bCallShip = true;
	
		Request req = new GameObject("Request").AddComponent ("Request") as Request;
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(dia, "require_dia");
		req.JsonAsk(Network.CMD.MART_ARRIVAL, false);
		req.RecvFun = RecvMarkArrivalPacket;
	}
	
	private void RecvMarkArrivalPacket(Request req)
	{
		//Recv PAcket    
		JSONNode recv_buf = req.GetRecvBuf();
		
		int result = recv_buf["result"].AsInt;
		
		switch (result)
		{
			case 0:
			{
				//golid
				WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv_buf["output"]);
				
				Extern.SetServerTime(recv_buf["output"]["datetime"].Value);
				JSONNode output_guest = recv_buf["output"]["income_guest"];
				
				for (int i = 0; i < output_guest.Count; i++)
				{
					GameObject guest = new GameObject("Guest");
					Guest guest_script = guest.AddComponent (typeof(Guest)) as Guest;
					
					guest_script.InitGuest(guest, output_guest[i]);

					
					// Only set up here; GetOutShip places them in the scene once the ship docks.
					m_NewGuest.Add (guest_script);
				}
				//왼쪽 승객들
				JSONNode output_left = recv_buf["output"]["left_guest"];
				
				for (int i = 0; i < output_left.Count; i++)
				{
					m_LeftGuestID.Add (output_left[i].Value);
				}
				// ParseExact throws if the server's text does not match this exact format.
				m_ShipTime = DateTime.ParseExact(recv_buf["output"]["next_arrival"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				
				//배띄우기
				CreateShip();
				//Local Push
				int time = Extern.GetRemainderTimeFromSecond(m_ShipTime);
				// The local push is scheduled only when the next arrival is still in the future.
				if (time > 0)
				Extern.LocalPush(LOCAL_PUSH.MART_SHIP, time);
			}
				
				break;
				
			default:
				m_bCallShip = false;	// no ship comes: the harbor opens and the ship can be asked again
				Network.GetPtr().NetError(result);
				break;
		}
	}

	
	/// <summary>
	/// The ceiling is taken before multiplying: exp 7, cnt 3, type 0 gives ceil(3.5)=4, times 3 =
	/// 12, not 11; any other type gives exp times cnt.
	/// </summary>
	public int GetMartExp(int type, int exp, int cnt)
	{
		int value = 0;
		
		if (type == 0) value = (int)Math.Ceiling(exp * 0.5) * cnt;
		else value = (int)Math.Ceiling(exp * 1.0) * cnt;
		
		return value;
	}
	
	/// <summary>
	/// Gold 7, cnt 3: type 0 gives ceil(5.6)=6, times 3 = 18; other types give ceil(11.2)=12, times
	/// 3 = 36.
	/// </summary>
	public int GetMartGold(int type, int gold, int cnt)
	{
		int value = 0;
		
		if (type == 0) value = (int)Math.Ceiling(gold * 0.8) * cnt;
		else value = (int)Math.Ceiling(gold * 1.6) * cnt;
		
		return value;
	}
	
	
	/////NOT ENOUGH DIA
	public void CreateNotEnoughBox(UIPanel panel)
	{
		// The calling panel is hidden while the box is shown, and the box is given the panel.
		panel.alpha = 0f;
		
		GameObject obj = new GameObject("NotEnoughBox");
		NotEnoughBox box = obj.AddComponent (typeof(NotEnoughBox)) as NotEnoughBox;
		box.InitNotEnoughBox(panel, 0, 0, m_NotEnoughTreasureList, m_NotEnoughResList, m_NotEnoughToolList, CompleteWithDia);
		
	}
	
	/// <summary>
	/// Called by the box with the diamond amount to pay for the missing items.
	/// </summary>
	private void CompleteWithDia(int dia)
	{
		SendMartGivePacket(dia);
		
		GoogleAnalyticsManager.GetPtr().LogEvent("즉시완료", "마트손님", string.Empty, 1);
	}
	
	//승객 제공
	public bool CheckInven(Guest guest)
	{
		// Cleared so the box shows only the current guest's shortfall.
		m_NotEnoughResList.Clear();
		m_NotEnoughToolList.Clear();
		m_NotEnoughTreasureList.Clear();
		
		int own_cnt = 0;
		
		switch (guest.m_Type)
		{
			case ITEM_TYPE.RESOURCE:
			own_cnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)guest.m_Wish.Key);
			
			// The shortfall is added even when enough is owned, where it is zero or negative, so
			// the lists matter only when false is returned.
			m_NotEnoughResList.Add (new KeyValuePair<ResourceItems, int>((ResourceItems)guest.m_Wish.Key, guest.m_Wish.Value - own_cnt));
			break;
			
			case ITEM_TYPE.TOOL:
			own_cnt = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)guest.m_Wish.Key);
			
			m_NotEnoughToolList.Add (new KeyValuePair<ToolItems, int>((ToolItems)guest.m_Wish.Key, guest.m_Wish.Value - own_cnt));
			
			break;
			
			case ITEM_TYPE.TREASURE:
			own_cnt = WorldManager.GetPtr().m_Chief.GetTreasureItemCount((TreasureItems)guest.m_Wish.Key);
			
			m_NotEnoughTreasureList.Add (new KeyValuePair<TreasureItems, int>((TreasureItems)guest.m_Wish.Key, guest.m_Wish.Value - own_cnt));
			break;
		}
		
		
		// A type not handled above leaves own_cnt at 0.
		if (own_cnt >= guest.m_Wish.Value)
		{
			return true;
		}
		
		return false;
	}
	
	public void SendMartGivePacket(int dia)
	{
		Request req = new GameObject("Request").AddComponent ("Request") as Request;
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertString(m_ChoiceGuestID, "guest_id");
		req.JsonInsertInt(dia, "require_dia");
		req.JsonAsk(Network.CMD.MART_GIVE, false);
		req.RecvFun = RecvMartGivePacket;
	}
	
	private void RecvMartGivePacket(Request req)
	{
		JSONNode recv_buf = req.GetRecvBuf();
		
		int result = recv_buf["result"].AsInt;
		
		switch (result)
		{
			case 0:
			{
				Sound.Play(Sound.SND.GET);
				
				// The ID is read back from the sent request, so the reply updates the guest that
				// was actually served.
				string guest_id = req.GetJsonParmeter("guest_id");
				
				// Read before SetUpdateMoney, and compared with the reply's exp to find the
				// experience gained.
				int prev_exp = WorldManager.GetPtr().m_Chief.m_Exp.INT;
				
				int new_exp = recv_buf["output"]["chief"]["exp"].AsInt;
				
				Extern.SetServerTime(recv_buf["output"]["datetime"].Value);
				
				WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv_buf["output"]);
				
				Guest guest = FindGuest (guest_id);
				
				guest.SetFinishTime(recv_buf["output"]["guest"]["finish"].Value);
				
				WorldManager.GetPtr().m_MartHall.SuccessMartGive(guest, new_exp - prev_exp);
				//팝업닫기
				Extern.DeletePopupList();
				//Quest
				QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.MART_GIVE);
				
				AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.MART_GIVE, 1);
				
				// Type 1 guests count as special customers for quests and analytics; every other
				// type counts as a regular sale.
				if (guest.m_GuestType == 1)
				{
					QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.SPECIAL_CUSTOMER, 11013, 1);
					
					GoogleAnalyticsManager.GetPtr().LogEvent("마트", "특별손님", "서비스", 1);
				}
				else
				{
					QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.MART_SELL, 10121, 1);
					
					GoogleAnalyticsManager.GetPtr().LogEvent("마트", "일반손님", "서비스", 1);
				}
			}
				break;
				
			default:
				Network.GetPtr().NetError(result);
				break;
		}
	}
	
	/// <summary>
	/// Linear search of placed guests only; queued ones in m_NewGuest are not found.
	/// </summary>
	private Guest FindGuest(string id)
	{
		for (int i = 0; i < m_Guest.Count; i++)
		{
			if (m_Guest[i].m_ID.Equals(id))
			{
				return m_Guest[i];
			}
		}
		
		return null;
	}
}
