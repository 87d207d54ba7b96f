using UnityEngine;

public class Booth : Building {
    private GameObject m_AlertObj;
    private float m_UpdateTime;
    
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
        // Frame time accumulates here. Resetting to 0 rather than subtracting 1 drops any
        // overshoot, so these three updates run roughly once per second, not on an exact schedule.
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1) {
            m_UpdateTime = 0;
            UpdateRepairTime();
            UpdateTimeGage();
            CheckAlert();
        }

        // A click over a UI widget is ignored, so tapping the interface does not also select the
        // building.
        if (UICamera.hoveredObject != null) {
            return;
        }

        if (ClickBuilding()) {
            ChoiceAction();
        }
	}

    private void CheckAlert() {
        if (Extern.m_BoothAlert) {
            if (m_AlertObj == null) {
                // The popup is created only once while the flag stays set. It sits at the
                // building's position, raised 70 and shifted by -10 on x and z.
                m_AlertObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/BoothAlert")) as GameObject;
                Vector3 pos = m_Obj.transform.position;
                pos.y += 70;
                pos.x -= 10;
                pos.z -= 10;

                m_AlertObj.transform.position = pos;
            }
        } else {
            // Once the flag is cleared, any existing popup is removed.
            if (m_AlertObj) {
                Destroy(m_AlertObj);
            }
        }
    }

    public void Init(GameObject parent, int id) {
        InitBuilding(id);
        m_Obj.transform.parent = parent.transform;
    }

    private void ChoiceAction() {
        switch (m_State) {
            case BuildingState.POSITION:
            case BuildingState.BROKEN: 
                // The building unlocks once the chief's level reaches m_OpenLv. For example, with
                // m_OpenLv 3 it opens at level 3 or higher.
                if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT) {
                    if (WorldManager.GetPtr().m_TutorialManager) {
                        WorldManager.GetPtr().m_TutorialManager.NextPage();
                    }
                    AskRepair();
                } else {
                    RockInfo();
                }
                break;
            case BuildingState.COMPLETE:
              // Clicking a completed booth consumes the alert: the CART_SELL symbol and the popup
              // are cleared before the box opens.
              if(m_AlertObj){
                    Extern.DeleteSymbol(EVENT_FLAG.CART_SELL);
                    Destroy(m_AlertObj);
                }
                CreateBoothBox();
                break;
            case BuildingState.REPAIR:
                Repairing();
                break;
        }
    }

    private void CreateBoothBox() {
        GameObject box_obj = new GameObject("BoothBox");
        BoothBox box = (BoothBox)box_obj.AddComponent("BoothBox");

        // The box receives the booth entry from the world dictionary, not this instance.
        box.InitBoothBox(WorldManager.GetPtr().m_BuildingDic[BuildingNames.BOOTH]);
    }
}
