/*
 * Runs a booth sell popup: it instantiates a box prefab under the UI Root, wires its buttons by
 * child name, and fills a scroll grid from the chief's resource, tool or treasure inventory for
 * the active tab. Clicking a grid icon selects an item and seeds count and price limits. Plus and
 * minus buttons step those values once per click, or every frame while held, and labels show
 * count, unit price and total. Selling sends a cart-sell request, and success refreshes the owning
 * BoothBox cart and money and closes the popup. The stepper, tab, close, item and sell handlers
 * return early while a tutorial manager exists, except on set tutorial pages.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using SimpleJSON;

public class BoothSellBox : MonoBehaviour
{
    /// <summary>
    /// The instantiated popup lives under the UI Root, not under this component's GameObject, so
    /// DeleteBoothSellBox has to destroy both separately.
    /// </summary>
    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
    private UIPanel m_BoxPanel;

    private UIButton[] m_TabBtn;
    private UITexture m_SellItemIcon;
    /// <summary>
    /// -1 means nothing is selected. Every stepper and SellItem return early on -1, and a tab
    /// change sets it back to -1.
    /// </summary>
    private int m_SellItemID;
    /// <summary>
    /// ClickItem sets the count and its ceiling; the ceiling is the owned count capped at 10, and
    /// ItemMinus keeps the count at 1 or more.
    /// </summary>
    private int m_CurCnt;
    private int m_MaxCnt;
    /// <summary>
    /// ClickItem sets the ceiling to half the item's Gold, rounded up, and PriceMinus keeps the
    /// unit price at 1 or more.
    /// </summary>
    private int m_CurPrice;
    private int m_MaxPrice;
    private UILabel m_labelItemCnt;
    private UILabel m_labelPriceCnt;
    private UILabel m_labelTotalPrice;
    private UIButton m_MinusItem;
    private UIButton m_PlusItem;
    private UIButton m_MinusPrice;
    private UIButton m_PlusPrice;

    /// <summary>
    /// Its int value is the index into m_TabBtn, is compared with the loop index in ChangeTabSpr
    /// and is sent as item_type, so it must match the number in the TabBtn_ names.
    /// </summary>
    private BOOTHSELL_TAB m_Tab;

    private UIPanel m_ParentPanel;
    /// <summary>
    /// On a successful sale, the booth's cart list and cell are refreshed; m_Slot is the slot id
    /// sent with the request.
    /// </summary>
    private BoothBox m_BoothBox;
    private int m_Slot;

    private bool m_ButtonClick;
    private bool m_PriceMinusBtn;
    private bool m_PricePlusBtn;

    /// <summary>
    /// Hold state per stepper: click is set on press and cleared on release, and press turns on one
    /// second into a held press and drives the repeating step in Update.
    /// </summary>
    private PRESS m_PressPriceMinus;
    private PRESS m_PressPricePlus;
    private PRESS m_PressItemMinus;
    private PRESS m_PressItemPlus;
    


	// Use this for initialization
	void Start ()
    {        
        
	}

    /// <summary>
    /// While a stepper is held past the one-second delay, its step runs once per frame until
    /// release clears the flag. A normal tap gets its single step from the button's onClick
    /// instead.
    /// </summary>
    void Update()
    {
        if (m_PressPriceMinus.press)
        {
            PriceMinus();
        }

        if (m_PressPricePlus.press)
        {
            PricePlus();
        }

        if (m_PressItemMinus.press)
        {
            ItemMinus();
        }

        if (m_PressItemPlus.press)
        {
            ItemPlus();
        }
    }
   
    /// <summary>
    /// Update reads the PRESS objects created here, so this must run before the first Update.
    /// </summary>
    public void InitBoothSellBox(UIPanel panel, int slot, BoothBox box)
    {
        m_PressPriceMinus = new PRESS();
        m_PressPricePlus = new PRESS();
        m_PressItemMinus = new PRESS();
        m_PressItemPlus = new PRESS();

        m_SellItemID = -1;
        m_Slot = slot;
        m_BoothBox = box;
        m_ParentPanel = panel;

        m_TabBtn = new UIButton[3];

        m_Tab = BOOTHSELL_TAB.RESOURCE;

        GameObject root = GameObject.Find("UI Root");

        // The prefab is reparented to the UI Root, and localScale is reset to one because
        // reparenting keeps the world scale.
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/BoothSellBox")) as GameObject;

        m_BoxObj.transform.parent = root.transform;
        m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);

        // Found by name across the scene; AppearBox shows it here and Close hands it to
        // DisAppearBox.
        m_BoxBgObj = GameObject.Find("BoothSellBoxBg");
        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        Extern.AppearBox(m_BoxBgObj);

        // InitButton fills m_TabBtn, which is why the array is allocated above.
        InitButton();
        InitLabel();

        // Looked up before any grid cell exists, since the grid is only filled when ChangeTabSpr
        // runs; it stays hidden until ClickItem picks an item.
        m_SellItemIcon = m_BoxObj.GetComponentInChildren<UITexture>();
        m_SellItemIcon.enabled = false;

        m_CurCnt = 0;
        m_CurPrice = 0;
       
        // After 0.1 s, marks the resource tab and builds its grid.
        Invoke("ChangeTabSpr", 0.1f);

        

        // Registered in the popup list here and removed again in DeleteBoothSellBox.
        Extern.AddPopupList(m_BoxObj);
    }

    /// <summary>
    /// The close button does nothing while a tutorial manager exists; Close is still reached after
    /// a successful sale.
    /// </summary>
    void ClickClose()
    {
        if(WorldManager.GetPtr().m_TutorialManager)
            return;
        
        Close();
    }

    /// <summary>
    /// Restores the parent panel to full opacity, then passes the background, this GameObject and
    /// the DeleteBoothSellBox name to DisAppearBox. If the background is gone, only the alpha is
    /// reset.
    /// </summary>
    void Close()
    {
        m_ParentPanel.alpha = 1f;
        if (m_BoxBgObj)
        {
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteBoothSellBox");            
        }
    }

    /// <summary>
    /// Undoes InitBoothSellBox: drops the box from the popup list, then destroys the instantiated
    /// box and this component's GameObject.
    /// </summary>
    void DeleteBoothSellBox()
    {
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Labels are matched by exact child name, so the prefab needs AddItem, AddPrice and
    /// TotalPrice, which UpdateLabel writes.
    /// </summary>
    void InitLabel()
    {
        UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();

        foreach(UILabel label in labels)
        {
            if (label.name.Equals("AddItem"))
            {
                m_labelItemCnt = label;
            }

            if (label.name.Equals("AddPrice"))
            {
                m_labelPriceCnt = label;
            }

            if (label.name.Equals("TotalPrice"))
            {
                m_labelTotalPrice = label;
            }
        }

        UpdateLabel();
    }

    /// <summary>
    /// Called after every change of count, price or selection, so all three labels stay in step;
    /// for example, a count of 4 and a price of 6 show a total of 24.
    /// </summary>
    void UpdateLabel()
    {
        m_labelItemCnt.text = m_CurCnt.ToString();
        m_labelPriceCnt.text = m_CurPrice.ToString();
        m_labelTotalPrice.text = GetPrice().ToString();
    }

    /// <summary>
    /// The total is count times unit price, and SellItem sends this product as gold.
    /// </summary>
    int GetPrice()
    {
        return (m_CurCnt * m_CurPrice);
    }

    /// <summary>
    /// Buttons are wired by GameObject name. Each stepper gets onClick for a single step, plus
    /// onPress and onRelease on its UIEventTrigger for hold-to-repeat, so every stepper button
    /// needs a UIEventTrigger.
    /// </summary>
    void InitButton()
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach (UIButton btn in buttons)
        {
            if (btn.name.Equals("CloseBtn"))
            {
                EventDelegate ed = new EventDelegate(ClickClose);
                EventDelegate.Add(btn.onClick, ed);
            }

            if (btn.name.Equals("SellBtn"))
            {
                EventDelegate ed = new EventDelegate(SellItem);
                EventDelegate.Add(btn.onClick, ed);
            }

            if (btn.name.Contains("TabBtn_"))
            {
                // The number after TabBtn_ is the array slot (0 to 2), and ClickBoothSellTab later
                // parses the same name to get the tab value.
                int tabIndex = Convert.ToInt32(btn.name.Replace("TabBtn_", string.Empty));

                m_TabBtn[tabIndex] = btn;

                // Bound by method name with one GameObject parameter preset to this button, so
                // ClickBoothSellTab receives the clicked tab's object.
                EventDelegate ed = new EventDelegate(this, "ClickBoothSellTab");
                ed.parameters[0] = new EventDelegate.Parameter();
                ed.parameters[0].obj = btn.gameObject; // param[0] = GameObject obj
                ed.parameters[0].expectedType = typeof(GameObject);
                
                EventDelegate.Add(btn.onClick, ed);                
            }

            if (btn.name.Equals("ItemMinus"))
            {
                m_MinusItem = btn;

                EventDelegate ed = new EventDelegate(ItemMinus);
                EventDelegate.Add(btn.onClick, ed);

                UIEventTrigger trigger = btn.GetComponent<UIEventTrigger>();
                
                // button press
                EventDelegate press = new EventDelegate(PressItemMinus);
                EventDelegate.Add(trigger.onPress, press);

                // button release
                EventDelegate release = new EventDelegate(ReleaseItemMinus);
                EventDelegate.Add(trigger.onRelease, release);
            }

            if (btn.name.Equals("ItemPlus"))
            {
                m_PlusItem = btn;

                EventDelegate ed = new EventDelegate(ItemPlus);
                EventDelegate.Add(btn.onClick, ed);

                UIEventTrigger trigger = btn.GetComponent<UIEventTrigger>();

                // button press
                EventDelegate press = new EventDelegate(PressItemPlus);
                EventDelegate.Add(trigger.onPress, press);

                // button release
                EventDelegate release = new EventDelegate(ReleaseItemPlus);
                EventDelegate.Add(trigger.onRelease, release);
            }

            if (btn.name.Equals("PricePlus"))
            {
                m_PlusPrice = btn;

                EventDelegate ed = new EventDelegate(PricePlus);
                EventDelegate.Add(btn.onClick, ed);

                UIEventTrigger trigger = btn.GetComponent<UIEventTrigger>();

                // button press
                EventDelegate press = new EventDelegate(PressPricePlus);
                EventDelegate.Add(trigger.onPress, press);

                // button release
                EventDelegate release = new EventDelegate(ReleasePricePlus);
                EventDelegate.Add(trigger.onRelease, release);
            }

            if (btn.name.Equals("PriceMinus"))
            {
                m_MinusPrice = btn;

                EventDelegate ed = new EventDelegate(PriceMinus);
                EventDelegate.Add(btn.onClick, ed);

                UIEventTrigger trigger = btn.GetComponent<UIEventTrigger>();

                // button press
                EventDelegate press = new EventDelegate(PressPriceMinus);
                EventDelegate.Add(trigger.onPress, press);

                // button release
                EventDelegate release = new EventDelegate(ReleasePriceMinus);
                EventDelegate.Add(trigger.onRelease, release);
            }
        }
    }

    /// <summary>
    /// Marks the button as held and checks again after one second. If a release cleared click
    /// before then, the delayed check does nothing and the tap stays a single step.
    /// </summary>
    void PressItemPlus()
    {
        m_PressItemPlus.click = true;
        Invoke("DelayPressItemPlus", 1f);
    }

    /// <summary>
    /// Turns on repeating only if the button is still held; Update then calls ItemPlus every frame.
    /// </summary>
    void DelayPressItemPlus()
    {
        if (m_PressItemPlus.click)
        {
            m_PressItemPlus.press = true;
        }
    }

    /// <summary>
    /// Clearing both flags stops the repeat and turns any pending delayed check into a no-op.
    /// </summary>
    void ReleaseItemPlus()
    {
        m_PressItemPlus.click = false;
        m_PressItemPlus.press = false;
    }

    /// <summary>
    /// Same hold-to-repeat scheme as the item plus button, driving ItemMinus.
    /// </summary>
    void PressItemMinus()
    {
        m_PressItemMinus.click = true;
        Invoke("DelayPressItemMinus", 1f);
    }

    void DelayPressItemMinus()
    {
        if (m_PressItemMinus.click)
        {
            m_PressItemMinus.press = true;
        }
    }

    void ReleaseItemMinus()
    {
        m_PressItemMinus.click = false;
        m_PressItemMinus.press = false;
    }

    /// <summary>
    /// Same hold-to-repeat scheme, driving PricePlus.
    /// </summary>
    void PressPricePlus()
    {
        m_PressPricePlus.click = true;
        Invoke("DelayPressPricePlus", 1f);
    }

    void DelayPressPricePlus()
    {
        if (m_PressPricePlus.click)
        {
            m_PressPricePlus.press = true;
        }
    }

    void ReleasePricePlus()
    {
        m_PressPricePlus.click = false;
        m_PressPricePlus.press = false;
    }

    /// <summary>
    /// Same hold-to-repeat scheme, driving PriceMinus.
    /// </summary>
    void PressPriceMinus()
    {
        m_PressPriceMinus.click = true;
        Invoke("DelayPressPriceMinus", 1f);
    }

    void DelayPressPriceMinus()
    {
        if (m_PressPriceMinus.click)
        {
            m_PressPriceMinus.press = true;
        }
    }

    void ReleasePriceMinus()
    {
        m_PressPriceMinus.click = false;
        m_PressPriceMinus.press = false;
    }

    /// <summary>
    /// Increments, then clamps. With m_MaxCnt 7 and a count of 6, the count becomes 7, hits the
    /// ceiling and disables plus. Any step up re-enables minus.
    /// </summary>
    void ItemPlus()
    {
        if (m_SellItemID == -1)
            return;

        if (WorldManager.GetPtr().m_TutorialManager)
            return;

        if (++m_CurCnt >= m_MaxCnt)
        {
            m_CurCnt = m_MaxCnt;
            m_PlusItem.isEnabled = false;
        }

        m_MinusItem.isEnabled = true;

        UpdateLabel();
    }

    /// <summary>
    /// The floor is 1: from 2 the count drops to 1 and minus is disabled. Any step down re-enables
    /// plus.
    /// </summary>
    void ItemMinus()
    {
        if (m_SellItemID == -1)
            return;

        if (WorldManager.GetPtr().m_TutorialManager)
            return;

        if (--m_CurCnt <= 1)
        {
            m_CurCnt = 1;
            m_MinusItem.isEnabled = false;
        }

        m_PlusItem.isEnabled = true;
        UpdateLabel();
    }

    /// <summary>
    /// Same clamp as ItemPlus against m_MaxPrice; with a ceiling of 13, a price of 12 becomes 13
    /// and plus is disabled.
    /// </summary>
    void PricePlus()
    {
        if (m_SellItemID == -1)
            return;

        if (WorldManager.GetPtr().m_TutorialManager)
            return;

        if (++m_CurPrice >= m_MaxPrice)
        {
            m_CurPrice = m_MaxPrice;
            m_PlusPrice.isEnabled = false;
        }

        m_MinusPrice.isEnabled = true;
        UpdateLabel();
    }

    /// <summary>
    /// Reaching 1 fixes the price at 1 and disables minus; any step down re-enables plus.
    /// </summary>
    void PriceMinus()
    {
        if (m_SellItemID == -1)
            return;

        if (WorldManager.GetPtr().m_TutorialManager)
            return;

        if (--m_CurPrice <= 1)
        {
            m_CurPrice = 1;
            m_MinusPrice.isEnabled = false;
        }

        m_PlusPrice.isEnabled = true;
        UpdateLabel();
    }
    
    /// <summary>
    /// The tab value is parsed from the button's TabBtn_ name. Clicking the active tab only plays
    /// the sound; a new tab clears the selection, hides the selected icon and rebuilds the grid
    /// through ChangeTabSpr.
    /// </summary>
    void ClickBoothSellTab(GameObject obj)
    {
        if (WorldManager.GetPtr().m_TutorialManager)
            return;

        Sound.Play(Sound.SND.DONE);

        BOOTHSELL_TAB tab = (BOOTHSELL_TAB)Convert.ToInt32(obj.name.Replace("TabBtn_", string.Empty));

        if (m_Tab == tab)
            return;

        m_Tab = tab;
        m_SellItemID = -1;
        m_SellItemIcon.enabled = false;
        ChangeTabSpr();
    }

    /// <summary>
    /// The active tab gets sprite number index plus 17 and the others index plus 14; with tab 1
    /// active, the buttons get stall_14, stall_18 and stall_16. The grid for the current tab is
    /// then rebuilt.
    /// </summary>
    void ChangeTabSpr()
    {
        for (int i = 0; i < 3; ++i)
        {
            if ((int)m_Tab == i)
            {
                m_TabBtn[i].normalSprite = "stall_" + (i + 14 + 3);                
            }
            else
            {
                m_TabBtn[i].normalSprite = "stall_" + (i + 14);    
            }
        }

        CreateScroll();
    }

    void CreateScroll()
    {
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();

        List<Transform> list = grid.GetChildList();

        for (int i = 0; i < list.Count; ++i)
        {
            // Detached before Destroy because destruction is deferred to the end of the frame;
            // otherwise the old cells would still be grid children when the new cells are
            // repositioned.
            list[i].gameObject.transform.parent = null;
            Destroy(list[i].gameObject);
        }

        // 이전에 있던 인벤 스크롤 정보를 없앤다.

        switch (m_Tab)
        {
            case BOOTHSELL_TAB.RESOURCE:
                ResourceScroll();
                break;
            case BOOTHSELL_TAB.TOOL:
                ToolScroll();
                break;
            case BOOTHSELL_TAB.TREASURE:
                TreasureScroll();
                break;
        }
    }

    /// <summary>
    /// Lays the resource inventory out four per cell: cellCount is the entry count over four,
    /// rounded up, and entry k*4+i goes to icon i of cell k. With 9 entries this makes 3 cells, and
    /// the last shows entry 8 in icon 0 and hides icons 1 to 3.
    /// </summary>
    void ResourceScroll()
    {
        UIScrollView scrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        // GetComponentInChildren also checks the box object itself, which carries a UIPanel, so
        // this is the box panel.
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        // 자원 딕셔너리를 리스트로 변환
        List<KeyValuePair<ResourceItems, MYDATA>> list = WorldManager.GetPtr().m_Chief.m_InvenRes.ToList();

        // 그리드 생성할 갯수를 구한다.
        int cellCount = (int)Math.Ceiling((float)list.Count / 4d);
        int listcount = 0;

        for (int k = 0; k < cellCount; ++k)
        {
            GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BoothSellCell")) as GameObject;
            cell.name = "cell_" + k.ToString();

            cell.transform.parent = grid.gameObject.transform;

            cell.transform.localScale = new Vector3(1f, 1f, 1f);

            UITexture[] cellItems = new UITexture[4];

            // 셀의 아이콘들을 찾는다.
            UITexture[] icons = cell.GetComponentsInChildren<UITexture>();

            foreach (UITexture tex in icons)
            {
                // Icons are named Icon_0 to Icon_3, and that number, not the hierarchy order,
                // decides their slot.
                int index = Convert.ToInt32(tex.name.Replace("Icon_", string.Empty));

                cellItems[index] = tex;
                
            }

            for (int i = 0; i < 4; ++i)
            {
                listcount = (k * 4) + i;

                if (listcount < list.Count)
                {
                    int id = (int)list[listcount].Key;
                    
                    Extern.ChangeUITextures(cellItems[i], "Devil/Textures/ProductIcon/icon_" + id, 1f);

                    UILabel label = cellItems[i].GetComponentInChildren<UILabel>();

                    // Shows the entry's INT value on the icon's label.
                    label.text = list[listcount].Value.INT.ToString();

                    // Renames the icon button to item_ plus the id and wires it to ClickItem.
                    ButtonCallBack(cellItems[i].GetComponent<UIButton>(), id);
                }
                else
                {
                    cellItems[i].enabled = false;
                }
            }
        }

        // Lays out the new cells, scrolls back to the start and refreshes the panel; dragging is
        // turned off when the content fits.
        grid.Reposition();
        scrollView.ResetPosition();
        panel.Refresh();

        scrollView.disableDragIfFits = true;
    }

    /// <summary>
    /// Same four-per-cell layout as ResourceScroll, fed from the tool inventory.
    /// </summary>
    void ToolScroll()
    {
        UIScrollView scrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        // 도구 딕셔너리를 리스트로 변환
        List<KeyValuePair<ToolItems, MYDATA>> list = WorldManager.GetPtr().m_Chief.m_InvenTool.ToList();

        // 그리드 생성할 갯수를 구한다.
        int cellCount = (int)Math.Ceiling((float)list.Count / 4d);
        int listcount = 0;

        for (int k = 0; k < cellCount; ++k)
        {
            GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BoothSellCell")) as GameObject;
            cell.name = "cell_" + k.ToString();

            cell.transform.parent = grid.gameObject.transform;

            cell.transform.localScale = new Vector3(1f, 1f, 1f);

            UITexture[] cellItems = new UITexture[4];

            // 셀의 아이콘들을 찾는다.
            UITexture[] icons = cell.GetComponentsInChildren<UITexture>();

            foreach (UITexture tex in icons)
            {
                int index = Convert.ToInt32(tex.name.Replace("Icon_", string.Empty));

                cellItems[index] = tex;
                
            }

            for (int i = 0; i < 4; ++i)
            {                
                listcount = (k * 4) + i;

                if (listcount < list.Count)
                {
                    int id = (int)list[listcount].Key;
                    
                    Extern.ChangeUITextures(cellItems[i], "Devil/Textures/ProductIcon/icon_" + id, 1f);

                    UILabel label = cellItems[i].GetComponentInChildren<UILabel>();

                    label.text = list[listcount].Value.INT.ToString();

                    ButtonCallBack(cellItems[i].GetComponent<UIButton>(), id);
                }
                else
                {
                    cellItems[i].enabled = false;
                }
            }
        }

        grid.Reposition();
        scrollView.ResetPosition();
        panel.Refresh();

        scrollView.disableDragIfFits = true;
    }

    /// <summary>
    /// Same four-per-cell layout as ResourceScroll, fed from the treasure inventory.
    /// </summary>
    void TreasureScroll()
    {
        UIScrollView scrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        // 보물 딕셔너리를 리스트로 변환
        List<KeyValuePair<TreasureItems, MYDATA>> list = WorldManager.GetPtr().m_Chief.m_InvenTreasure.ToList();

        // 그리드 생성할 갯수를 구한다.
        int cellCount = (int)Math.Ceiling((float)list.Count / 4d);
        int listcount = 0;

        for (int k = 0; k < cellCount; ++k)
        {
            GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BoothSellCell")) as GameObject;
            cell.name = "cell_" + k.ToString();

            cell.transform.parent = grid.gameObject.transform;

            cell.transform.localScale = new Vector3(1f, 1f, 1f);

            UITexture[] cellItems = new UITexture[4];

            // 셀의 아이콘들을 찾는다.
            UITexture[] icons = cell.GetComponentsInChildren<UITexture>();

            foreach (UITexture tex in icons)
            {
                int index = Convert.ToInt32(tex.name.Replace("Icon_", string.Empty));

                cellItems[index] = tex;
                
            }

            for (int i = 0; i < 4; ++i)
            {                
                listcount = (k * 4) + i;

                if (listcount < list.Count)
                {
                    int id = (int)list[listcount].Key;

                    Extern.ChangeUITextures(cellItems[i], "Devil/Textures/ProductIcon/icon_" + id, 1f);

                    UILabel label = cellItems[i].GetComponentInChildren<UILabel>();

                    label.text = list[listcount].Value.INT.ToString();

                    ButtonCallBack(cellItems[i].GetComponent<UIButton>(), id);
                }
                else
                {
                    cellItems[i].enabled = false;
                }
            }
        }

        grid.Reposition();
        scrollView.ResetPosition();
        panel.Refresh();

        scrollView.disableDragIfFits = true;
    }

    /// <summary>
    /// The id is stored in the button's name and the button's GameObject is passed as the
    /// parameter, so ClickItem recovers the id by parsing that name.
    /// </summary>
    public void ButtonCallBack(UIButton btn, int item_id)
    {
        btn.name = "item_" + item_id;

        // button click
        EventDelegate ed = new EventDelegate(this, "ClickItem");
        ed.parameters[0] = new EventDelegate.Parameter();
        ed.parameters[0].obj = btn.gameObject; // param[0] = GameObject obj
        ed.parameters[0].expectedType = typeof(GameObject);
        
        EventDelegate.Add(btn.onClick, ed);        
    }

    public void ClickItem(GameObject obj)
    {
        // During the tutorial, only page 4 lets a selection through, and that selection advances
        // the page.
        if (WorldManager.GetPtr().m_TutorialManager)
        {
            if (WorldManager.GetPtr().m_TutorialManager.m_CurPage == 4)
            {
                WorldManager.GetPtr().m_TutorialManager.NextPage();
            }
            else
            {
                return;
            }
        }

        Sound.Play(Sound.SND.DONE);

        // Parses the id back from the item_ name set by ButtonCallBack.
        m_SellItemID = Convert.ToInt32(obj.name.Replace("item_", string.Empty));

        m_SellItemIcon.enabled = true;
        Extern.ChangeUITextures(m_SellItemIcon, "Devil/Textures/ProductIcon/icon_" + m_SellItemID, 1.3f);

        int count = 0;
        int gold = 0;

        // The id is cast to the active tab's item enum to read the owned count and the listed
        // Gold.
        switch (m_Tab)
        {
            case BOOTHSELL_TAB.RESOURCE:
                count = WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)m_SellItemID);

                ItemStruct resource = Extern.m_Parse.GetResource((ResourceItems)m_SellItemID);
                gold = resource.Gold;
                break;
            case BOOTHSELL_TAB.TOOL:
                count = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)m_SellItemID);

                ItemStruct tool = Extern.m_Parse.GetTool((ToolItems)m_SellItemID);
                gold = tool.Gold;
                break;
            case BOOTHSELL_TAB.TREASURE:
                count = WorldManager.GetPtr().m_Chief.GetTreasureItemCount((TreasureItems)m_SellItemID);

                ItemStruct treasure = Extern.m_Parse.GetTreasure((TreasureItems)m_SellItemID);
                gold = treasure.Gold;
                break;
        }

        // 버튼 상태를 변경.
        m_MinusItem.isEnabled = true;
        m_PlusItem.isEnabled = true;
        m_MinusPrice.isEnabled = true;
        m_PlusPrice.isEnabled = true;
        
        // With 10 or more owned, count and ceiling both start at 10, so only minus is usable.
        if (count >= 10)
        {
            //판매 가능한 개수가 10개 이상인 경우 판매창은 10개의 특산물을 판매 할 수 있다.
            m_MaxCnt = 10;
            m_CurCnt = 10;
            m_PlusItem.isEnabled = false;
        }
        else
        {
            //판매 가능한 개수가 10개 미만인 경우, 판매창은 해당 품목의 판매가능수량을 나타낸다.
            //슬라이더는 무조건 소유 개수의 절반부터 시작한다.
            m_MaxCnt = count;
            // Below 10, the ceiling is the owned count and the start is half of it, rounded up.
            // With 7 owned the start is 4; with 2 owned it is 1 and minus is disabled; with 1
            // owned both buttons are disabled.
            m_CurCnt = (int)Math.Ceiling((float)count / 2f);

            // 만약 절반부터 시작했는데 1개라면 이후로 줄일수 없으니 더이상 줄이지 못하게 해야됨
            if (m_CurCnt == 1)
            {
                m_MinusItem.isEnabled = false;

                if (m_MaxCnt == m_CurCnt)
                {
                    m_PlusItem.isEnabled = false;
                }
            }
        }

        // 최대 판매가 설정
        // 최대 판매가는 등록된 판매가격의 절반.
        m_MaxPrice = (int)Math.Ceiling((float)gold / 2f);
        // 슬라이더는 최대 판매가의 절반부터 시작한다
        m_CurPrice = m_MaxPrice / 2;

        // 튜토리얼 예외처리
        if (WorldManager.GetPtr().m_TutorialManager)
        {
            // In the tutorial, the count is forced to 1 and all four steppers are disabled, while
            // the price keeps its seeded value.
            m_CurCnt = 1;
            m_MinusItem.isEnabled = false;
            m_PlusItem.isEnabled = false;
            m_MinusPrice.isEnabled = false;
            m_PlusPrice.isEnabled = false;
        }

        // By here the price ceiling is half of Gold rounded up, and the start is half of that with
        // integer division: Gold 25 gives 13 and 6, so 4 items show a total of 24.
        UpdateLabel();
    }

    /// <summary>
    /// During the tutorial, only page 6 sends, and it advances the page. With nothing selected,
    /// nothing is sent. The tab value goes as item_type and the count-times-price total as gold.
    /// </summary>
    void SellItem()
    {
        if (WorldManager.GetPtr().m_TutorialManager)
        {
            if (WorldManager.GetPtr().m_TutorialManager.m_CurPage == 6)
            {
                WorldManager.GetPtr().m_TutorialManager.NextPage();
            }
            else
            {
                return;
            }
        }

        if (m_SellItemID == -1)
            return;

        SendCartSellPacket(m_Slot, (int)m_Tab, m_SellItemID, m_CurCnt, GetPrice());
    }

    void SendCartSellPacket(int slot_id, int item_type, int item_id, int count, int gold)
    {
        // Each request gets a new GameObject carrying a Request component, filled as JSON with the
        // session key and sale fields; its reply goes to RecvCartSellPacket.
        Request req = new GameObject("Request").AddComponent<Request>();
        req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req.JsonInsertInt(slot_id, "slot_id");
        req.JsonInsertInt(item_type, "item_type");
        req.JsonInsertInt(item_id, "item_id");
        req.JsonInsertInt(count, "count");
        req.JsonInsertInt(gold, "gold");
        req.JsonAsk(Network.CMD.CART_SELL, false);
        req.RecvFun = RecvCartSellPacket;
    }

    /// <summary>
    /// Result 0 is success; any other value goes to NetError and the box stays open.
    /// </summary>
    void RecvCartSellPacket(Request req)
    {
        JSONNode root = req.GetRecvBuf();
        int result = root["result"].AsInt;

        switch (result)
        {
            case 0:
                {
                    JSONNode output = root["output"]["cart"];
                    // The slot id comes from the reply's cart object, not from m_Slot, and selects
                    // the BoothBox cart entry and cell to refresh.
                    int slot_id = output["slot_id"].AsInt;

                    m_BoothBox.m_CartList[slot_id].UpdateCart(output);
                    m_BoothBox.UpdateCellInfo(slot_id);
                    
                    // Money is updated from the reply's output object before the box closes.
                    WorldManager.GetPtr().m_Chief.SetUpdateMoney( root["output"] );
                    // Close starts the teardown, but the quest progress of one for CART_SELL and
                    // the GoogleAnalyticsManager sale event below still run in this call.
                    Close();

                    // 퀘스트체크
                    QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.CART_SELL, 10117, 1);

                    GoogleAnalyticsManager.GetPtr().LogEvent("거래", "판매", string.Empty, 1);
                }
                break;

            default :
                Network.GetPtr().NetError(result);
                break;
        }
    }
}
