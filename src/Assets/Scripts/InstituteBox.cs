/*
 * Shows the research popup of an institute building: a four-tab list of the recipes it can
 * research, each cell showing level, lock state, remaining time and whether the chief can pay for
 * the next level. InitInstituteBox loads the prefab and wires the close and tab buttons, and the
 * first ChangeTabSpr call rebuilds the cell list through CreateScroll; every later tab change does
 * the same. Each rebuild refills four parallel lists that Update reads every frame to restyle the
 * cell buttons. Clicking a cell hides this panel and opens either an InstituteInfoBox or a
 * CompleteInstituteBox, which receives the panel so it can restore it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class InstituteBox : MonoBehaviour {
    //********* HUD definition *********//
    Institute m_Institute;
    GameObject m_BoxObj;
    GameObject m_BoxBgObj;
    UIPanel m_BoxPanel;

    /// <summary>
    /// Holds the four tab buttons by the number after "TabBtn_" in their names; that index equals
    /// the INSTITUTE_TAB value compared in ChangeTabSpr.
    /// </summary>
    UIButton[] m_TabBtn;
    public INSTITUTE_TAB m_Tab;

    /// <summary>
    /// These four lists run in parallel: entry i of each belongs to the same cell, because each
    /// rebuild adds one button, sprite, Lv label and FinishTime label per cell, and UpdateBtnState
    /// reads all four lists with one shared index.
    /// </summary>
    List<UIButton> m_BtnList;
    List<UILabel> m_LvList;
    List<UILabel> m_TimeList;
    List<UISprite> m_SprList;

    //********* Logic definition *********//
    Dictionary<ProductionList, InstituteRecipe> m_ProductInstitute;
    /// <summary>
    /// Only the dictionary matching the building is filled, mapping item IDs to recipes for the
    /// current tab.
    /// </summary>
    Dictionary<ToolItems, InstituteRecipe> m_ToolInstitute;

    void Start() {

    }

    void Update() {
        // Restyles every cell each frame so remaining times, levels and affordability stay
        // current.
        UpdateBtnState();
    }

    public void InitInstituteBox(Institute institute) {
        Sound.Play(Sound.SND.RESEACHBD);

        // The lists and tab array are created before InitButton, because its ChangeTabSpr call
        // builds the first tab and fills them.
        m_BtnList = new List<UIButton>();
        m_LvList = new List<UILabel>();
        m_TimeList = new List<UILabel>();
        m_SprList = new List<UISprite>();
        m_TabBtn = new UIButton[4];

        m_Institute = institute;
        // The hunting tab is shown first; the ChangeTabSpr call at the end of InitButton builds
        // its list.
        m_Tab = INSTITUTE_TAB.HUNTING;        

        //BoxObj Create
        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/InstituteBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
        m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

        m_BoxBgObj = GameObject.Find("InstituteBoxBg");

        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        Extern.AppearBox(m_BoxBgObj);

        // Runs after m_Institute is set, since InitLabel and the list build both read the building
        // ID.
        LocalizationImg();
        InitLabel();
        InitButton();
        Extern.AddPopupList(m_BoxObj);
    }

    void LocalizationImg() {
        UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
        for(int i = 0; i < images.Length; i++) {
            if(images[i].name.Equals("BoxTitle")) {
                // The title sprite name gets the current language code appended.
                images[i].spriteName = "lab_8_" + Extern.GetLanguage();
            }
        }
    }

    //********* Close *********//
    void DeleteInstituteBox() {
        // Reached only through the disappear callback started in Close; the popup leaves the
        // shared popup list before the prefab instance and this holder object are destroyed.
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    void Close() {
        // DeleteInstituteBox is passed by name as a string, so it must keep that name; without the
        // background object no deletion happens.
        if(m_BoxBgObj)
            Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteInstituteBox");
    }

    void InitLabel() {
        // The first UILabel found in the prefab is used as the heading: a production institute
        // shows the resource text, any other building the tool text.
        UILabel label = m_BoxObj.GetComponentInChildren<UILabel>();

        if(m_Institute.m_ID == BuildingNames.PRODUCTION_INSTITUTE) {
            label.text = Extern.GetMsg("INSTITUTE_RESOURCE");            
        }
        else {
            label.text = Extern.GetMsg("INSTITUTE_TOOL");
        }
    }

    void InitButton() {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach(UIButton btn in buttons) {
            if(btn.name.Equals("CloseBtn")) {
                EventDelegate onClose = new EventDelegate(Close);
                EventDelegate.Add(btn.onClick, onClose);
            }
            else {
                // Every button other than CloseBtn must be named "TabBtn_" plus a number from 0 to
                // 3, e.g. "TabBtn_2" gives slot 2; any other name makes Convert.ToInt32 throw or
                // indexes outside the four-slot array.
                int num = System.Convert.ToInt32(btn.name.Replace("TabBtn_", string.Empty));
                m_TabBtn[num] = btn;

                // Bound by method name with the button object as its single argument, so
                // ClickInstituteTab must keep its name and GameObject parameter.
                EventDelegate clickInstituteTab = new EventDelegate(this, "ClickInstituteTab");
                clickInstituteTab.parameters[0] = new EventDelegate.Parameter();
                clickInstituteTab.parameters[0].obj = btn.gameObject;
                clickInstituteTab.parameters[0].expectedType = typeof(GameObject);
                EventDelegate.Add(btn.onClick, clickInstituteTab);
            }
        }

        // Called after the loop so all four tab slots are filled before their sprites are set.
        ChangeTabSpr();
    }

    void CreateScroll(INSTITUTE_TAB tab) {

        // A production institute lists resource recipes; any other building lists tool recipes.
        if(m_Institute.m_ID == BuildingNames.PRODUCTION_INSTITUTE) {
            CreateProductInstitute(tab);
        }
        else {
            CreateToolInstitute(tab);
        }
    }

    void CreateProductInstitute(INSTITUTE_TAB tab) {
        UIScrollView scr = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();

        m_BtnList.Clear();
        m_LvList.Clear();
        m_TimeList.Clear();
        m_SprList.Clear();

        List<Transform> list = grid.GetChildList();

        for(int i = 0; i < list.Count; i++) {
            // Children are detached before Destroy because Unity removes them only at the end of
            // the frame; detached, they no longer show up in the grid when it is repositioned
            // below.
            list[i].gameObject.transform.parent = null;

            Destroy(list[i].gameObject);
        }

        switch(tab) {
            case INSTITUTE_TAB.HUNTING:
                m_ProductInstitute = Extern.m_Parse.GetInstitute(ProductTypes.DINO);
                break;
            case INSTITUTE_TAB.MINE:
                m_ProductInstitute = Extern.m_Parse.GetInstitute(ProductTypes.ROCK);
                break;
            case INSTITUTE_TAB.FOREST:
                m_ProductInstitute = Extern.m_Parse.GetInstitute(ProductTypes.TREE);
                break;
            case INSTITUTE_TAB.FARM:
                m_ProductInstitute = Extern.m_Parse.GetInstitute(ProductTypes.CROP);
                break;
        }

        // Cells follow the order of the dictionary's values, and cell i is named "cell_i".
        List<InstituteRecipe> products = m_ProductInstitute.Values.ToList<InstituteRecipe>();

        for(int i = 0; i < products.Count; i++) {
            GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/InstituteCell")) as GameObject;
            cell.name = "cell_" + i;
            cell.transform.parent = grid.gameObject.transform;
            cell.transform.localScale = new Vector3(1, 1, 1);

            UIButton[] buttons = cell.GetComponentsInChildren<UIButton>();

            foreach(UIButton btn in buttons) {
                if(btn.name.Equals("InstituteCellBtn")) {
                    // The button is renamed to carry the recipe ID, which UpdateBtnState and
                    // ClickInstitute parse back; ID 12 gives "btn_12".
                    btn.name = "btn_" + products[i].ID;

                    EventDelegate clickInstitute = new EventDelegate(this, "ClickInstitute");
                    clickInstitute.parameters[0] = new EventDelegate.Parameter();
                    clickInstitute.parameters[0].obj = btn.gameObject;
                    clickInstitute.parameters[0].expectedType = typeof(GameObject);
                    EventDelegate.Add(btn.onClick, clickInstitute);

                    m_BtnList.Add(btn);
                }
            }

            UISprite[] srs = cell.GetComponentsInChildren<UISprite>();
            foreach(UISprite spr in srs) {                
                // Matches the sprite on the renamed button's own object, whose name is now "btn_"
                // plus the ID.
                if(spr.name.Equals("btn_" + products[i].ID)) {
                    m_SprList.Add(spr);
                }                
            }

            UILabel[] labels = cell.GetComponentsInChildren<UILabel>();
            foreach(UILabel lb in labels) {
                if(lb.name.Equals("Lv")) {
                    m_LvList.Add(lb);
                }
                if(lb.name.Equals("FinishTime")) {
                    m_TimeList.Add(lb);
                }
            }

            UITexture uiTexture = cell.GetComponentInChildren<UITexture>();
            Extern.ChangeUITextures(uiTexture, "Devil/Textures/ProductIcon/icon_" + products[i].ID, 1f);

            // Recipes above the chief's level get a dark grey icon; the button's lock state is set
            // separately in UpdateBtnState.
            if (WorldManager.GetPtr().m_Chief.m_Lv.INT < products[i].OpenLv) {
				uiTexture.color = new Color32(90, 90, 90, 255);
			}
        }

        // Lays out the new cells and scrolls back to the start.
        grid.Reposition ();
        scr.ResetPosition ();
    }

    void UpdateBtnState() {
        //Show Button Update : 이미지, 시간, 레벨
        for(int i = 0; i < m_BtnList.Count; i++) {
            UIButton btn = m_BtnList[i];

            // The ID parsed from the button name must be a key both in m_InstituteDic and in the
            // current tab's recipe dictionary, or the lookups throw.
            int id = System.Convert.ToInt32(btn.name.Replace("btn_", string.Empty));
            int lv = WorldManager.GetPtr().m_InstituteDic[id].m_Lv;

            int openLv;
            int maxLv;

            // An equipment institute reads the tool dictionary and any other building the product
            // dictionary, matching what CreateScroll filled.
            if(m_Institute.m_ID == BuildingNames.EQUIPMENT_INSTITUTE) {
                openLv = m_ToolInstitute[(ToolItems)id].OpenLv;
                maxLv = m_ToolInstitute[(ToolItems)id].GetMaxLevel();
            }
            else {
                openLv = m_ProductInstitute[(ProductionList)id].OpenLv;
                maxLv = m_ProductInstitute[(ProductionList)id].GetMaxLevel();
            }

            UILabel time = m_TimeList[i];
            UILabel level = m_LvList[i];

            // With level 3 of max 5 the label reads "Lv3"; at level 5 it reads "Max".
            if(maxLv > lv) {
                level.text = "Lv" + lv;
            }
            else {
                level.text = "Max";
            }

            UISprite spr = m_SprList[i];

            DateTime fin = WorldManager.GetPtr().m_InstituteDic[id].m_FinishTime;

            // A nonzero finish time means research is set: the button shows lab_14 and stays
            // clickable, and the time label shows the remainder and moves down to y -12.
            if(fin.Ticks > 0) {
                btn.normalSprite = "lab_14";
                btn.isEnabled = true;

                time.text = Extern.GetRemainderTimeFromString(fin);

                Vector3 tmpV = time.transform.localPosition;
                tmpV.y = -12;
                time.transform.localPosition = tmpV;
            }
            else if(WorldManager.GetPtr().m_Chief.m_Lv.INT < openLv) {
                // Locked by chief level: disabled, with the time label showing the required level.
                btn.normalSprite = "btn_check_2";
                btn.isEnabled = false;

                time.text = "Lv" + openLv;
            }
            else {
                if(maxLv > lv) {
                    // Checks the cost of level lv + 1: btn_check_0 when gold and every resource
                    // suffice, btn_check_1 otherwise; the button is enabled in both cases.
                    if(CheckInven(id, lv + 1)) {
                        btn.normalSprite = "btn_check_0";
                    }
                    else {
                        btn.normalSprite = "btn_check_1";
                    }

                    btn.isEnabled = true;
                }
                else {
                    // At max level the button is disabled.
                    btn.normalSprite = "btn_check_0";
                    btn.isEnabled = false;
                }

                time.text = string.Empty;
            }

            // Resizes to the atlas sprite's native size, since normalSprite may have changed this
            // frame.
            spr.width = spr.GetAtlasSprite().width;
            spr.height = spr.GetAtlasSprite().height;            
        }
    }

    /// <summary>
    /// lv is the target level. Returns false at the first shortage, checking gold before each
    /// required resource in order; with an empty resource list gold alone decides.
    /// </summary>
    bool CheckInven(int id, int lv) {
        InstituteDetail detail;

        if(m_Institute.m_ID == BuildingNames.EQUIPMENT_INSTITUTE) {
            detail = Extern.m_Parse.GetInstituteDetail((ToolItems)id, lv);
        }
        else {
            detail = Extern.m_Parse.GetInstituteDetail((ProductionList)id, lv);
        }

        //골드가 충분하지 않으면 바로 리턴
        if(WorldManager.GetPtr().m_Chief.m_Gold.INT < detail.Gold) {
            return false;
        }

        //재료템 하나하나 비교
        for(int i = 0; i < detail.ResourceItem.Count; i++) {
            // Needing 10 of an item while holding 7 returns false.
            int itemCnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount(detail.ResourceItem[i].Key);

            if(itemCnt < detail.ResourceItem[i].Value) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds the list like CreateProductInstitute but from tool recipes of the tab's equipment
    /// type.
    /// </summary>
    void CreateToolInstitute(INSTITUTE_TAB tab) {
        UIScrollView scr = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();

        m_BtnList.Clear();
        m_LvList.Clear();
        m_TimeList.Clear();
        m_SprList.Clear();

        List<Transform> list = grid.GetChildList();

        for(int i = 0; i < list.Count; i++) {
            list[i].gameObject.transform.parent = null;

            Destroy(list[i].gameObject);
        }

        switch(tab) {
            case INSTITUTE_TAB.HUNTING:
                m_ToolInstitute = Extern.m_Parse.GetInstitute(ItemTypes.HUNTING_EQUIPMENT);
                break;
            case INSTITUTE_TAB.MINE:
                m_ToolInstitute = Extern.m_Parse.GetInstitute(ItemTypes.MINING_EQUIPMENT);
                break;
            case INSTITUTE_TAB.FOREST:
                m_ToolInstitute = Extern.m_Parse.GetInstitute(ItemTypes.LOGGING_EQUIPMENT);
                break;
            case INSTITUTE_TAB.FARM:
                m_ToolInstitute = Extern.m_Parse.GetInstitute(ItemTypes.CULTIVATION_EQUIPMENT);
                break;
        }

        List<InstituteRecipe> products = m_ToolInstitute.Values.ToList<InstituteRecipe>();

        for (int i = 0; i < products.Count; i++) {
            GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/InstituteCell")) as GameObject;
            cell.name = "cell_" + i;
            cell.transform.parent = grid.gameObject.transform;
            cell.transform.localScale = new Vector3(1, 1, 1);

            UIButton[] btns = cell.GetComponentsInChildren<UIButton>();

            foreach (UIButton btn in btns) {
                if (btn.name.Equals("InstituteCellBtn")) {
                    btn.name = "btn_" + products[i].ID;

                    EventDelegate clickInstitute = new EventDelegate(this, "ClickInstitute");
                    clickInstitute.parameters[0] = new EventDelegate.Parameter();
                    clickInstitute.parameters[0].obj = btn.gameObject;
                    clickInstitute.parameters[0].expectedType = typeof(GameObject);

                    EventDelegate.Add(btn.onClick, clickInstitute);

                    m_BtnList.Add(btn);
                    // Takes the first UISprite under the matched button, one per button, keeping
                    // m_SprList aligned with m_BtnList.
                    m_SprList.Add(btn.GetComponentInChildren<UISprite>());
                }
            }

            UILabel[] labels = cell.GetComponentsInChildren<UILabel>();
            foreach (UILabel lb in labels) {
                if (lb.name.Equals("Lv")) {
                    m_LvList.Add(lb);
                }
                if (lb.name.Equals("FinishTime")) {
                    m_TimeList.Add(lb);
                }
            }

            UITexture uiTexture = cell.GetComponentInChildren<UITexture>();
            Extern.ChangeUITextures(uiTexture, "Devil/Textures/ProductIcon/icon_" + products[i].ID, 1f);

            if(WorldManager.GetPtr().m_Chief.m_Lv.INT < products[i].OpenLv) {
                uiTexture.color = new Color32(90, 90, 90, 255);
            }
        }

        grid.Reposition();
        scr.ResetPosition();
    }

    void ClickInstitute(GameObject obj) {
        Sound.Play(Sound.SND.DONE);
        // The list is hidden, not closed, while a child box is open; the child gets m_BoxPanel and
        // sets its alpha back.
        m_BoxPanel.alpha = 0;
        int num = System.Convert.ToInt32(obj.name.Replace("btn_", string.Empty));
        DateTime d = WorldManager.GetPtr().m_InstituteDic[num].m_FinishTime;

        // A negative remainder opens the info box for the next level; any other value opens the
        // completion box.
        if(Extern.GetRemainderTimeFromSecond(d) < 0) {            
            CreateInstituteInfoBox(num);
        }
        else {
            CreateInstituteCompleteBox(num);            
        }
    }

    void CreateInstituteInfoBox(int id) {
        GameObject instituteInfoBox = new GameObject("InstituteInfoBox");        
        InstituteInfoBox insInfoBox = (InstituteInfoBox)instituteInfoBox.AddComponent("InstituteInfoBox");

        if(m_Institute.m_ID == BuildingNames.EQUIPMENT_INSTITUTE) {
            insInfoBox.InitInstituteInfoBox(m_BoxPanel, id, ITEM_TYPE.TOOL);
        }
        else {
            insInfoBox.InitInstituteInfoBox(m_BoxPanel, id, ITEM_TYPE.RESOURCE);
        }
    }

    void CreateInstituteCompleteBox(int id) {
        GameObject obj = new GameObject("CompleteInstituteBox");
        CompleteInstituteBox completeBox = obj.AddComponent(typeof(CompleteInstituteBox)) as CompleteInstituteBox;

        if(m_Institute.m_ID == BuildingNames.EQUIPMENT_INSTITUTE) {
            completeBox.InitCompleteInstituteBox(m_BoxPanel, id, ITEM_TYPE.TOOL);
        }
        else {
            completeBox.InitCompleteInstituteBox(m_BoxPanel, id, ITEM_TYPE.RESOURCE);
        }
    }

    void ClickInstituteTab(GameObject obj) {
        INSTITUTE_TAB tab = (INSTITUTE_TAB)System.Convert.ToInt32(obj.name.Replace("TabBtn_", string.Empty));

        // Clicking the current tab does nothing, so the list is not rebuilt.
        if(m_Tab == tab) {
            return;
        }

        Sound.Play(Sound.SND.DONE);
        m_Tab = tab;

        ChangeTabSpr();
    }

    void ChangeTabSpr() {
        for(int i = 0; i < 4; i++) {
            if((int)m_Tab == i) {
                // The selected tab uses sprite index + 4 and the others their own index: with tab
                // 2 selected it shows lab_6 and the rest lab_0, lab_1 and lab_3.
                m_TabBtn[i].normalSprite = "lab_" + (i + 4);
            }
            else {
                m_TabBtn[i].normalSprite = "lab_" + i;
            }
        }
        // Every tab change rebuilds the list and resets the parallel lists.
        CreateScroll(m_Tab);
    }
}
