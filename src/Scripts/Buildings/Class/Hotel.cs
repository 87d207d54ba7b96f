/*
 * Runs a hotel building: once per second it advances the repair timer and gauge and, only while
 * COMPLETE, refreshes an alert from the merchant visit time and the chief-adjusted merchant ship
 * time. Clicks outside UI are routed by m_State: placement or broken states ask for repair or show
 * locked info by chief level, COMPLETE and WAITING open a merchant dialog, and REPAIR shows repair
 * progress. The dialog shown depends on whether the merchant visit time has been reached.
 */
using UnityEngine;

public class Hotel : Building
{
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
            // The leftover beyond one second is discarded rather than carried over.
            m_UpdateTime = 0.0f;
            UpdateRepairTime();
            UpdateTimeGage();

            // 이미 완성된 건물이라면 알람을 표시한다.
            if (m_State == BuildingState.COMPLETE)
            {
                int merchantShipTime = WorldManager.GetPtr().m_Chief.GetMerchantShipTime();       // 리더의 특성을 고려한 배 도착 시간
                UpdateAlert(10130, MerchantManager.GetPtr().m_VisitTime, merchantShipTime);
            }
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
    }

    /// <summary>
    /// 건물 선택
    /// </summary>
    void ChoiceAction()
    {
        switch (m_State)
        {
            // Repair is allowed once the chief's level is at least m_OpenLv; the tutorial page
            // advances only on that path.
            case BuildingState.POSITION:
            case BuildingState.BROKEN:
                // 건물을 지을 수 있다
                if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT)
                {
                    // 낙도의 수리 요청은 특별하기에 개별로 처리한다.
                    if (WorldManager.GetPtr().m_TutorialManager)
                        WorldManager.GetPtr().m_TutorialManager.NextPage();

                    AskRepair();
                }
                else // 잠김 상태의 건물
                {
                    RockInfo();
                }
                break;
            // Unlike the harbor, no extra open condition is checked before the merchant dialog.
            case BuildingState.COMPLETE:
            case BuildingState.WAITING:
				CreateMerchantBox();		// 상인 대화창 생성
				break;
            case BuildingState.REPAIR:
				Repairing();
                break;
		}
    }

    /// <summary>
    /// 상인 대화창 생성
    /// </summary>
    void CreateMerchantBox()
    {
        // Zero or fewer remaining seconds means the visit time has arrived: a remainder of 0 opens
        // the on box, 30 opens the off box.
        if (Extern.GetRemainderTimeFromSecond(MerchantManager.GetPtr().m_VisitTime) <= 0)       // on
            CreateMerchantOnBox();
        else                                                                                    // off
            CreateMerchantOffBox();
    }

    void CreateMerchantOnBox()
    {
        // Each call builds a fresh GameObject and attaches the box component, which then
        // initialises itself.
        GameObject obj = new GameObject("MerchantOnBox");
        MerchantOnBox scr = obj.AddComponent("MerchantOnBox") as MerchantOnBox;
        scr.InitMerchantOnBox();
    }

    void CreateMerchantOffBox()
    {
        GameObject obj = new GameObject("MerchantOffBox");
        MerchantOffBox scr = obj.AddComponent("MerchantOffBox") as MerchantOffBox;
        scr.InitMerchantOffBox();
    }
}
