/*
 * Tracks the gold that a mine accrues since the server's last collect time and lets the player
 * collect it. Once per second, UpdateGoldMineInfo turns the elapsed minutes into stored gold,
 * capped at m_MaxGold, and picks a fill animation. Clicking a mine that holds gold offers a normal
 * or a double collect. Both server replies reset m_CollectTime. A successful collect plays
 * GOLD_MINE_START, which Update swaps for GOLD_MINE_0 once it stops playing, and schedules a local
 * push for when the mine is full again.
 */
using UnityEngine;
using System.Globalization;
using System;
public class GoldMine : Building {

	/// <summary>
	/// Stays at its default of zero ticks until a server reply sets it, and no gold is counted in
	/// the meantime.
	/// </summary>
	DateTime m_CollectTime;

	float m_UpdateTime = 0;

	public int m_MaxGold;

	/// <summary>
	/// Holds the last computed stored gold, which ChoiceAction reads to choose between the info box
	/// and collecting.
	/// </summary>
	int m_Gold;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		m_UpdateTime += Time.deltaTime;
		if(m_UpdateTime >= 1){
			m_UpdateTime = 0;
			UpdateRepairTime();
			UpdateTimeGage();
			
			UpdateGoldMineInfo();

			if(m_State == BuildingState.GOLD_MINE_START && !m_Bone.isPlaying){
				SetMotion( BuildingState.GOLD_MINE_0 );
			}

		}
		if(UICamera.hoveredObject != null)
			return;
		
		if(ClickBuilding()){
			ChoiceAction();
		}
	}
	
	public void Init(GameObject parent, int id)
	{
		m_MaxGold = Extern.m_Parse.GetConfigAsInt("max_gold");
		InitBuilding(id);
		m_Obj.transform.parent = parent.transform;
	}

	public void CheckSendPacket()
	{
		// Only mines at level 1 or above ask the server for their collect time.
		if(m_Lv >= 1)
		{
			SendGoldMinePacket();
		}
	}
		
	void ChoiceAction()
	{
		switch(m_State)
		{
		case BuildingState.POSITION:
		case BuildingState.BROKEN:
			if(m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT){
				if( WorldManager.GetPtr().m_TutorialManager) {
					WorldManager.GetPtr().m_TutorialManager.NextPage();
				}
				//비었으면 수리부터 시작
				AskRepair();
			}
			else RockInfo();
			break;
		case BuildingState.REPAIR:
			Repairing();
			break;
		default:
			if(m_Gold <= 0){
				CreateGoldMineBox();
			}else{
				Extern.RewardTypeBox(SendGoldDouble, SendGoldNormal);
			}
			break;
			
		}
		
	}

	void CreateGoldMineBox()
	{
		GameObject obj = new GameObject("GoldMineBox");
		GoldMineBox box = obj.AddComponent("GoldMineBox") as GoldMineBox;
		box.InitGoldMineBox( this );
	}

	public void SetCollectTime(string time)
	{ 
		// Throws if the string does not match this exact format.
		m_CollectTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	void SendGoldMinePacket()
	{
		Request packet = new GameObject("Request").AddComponent("Request") as Request;
		packet.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		packet.JsonAsk(Network.CMD.BUILDING_GOLD_MINE);
		packet.RecvFun = RecvGoldMinePacket;
	}

	void UpdateGoldMineInfo()
	{
		if(m_Lv <= 0)
			return;

		if(m_CollectTime.Ticks <= 0)
			return;

		TimeSpan diffTime = Extern.GetCurTime() - m_CollectTime;

		int gold_cell = Extern.m_Parse.GetUpgradeVolumes( m_ID, m_Lv );

		// Multiplies the whole minutes elapsed by this level's volume. For example, 25.7 minutes
		// at a volume of 4 gives 25 × 4 = 100.
		m_Gold = (int)diffTime.TotalMinutes * gold_cell;

		// When nothing is stored yet, storage and animation are left unchanged.
		if(m_Gold <= 0)
			return;		

		//max gold
		if(m_Gold >= m_MaxGold){
			m_Gold = m_MaxGold;
		}

		SetStorageGold( m_Gold, 0 );

		float ratio = (float)m_Gold / (float)m_MaxGold;
		int percent = (int)(ratio * 100);

		// Fill bands are set by percent of the maximum. For example, 100 of 500 is 20% and shows
		// GOLD_MINE_0, and 450 is 90% and shows GOLD_MINE_90. Only a full mine reaches
		// GOLD_MINE_100.
		if(percent < 30){
			SetMotion( BuildingState.GOLD_MINE_0 );
		}else if( percent >= 30 && percent < 60){
			SetMotion( BuildingState.GOLD_MINE_30 );
		}else if( percent >= 60 && percent < 90){
			SetMotion( BuildingState.GOLD_MINE_60 );
		}else if( percent >= 90 && percent < 100){
			SetMotion( BuildingState.GOLD_MINE_90 );
		}else{
			SetMotion( BuildingState.GOLD_MINE_100 );
		}


	}
	
	void RecvGoldMinePacket(Request req)
	{
		SimpleJSON.JSONNode node = req.GetRecvBuf();
		int errCode = node["result"].AsInt;
		
		switch(errCode)
		{
		case 0:
		{
			Extern.SetServerTime(node["output"]["datetime"].Value);
			SetCollectTime( node["output"]["collect_time"].Value );
			UpdateGoldMineInfo();
		}
		break;
		default:
			Network.GetPtr().NetError(errCode);
			break;
		}
		
	}
	
	public void SetGoldMineLocalPush()
	{
		int gold_cell = Extern.m_Parse.GetUpgradeVolumes( m_ID, m_Lv );
		
		// Computes the minutes to fill from empty by integer division, then converts them to
		// seconds. For example, 500 / 4 gives 125 minutes, which is 7500 seconds.
		int full_gold_time = m_MaxGold / gold_cell;

		int full_gold_time_second = full_gold_time * 60;

		if(full_gold_time_second > 0)
		  Extern.LocalPush( LOCAL_PUSH.GOLD_MINE, full_gold_time_second);
	}
	
	public void SendGoldNormal()
	{
		SendGoldMineCollectPacket(0);
	}
	
	public void SendGoldDouble()
	{
		SendGoldMineCollectPacket(1);
	}
	
	public void SendGoldMineCollectPacket(int is_adv)
	{
		Request packet = new GameObject("Request").AddComponent("Request") as Request;
		packet.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		// is_adv is 1 for the double collect and 0 for the normal one.
		packet.JsonInsertInt(is_adv, "is_adv");
		packet.JsonAsk(Network.CMD.BUILDING_GOLD_MINE_COLLECT);
		packet.RecvFun = RecvGoldMineCollectPacket;
	}
	
	void RecvGoldMineCollectPacket(Request req)
	{
		SimpleJSON.JSONNode node = req.GetRecvBuf();
		int errCode = node["result"].AsInt;
		
		switch(errCode)
		{
		case 0:
		{
			Sound.Play(Sound.SND.GET);
			
			Extern.SetServerTime(node["output"]["datetime"].Value);
			SetCollectTime( node["output"]["collect_time"].Value );
			
			// The gold gained is the server's new chief total minus the chief's gold held locally
			// at this point. That amount drives the drop effect and the main quest count.
			int prevGold = WorldManager.GetPtr().m_Chief.m_Gold.INT;
			int curGold = node["output"]["chief"]["gold"].AsInt;
			BuildingDropEffect(m_Obj.transform.position, WorldManager.GetPtr().m_GoldPos, curGold - prevGold, "icon_gold");
						
			SuccessBuildingCollect();			
			
			SetMotion( BuildingState.GOLD_MINE_START );
			
			SetGoldMineLocalPush();
			
			QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.GOLD_MINE_HARVEST, 11007, curGold - prevGold );

		}
		break;
		default:
			Network.GetPtr().NetError(errCode);
			break;
		}
		
	}
	
}
