/*
 * Shows a popup for a mart hall that lists one cell per guest, with the item each guest wants, how
 * many the chief holds against how many are needed, and the experience the trade gives.
 * InitMartBox must run first, because it stores the hall and guest list that every other method
 * reads. Clicking a cell turns the cell's name back into a list index, stores it in m_ChoicIdx,
 * and lets MartManager check the inventory and send the trade. The increase button hides this
 * panel and opens an UpgradeBox, which is handed UpdateLabel as a callback. A successful give
 * reply updates the hall and closes the popup through the background's disappear animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class MartBox:MonoBehaviour
{
    /// <summary>
    /// Hall shown by this popup; its m_ID and m_Lv decide the upgrade limit and the guest capacity.
    /// </summary>
    private JurassicMartHall m_MartHall;
    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
    /// <summary>
    /// Panel of the popup, hidden during an upgrade and handed to UpgradeBox and the not-enough
    /// box.
    /// </summary>
    private UIPanel m_BoxPanel;
    private UILabel m_GuestCnt;
    /// <summary>
    /// List held by reference from the caller; cell k and button "MartCell_k" both map to index k
    /// here.
    /// </summary>
    private List<Guest> m_GuestList;

    /// <summary>
    /// Index of the last clicked cell, written by ClickMartCell and read by RecvMartGivePacket to
    /// find the guest the reply is about.
    /// </summary>
    private int m_ChoicIdx;

	// Use this for initialization
	void Start()
    {
        
	}
	
	// Update is called once per frame
	void Update()
    {
	
	}

    public void InitMartBox(JurassicMartHall hall, List<Guest> guest_list)
    {
        Sound.Play(Sound.SND.MARTHALLBD);

        m_MartHall = hall;
        m_GuestList = guest_list;

        GameObject ui_root = GameObject.Find("UI Root");
        // Setting the parent keeps the world scale, so the local scale is set back to one to keep
        // the prefab's own size.
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/MartBox")) as GameObject;
        m_BoxObj.transform.parent = ui_root.transform;
        m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);

        // Looked up by name across the whole scene, not only under m_BoxObj.
        m_BoxBgObj = GameObject.Find("MartBoxBg");
        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        Extern.AppearBox(m_BoxBgObj);

        LocalizationImg();
        InitButton();
        InitLabel();
        CreateScroll();
        // Registered as an open popup; DeleteMartBox removes it again.
        Extern.AddPopupList(m_BoxObj);
    }

    void LocalizationImg()
    {
        // Each named sprite gets a language suffix on its base name, so one prefab serves every
        // language.
        UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();

        foreach (UISprite sprite in sprites)
        {
            //Title
            if(sprite.name.Equals("BoxTitle"))
            {
                sprite.spriteName = "box_hall_5_" + Extern.GetLanguage();
            }

            if(sprite.name.Equals("GuestCountBg"))
            {
                sprite.spriteName = "box_hall_4_" + Extern.GetLanguage();
            }

            if (sprite.name.Equals("IncreaseBtn"))
            {
                sprite.spriteName = "dock_1_" + Extern.GetLanguage();
            }
        }
    }

    void InitButton()
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach(UIButton button in buttons)
        {
            //닫기
            if(button.name.Equals("CloseBtn"))
            {
                EventDelegate ed = new EventDelegate(Close);
                EventDelegate.Add(button.onClick, ed);
            }

            if(button.name.Equals("IncreaseBtn"))
            {
                // The button works only below the max level; with max 5 and level 5 it is disabled
                // and gets no handler.
                int max_lv = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_MartHall.m_ID);

                if(max_lv > m_MartHall.m_Lv)
                {
                    EventDelegate ed = new EventDelegate(IncreaseMart);
                    EventDelegate.Add(button.onClick, ed);
                }
                else
                {
                    button.isEnabled = false;
                }
            }
        }
    }

    void InitLabel()
    {
        int max_vol = Extern.m_Parse.GetUpgradeVolumes(m_MartHall.m_ID, m_MartHall.m_Lv);

        // Runs before CreateScroll, so cell labels don't exist yet and the first label found is
        // the popup's own count label.
        m_GuestCnt = m_BoxObj.GetComponentInChildren<UILabel>();
        m_GuestCnt.text = m_GuestList.Count + "/" + max_vol;
    }

    void CreateScroll()
    {
        UIScrollView view = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        // GetComponentInChildren also checks m_BoxObj itself, so this can be the same panel as
        // m_BoxPanel.
        UIPanel ui_panel =  m_BoxObj.GetComponentInChildren<UIPanel>();

        for (int k=0; k<m_GuestList.Count; k++)
        {
            // Stays null if the cell has no "ItemIcon" texture, and is then passed as null to the
            // drop place call.
            UIButton icon_btn = null;
            GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/MartCell")) as GameObject;
            obj.name = "cell_" + k;
            obj.transform.parent = grid.gameObject.transform;
            obj.transform.localScale = new Vector3(1f, 1f, 1f);

            UITexture[] textures = obj.GetComponentsInChildren<UITexture>();

            foreach (UITexture texture in textures)
            {
                if (texture.name.Equals("GuestIcon"))
                {
                    Extern.ChangeUITextures(texture, "Devil/Textures/WorkerIcon/guest_" + m_GuestList[k].m_Skin, 1f);
                }

                if(texture.name.Equals("ItemIcon"))
                {
                    Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + m_GuestList[k].m_Wish.Key, 0.7f);
                    icon_btn = texture.GetComponent<UIButton>();
                }
            }

            ItemStruct item_info;
            int have_cnt = 0;
            // The wish pairs an item id (Key) with a required count (Value); the id is cast to the
            // enum that matches the guest's type.
            int req_cnt = m_GuestList[k].m_Wish.Value;
            int add_exp = 0; 

            // A type not listed here leaves have_cnt and add_exp at zero, so the cell shows "x0"
            // and counts of 0.
            switch (m_GuestList[k].m_Type)
            {
                case ITEM_TYPE.RESOURCE:
                    have_cnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems) m_GuestList[k].m_Wish.Key);
                    item_info = Extern.m_Parse.GetResource((ResourceItems) m_GuestList[k].m_Wish.Key);
                    add_exp = MartManager.GetPtr().GetMartExp(m_GuestList[k].m_GuestType, item_info.Exp, req_cnt);

                    WorldManager.GetPtr().ResourceDropPlace(icon_btn, m_GuestList[k].m_Wish.Key);
                    break;
                case ITEM_TYPE.TOOL:
                    have_cnt = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)m_GuestList[k].m_Wish.Key);
                    item_info = Extern.m_Parse.GetTool((ToolItems)m_GuestList[k].m_Wish.Key);
                    add_exp = MartManager.GetPtr().GetMartExp(m_GuestList[k].m_GuestType, item_info.Exp, req_cnt);

                    WorldManager.GetPtr().ToolDropPlace(icon_btn, m_GuestList[k].m_Wish.Key);
                    break;
                case ITEM_TYPE.TREASURE:
                    have_cnt = WorldManager.GetPtr().m_Chief.GetTreasureItemCount((TreasureItems) m_GuestList[k].m_Wish.Key);
                    item_info = Extern.m_Parse.GetTreasure((TreasureItems) m_GuestList[k].m_Wish.Key);
                    add_exp = MartManager.GetPtr().GetMartExp(m_GuestList[k].m_GuestType, item_info.Exp, req_cnt);

                    WorldManager.GetPtr().TreasureDropPlace(icon_btn, m_GuestList[k].m_Wish.Key);
                    break;
            }

            // Renamed with its index so ClickMartCell can recover which guest was clicked.
            UIButton button = obj.GetComponentInChildren<UIButton>();
            button.name = "MartCell_" + k;

            // Bound by method name with the button's GameObject as its argument, so one handler
            // serves every cell.
            EventDelegate ed = new EventDelegate(this, "ClickMartCell");
            ed.parameters[0] = new EventDelegate.Parameter();
            ed.parameters[0].obj = button.gameObject;
            ed.parameters[0].expectedType = typeof(GameObject);

            EventDelegate.Add(button.onClick, ed);

            UILabel[] labels = obj.GetComponentsInChildren<UILabel>();

            foreach(UILabel label in labels)
            {
                if(label.name.Equals("ExpCnt"))
                {
                    label.text = "x" + add_exp;
                }

                if(label.name.Equals("ItemCnt"))
                {
                    // With enough items the plain check sprite is used; with 2 held of 5 the text
                    // is "[FF0000]2/[-]5", which colours only the held count red.
                    if (have_cnt >= req_cnt)
                    {
                        button.normalSprite = "btn_check_0";
                        label.text = have_cnt + "/" + req_cnt;
                    }
                    else
                    {
                        button.normalSprite = "btn_check_1";
                        label.text = "[FF0000]" + have_cnt + "/[-]" + req_cnt;
                    }
                }
            }
        }

        // Run once after all cells exist: lay out the grid, then reset the scroll to the start and
        // redraw the panel.
        grid.Reposition();
        view.ResetPosition();
        ui_panel.Refresh();
    }

    /// <summary>
    /// Called by name from DisAppearBox when the close animation ends; it destroys the popup and
    /// the object holding this script.
    /// </summary>
    void DeleteMartBox()
    {
        Extern.RemovePopupList(m_BoxObj);
        Extern.DestroyExplainBox();
        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }

    void Close()
    {
        // The method name is passed as a string, so renaming DeleteMartBox would break the close
        // path.
        if (m_BoxBgObj)
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteMartBox");
    }

    void IncreaseMart()
    {
        // Checked again on click, because the level may have changed since InitButton disabled or
        // enabled the button.
        int max_lv = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_MartHall.m_ID);
        if(max_lv <= m_MartHall.m_Lv)
        {
            return;
        }

        // The popup is made invisible rather than destroyed, so UpgradeBox can later restore it
        // and call UpdateLabel.
        m_BoxPanel.alpha = 0f;

        GameObject obj = new GameObject("UpgradeBox");
        UpgradeBox upgrade = obj.AddComponent(typeof(UpgradeBox)) as UpgradeBox;
        upgrade.InitUpgradeBox(m_BoxPanel, WorldManager.GetPtr().m_BuildingDic[BuildingNames.JURASSIC_MART_HALL], new UpgradeCallBackFunc(UpdateLabel));
    }

    public void UpdateLabel()
    {
        // Only the capacity side changes after an upgrade; the guest count comes from the same
        // list.
        int max_vol = Extern.m_Parse.GetUpgradeVolumes(m_MartHall.m_ID, m_MartHall.m_Lv);
        m_GuestCnt.text = m_GuestList.Count + "/" + max_vol;
    }

    void ClickMartCell(GameObject obj)
    {
        Sound.Play(Sound.SND.DONE);

        // "MartCell_3" becomes 3; a name without a number after the prefix makes Convert.ToInt32
        // throw.
        m_ChoicIdx = Convert.ToInt32(obj.name.Replace("MartCell_", string.Empty));
        MartManager.GetPtr().m_ChoiceGuestID = m_GuestList[m_ChoicIdx].m_ID;

        // Enough items sends the give with 0 diamonds; otherwise a not-enough box opens over this
        // panel.
        if (MartManager.GetPtr().CheckInven(m_GuestList[m_ChoicIdx]))
        {
            MartManager.GetPtr().SendMartGivePacket(0);
        }
        else
        {
            MartManager.GetPtr().CreateNotEnoughBox(m_BoxPanel);
        }
    }

    void SendMartGivePacket(int dia, string guest_id)
    {
        // Builds a give request from the session key, guest id and diamond cost, and routes the
        // reply to RecvMartGivePacket.
        Request request = new GameObject("Request").AddComponent("Request") as Request;

        request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        request.JsonInsertString(guest_id, "guest_id");
        request.JsonInsertInt(dia, "require_dia");
        request.JsonAsk(Network.CMD.MART_GIVE, false);

        request.RecvFun = RecvMartGivePacket;
    }

    void RecvMartGivePacket(Request req)
    {
        JSONNode json = req.GetRecvBuf();
        // Any result other than success goes to the network error handler, and nothing local
        // changes.
        int result = json["result"].AsInt;

        switch (result)
        {
            case (int)RESULT_TYPE.RES_SUCC:
                Sound.Play(Sound.SND.GET);

                // Gained experience is the server's new value minus the local value read first;
                // 120 before and 150 returned passes 30 to the hall.
                int old_exp = WorldManager.GetPtr().m_Chief.m_Exp.INT;
                int now_exp = json["output"]["chief"]["exp"].AsInt;

                Extern.SetServerTime(json["output"]["datetime"].Value);
                WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);
                m_GuestList[m_ChoicIdx].SetFinishTime(json["output"]["guest"]["finish"].Value);
                m_MartHall.SuccessMartGive(m_GuestList[m_ChoicIdx], now_exp - old_exp);   //업데이트 , 성공했음을 알려줌

                // Closed only after the hall has the update, since the close starts this object's
                // destruction.
                Close();

                // Quest and achievement progress is counted only on a successful give.
                QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.MART_SELL, 10121, 1);
                //Daily quest 확인
                QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.MART_GIVE);
                //업적 확인
                AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.MART_GIVE, 1);

                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }
}
