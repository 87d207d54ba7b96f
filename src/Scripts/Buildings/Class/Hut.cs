/*
 * A building that releases one new worker through an open-and-close door sequence, and opens its
 * dialog when clicked. CreateWorker stores the worker data and starts the OPEN animation. About
 * once a second, CheckOpenDoor waits for the current animation to stop. It then builds the Worker
 * at m_WorkerPoint, registers it in Extern's list and dictionary, and steps the state OPEN → CLOSE
 * → COMPLETE, one step per check. A click with no UI object hovered advances the tutorial, if
 * there is one, and opens a HutBox.
 */
using SimpleJSON;
using UnityEngine;

public class Hut : Building
{
    JSONNode m_NodeData;
    /// <summary>
    /// Collects frame time so the door check runs about once per second. It is reset to zero, not
    /// reduced by one, so any leftover fraction is lost.
    /// </summary>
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
            CheckOpenDoor();
        }

        // UI 개체가 있으면 처리하지 않는다.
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
    /// 기본 대화창 생성
    /// </summary>
    void ChoiceAction()
    {
		if (WorldManager.GetPtr().m_TutorialManager != null)
		{
            WorldManager.GetPtr().m_TutorialManager.NextPage();
        }
        CreateHutBox();		
    }

    /// <summary>
    /// 오두막 대화창 생성
    /// </summary>
    void CreateHutBox()
    {
        GameObject obj = new GameObject("HutBox");
        HutBox scr = obj.AddComponent("HutBox") as HutBox;
        scr.InitHutBox(this);
    }

    /// <summary>
    /// 근무자 등장하기
    /// </summary>
    /// <param name="node"></param>
    public void CreateWorker(JSONNode node)
    {
        // The node is kept until the OPEN animation ends, when CheckOpenDoor builds the worker
        // from it. A second call before then replaces the first node.
        m_NodeData = node;
        SetMotion(BuildingState.OPEN);
    }

    /// <summary>
    /// 문 열림 상태 확인
    /// </summary>    
    void CheckOpenDoor()
    {
        // A state changes only after the current bone animation has stopped, so each check
        // advances at most one step.
        if (m_Bone.isPlaying == false)
        {
            switch (m_State)
            {
                case BuildingState.OPEN:
                    SetMotion(BuildingState.CLOSE);

                    // 오두막에서 나오기
                    GameObject obj = new GameObject("Worker");
                    Worker worker = obj.AddComponent(typeof(Worker)) as Worker;
                    worker.InitWorkerFromBuy(obj, m_NodeData, m_WorkerPoint);
                    Extern.m_WorkerList.Add(worker);
                    // Dictionary.Add needs a new m_ID. A duplicate throws here, after the list
                    // above has already taken the worker.
                    Extern.m_WorkerDic.Add(worker.m_ID, worker);
                    break;
                case BuildingState.CLOSE:
                    SetMotion(BuildingState.COMPLETE);
                    break;
            }
        }
    }
}
