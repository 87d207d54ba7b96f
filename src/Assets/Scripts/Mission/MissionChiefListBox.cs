/*
 * Builds the mission chief list popup: InitMissionChiefListBox loads the box prefab under UI Root,
 * wires its buttons and fills a scroll grid with one cell per entry of MissionManager's
 * m_ChiefList. This component's object and the prefab instance are destroyed together, either
 * after the closing animation started by Cancel or at once when the tab button swaps this box for
 * a MissionOnBox.
 */
using UnityEngine;

public class MissionChiefListBox : MonoBehaviour
{
    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void InitMissionChiefListBox()
    {
        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj =  Instantiate(Resources.Load("Devil/Prefabs/Mission/MissionChiefListBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
        // Assigning transform.parent keeps the world transform, so the local scale is reset to 1
        // to make the box take UI Root's scale.
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        
        // Found by name across the whole scene, so the just-created prefab must hold an active
        // object with this name.
        m_BoxBgObj = GameObject.Find("MissionChiefListBoxBg");
        Extern.AppearBox(m_BoxBgObj);
        InitButton();
        
        // Shows what m_ChiefList holds at this moment; the cells are not rebuilt if the list
        // changes while the box is open.
        CreateScroll();
		Extern.AddPopupList(m_BoxObj);
    }

    private void InitButton()
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
        foreach (UIButton button in buttons)
        {
            if (button.name.Equals("CancelBtn"))
            {
                EventDelegate e = new EventDelegate(MissionChiefListClose);
                EventDelegate.Add(button.onClick, e);
            }
            if (button.name.Equals("TabBtn"))
            {
                EventDelegate e = new EventDelegate(MissionChiefListTab);
                EventDelegate.Add(button.onClick, e);
            }            
        }
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so code after a call to this, as in
    /// MissionChiefListTab, still runs.
    /// </summary>
    private void DeleteMissionChiefListBox()
    {
		Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    private void MissionChiefListClose()
    {
        if (m_BoxBgObj)
        {
            // Teardown goes to DisAppearBox with this object and the delete method's name; nothing
            // is destroyed here directly.
            Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteMissionChiefListBox");
        }
    }

    private void MissionChiefListTab()
    {
        DeleteMissionChiefListBox();
        GameObject tempObj = new GameObject("MissionOnBox");
        MissionOnBox tempBox = (MissionOnBox)tempObj.AddComponent("MissionOnBox");
        
        tempBox.InitMissionOnBox();
    }

    private void CreateScroll()
    {
        UIScrollView scroll =m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();

        for (int i = 0; i < MissionManager.GetPtr().m_ChiefList.Count; ++i)
        {
            MissionChief tempChief = MissionManager.GetPtr().m_ChiefList[i];

            GameObject tempObj = Instantiate(Resources.Load("Devil/Prefabs/Mission/ChiefListCell")) as GameObject;
            tempObj.name = "cell_" + i;
            tempObj.transform.parent = grid.gameObject.transform;
            tempObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // Only the first UITexture in the cell is checked, and the photo is loaded from
            // m_szFb_ID only if it is named Photo.
            UITexture texture = tempObj.GetComponentInChildren<UITexture>();
            if (texture.name.Equals("Photo"))
            {
                Picture _temp = tempObj.AddComponent(typeof(Picture)) as Picture;
                _temp.SetInfoFromUrl(tempChief.m_szFb_ID, texture);
            }

            UILabel[] labels = tempObj.GetComponentsInChildren<UILabel>();
            foreach (UILabel label in labels)
            {
                if (label.name.Equals("ChiefName"))
                {
                    label.text = tempChief.m_szName;
                }
                if (label.name.Equals("Cnt"))
                {
                    label.text = tempChief.m_Count.ToString();
                }
                if (label.name.Equals("Lv"))
                {
                    label.text = tempChief.m_Lv.ToString();
                }
            }
            UISprite[] Sprites = tempObj.GetComponentsInChildren<UISprite>();
            foreach (UISprite Sprite in Sprites)
            {
                if (Sprite.name.Equals("Info"))
                {
                    Sprite.spriteName = "chief_14_"+Extern.GetLanguage();
                }
            }
        }
        // Layout runs once after all cells are parented; ResetPosition then scrolls back to the
        // start, and dragging is off when the cells fit the view.
        grid.Reposition();

        scroll.ResetPosition();
        scroll.disableDragIfFits = true;

    }
}
