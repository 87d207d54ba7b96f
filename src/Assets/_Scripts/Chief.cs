/*
 * Holds the player's level, experience, currencies, VIP values and three item inventories, and
 * mirrors them on the top bar labels. Init fills all of this from the login data. Later server
 * data arrives through SetUpdateMoney, SetUpdateTicket, SetUpdateExp and the level-up reply, and
 * each of these overwrites only the fields it reads. Update checks the ticket refill time every
 * frame, and m_SendChargePacket allows only one charge request at a time until its reply comes
 * back. SetInterface has to run before any label refresh, because the label fields stay null until
 * it finds them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class Chief : MonoBehaviour
{	
	public MYDATA			m_Lv;
	public MYDATA			m_Exp;
	public MYDATA			m_Ticket;
	public MYDATA			m_VipPoint;
	public MYDATA			m_VipLv;
	public MYDATA			m_VipCount;
	
	/// <summary>
	/// Experience inside the current level, worked out by GetChiefCurExp from level and total exp.
	/// It is compared with m_MaxExp, the level's ExpVolume, to decide on a level-up.
	/// </summary>
	private	MYDATA			m_DisplayExp;
	private MYDATA			m_MaxExp;
		
	// 돈
	public MYDATA			m_Gold;
	public MYDATA			m_Dia;
	
	public string			m_szName;
	public string			m_UserID;
	
	public DateTime			m_TicketUpdateTime;
	public DateTime			m_ExpireTime;
	
	
	public Dictionary<ResourceItems, MYDATA> m_InvenRes;
	public Dictionary<TreasureItems, MYDATA> m_InvenTreasure;
	public Dictionary<ToolItems, MYDATA> m_InvenTool;
	
	private GameObject		m_Interface;
	private UILabel			m_labelLv;
	private UILabel			m_labelExp;
	private UILabel			m_labelGold;
	private UILabel			m_labelDia;
	private UILabel			m_labelName;
	private UIProgressBar	m_barExp;
	
	/// <summary>
	/// Raised when a ticket charge request goes out and lowered when its reply arrives, so the
	/// per-frame check does not send a second request.
	/// </summary>
	private bool			m_SendChargePacket = false;
	//-----------------------------------------------
	void Start ()
	{		
	}
	
	//-----------------------------------------------
	void Update ()
	{
		CheckTicketUpdateTime();

		
	}

	//-----------------------------------------------
	private void InitVariable()
	{
		// Fresh wrappers and dictionaries replace any earlier ones, so a second Init starts from
		// empty inventories instead of merging into the old ones.
		m_Lv = new MYDATA();
		m_Exp = new MYDATA();
		m_DisplayExp = new MYDATA();
		m_MaxExp = new MYDATA();
		m_Gold = new MYDATA();
		m_Dia = new MYDATA();
		m_Ticket = new MYDATA();
		m_VipPoint = new MYDATA();
		m_VipLv = new MYDATA();
		m_VipCount = new MYDATA();
		
		m_InvenRes = new Dictionary<ResourceItems, MYDATA>();
		m_InvenTreasure = new Dictionary<TreasureItems, MYDATA>();
		m_InvenTool = new Dictionary<ToolItems, MYDATA>();
	}
	
	//-----------------------------------------------
	public void Init(GameObject parent, SimpleJSON.JSONNode data)
	{
		InitVariable();
		
		// Server time is set first, so the ticket and bonus times parsed below are compared
		// against it.
		Extern.SetServerTime( data["datetime"].Value );
		
		
		m_Lv.INT = data["chief"]["lv"].AsInt;
		
		// Level is read before max exp and display exp, because both lookups depend on it.
		m_MaxExp.INT = Extern.m_Parse.GetChiefLevel(m_Lv.INT).ExpVolume;
		
		m_Exp.INT = data["chief"]["exp"].AsInt;
		
		m_DisplayExp.INT = Extern.m_Parse.GetChiefCurExp(m_Lv.INT, m_Exp.INT);
		
		m_Gold.INT = data["chief"]["gold"].AsInt;
		m_Dia.INT = data["chief"]["dia"].AsInt;
		
		m_Ticket.INT = data["chief"]["ticket"].AsInt;
		
		m_szName = data["chief"]["name"].Value;
		
		m_UserID = data["chief"]["user_id"].Value;

        m_VipPoint.INT = data["chief"]["v_point"].AsInt;
        m_VipLv.INT = data["chief"]["v_lv"].AsInt;
		m_VipCount.INT = data["chief"]["v_count"].AsInt;
		
		SetExpireTime(data["chief"]["bonus_expire_date"].Value);
		
		string time = data["chief"]["ticket_update"].Value;
		
		SetTicketUpdateTime( time );
		
		SetResourceInven(data["resource"]);
		SetTreasureInven(data["treasure"]);
		SetToolInven(data["tool"]);
		
		// The labels must be found before UpdateInterface writes to them.
		SetInterface();
		
		UpdateInterface();
		
		Extern.m_getDiamondsFreeTimes = data["left_num"].AsInt;
		Extern.SetSpeedUpFinshTime(data["adv_expiretime"].AsInt);
	}
	
	//-----------------------------------------------
	public void SetUpdateTicket(SimpleJSON.JSONNode data)
	{
		// The ticket is updated only when data["ticket"] is a JSONData value node; any other node
		// type leaves the ticket count and refill time as they were.
		if( data["ticket"].GetType().Name == "JSONData" )
		{
			m_Ticket.INT = data["ticket"].AsInt;		
			
			string time = data["ticket_update"].Value;
			
			SetTicketUpdateTime( time );
		}
	}
	
	//-----------------------------------------------
	public void SetTicketUpdateTime(string time)
	{
		// An empty string keeps the previous time; any other text must match yyyy-MM-dd HH:mm:ss,
		// or ParseExact throws FormatException.
		if( time.Length > 0 )
		{
			m_TicketUpdateTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}		
	}
	
	//-----------------------------------------------
	public void SetExpireTime(string time)
	{
		if( time.Length > 0 )
		{
			m_ExpireTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}		
	}
	
	//-----------------------------------------------
	private void CheckTicketUpdateTime()
	{
		if( m_SendChargePacket == true )
		{
			return;
		}
		
		// Once the refill time has passed, the flag is raised before sending so that the following
		// frames return early until RecvTicketChargePacket lowers it.
		if( Extern.GetRemainderTimeFromSecond(m_TicketUpdateTime) < 0 )
		{	
			m_SendChargePacket = true;
			
			SendTicketChargePacket();
		}	
	}
	
	//-----------------------------------------------
	public void SetInterface()
	{
		m_Interface = GameObject.Find("Top_Interface");
		
		// Labels are picked by object name, and a name missing under Top_Interface leaves its
		// field null. The exp bar is the UIProgressBar above the ExpCnt label.
		UILabel[] labels = m_Interface.GetComponentsInChildren<UILabel>();
		
		foreach( UILabel label in labels)
		{
			if( label.name.Equals("LvCnt") )
			{
				m_labelLv = label;
			}
			
			if( label.name.Equals("ExpCnt") )
			{
				m_labelExp = label;
				m_barExp = label.GetComponentInParent<UIProgressBar>();
			}
			
			if( label.name.Equals("GoldCnt") )
			{
				m_labelGold = label;
			}
			
			if( label.name.Equals("DiaCnt") )
			{
				m_labelDia = label;
			}
			
			if( label.name.Equals("Name") )
			{
				m_labelName = label;
			}
		}
	}
	
	//-----------------------------------------------
	public void UpdateInterface()
	{	
		UpdateExp();
		UpdateMoney ();	
	}
	
	//-----------------------------------------------
	private void UpdateExp()
	{
		m_labelLv.text = m_Lv.INT.ToString();
		
		// Shows the exp inside the level over the level's total, for example 40/120, while the bar
		// takes its fraction from GetChiefExpRate.
		m_labelExp.text = m_DisplayExp.INT + "/" + m_MaxExp.INT;
		
		m_barExp.value = Extern.m_Parse.GetChiefExpRate(m_Lv.INT, m_Exp.INT);
		
		m_labelName.text = m_szName;
		
		TTAdHolder.Instance.userName = m_szName;
	}
	
	//-----------------------------------------------
	private void UpdateMoney()
	{	
		// #,0 groups thousands with the current culture's separator and shows zero as 0, so
		// 1234567 becomes 1,234,567.
		m_labelGold.text = string.Format("{0:#,0}", m_Gold.INT);
		m_labelDia.text = string.Format("{0:#,0}", m_Dia.INT);
	}
	
	//-----------------------------------------------
	private void SetResourceInven(SimpleJSON.JSONNode data)
	{	
		// Merges into the inventory rather than replacing it. Items absent from data keep their
		// counts, a positive count overwrites or adds an entry, and zero or less removes it.
		for( int i = 0; i < data.Count; i++ )
		{
			ResourceItems id = (ResourceItems)data[i]["item"].AsInt;
			MYDATA count = new MYDATA(data[i]["count"].AsInt);
			
			if( m_InvenRes.ContainsKey(id) )
			{
				if(count.INT > 0 )
				{
					m_InvenRes[id] = count;
				}
				else
				{
					m_InvenRes.Remove(id);
				}
				
				// A changed or removed item always triggers the resource inventory's fill check.
				WorldManager.GetPtr().m_ResourceInven.CheckInvenPercent();
			}
			else
			{
				if(count.INT > 0 )
				{
					m_InvenRes.Add(id, count);
					if( WorldManager.GetPtr().m_ResourceInven )		// none yet while the chief is read at the start
						WorldManager.GetPtr().m_ResourceInven.CheckInvenPercent();
				}
			}
		}
	}
	
	//-----------------------------------------------
	private void SetTreasureInven(SimpleJSON.JSONNode data)
	{	
		// Follows the same merge rules as SetResourceInven, but treasure changes trigger no
		// inventory fill check.
		for( int i = 0; i < data.Count; i++ )
		{
			TreasureItems id = (TreasureItems)data[i]["item"].AsInt;
			MYDATA count = new MYDATA(data[i]["count"].AsInt);
			
			if( m_InvenTreasure.ContainsKey(id) )
			{
				if(count.INT > 0 )
				{
					m_InvenTreasure[id] = count;
				}
				else
				{
					m_InvenTreasure.Remove(id);
				}

			}
			else
			{
				if(count.INT > 0 )
				{
					m_InvenTreasure.Add(id, count);
				}
			}
		}
	}
	
	//-----------------------------------------------
	private void SetToolInven(SimpleJSON.JSONNode data)
	{	
		for( int i = 0; i < data.Count; i++ )
		{
			ToolItems id = (ToolItems)data[i]["item"].AsInt;
			MYDATA count = new MYDATA(data[i]["count"].AsInt);
			
			if( m_InvenTool.ContainsKey(id) )
			{
				if(count.INT > 0 )
				{
					m_InvenTool[id] = count;
				}
				else
				{
					m_InvenTool.Remove(id);
				}
				
				WorldManager.GetPtr().m_ToolInven.CheckInvenPercent();
			}
			else
			{
				if(count.INT > 0 )
				{
					m_InvenTool.Add(id, count);
					if( WorldManager.GetPtr().m_ToolInven )		// none yet while the chief is read at the start
						WorldManager.GetPtr().m_ToolInven.CheckInvenPercent();
				}
			}
		}
	}
	
	//-----------------------------------------------
	public void SetUpdateExp(int exp)
	{
		m_Exp.INT = exp;
		
		m_DisplayExp.INT = Extern.m_Parse.GetChiefCurExp(m_Lv.INT, m_Exp.INT);
		
		UpdateExp();
		
		// Reaching the level's total, for example 120 of 120, asks the server for the level-up;
		// the new level arrives in RecvLevelUpPacket.
		if(m_DisplayExp.INT >= m_MaxExp.INT)
		{			
			SendLevelUpPacket();
		}	
	}

	//-----------------------------------------------
	public void SetUpdateGold(int gold)
	{
		m_Gold.INT = gold;
		UpdateMoney();
	}
	
	//-----------------------------------------------
	public void SetUpdateMoney(SimpleJSON.JSONNode data)
	{
		// Each currency is applied only when it is present as a JSONData value, so a partial reply
		// leaves the others alone.
		if( data["chief"]["gold"].GetType().Name == "JSONData" )
		{
			m_Gold.INT = data["chief"]["gold"].AsInt;
		}
		
		if( data["chief"]["dia"].GetType().Name == "JSONData" )
		{
			m_Dia.INT = data["chief"]["dia"].AsInt;	
		}
		
		if( data["chief"]["ticket"].GetType().Name == "JSONData" )
		{
			m_Ticket.INT = data["chief"]["ticket"].AsInt;
			
			string time = data["chief"]["ticket_update"].Value;
			
			SetTicketUpdateTime( time );
		}
		
		// If v_point is present, VIP level, VIP count and bonus expiry are read with it; if it is
		// absent, all of them are skipped.
		if( data["chief"]["v_point"].GetType().Name == "JSONData" )
		{
			m_VipPoint.INT = data["chief"]["v_point"].AsInt;	
			m_VipLv.INT = data["chief"]["v_lv"].AsInt;
			m_VipCount.INT = data["chief"]["v_count"].AsInt;
			
			SetExpireTime(data["chief"]["bonus_expire_date"].Value);
		}
		
		SetResourceInven( data["resource"] );
		SetTreasureInven( data["treasure"] );
		SetToolInven( data["tool"] );
		
		// Only the money labels are refreshed here; the level and exp labels are left as they are.
		UpdateMoney();
		
		CheckTaskBoardMotion();
		
		foreach(var item in WorldManager.GetPtr().m_BuildingDic)
		{
			item.Value.CreateRepairMark();
		}
	}
	
	//-----------------------------------------------
	private void CheckTaskBoardMotion()
	{
		if( Extern.m_Task == null)
		{
			return;
		}
		
		int count = 0;
		
		// Each task first refreshes its item check and then counts if it is complete; the total
		// selects the task board's motion.
		for( int i = 0; i < Extern.m_Task.Count; i++ )
		{
			Extern.m_Task[i].CheckItem();
			
			if( Extern.m_Task[i].IsComplete() )
			{
				count++;
			}
		}
		
		WorldManager.GetPtr().m_TaskBoardBuilding.ChangeMotion(count);
	}
	
	//-----------------------------------------------
	public bool IsEnoughGold(int payment)
	{
		// A shortfall closes open popups and opens the gold shop before returning false, so
		// callers only need to stop.
		if(m_Gold.INT < payment)
		{
			Extern.DeletePopupList();
			WorldManager.GetPtr().GoShop(PurchasedItem.GOLD);
			return false;
		}
		
		return true;
	}
	
	//-----------------------------------------------
	public bool IsEnoughDia(int payment)
	{
		if(m_Dia.INT < payment)
		{
			Extern.DeletePopupList();
			WorldManager.GetPtr().GoShop(PurchasedItem.DIAMOND);
			return false;
		}
		
		return true;
	}


    public bool IsEnoughDiaFromShop(int payment)
    {
        // Unlike IsEnoughDia, a shortfall here only shows a message box and opens no shop.
        if (m_Dia.INT < payment)
        {
            Extern.OkBox(Extern.GetMsg("NOTENOUGHT_DIA"),null);
            return false;
        }

        return true;
    }

	//-----------------------------------------------
	public int GetResourceCount()
	{
		// Adds up the counts of all items: two items holding 3 and 5 give 8.
		int count = 0;
		
		foreach( KeyValuePair<ResourceItems, MYDATA> item in m_InvenRes )
		{
			count += item.Value.INT;
		}
		
		return count;
	}
	
	//-----------------------------------------------
	public int GetResourceItemCount(ResourceItems id)
	{
		if(m_InvenRes.ContainsKey(id) == false)
		{
			return 0;
		}
		
		return m_InvenRes[id].INT;
	}

	//-----------------------------------------------
	public int GetTreasureCount()
	{
		int count = 0;
		
		foreach( KeyValuePair<TreasureItems, MYDATA> item in m_InvenTreasure )
		{
			count += item.Value.INT;
		}
		
		return count;
	}
	
	//-----------------------------------------------
	public int GetTreasureItemCount(TreasureItems id)
	{
		if(m_InvenTreasure.ContainsKey(id) == false)
		{
			return 0;
		}
		
		return m_InvenTreasure[id].INT;
	}

	//-----------------------------------------------
	public int GetToolCount()
	{
		int count = 0;
		
		foreach( KeyValuePair<ToolItems, MYDATA> item in m_InvenTool )
		{
			count += item.Value.INT;
		}
		
		return count;
	}
	
	//-----------------------------------------------
	public int GetToolItemCount(ToolItems id)
	{
		if(m_InvenTool.ContainsKey(id) == false)
		{
			return 0;
		}
		
		return m_InvenTool[id].INT;
	}
	
	//-----------------------------------------------
	public int GetMartShipTime(BuildingNames id, int lv)
	{
		int iTime = Extern.m_Parse.GetUpgradeVolumes(id, lv);
		
		VipReward vip = Extern.m_Parse.GetVIPReward(m_VipLv.INT);
		
		// The reduction is MartReduce times 60: a volume of 3600 with MartReduce 10 gives 3600 -
		// 600 = 3000.
		return iTime - (vip.MartReduce * 60);
	}
	
	//-----------------------------------------------
	public int GetMerchantShipTime()
	{
		VipReward vip = Extern.m_Parse.GetVIPReward(m_VipLv.INT);
		
		// The base is 3 × 3600 = 10800; with MerchantReduce 30 the result is 10800 - 1800 = 9000.
		return (3 * 3600) - (vip.MerchantReduce * 60);
	}
	
	//-----------------------------------------------
	private void SendLevelUpPacket()
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonAsk( Network.CMD.CHIEF_LEVEL_UP, false );
		req.RecvFun = RecvLevelUpPacket;
	}

	//-----------------------------------------------
	private void RecvLevelUpPacket(Request req)
	{	
		SimpleJSON.JSONNode root = req.GetRecvBuf();
		int result = root["result"].AsInt;
		
		switch( result )
		{
		case 0:
		{
			//output
			SimpleJSON.JSONNode chief = root["output"]["chief"];
			
			m_Lv.INT = chief["lv"].AsInt;
			
			m_MaxExp.INT = Extern.m_Parse.GetChiefLevel(m_Lv.INT).ExpVolume;
			
			m_Exp.INT = chief["exp"].AsInt;

			m_DisplayExp.INT = Extern.m_Parse.GetChiefCurExp(m_Lv.INT, m_Exp.INT);
			
			m_Gold.INT = chief["gold"].AsInt;
			
			m_Dia.INT = chief["dia"].AsInt;
			
			SimpleJSON.JSONNode building = root["output"]["building"];
			
			for( int i = 0; i < building.Count; i++ )
			{
				BuildingNames id = (BuildingNames)building[i]["building_id"].AsInt;
				
				// The building dictionary is indexed directly, so each building_id in the reply
				// must already be a key, or KeyNotFoundException is thrown.
				WorldManager.GetPtr().m_BuildingDic[id].UpdateBuildingInfo(building[i]);
			}
			
			SimpleJSON.JSONNode quest = root["output"]["quest"];
			
			for( int i = 0; i < quest.Count; i++ )
			{
				QuestData data = new QuestData();
				data.InitQuest(quest[i]);
				QuestManager.GetPtr().SetMainQuest(data);
			}
			
			UpdateInterface();
			
			// The popup shows the level just stored, after the labels have been refreshed.
			CreateLevelUpBox(m_Lv.INT);
		}
		break;
		
		default:
			Network.GetPtr().NetError(result);
			break;
		}	
	}
	
	//-----------------------------------------------
	public void CreateLevelUpBox(int lv)
	{
		GameObject obj = new GameObject("LevelUpBox");
		LevelUpBox script = obj.AddComponent(typeof(LevelUpBox)) as LevelUpBox;
		script.InitLevelUpBox(lv);
	}
	
	//-----------------------------------------------
	private void SendTicketChargePacket()
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonAsk( Network.CMD.CHIEF_CHARGE, false );
		req.RecvFun = RecvTicketChargePacket;
	}

	//-----------------------------------------------
	private void RecvTicketChargePacket(Request req)
	{
		// The flag is lowered before the result is read, so after a failed charge the next frame's
		// check can send again if the refill time is still past.
		m_SendChargePacket = false;
		
		SimpleJSON.JSONNode root = req.GetRecvBuf();
		int result = root["result"].AsInt;
		
		switch( result )
		{
		case 0:
		{
			//output
			Extern.SetServerTime( root["output"]["datetime"].Value );
			
			// The update goes through WorldManager's chief rather than this object, and only
			// ticket and ticket_update are read from it.
			WorldManager.GetPtr().m_Chief.SetUpdateTicket( root["output"]["chief"] );
		}
		break;
		
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
}
