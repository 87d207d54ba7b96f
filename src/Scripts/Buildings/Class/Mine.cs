using System;
using System.Collections.Generic;
using UnityEngine;

public class Mine : Building
{
    public List<Worker> m_WorkerList;

    public Vector2 m_WorkerPos1 = new Vector2(-178.0f, 743.0f);
    public Vector2 m_WorkerPos2 = new Vector2(-465.0f, 744.0f);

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
            CheckFinishTime();
            UpdateRepairTime();
            UpdateTimeGage();

            if (m_WorkerList.Count > 0)
                UpdateAlert(m_WorkerList[0].GetRewardItem(), m_WorkerList[0].m_FinishTime, m_WorkerList[0].m_MakeTime);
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

        m_WorkerList = new List<Worker>();
        
        CreateWorker();
    }

    /// <summary>
    /// 현재 건물에서 일하는 근무자들을 생성한다.
    /// </summary>
    void CreateWorker()
    {
        // 건물에 할당된 근무자들을 할당한다.
        foreach (Worker worker in Extern.m_WorkerList)
        {
            if (worker.m_Building == m_ID)
            {                
                worker.SetMotion(WorkerMotion.HIDE, HarvestType.NONE);
                worker.m_State = WorkerState.WAIT;
                m_WorkerList.Add(worker);
            }
        }

        // 남은 시간을 기준으로 정렬을 한다.
        if (m_WorkerList.Count <= 0) return;
        
        m_WorkerList.Sort((p1, p2) => (p1.m_RemainingTime.TotalSeconds.CompareTo(p2.m_RemainingTime.TotalSeconds)));

        StartProduct(m_WorkerList[0]);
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
                {
                    if (WorldManager.GetPtr().m_TutorialManager)
                        WorldManager.GetPtr().m_TutorialManager.NextPage();

                    AskRepair();
                }
                else    // 잠김 상태의 건물
                    RockInfo();
                break;
            case BuildingState.COMPLETE:
            case BuildingState.PRODUCT:
                CreateProductBox();
                break;
            case BuildingState.REPAIR:
				Repairing();
                break;
		}
    }

    #region Mine
    /// <summary>
    /// 공장 생산 준비
    /// </summary>
    void Product(int item, Worker worker)
    {
        if (worker == null) return;

        worker.m_State = WorkerState.EMPLOY;
        worker.SetTarget(m_WorkerPoint, this.StartProduct, 0.2f);

        // 근무자 생산 건물에 배치
        ResourceRecipe recipe = Extern.m_Parse.GetProduction((ProductionList)item);
        worker.m_MakeTime = WorldManager.GetPtr().GetMakeTime(recipe.ID, ITEM_TYPE.RESOURCE, recipe.WorkTime);
        m_WorkerList.Add(worker);
    }

    /// <summary>
    /// 공장 생산 시작
    /// </summary>
    /// <param name="worker"></param>
    void StartProduct(Worker worker)
    {
        // 소팅된 맨 우선 근무자만 작업장에 등장시킨다.
        if (worker == m_WorkerList[0])
        {
            // 시작 모션 사용
            if (m_ID == BuildingNames.MINE1)
            {
                worker.SetMotion(WorkerMotion.MINING_0, HarvestType.NONE);
                worker.m_Obj.transform.position = GetProductPos(m_WorkerPos1);
            }
            else
            {
                worker.SetMotion(WorkerMotion.MINING_1, HarvestType.NONE);
                worker.m_Obj.transform.position = GetProductPos(m_WorkerPos2);
            }

            worker.m_CurTile = m_WorkerPoint;

            worker.m_State = WorkerState.EMPLOY;

            // 건물 설정
            SetMotion(BuildingState.PRODUCT);
        }
        else
        {
            worker.SetMotion(WorkerMotion.HIDE, HarvestType.NONE);
        }
    }

    /// <summary>
    /// 생산 완료
    /// </summary>
    void DoneProduct()
    {
		// 광석을 드랍하려면 내 위치로 바로 달려가게 한다.
        m_WorkerList[0].SetTarget(m_WorkerList[0].m_StartPos, this.HarvestMotion, 0.2f);
		m_WorkerList[0].SetMotion(WorkerMotion.HARVEST_MOVE, HarvestType.MINERAL);
        m_WorkerList[0].m_Building = BuildingNames.BONEFIRE;     // 화덕에 딜리버리

        m_WorkerList.RemoveAt(0);    // 생산 완료된 근무자는 리스트에서 제외

        SetMotion(BuildingState.COMPLETE);
        if (m_WorkerList.Count > 0)
            Invoke("FindNextWorker", 1.0f);
        else
            DeleteAlert();
    }

    /// <summary>
    /// 대기중인 다음 근무자 찾기
    /// </summary>
    void FindNextWorker()
    {
        if (m_WorkerList.Count > 0)
            StartProduct(m_WorkerList[0]);
    }

    /// <summary>
    /// 수확 준비 모션
    /// </summary>
    /// <param name="worker">해당 근무자</param>
    void HarvestMotion(Worker worker)
    {
        worker.m_State = WorkerState.HARVEST;
		worker.SetMotion(WorkerMotion.HARVEST_WAIT, HarvestType.MINERAL);
    }

    /// <summary>
    /// 공장 생산 단계에서 시간 체크하여 완료시키기
    /// </summary>
    void CheckFinishTime()
    {
        if (m_WorkerList.Count <= 0) return;

        if((m_WorkerList[0].m_FinishTime - Extern.GetCurTime()).TotalSeconds <= 0)
        {
            DoneProduct();
        }
    }
    #endregion

    /// <summary>
    /// 채굴장 생산 박스 생성
    /// </summary>
    void CreateProductBox()
    {
		GameObject obj = new GameObject("ResourceProductBox");
		ResourceProductBox scr = obj.AddComponent("ResourceProductBox") as ResourceProductBox;
		scr.InitProductBox(WorldManager.GetPtr().m_BuildingDic[m_ID], m_WorkerList, this.Product);

    }
}
