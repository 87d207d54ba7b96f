/*
 * Runs a tool warehouse building: when no UI object is hovered, a click opens its inventory, and
 * CheckInvenPercent lets other code refresh its full mark.
 */
using UnityEngine;
using SimpleJSON;

public class ToolWarehouse : Building 
{
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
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
		CreateInven ();
    }

	public void CheckInvenPercent()
	{
		CheckFullMark ();
	}
}
