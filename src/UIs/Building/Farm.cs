/*
 * Runs a farm that serves its workers one at a time from a queue and grows a crop whose animation
 * stage follows the head worker's progress. Init gathers the workers already assigned to this
 * building, sorts them and starts the first. Product appends new workers, who walk to the work
 * point and call StartProduct when they arrive. Update polls the head worker's finish time once
 * per second, and DoneProduct then sends that worker off to harvest and starts the next one after
 * one second. Index 0 of m_WorkerList, which is shared with the product box, is the worker in
 * production.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SmoothMoves;

public class Farm : Building {

	public List<Worker> m_WorkerList;
	
	float m_MotionTime = 0;  

	GameObject	m_Crop = null;
	
	BoneAnimation m_CropBone;

	float m_UpdateTime = 0;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// There are two separate one-second timers. This one drives the finish, repair, gauge and
		// alert updates, and m_MotionTime below refreshes the crop stage.
		m_UpdateTime += Time.deltaTime;
		if(m_UpdateTime >= 1){
			m_UpdateTime = 0;
			CheckFinishTime();
			UpdateRepairTime();
			UpdateTimeGage();
			if(m_WorkerList.Count > 0){
				UpdateAlert(m_WorkerList[0].GetRewardItem(), m_WorkerList[0].m_FinishTime, m_WorkerList[0].m_MakeTime);
			}

		}
		if(m_WorkerList.Count > 0){
			m_MotionTime += Time.deltaTime;
			if(m_MotionTime >= 1f){
				m_MotionTime = 0;
				// This compares enum order, so only motions at or after FARM_0 get their stage
				// refreshed, and a hidden or walking head worker is left as it is.
				if((int)m_WorkerList[0].m_CurMotion >= (int)WorkerMotion.FARM_0){
					CheckFarmWorkerMotion(m_WorkerList[0]);
				}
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
		if(m_WorkerList.Count <= 0)
			return;

		// The worker with the shortest remaining time becomes the head, and StartProduct hides the
		// rest.
		m_WorkerList.Sort ((p1, p2) => p1.m_RemainingTime.TotalSeconds.CompareTo (p2.m_RemainingTime.TotalSeconds)); 

		StartProduct(m_WorkerList[0]);
	}
	
	void ChoiceAction()
	{
		switch(m_State)
		{
		case BuildingState.POSITION:
		case BuildingState.BROKEN:
			// The building stays locked until the chief's level reaches m_OpenLv, and below that
			// level only the lock info is shown.
			if(m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT){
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
		
		// StartProduct runs when the worker arrives, and by then the worker is already in the
		// list. Unless it is at the head of the queue at that point, StartProduct just hides it.
		worker.SetTarget(m_WorkerPoint, new WorkerCallBackFunc(StartProduct), 0.2f);
		
		ResourceRecipe recipe = Extern.m_Parse.GetProduction((ProductionList)item);
		worker.m_MakeTime = WorldManager.GetPtr().GetMakeTime(recipe.ID ,ITEM_TYPE.RESOURCE, recipe.WorkTime);
		
		m_WorkerList.Add(worker);
	}

	void CheckFarmWorkerMotion(Worker worker)
	{
		ResourceRecipe recipe = Extern.m_Parse.GetProduction((ProductionList)worker.m_Resource);
		int wcell = WorldManager.GetPtr().GetMakeTime(recipe.ID ,ITEM_TYPE.RESOURCE, recipe.WorkTime);
		int remain_time = Extern.GetRemainderTimeFromSecond( worker.m_FinishTime );
		// Splits the make time into five stages by elapsed time. For example, a make time of 100
		// with 60 remaining gives (100-60)/(100/5) = 2, which selects FARM_2 and crop clip "2". A
		// count of 4 or more falls to the last stage.
		int count = (wcell - remain_time) / (wcell /5); 
		switch( count )
		{
		case 0:
			worker.SetMotion(WorkerMotion.FARM_0, HarvestType.NONE);
			m_CropBone.Play("0");
			break;
		case 1:
			worker.SetMotion(WorkerMotion.FARM_1, HarvestType.NONE);
			m_CropBone.Play("1");
			break;
		case 2:
			worker.SetMotion(WorkerMotion.FARM_2, HarvestType.NONE);
			m_CropBone.Play("2");
			break;
		case 3:
			worker.SetMotion(WorkerMotion.FARM_3, HarvestType.NONE);
			m_CropBone.Play("3");
			break;
		default:
			worker.SetMotion(WorkerMotion.FARM_4, HarvestType.NONE);
			m_CropBone.Play("4");
			break;
		}
	}
	
	void StartProduct(Worker worker)
	{
		if(worker == m_WorkerList[0])
		{
			// Removes the previous worker's crop before the new one is made.
			if(m_Crop != null)
				GameObject.Destroy(m_Crop);
			
			worker.m_Obj.transform.position = MapTile.GetPosFromWork( m_WorkerPoint, 0);	
			worker.m_CurTile = m_WorkerPoint;
			worker.m_State = WorkerState.EMPLOY;
			SetMotion( BuildingState.PRODUCT);

			// The crop prefab is chosen by the worker's resource id.
			m_Crop = GameObject.Instantiate(UnityEngine.Resources.Load("Devil/Prefabs/Crop/Crop_" + worker.m_Resource)) as GameObject;
			
			Vector3 pos = m_Obj.transform.position;
			pos.z = worker.m_Obj.transform.position.z - 1f;
			
			m_Crop.transform.position = pos;
			
			// m_CropBone has to be set before CheckFarmWorkerMotion plays a stage on it.
			m_CropBone = m_Crop.GetComponent<BoneAnimation>();

			CheckFarmWorkerMotion( worker );

		} else {
			worker.SetMotion(WorkerMotion.HIDE, HarvestType.NONE);	
		}
	}
	
	void DoneProduct()
	{
		m_WorkerList[0].SetTarget(m_WorkerList[0].m_StartPos, new WorkerCallBackFunc(HarvestMotion), 0.2f);
		m_WorkerList[0].SetMotion(WorkerMotion.HARVEST_MOVE, HarvestType.FARM);	
		m_WorkerList[0].m_Building = BuildingNames.BONEFIRE;
		m_WorkerList.RemoveAt(0);
		if(m_Crop != null)
			GameObject.Destroy(m_Crop);

		SetMotion( BuildingState.COMPLETE);
		
		if(m_WorkerList.Count > 0){
			// Invoke calls FindNextWorker by name after one second, so renaming that method breaks
			// the hand-off to the next worker.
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
		worker.SetMotion(WorkerMotion.HARVEST_WAIT, HarvestType.FARM);	
	}

	void CheckFinishTime()
	{
		if(m_WorkerList.Count <=0)
			return;
		
		// A negative remainder means the finish time has passed.
		if(Extern.GetRemainderTimeFromSecond( m_WorkerList[0].m_FinishTime ) < 0){
			DoneProduct();
		}
		
	}

	void CreateProductBox()
	{
		GameObject obj = new GameObject("ResourceProductBox");
		ResourceProductBox box = obj.AddComponent("ResourceProductBox") as ResourceProductBox;
		
		// The box receives the live worker list and uses Product as its callback, so choosing an
		// item in the box queues a worker here.
		box.InitProductBox(WorldManager.GetPtr().m_BuildingDic[m_ID], m_WorkerList, new ProductBoxFunc(Product));
		
	}

}
