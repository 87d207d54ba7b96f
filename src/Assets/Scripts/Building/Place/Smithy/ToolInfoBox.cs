/*
 * Shows a popup for one tool recipe: its name, adjusted making time, buffed output count, the
 * number owned, and a scroll list of required resources with owned/required counts.
 * InitToolInfoBox builds everything in order. SetInfo must run before CreateScroll, because it
 * sets m_ResourceList. Closing makes the caller's panel visible again and destroys the "AlphaBg"
 * object. The popup itself is removed once Extern.DisAppearBox calls DeleteToolInfoBox by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToolInfoBox : MonoBehaviour {

    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
    private GameObject m_Alpha;

    private BuildingNames m_BuildingID;

    /// <summary>
    /// Panel of the popup that opened this box; its alpha is restored to 1 on close.
    /// </summary>
    private UIPanel m_ParentPanel;

    private List<KeyValuePair<ResourceItems, int>> m_ResourceList;
    
    // Use this for initialization
    void Start ()
    {
    
    }
    
    // Update is called once per frame
    void Update () 
    {
    
    }
    
    public void InitToolInfoBox(UIPanel panel, int item, BuildingNames id)
    {
        m_ParentPanel = panel;
        m_BuildingID = id;
        
        GameObject canvas = GameObject.Find("UI Root");
        m_BoxObj = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/ToolInfoBox"));
        m_BoxObj.transform.parent = canvas.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        
        
        

        
        
        m_BoxBgObj = GameObject.Find( "ToolInfoBoxBg" );
        m_Alpha = GameObject.Find( "AlphaBg" );
        
        Extern.AppearBox(m_BoxBgObj);
        
        LocalizationImg();
        
        // Only the first UIButton found in the prefab gets the close handler.
        UIButton btn = m_BoxObj.GetComponentInChildren<UIButton>();
        EventDelegate ed = new EventDelegate(new EventDelegate.Callback(CloseToolInfoBox));
        EventDelegate.Add(btn.onClick, ed);
        
        SetInfo(item);
        
        CreateScroll();
        
        Extern.AddPopupList(m_BoxObj);
    }

    void LocalizationImg()
    {
        GameObject infoBg = GameObject.Find("InfoBg");
        
        UISprite[] infoSprite = infoBg.GetComponentsInChildren<UISprite>();
        foreach( UISprite sp in infoSprite )
        {
            if(sp.name.Equals("Info_Text_0"))
            {
                sp.spriteName = "material_" + Extern.GetLanguage();
            }
       
            if(sp.name.Equals("Info_Text_1"))
            {
                sp.spriteName = "workinghours_" + Extern.GetLanguage();
            }    
            if(sp.name.Equals("Info_Text_2"))
            {
                sp.spriteName = "reward_" + Extern.GetLanguage();
            }       
        }
    }

    
    void CloseToolInfoBox()
    {
        
        // During a tutorial, closing is allowed only on page 7, and closing then advances the
        // tutorial one page.
        if( WorldManager.GetPtr().m_TutorialManager )
        {
            if( WorldManager.GetPtr().m_TutorialManager.m_CurPage != 7 )
                return;
            WorldManager.GetPtr().m_TutorialManager.NextPage();
        }
        
        m_ParentPanel.alpha = 1.0f;
        Destroy(m_Alpha);
        
        if (m_BoxBgObj)
        {
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteToolInfoBox");
        }
    }
    
    void DeleteToolInfoBox()
    {
        Extern.RemovePopupList(m_BoxObj);
        Extern.DestroyExplainBox();
        
        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }
    
    void SetInfo(int item)
    {
        ToolRecipe recipe = Extern.m_Parse.GetToolRecipe((ToolItems)item);
        
        m_ResourceList = recipe.ResourceItem;
        
        // The recipe's base time is passed through WorldManager.GetMakeTime and then
        // Extern.GetAdjustToolTime before display.
        int time = WorldManager.GetPtr().GetMakeTime(item, ITEM_TYPE.TOOL, recipe.MakeTime);
        
        time = Extern.GetAdjustToolTime(time);
        
        UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            if (label.name.Equals("WorkingTime"))
            {
                label.text = Extern.GetStringTime(time);
            }
            
            if (label.name.Equals("ProductCnt"))
            {
                label.text = BuffManager.GetPtr().BuffBonusCount(m_BuildingID, recipe.OutPut);
            }
            
            if (label.name.Equals("ProductName"))
            {
                label.text = recipe.Name;
            }
            
            if (label.name.Equals("HaveCnt"))
            {
                label.text = "x" + WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)item);
            }
        }
        
        UITexture icon = m_BoxObj.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(icon, "Devil/Textures/ProductIcon/icon_" + item, 1.0f);
    }
    
    void CreateScroll()
    {
        UIScrollView scrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
        
        for (int i = 0; i < m_ResourceList.Count; ++i)
        {
            GameObject cellObj = null;
            int type = (int)m_ResourceList[i].Key;
            
            int have_cnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount(m_ResourceList[i].Key);
            // Resources the player is short of get red colour tags and false for SetScrollCell's
            // flag; met ones get plain "have/need" and true.
            if (have_cnt < m_ResourceList[i].Value)
            {
                string cnt = "[FF0000]" + have_cnt + "/[-]" + m_ResourceList[i].Value;
                cellObj = Extern.SetScrollCell(i, cnt, grid, "icon_" + type, false, 0.8f, 0.9f);
            }
            else
            {
                string cnt = have_cnt + "/" + m_ResourceList[i].Value;
                cellObj = Extern.SetScrollCell(i, cnt, grid, "icon_" + type, true, 0.8f, 0.9f);
            }
            
            // Each resource cell's button is registered with ResourceDropPlace under its resource
            // type.
            WorldManager.GetPtr().ResourceDropPlace(cellObj.GetComponentInChildren<UIButton>(), type);
        }
        
        // The grid is repositioned and the panel refreshed after all cells are added, and dragging
        // is switched off when the list fits.
        grid.Reposition();
        panel.Refresh();        
        scrollView.disableDragIfFits = true;
    }
}
