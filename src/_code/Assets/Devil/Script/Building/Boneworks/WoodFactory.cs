/*
 * Runs a wood factory that makes tools through a queue of workers. Init collects workers already
 * assigned to this building, sorts them by remaining time and starts the first. Index 0 of
 * m_WorkerList is the worker producing, and the others stay hidden. Once a second the head's
 * finish time is checked; when it passes, DoneProduct sends that worker off with a toolkit,
 * dequeues it and, after a second, starts the next. Clicking opens a ProductBox that receives the
 * shared list and the Product callback for queueing new work.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;

public class WoodFactory : Building 
{
    /// <summary>
    /// Production queue; only element 0 is active.
    /// </summary>
    public List<Worker> m_WorkerList;
    /// <summary>
    /// Offset passed to GetProductPos to place the working worker.
    /// </summary>
    public Vector2 m_WorkerPos = new Vector2(-282, 356);
    private float m_UpdateTime;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1.0f)
        {
            m_UpdateTime = 0.0f;

            CheckFinishTime();
            UpdateRepairTime();
            UpdateTimeGage();

            // The alert always reflects the head worker's reward, finish time and make time.
            if (m_WorkerList.Count > 0)
            {
                UpdateAlert(m_WorkerList[0].GetRewardItem(), m_WorkerList[0].m_FinishTime, m_WorkerList[0].m_MakeTime);
            }
        }

        if (UICamera.hoveredObject != null)
            return;

        if (ClickBuilding()) 
        {
            ChoiceAction();
        }
	}

    public void Init(GameObject parent, int id)
    {
        // Must exist before CreateWorker adds to it, and Update reads its Count.
        m_WorkerList = new List<Worker>();

        InitBuilding(id);
        CreateWorker();

        m_Obj.transform.parent = parent.transform;        
    }

    private void CreateWorker()
    {
        foreach (Worker worker in Extern.m_WorkerList)
        {
            if (worker.m_Building == m_ID)
            {
                // Every matched worker starts hidden and waiting; StartProduct below shows only
                // the head.
                worker.SetMotion(WorkerMotion.HIDE, HarvestType.NONE);
                worker.m_State = WorkerState.WAIT;
                m_WorkerList.Add(worker);
            }
        }

        if (m_WorkerList.Count <= 0)
            return;

        // Sorts ascending by remaining seconds: workers with 30 s and 10 s left end up with the 10
        // s one first.
        m_WorkerList.Sort((p1, p2) => p1.m_RemainingTime.TotalSeconds.CompareTo(p2.m_RemainingTime.TotalSeconds));
        StartProduct(m_WorkerList[0]);
    }

    private void ChoiceAction()
    {
        switch(m_State)
        {
            case BuildingState.POSITION:
            case BuildingState.BROKEN:
                {

                    // Here the tutorial advances only when repair is actually offered.
                    if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT) {
						if(WorldManager.GetPtr().m_TutorialManager)
							WorldManager.GetPtr().m_TutorialManager.NextPage();	
                        AskRepair();
					}
                   	
                    else RockInfo();
                }
                break;
           
            case BuildingState.COMPLETE:
            case BuildingState.PRODUCT:
                {
                    CreateProductBox();
                }
                break;

            case BuildingState.REPAIR:
                {
                    Repairing();
                }
                break;
        }
    }

    private void Product(int item, Worker worker)
    {
        if (worker == null)
            return;

        worker.m_State = WorkerState.EMPLOY;
        // StartProduct is the arrival callback: on arrival the worker begins producing only if it
        // is the queue head, otherwise it is hidden.
        worker.SetTarget(m_WorkerPoint, StartProduct);

        ToolRecipe recipe = Extern.m_Parse.GetToolRecipe((ToolItems)item);
        // Make time comes from WorldManager, given the recipe ID and its base make time.
        worker.m_MakeTime = WorldManager.GetPtr().GetMakeTime(recipe.ID, ITEM_TYPE.TOOL, recipe.MakeTime);

        // Appended at the tail, so it becomes the head only if the queue was empty.
        m_WorkerList.Add(worker);
   }


    private void StartProduct(Worker worker)
    {
        // Reference comparison against the current head.
        if (worker == m_WorkerList[0])
        {
            worker.SetMotion(WorkerMotion.WOODFACTORY, HarvestType.NONE);
            worker.m_Obj.transform.position = GetProductPos(m_WorkerPos);
            worker.m_CurTile = m_WorkerPoint;
            worker.m_State = WorkerState.EMPLOY;
            SetMotion(BuildingState.PRODUCT);
        }
        else 
        {
            worker.SetMotion(WorkerMotion.HIDE, HarvestType.NONE);
        }
    }


    private void DoneProduct()
    {
        m_WorkerList[0].SetTarget(m_WorkerList[0].m_StartPos, HarvestMotion);
        m_WorkerList[0].SetMotion(WorkerMotion.HARVEST_MOVE, HarvestType.TOOLKIT);
        // Reassigns the worker to BONEFIRE before it leaves the queue.
        m_WorkerList[0].m_Building = BuildingNames.BONEFIRE;
        m_WorkerList.RemoveAt(0);

        SetMotion(BuildingState.COMPLETE);

        // The next worker starts one second later; FindNextWorker checks Count again because the
        // queue can change in between.
        if (m_WorkerList.Count > 0)
            Invoke("FindNextWorker", 1);

        else DeleteAlert();
    }

    private void FindNextWorker()
    {
        if (m_WorkerList.Count > 0)
            StartProduct(m_WorkerList[0]);
    }

    private void HarvestMotion(Worker worker)
    {
        worker.m_State = WorkerState.HARVEST;
        worker.SetMotion(WorkerMotion.HARVEST_WAIT, HarvestType.TOOLKIT);
    }

    private void CheckFinishTime()
    {
        if (m_WorkerList.Count <= 0)
            return;

        // A finish time of 12:00:05 checked at 12:00:06 gives -1 s and completes; at most one
        // worker finishes per tick.
        if ((m_WorkerList[0].m_FinishTime - Extern.GetCurTime()).TotalSeconds <= 0)
        {
            DoneProduct();
        }
    }

    private void CreateProductBox()
    {
        GameObject box = new GameObject("ProductBox");
        ProductBox product = box.AddComponent("ProductBox") as ProductBox;
        // The box gets the live queue and Product, so choices made there enqueue workers directly.
        product.InitProductBox(WorldManager.GetPtr().m_BuildingDic[m_ID], m_WorkerList, Product, "WoodFactory");
    }
}
