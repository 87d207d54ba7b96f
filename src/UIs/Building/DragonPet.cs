/*
 * Runs a pet-hatching building that updates its timers once per second and, when clicked in the
 * complete or product state, opens the pet box. CreatePet stores the pet data and plays the OPEN
 * motion. Each second CheckOpenDoor waits for the bone animation to stop, then moves from OPEN to
 * CLOSE and spawns the pet from the stored data, and later moves from CLOSE back to COMPLETE.
 */
using UnityEngine;

public class DragonPet : Building {
	SimpleJSON.JSONNode m_NodeData;
	float m_UpdateTime = 0;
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
			CheckOpenDoor();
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

	}

	void ChoiceAction()
	{
		switch(m_State)
		{
			case BuildingState.POSITION:
			case BuildingState.BROKEN:
				if(m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT){
					//비었으면 수리부터 시작
					AskRepair();
				}
				else RockInfo();
				break;
			case BuildingState.COMPLETE:
			case BuildingState.PRODUCT:
				if( WorldManager.GetPtr().m_TutorialManager) {
					WorldManager.GetPtr().m_TutorialManager.NextPage();
				}
				CreatePetBox();
				break;
			case BuildingState.REPAIR:
				Repairing();
				break;

		}

	}

	void CreatePetBox()
	{
		GameObject obj = new GameObject("PetBox");
		PetBox box = obj.AddComponent("PetBox") as PetBox;
		box.InitPetBox();
	}

	public void CreatePet(SimpleJSON.JSONNode node)
	{
		// The data is held until the OPEN animation finishes, because the pet is built from it
		// later in CheckOpenDoor.
		m_NodeData = node;
		SetMotion( BuildingState.OPEN );
	}

	void CheckOpenDoor()
	{
		// Nothing happens while an animation is still playing, so each state step waits for the
		// previous motion to end.
		if(!m_Bone.isPlaying)
		{
			switch(m_State)
			{
				case BuildingState.OPEN:
					SetMotion( BuildingState.CLOSE );
					GameObject obj = new GameObject("Pet");
					Pet pet = obj.AddComponent(typeof(Pet)) as Pet;
					pet.InitPetFromBuy(obj,m_NodeData, m_WorkerPoint);
					// The new pet is registered with PetManager's list as well as being placed at
					// the building's worker point.
					PetManager.GetPtr().m_PetList.Add(pet);
					break;
				case BuildingState.CLOSE:
					SetMotion( BuildingState.COMPLETE );
					break;

			}
		}
	}

}
