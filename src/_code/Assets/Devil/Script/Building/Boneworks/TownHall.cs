/*
 * Runs the town hall building. When no UI object is hovered, a click opens an AchieveBox.
 * ShowAchievementAlert and DeleteAchievementAlert manage a single alert popup placed beside the
 * building.
 */
using UnityEngine;
using SimpleJSON;

public class TownHall : Building 
{
    private GameObject m_AlertObj;

	// Use this for initialization
	void Start () 
    {

	}

    // Update is called once per frame
    void Update()
    {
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
        GameObject box = new GameObject("AchieveBox");
        AchieveBox achieve = box.AddComponent("AchieveBox") as AchieveBox;
        achieve.InitAchieveBox();
    }

    public void ShowAchievementAlert()
    {
        // Only one alert exists at a time, so repeated calls do nothing while it is alive.
        if (m_AlertObj == null)
        {
            m_AlertObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/HallAlert")) as GameObject;
            Vector3 pos = m_Obj.transform.position;
            // The offset is from the building: a hall at (0, 0, 0) puts the alert at (70, 100,
            // -10).
            pos.y += 100.0f;
            pos.x += 70.0f;
            pos.z -= 10.0f;
            m_AlertObj.transform.position = pos;
        }
    }

    public void DeleteAchievementAlert()
    {
        if (m_AlertObj)
        {
            // Once the destroy takes effect, Unity's null check treats the field as null, so a
            // later ShowAchievementAlert creates a fresh alert.
            Destroy(m_AlertObj);
        }
    }
}
