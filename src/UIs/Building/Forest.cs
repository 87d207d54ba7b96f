/*
 * Runs a forest building as a queue of workers in which only the worker at the head produces wood
 * and any others stay hidden. Init collects the workers from the global list that belong to this
 * building, orders them by remaining time, and starts the first one. Product, which the product
 * box calls, sends a new worker to the work point and adds it to the queue. Each second the head's
 * finish time is checked; when it is due, DoneProduct sends that worker away carrying wood,
 * removes it from the queue, and starts the next one after one second.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Forest : Building {

	public List<Worker> m_WorkerList;	
	/// <summary>
	/// The building ID chooses the spot: FOREST1 uses m_WorkerPos1 and any other forest uses
	/// m_WorkerPos2.
	/// </summary>
	public Vector2 m_WorkerPos1 = new Vector2(-598f, 454f);
	public Vector2 m_WorkerPos2 = new Vector2(-650f, 340f);

	float m_UpdateTime = 0;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		m_UpdateTime += Time.deltaTime;
		if(m_UpdateTime >= 1){
			m_UpdateTime = 0;
			CheckFinishTime();
			UpdateRepairTime();
			UpdateTimeGage();
			// The alert always reflects the head worker, which is the one currently producing.
			if(m_WorkerList.Count > 0){
				UpdateAlert(m_WorkerList[0].GetRewardItem(), m_WorkerList[0].m_FinishTime, m_WorkerList[0].m_MakeTime);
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
		InitBuilding(id);
		m_Obj.transform.parent = parent.transform;
		
		m_WorkerList = new List<Worker>();
		
		CreateWorker();

	}
	
	void CreateWorker(){
		foreach(var worker in Extern.m_WorkerList)
		{

			if(worker.m_Building == m_ID)
			{
				worker.SetMotion(WorkerMotion.HIDE, HarvestType.NONE);
				worker.m_State = WorkerState.WAIT;
				m_WorkerList.Add(worker);
			}
		}
		// With no matching workers, the building stays idle and nothing is started.
		if(m_WorkerList.Count <= 0)
			return;

		// Sorts in ascending order, so a worker with 30 seconds left goes ahead of one with 120
		// seconds left.
		m_WorkerList.Sort ((p1, p2) => p1.m_RemainingTime.TotalSeconds.CompareTo (p2.m_RemainingTime.TotalSeconds)); 

		StartProduct(m_WorkerList[0]);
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
		case BuildingState.COMPLETE:
		case BuildingState.PRODUCT:
			CreateProductBox();
			break;
		case BuildingState.REPAIR:
			Repairing();
			break;
			
		}
		
	}
	
	
	void Product(int item, Worker worker)
	{
		if(worker == null)
			return;
		
		worker.m_State = WorkerState.EMPLOY;
		
		// StartProduct runs as the arrival callback, so it sees this worker only after the worker
		// has already been appended below.
		worker.SetTarget(m_WorkerPoint, new WorkerCallBackFunc(StartProduct), 0.2f);
		
		ResourceRecipe recipe = Extern.m_Parse.GetProduction((ProductionList)item);
		worker.m_MakeTime = WorldManager.GetPtr().GetMakeTime(recipe.ID ,ITEM_TYPE.RESOURCE, recipe.WorkTime);
		
		m_WorkerList.Add(worker);
	}
	
	
	void StartProduct(Worker worker)
	{
		// A worker that arrives while another is at the head is hidden; it only starts once
		// FindNextWorker reaches it.
		if(worker == m_WorkerList[0])
		{
			worker.SetMotion(WorkerMotion.WOODCUTTING, HarvestType.NONE);	
			
			if(m_ID == BuildingNames.FOREST1){
				worker.m_Obj.transform.position = GetProductPos(m_WorkerPos1);
			}else{
				worker.m_Obj.transform.position = GetProductPos(m_WorkerPos2);
			}

			worker.m_CurTile = m_WorkerPoint;
			worker.m_State = WorkerState.EMPLOY;
			SetMotion( BuildingState.PRODUCT);
			
		} else {
			worker.SetMotion(WorkerMotion.HIDE, HarvestType.NONE);	
		}
	}
	
	void DoneProduct()
	{
		// The head is read before RemoveAt, and it is reassigned to BONEFIRE so that it leaves
		// this building's queue.
		m_WorkerList[0].SetTarget(m_WorkerList[0].m_StartPos, new WorkerCallBackFunc(HarvestMotion), 0.2f);
		m_WorkerList[0].SetMotion(WorkerMotion.HARVEST_MOVE, HarvestType.WOOD);	
		m_WorkerList[0].m_Building = BuildingNames.BONEFIRE;
		m_WorkerList.RemoveAt(0);
		
		SetMotion( BuildingState.COMPLETE);
		
		if(m_WorkerList.Count > 0){
			// Invoke calls the method by name after a one-second pause; FindNextWorker checks the
			// count again because the queue may change in the meantime.
			base.Invoke("FindNextWorker",1f);
		}else{//생산 종료시 알림 지우기
			DeleteAlert();
		}
		
	}

	void FindNextWorker()
	{
		if(m_WorkerList.Count > 0){
			StartProduct(m_WorkerList[0]);
		}
	}

	void HarvestMotion(Worker worker)
	{
		worker.m_State = WorkerState.HARVEST;		
		worker.SetMotion(WorkerMotion.HARVEST_WAIT, HarvestType.WOOD);	
	}
	
	void CheckFinishTime()
	{
		if(m_WorkerList.Count <=0)
			return;
		
		// A finish time 10 seconds before now gives -10, which ends production on this tick.
		if((m_WorkerList[0].m_FinishTime - Extern.GetCurTime()).TotalSeconds <= 0){
			DoneProduct();
		}
		
	}
	
	void CreateProductBox()
	{
		GameObject obj = new GameObject("ResourceProductBox");
		ResourceProductBox box = obj.AddComponent("ResourceProductBox") as ResourceProductBox;
		
		// The box gets the live worker list and Product as its callback, so its choices add to
		// this queue directly.
		box.InitProductBox(WorldManager.GetPtr().m_BuildingDic[m_ID], m_WorkerList, new ProductBoxFunc(Product));
		
	}	
}
