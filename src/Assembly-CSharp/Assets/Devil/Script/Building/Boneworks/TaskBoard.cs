/*
 * Runs a task-board building. Once a second it advances repair timing and the time gauge. Each
 * frame, if no UI object is hovered, a click on the building picks an action from its current
 * state: locked or broken boards offer a repair or show lock info, finished or success boards open
 * a TaskBoardBox, and a board under repair shows repair progress. ChangeMotion maps a success
 * count to one of the matching states.
 */
using UnityEngine;
using SimpleJSON;

public class TaskBoard : Building 
{
    private float m_UpdateTime;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        // The timer resets to zero rather than carrying the excess, so a 1.02 s tick drops 0.02 s
        // and ticks are at least a second apart.
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1.0f)
        {
            m_UpdateTime = 0.0f;
        
            UpdateRepairTime();
            UpdateTimeGage();
        }

        // Timed updates above still run while the pointer is over UI; only click handling is
        // skipped.
        if (UICamera.hoveredObject != null)
            return;

        if (ClickBuilding()) 
        {
            ChoiceAction();
        }
	}


    public void Init(GameObject parent, int id)
    {
        InitBuilding(id);
        m_Obj.transform.parent = parent.transform;
    }

    private void ChoiceAction()
    {
        switch (m_State)
        {
            case BuildingState.POSITION:
            case BuildingState.BROKEN:
                {
					// The tutorial page advances on any click in these states, whether repair is
					// offered or not.
					if (WorldManager.GetPtr().m_TutorialManager != null)
						WorldManager.GetPtr().m_TutorialManager.NextPage ();

                    // Equal levels pass: with an open level of 3 and a chief at level 3, repair is
                    // offered.
                    if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT)
                        AskRepair();

                    else RockInfo();
                }
                break;

            case BuildingState.COMPLETE:
            case BuildingState.SUCCESS_1:
            case BuildingState.SUCCESS_2:
            case BuildingState.SUCCESS_3:
            case BuildingState.SUCCESS_4:
                 {
                     CreateTaskBoardBox();
                 }
                 break;

            case BuildingState.REPAIR:
                 {
                     Repairing();
                 }
                 break;
        }
    }

    private void CreateTaskBoardBox()
    {
        GameObject box = new GameObject("TaskBoardBox");
        // Uses Unity's string overload of AddComponent, so the cast yields null if the name
        // doesn't resolve to a component type.
        TaskBoardBox product = box.AddComponent("TaskBoardBox") as TaskBoardBox;
        product.InitTaskBoardBox();
    }

    public void ChangeMotion(int success_cnt)
    {
        // Counts outside 0 to 4 match no case and leave the motion unchanged.
        switch (success_cnt)
        {
            case 0: SetMotion(BuildingState.COMPLETE); break;
            case 1: SetMotion(BuildingState.SUCCESS_1); break;
            case 2: SetMotion(BuildingState.SUCCESS_2); break;
            case 3: SetMotion(BuildingState.SUCCESS_3); break;
            case 4: SetMotion(BuildingState.SUCCESS_4); break;
        }
    }
}
