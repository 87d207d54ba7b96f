/*
 * An institute building whose click action depends on its state. About once a second it updates
 * the repair timer and its gauge. A click with no UI object hovered works by state: unbuilt or
 * broken buildings can be repaired once the chief's level reaches m_OpenLv, or else show lock
 * info. Finished or producing buildings open an InstituteBox, and a building under repair calls
 * Repairing.
 */
using UnityEngine;

public class Institute : Building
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
    }

    /// <summary>
    /// 건물 선택
    /// </summary>
    void ChoiceAction()
    {
        switch(m_State)
        {
            // Both states share the level gate. With m_OpenLv 5, a chief at level 5 may repair,
            // and a chief at level 4 gets RockInfo.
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
            case BuildingState.COMPLETE:
            case BuildingState.PRODUCT:
                // COMPLETE and PRODUCT open the same box.
                CreateInstituteBox();
                break;
            case BuildingState.REPAIR:
				Repairing();
                break;
		}
    }

    /// <summary>
    /// 연구소 오픈
    /// </summary>
    void CreateInstituteBox()
    {
        GameObject obj = new GameObject("InstituteBox");
        InstituteBox scr = obj.AddComponent("InstituteBox") as InstituteBox;
        // The box receives this building so it can act on it.
        scr.InitInstituteBox(this);
    }
}
