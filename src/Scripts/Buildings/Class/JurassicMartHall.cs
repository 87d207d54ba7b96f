/*
 * The mart hall, where waiting guests are served items before they move on to the cashier. A click
 * on a COMPLETE hall, when the mart's open condition holds, rebuilds the list of guests at the
 * WAIT step who have not bought and opens a MartBox with it. SuccessMartGive marks a guest as
 * bought and sends it to this hall's worker point. From there ArrivalMart sends it to the cashier
 * building's worker point, and ArrivalCounter sets the COUNTER step and hands it to the cashier's
 * SetGuest. Unlike the cashier, a PRODUCT state has no click action here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JurassicMartHall : Building
{
    public List<Guest> m_GuestList;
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
        // Created here so that CreateGuest's Clear and SuccessMartGive's Remove always have a
        // list.
        m_GuestList = new List<Guest>();
    }

    /// <summary>
    /// 방문객 중에 대기 상태이고, 구매하지 않은 손님을 선별한다.
    /// </summary>
    void CreateGuest()
    {
        // The same list object is cleared and refilled. A MartBox that got this list earlier sees
        // the new contents.
        m_GuestList.Clear();

        // 손님을 선별한다.
        for (int i = 0; i < MartManager.GetPtr().m_Guest.Count; i++)
        {
            Guest guest = MartManager.GetPtr().m_Guest[i];
            // A WAIT guest with m_Buy already true is left out, so each guest is served only once.
            if (guest.m_Step == GUEST_STEP.WAIT && guest.m_Buy == false)
            {
                m_GuestList.Add(guest);
            }
        }
    }

    /// <summary>
    /// 건물 선택
    /// </summary>
    void ChoiceAction()
    {
        switch (m_State)
        {
            case BuildingState.POSITION:
            case BuildingState.BROKEN:
                // 건물을 지을 수 있다
                if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT)
                    AskRepair();
                else    // 잠김 상태의 건물
                    RockInfo();
                break;
            // Only COMPLETE opens the hall. PRODUCT falls through the switch with no action.
            case BuildingState.COMPLETE:
                if (WorldManager.GetPtr().CheckOpenMarkCondition())
                    CreateMartHall();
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
    /// 상점 생성
	/// </summary>
	void CreateMartHall()
	{
        CreateGuest();

		GameObject obj = new GameObject("MartBox");
		MartBox scr = obj.AddComponent("MartBox") as MartBox;
        scr.InitMartBox(this, m_GuestList);
	}

    /// <summary>
    /// 고객에게 아이템 지급 완료
    /// </summary>
    /// <param name="guest">전달할 손님</param>
    /// <param name="exp">경험치</param>
    public void SuccessMartGive(Guest guest, int exp)
    {
        // Remove does nothing if the guest is not in the list.
        m_GuestList.Remove(guest);
        guest.m_Buy = true;
        // The first leg of the route: this hall's worker point, then ArrivalMart, then the
        // cashier, then ArrivalCounter.
        guest.SetTarget(m_WorkerPoint, GUEST_MOTION.RUN, new GuestCallBackFunc(ArrivalMart));

        // Drops an exp amount from the guest's position toward the XP icon.
        BuildingDropEffect(guest.m_Obj.transform.position, WorldManager.GetPtr().m_XpPos, exp, "icon_xp");
    }

    /// <summary>
    /// 상점에 도착
    /// </summary>
    /// <param name="guest">해당 고객</param>
    void ArrivalMart(Guest guest)
    {
        // The dictionary index throws if the cashier building is not registered.
        Vector2 workerPos = WorldManager.GetPtr().m_BuildingDic[BuildingNames.JURASSIC_MART_CASHIER].m_WorkerPoint;
        guest.SetTarget(workerPos, GUEST_MOTION.HARVEST_RUN, new GuestCallBackFunc(ArrivalCounter));
    }


    /// <summary>
    /// 카운터에 도착
    /// </summary>
    /// <param name="guest">해당 고객</param>
    void ArrivalCounter(Guest guest)
    {
        guest.CounterRun(guest);

        // The COUNTER step lets the cashier's CreateGuest find this guest again if the cashier is
        // rebuilt.
        guest.m_Step = GUEST_STEP.COUNTER;
        
        // 쥬라기 마트의 계산대로 들어간다.
        WorldManager.GetPtr().m_CashierBuilding.SetGuest(guest);
    }
}
