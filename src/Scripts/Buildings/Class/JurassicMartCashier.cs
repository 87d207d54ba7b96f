/*
 * The mart's checkout counter tracks guests at the COUNTER step and settles them with the server.
 * Init picks up the COUNTER guests from MartManager and sets the stored gold and exp from it.
 * Later guests come in through SetGuest. CheckFinishTime sends MART_COMPLETE for each guest whose
 * time has passed. The reply updates money and storage, then turns the guest's finish time into a
 * visitor time through MartManager. CloseDoor then sends that guest back to the wait position and
 * picks COMPLETE or PRODUCT by how many remain. A click on a ready counter opens the CounterBox
 * when storage is empty, or collects the stored gold.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class JurassicMartCashier : Building
{
	/// <summary>
	/// Rebuilt by CreateGuest, added to by SetGuest and pruned by CheckFinishTime. It is public and
	/// is also handed to the CounterBox.
	/// </summary>
	public List<Guest> m_GuestList;                 // Mart 안에 있는 고객들
    /// <summary>
    /// Set in RecvMartCompletePacket just before CloseDoor reads it. It stays null until the first
    /// completion.
    /// </summary>
    Guest m_CompleteGuest = null;                   // 방금 완료된 고객
    float m_UpdateTime = 0.0f;

    void Start()
    {

    }

    void Update()
    {
        // 1초마다 한 번씩 실행한다.
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1.0f)
        {
            m_UpdateTime = 0.0f;
            UpdateRepairTime();
            UpdateTimeGage();
        }

        if (UICamera.hoveredObject != null) return;
        if (ClickBuilding())
        {
			ChoiceAction();
		}
    }

    /// <summary>
    /// 초기화
    /// </summary>    
    public void Init(GameObject parent, int id)
    {
        InitBuilding(id);

        m_Obj.transform.parent = parent.transform;

		// CreateGuest replaces m_GuestList with a new list, so guests added before Init are
		// dropped.
		CreateGuest();

        // MartManager에 저장된 돈으로 창고를 설정한다.
        SetStorageGold(MartManager.GetPtr().m_Gold, MartManager.GetPtr().m_Exp);
    }

	void CreateGuest()
	{
		m_GuestList = new List<Guest>();

		// 카운터로 가고 있는 고객은 건물로 연계
		for (int i = 0; i < MartManager.GetPtr().m_Guest.Count; i++)
		{
			Guest guest = MartManager.GetPtr().m_Guest[i];
			// Only guests already at the COUNTER step belong to the cashier. Guests at other steps
			// stay with MartManager.
			if (guest.m_Step == GUEST_STEP.COUNTER)
			{
				m_GuestList.Add(guest);
			}
		}

        // With no counter guests the state is left as InitBuilding set it.
        if(m_GuestList.Count > 0)
            SetMotion(BuildingState.PRODUCT);
	}

	public void SetGuest(Guest guest)
	{
		m_GuestList.Add(guest);
        // Every arrival forces PRODUCT, even when the counter is already producing.
        SetMotion(BuildingState.PRODUCT);
	}

    /// <summary>
    /// 건물 선택
    /// </summary>
    void ChoiceAction()
    {
        switch(m_State)
        {
            case BuildingState.POSITION:
            case BuildingState.BROKEN:
                // 건물을 지을 수 있다
                if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT)
                    AskRepair();
                else    // 잠김 상태의 건물
                    RockInfo();
                break;
            case BuildingState.COMPLETE:
            case BuildingState.PRODUCT:
                // When the mart's open condition fails, the message names the HARBOR building from
                // its open recipe.
                if (WorldManager.GetPtr().CheckOpenMarkCondition())
                {
                    // A null m_Storage means there is nothing to collect, so the counter box opens
                    // instead.
                    if (m_Storage == null)              // 돈이 없다면 완료 박스
                        CreateMartCashier();
                    else
                        SendMartCollectPacket();        // 쥬라기 계산대 수금 패킷
                }
                else
                {
                    BuildingRecipe recipe = Extern.m_Parse.GetBuildingOpen(BuildingNames.HARBOR);
                    Extern.OkBox(String.Format(Extern.GetMsg("MART_OPEN_CONDITION"), recipe.Name), null);
                }
                break;
            case BuildingState.REPAIR:
				Repairing();
                break;
		}
    }

    /// <summary>
    /// 계산대 생성
    /// </summary>
    void CreateMartCashier()
    {
        GameObject obj = new GameObject("CounterBox");
        CounterBox scr = obj.AddComponent("CounterBox") as CounterBox;
        scr.InitCounterBox(m_GuestList);
    }

	/// <summary>
	/// 모든 완료시간 체크
	/// </summary>
	public void CheckFinishTime()
	{
		// Matches are gathered first and removed afterwards, because removing inside the indexed
		// loop would skip the guest after each removed one.
		List<Guest> deleteGuest = new List<Guest>();
		for (int i = 0; i < m_GuestList.Count; i++)
		{
			// The test is strict, so a guest with exactly 0 seconds left waits for the next call.
			// Guests still in the mini-game are skipped.
			if (Extern.GetRemainderTimeFromSecond(m_GuestList[i].m_FinishTime) < 0 && !m_GuestList[i].m_IsPlayMiniGame)
	        {
                SendMartCompletePacket(m_GuestList[i].m_ID);
                // The step and the removal below happen right away, before the server replies.
                m_GuestList[i].m_Step = GUEST_STEP.SHIP_WAIT;
				deleteGuest.Add(m_GuestList[i]);
	        }
		}
        
        for(int i=0; i<deleteGuest.Count; i++)
        {
            m_GuestList.Remove(deleteGuest[i]);
        }
	}

	/// <summary>
    ///  계산대에서 수확 준비
	/// </summary>
    void StopHarvestRun(Guest guest)
    {
        guest.SetGuestMotion(GUEST_MOTION.HARVEST_WAIT);
    }

    /// <summary>
    /// 계산대 문 닫기
    /// </summary>
    void CloseDoor()
    {
        Vector2 waitPos = MartManager.GetPtr().GetWaitPos();
        // The guest runs to the wait position, and StopHarvestRun sets HARVEST_WAIT on arrival.
        m_CompleteGuest.SetTarget(waitPos, GUEST_MOTION.HARVEST_RUN, new GuestCallBackFunc(StopHarvestRun));

		// 카운터에서 받는 고객이 없으면
		if (m_GuestList.Count <= 0)
		{
			SetMotion(BuildingState.COMPLETE);
		}
		// 아직도 받을 사람이 남아 있으면
		else
		{
			SetMotion(BuildingState.PRODUCT);
		}
    }
	
	public void SendMartCompletePacket(string guest_id)
	{
		GameObject obj = new GameObject("Request");
		Request pack = obj.AddComponent("Request") as Request;
		pack.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		pack.JsonInsertString(guest_id, "guest_id");
        // Sends the Extern.isAdv_cashier flag, which is reset to 0 only after a successful reply.
        pack.JsonInsertInt(Extern.isAdv_cashier, "is_adv");
		pack.JsonAsk(Network.CMD.MART_COMPLETE, true);
		pack.RecvFun = this.RecvMartCompletePacket;
	}

	void RecvMartCompletePacket(Request req)
	{
		JSONNode node = req.GetRecvBuf();
        // 0 means success. Any other code goes to NetError, and storage and guest are left
        // unchanged.
        int result = node["result"].AsInt;
        switch (result)
        {
            case 0:
                WorldManager.GetPtr().m_Chief.SetUpdateMoney(node["output"]);
                string guest_id = node["output"]["guest"]["guest_id"].Value;
                string finishTime = node["output"]["guest"]["finish"].Value;

                // 카운터에서 방문 고객으로 편입되어야 한다.
                m_CompleteGuest = MartManager.GetPtr().SetGuestFinishTime(guest_id, finishTime);

                // Storage gold and exp come from the server reply, not from a local count.
                SetStorageGold(node["output"]["storage"]["gold"].AsInt, node["output"]["storage"]["exp"].AsInt);
                // Must follow the line that sets m_CompleteGuest, because CloseDoor moves that
                // guest.
                CloseDoor();
                Extern.isAdv_cashier = 0;
                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
	}
	
    /// <summary>
    /// 쥬라기 마트의 수금 요청
    /// </summary>
    void SendMartCollectPacket()
    {
        GameObject obj = new GameObject("Request");
        Request pack = obj.AddComponent("Request") as Request;
        pack.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        pack.JsonAsk(Network.CMD.MART_COLLECT, false);
        pack.RecvFun = this.RecvMartCollectPacket;
    }

    /// <summary>
    /// 쥬라기 마트의 수금 정산
    /// </summary>
    void RecvMartCollectPacket(Request req)
    {
        JSONNode node = req.GetRecvBuf();
        int result = node["result"].AsInt;
        switch (result)
        {
            case 0:
				Sound.Play(Sound.SND.GET);

        		// 화면 출력전 저장해서 1회만 변경되도록 한다.   
    		    int src_gold = WorldManager.GetPtr().m_Chief.m_Gold.INT;
                // The reply holds the chief's new gold total, so the drop shows the difference.
                // For example, 1200 before and 1500 after shows 300.
                int gold = node["output"]["chief"]["gold"].AsInt;

                // 드랍 이펙트 넘버
                BuildingDropEffect(m_Obj.transform.position, WorldManager.GetPtr().m_GoldPos, gold - src_gold, "icon_gold");

                // 추가 UI 조정
                SuccessBuildingCollect();
                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }

}
