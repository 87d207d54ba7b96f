/*
 * Shows a popup describing a building that has not opened yet. InitRockBuildingBox instantiates
 * the prefab under the UI Root and plays the appear effect on its background. It then sets the
 * title sprite, wires the single button, fills the labels and sets the icon, and only then
 * registers the popup with Extern's popup list. The button runs Close, which hands the background
 * and the method name DeleteRockBuildingBox to Extern.DisAppearBox; that method unregisters the
 * popup and destroys both the prefab instance and this component's own GameObject.
 */
using UnityEngine;

public class RockBuildingBox : MonoBehaviour
{
    private GameObject		m_BoxObj;
    private GameObject		m_BoxBgObj;
    private Building		m_Building;

    // Use this for initialization
    void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {

    }

    /// <summary>
    /// Call this once, right after adding the component. Every other method reads m_BoxObj,
    /// m_BoxBgObj or m_Building, and they are set here.
    /// </summary>
    public void InitRockBuildingBox(Building building)
    {
        m_Building = building;

        GameObject window = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/RockBuildingBox")) as GameObject;
        m_BoxObj.transform.parent = window.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Found by name across the whole scene, so the instantiated prefab must contain an object
        // called RockBuildingBoxBg.
        m_BoxBgObj = GameObject.Find("RockBuildingBoxBg");
        Extern.AppearBox(m_BoxBgObj);

        LocalizationImg();
        InitButton();
        InitLabel();
        InitSprite();

        Extern.AddPopupList(m_BoxObj);
    }

    void LocalizationImg()
    {
        UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
        foreach (UISprite sp in images)
        {
            if(sp.name.Equals("BoxTitle"))
            {
                sp.spriteName = "title_notice_" + Extern.GetLanguage();
            }
        }
    }

    void DeleteRockBuildingBox()
    {
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    void Close()
    {
        if (m_BoxBgObj)
	    {
		    // The string names the teardown method on this GameObject, so it must stay in step
		    // with DeleteRockBuildingBox.
		    Extern.DisAppearBox(m_BoxBgObj , this.gameObject , "DeleteRockBuildingBox");
	    }
    }

    void InitButton()
    {
        // Only the first UIButton found is wired, and it only closes the popup.
        UIButton acceptBtn = m_BoxObj.GetComponentInChildren<UIButton>();
        EventDelegate onClick = new EventDelegate(Close);
        EventDelegate.Add(acceptBtn.onClick , onClick);
    }

    void InitLabel()
    {
        // The recipe is looked up by the building's ID. Name is shown in brackets, so a name X
        // becomes "[X]". OpenLv is formatted into the localized BUILDING_OPEN_LEVEL message.
        BuildingRecipe b = Extern.m_Parse.GetBuildingOpen(m_Building.m_ID);
        UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            if(label.name.Equals("Name"))
            {
                label.text = "[" + b.Name + "]";
            }
            else if(label.name.Equals("Explain"))
            {
                label.text = b.Coment;
            }
            else if(label.name.Equals("OpenLv"))
            {
                label.text = string.Format(Extern.GetMsg("BUILDING_OPEN_LEVEL"), b.OpenLv);
            }
        }
    }

    void InitSprite()
    {
        UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
        foreach (UISprite sp in images)
        {
            if(sp.name.Equals("BuildingIcon"))
            {
                // FARM_2, FARM_3 and FARM_4 share the FARM_1 icon. Every other ID uses "lock_"
                // plus its own integer enum value.
                switch(m_Building.m_ID)
                {
                    case BuildingNames.FARM_2 :
                    case BuildingNames.FARM_3 :
                    case BuildingNames.FARM_4 :
                        sp.spriteName = "lock_" + (int)BuildingNames.FARM_1;
                        break;
                    default :
                        sp.spriteName = "lock_" + (int)m_Building.m_ID;
                        break;
                }
                // Draws the icon at the atlas sprite's own pixel size instead of the size set in
                // the prefab.
                sp.width = sp.GetAtlasSprite().width;
                sp.height = sp.GetAtlasSprite().height;
            }
        }
    }
}
