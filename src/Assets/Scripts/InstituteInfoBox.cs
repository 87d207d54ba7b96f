/*
 * Shows the cost and effect of researching the next level of one tool or resource item and starts
 * that research on the server. InitInstituteInfoBox loads the prefab, fills labels and the cost
 * list, and records any gold or resource shortfall; that shortfall then picks the confirm sprite
 * and what the confirm click does. With enough of everything the click sends the start request
 * with zero diamonds; otherwise a NotEnoughBox opens and its callback sends the request with a
 * diamond amount. A successful reply updates money, the institute entry, achievements and quests,
 * and either reply closes the box and restores the parent panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstituteInfoBox : MonoBehaviour {
    //create 할때 받아와야 하는 정보
    //클릭된 아이템 번호

    int m_Item;

    GameObject m_BoxObj;
    GameObject m_BoxBgObj;
    GameObject m_Alpha;

    /// <summary>
    /// Set by CreateScroll when gold or any resource falls short; InitButton and ClickInstituteBtn
    /// read it.
    /// </summary>
    bool m_NotEnough;
    /// <summary>
    /// Gold still needed; stays zero when the chief has enough.
    /// </summary>
    int m_NotEnoughGold;
    /// <summary>
    /// Shortfall per resource, need minus owned; filled by CreateScroll and reset only in
    /// InitInstituteBox.
    /// </summary>
    List<KeyValuePair<ResourceItems, int>> m_NotEnoughResList;

    /// <summary>
    /// The list box's panel, hidden by the caller; Close sets its alpha back to 1.
    /// </summary>
    UIPanel m_ParentPanel;
    UIPanel m_BoxPanel;

    ITEM_TYPE m_Type;

    void Start() {

    }

    void Update() {

    }

    /// <summary>
    /// SetToolInfo or SetProductInfo must run before InitButton, because the shortfall they record
    /// chooses the confirm button's sprite.
    /// </summary>
    public void InitInstituteInfoBox(UIPanel panel, int item, ITEM_TYPE type) {
        m_NotEnough = false;
        m_NotEnoughGold = 0;
        m_NotEnoughResList = new List<KeyValuePair<ResourceItems, int>>();

        m_Item = item;

        m_ParentPanel = panel;

        m_Type = type;

        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/InstituteInfoBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
        m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

        m_BoxBgObj = GameObject.Find("InstituteInfoBoxBg");
        // The dimming background is found by name and destroyed in Close.
        m_Alpha = GameObject.Find("AlphaBg");

        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        Extern.AppearBox(m_BoxBgObj);

        if(m_Type == ITEM_TYPE.TOOL) {
            SetToolInfo(item);
        }
        else {
            SetProductInfo(item);
        }

        LocalizationImg();
        InitButton();
        Extern.AddPopupList(m_BoxObj);
    }

    void LocalizationImg() {
        UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
        // Each label image gets the current language code appended to its sprite name.
        foreach(UISprite sprite in images) {
            if(sprite.name.Equals("Info_Text_0"))
                sprite.spriteName = "researchcost_" + Extern.GetLanguage();
            if(sprite.name.Equals("Info_Text_1"))
                sprite.spriteName = "researchtime_" + Extern.GetLanguage();
            if(sprite.name.Equals("Info_Text_2"))
                sprite.spriteName = "researchresult_" + Extern.GetLanguage();
            if(sprite.name.Equals("InstituteBtn"))
                sprite.spriteName = "lab_10_" + Extern.GetLanguage();
        }
    }

    void InitButton() {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach(UIButton btn in buttons) {
            if(btn.name.Equals("CloseBtn")) {
                EventDelegate onClose = new EventDelegate(Close);
                EventDelegate.Add(btn.onClick, onClose);
            }
            if(btn.name.Equals("InstituteBtn")) {
                EventDelegate onInstitute = new EventDelegate(ClickInstituteBtn);
                EventDelegate.Add(btn.onClick, onInstitute);

                // lab_11 marks a shortfall and lab_10 a research that can start at once.
                if(m_NotEnough) {
                    btn.normalSprite = "lab_11_" + Extern.GetLanguage();
                }
                else {
                    btn.normalSprite = "lab_10_" + Extern.GetLanguage();
                }
            }
        }
    }

    void Close() {
        // The parent panel is restored right away, while this box's own removal waits for the
        // disappear animation.
        m_ParentPanel.alpha = 1;

        Destroy(m_Alpha);

        // DeleteInstituteInfoBox runs only through this call, named by string; without the
        // background object it is never reached.
        if(m_BoxBgObj) {
            Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteInstituteInfoBox");
        }
    }

    void DeleteInstituteInfoBox() {
        Extern.RemovePopupList(m_BoxObj);

        Extern.DestroyExplainBox();

        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    void ClickInstituteBtn() {
        //다이아 확인
        if(m_NotEnough) {
            // A shortfall opens the NotEnoughBox; otherwise research starts with zero diamonds.
            CreateNotEnoughBox();
        }
        else {
            SendInstituteStartPacket(0);
        }
    }

    void CreateNotEnoughBox() {
        // Hidden while the NotEnoughBox is open and passed to it as its parent panel.
        m_BoxPanel.alpha = 0;

        GameObject notEnoughObj = new GameObject("NotEnoughBox");
        NotEnoughBox notEnoughBox = notEnoughObj.AddComponent(typeof(NotEnoughBox)) as NotEnoughBox;

        // Passes the gold and resource shortfalls; CompleteWithDia receives the diamond amount and
        // sends the start request with it.
        notEnoughBox.InitNotEnoughBox(m_BoxPanel, 0, m_NotEnoughGold, null, m_NotEnoughResList, null, CompleteWithDia);        
    }

    void CompleteWithDia(int dia) {
		SendInstituteStartPacket (dia);
	}

    void SetToolInfo(int item) {        
        ToolRecipe toolInfo = Extern.m_Parse.GetToolRecipe((ToolItems)item);
        // The current level comes from m_InstituteDic, and the detail for lv + 1 gives research
        // time, gold and resources, so level 2 shows the cost of level 3.
        int lv = WorldManager.GetPtr().m_InstituteDic[item].m_Lv;
        InstituteDetail detail = Extern.m_Parse.GetInstituteDetail((ToolItems)item, lv + 1);

        UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach(UILabel label in labels) {
            if(label.name.Equals("InstituteTime")) {
                label.text = Extern.GetStringTime(detail.m_Time);
            }
            if(label.name.Equals("InstituteName")) {
                label.text = toolInfo.Name;
            }
            if(label.name.Equals("CurTime")) {
                // CurTime shows the making time at the current level with its reduction percent,
                // NextTime the same after the upgrade; [01E1FB] and [-] colour the percent line.
                string workTime = Extern.GetStringTime(WorldManager.GetPtr().GetMakeTime(item, ITEM_TYPE.TOOL, toolInfo.MakeTime));
                int percent = WorldManager.GetPtr().GetReducePercent(item, ITEM_TYPE.TOOL);

                label.text = workTime + "\n[01E1FB](" + percent + "%)[-]";
            }
            if(label.name.Equals("NextTime")) {
                string workTime = Extern.GetStringTime(WorldManager.GetPtr().GetNextMakeTime(item, ITEM_TYPE.TOOL, toolInfo.MakeTime));
                int percent = WorldManager.GetPtr().GetNextReducePercent(item, ITEM_TYPE.TOOL);

                label.text = workTime + "\n[01E1FB](" + percent + "%)[-]";
            }
        }

        UITexture uiTexture = m_BoxObj.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(uiTexture, "Devil/Textures/ProductIcon/icon_" + item, 1.2f);

        CreateScroll(detail.Gold, detail.ResourceItem);
    }

    void SetProductInfo(int item) {
        ResourceRecipe resInfo = Extern.m_Parse.GetProduction((ProductionList)item);
        int lv = WorldManager.GetPtr().m_InstituteDic[item].m_Lv;
        InstituteDetail detail = Extern.m_Parse.GetInstituteDetail((ProductionList)item, lv + 1);

        UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach(UILabel label in labels) {
            if(label.name.Equals("InstituteTime")) {
                label.text = Extern.GetStringTime(detail.m_Time);
            }
            if(label.name.Equals("InstituteName")) {
                label.text = resInfo.Name;
            }
            if(label.name.Equals("CurTime")) {
                int workTime = WorldManager.GetPtr().GetMakeTime(item, ITEM_TYPE.RESOURCE, resInfo.WorkTime);
                Debug.Log ("CurTime:  wor_time1:" + workTime);    //시간감속 적용됨       
                // When m_huntSpeedUpFinishTime is not after the current timestamp the time is
                // multiplied by 1.5, e.g. 100 becomes 150; otherwise it is kept.
                if(Extern.m_huntSpeedUpFinishTime - Extern.GetCurTimeStamp() <= 0) {
                    workTime = (int)(workTime * 1.5f);
                }
                else {
                    workTime *= 1;
                }

                

                Debug.Log ("CurTime:  wor_time2:" + workTime);    //시간감속 적용됨       

                string strWorkTime = Extern.GetStringTime(workTime);
                int percent = WorldManager.GetPtr().GetReducePercent(item, ITEM_TYPE.RESOURCE);

                label.text = strWorkTime + "\n[01E1FB](" + percent + "%)[-]";
            }
            if(label.name.Equals("NextTime")) {
                int workTime = WorldManager.GetPtr().GetNextMakeTime(item, ITEM_TYPE.RESOURCE, resInfo.WorkTime);
                // Same adjustment as for CurTime.
                if(Extern.m_huntSpeedUpFinishTime - Extern.GetCurTimeStamp() <= 0) {
                    workTime = (int)(workTime * 1.5f);
                }
                else {
                    workTime *= 1;
                }

                string strWorkTime = Extern.GetStringTime(workTime);
                int percent = WorldManager.GetPtr().GetNextReducePercent(item, ITEM_TYPE.RESOURCE);

                label.text = strWorkTime + "\n[01E1FB](" + percent + "%)[-]";
            }
        }

        UITexture uiTexture = m_BoxObj.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(uiTexture, "Devil/Textures/ProductIcon/icon_" + item, 1.2f);

        CreateScroll(detail.Gold, detail.ResourceItem);
    }

    /// <summary>
    /// Cells are placed at fixed indexes: gold takes index 0 when nonzero and resources follow at
    /// cnt + i, so a gold cost moves resources to 1, 2 and so on.
    /// </summary>
    void CreateScroll(int gold, List<KeyValuePair<ResourceItems, int>> list) {
        UIScrollView scr = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        int cnt = 0;

        if(gold > 0) {
            if(WorldManager.GetPtr().m_Chief.m_Gold.INT < gold) {
                // For gold only the shortfall is shown in red: a cost of 500 with 300 owned shows
                // "200" and sets m_NotEnoughGold to 200.
                m_NotEnoughGold = gold - WorldManager.GetPtr().m_Chief.m_Gold.INT;
                m_NotEnough = true;

                Extern.SetScrollCell(cnt, "[FF0000]" + m_NotEnoughGold + "[-]", grid, "icon_gold", false, 0.8f, 0.7f);
            }
            else {
                Extern.SetScrollCell(cnt, "x" + gold, grid, "icon_gold", true, 0.8f, 0.7f);
            }
            cnt++;
        }

        for(int i = 0; i < list.Count; i++) {
            GameObject itemObj = null;

            int item = (int)(list[i].Key);

            //비교해서 넣고, 바로바로 버튼에 달아준다
            int itemCnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount(list[i].Key);

            // Needing 10 while owning 4 records a shortfall of 6 and shows "4/10" with the owned
            // part in red.
            if(itemCnt < list[i].Value) {
                int cnt2 = list[i].Value - itemCnt;
                m_NotEnoughResList.Add(new KeyValuePair<ResourceItems, int>(list[i].Key, cnt2));
                m_NotEnough = true;

                string resNum = "[FF0000]" + itemCnt + "/[-]" + list[i].Value;
                itemObj = Extern.SetScrollCell(cnt + i, resNum, grid, "icon_" + item, false, 0.8f, 0.7f);
            }
            else {
                string resNum = itemCnt + "/" + list[i].Value;
                itemObj = Extern.SetScrollCell(cnt + i, resNum, grid, "icon_" + item, true, 0.8f, 0.7f);
            }

            //재료 바로 구하기 버튼 설정
            WorldManager.GetPtr().ResourceDropPlace(itemObj.GetComponentInChildren<UIButton>(), item);
        }

        grid.Reposition();
        panel.Refresh();
        // Dragging is turned off when all cells fit the view.
        scr.disableDragIfFits = true;
    }

    void SendInstituteStartPacket(int dia) {
        // Requests the level after the current one; dia is zero for a direct start or the amount
        // passed back by the NotEnoughBox.
        int level = WorldManager.GetPtr().m_InstituteDic[m_Item].m_Lv + 1;

        Request res = new GameObject("Request").AddComponent("Request") as Request;
        res.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        res.JsonInsertInt((int)m_Type, "type");
        res.JsonInsertInt(m_Item, "product");
        res.JsonInsertInt(level, "level");
		res.JsonInsertInt(dia, "require_dia");
        res.JsonAsk(Network.CMD.INSTITUTE_START, false);
        // RecvInstituteStartPacket handles the server reply.
        res.RecvFun = RecvInstituteStartPacket;
    }

    void RecvInstituteStartPacket(Request req) {
        var recvJson = req.GetRecvBuf();
        int res = recvJson["result"].AsInt;

        switch(res) {
            case (int)Network.NET_RESULT_CODE.SUCCESS:
                // On success the server time and money are synced from the output, then the
                // institute entry named by the reply's product ID gets the reply's level and
                // finish time.
                Extern.SetServerTime(recvJson["output"]["datetime"].Value);
                WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvJson["output"]);

                int item = recvJson["output"]["institute"]["product"].AsInt;
                int level = recvJson["output"]["institute"]["level"].AsInt;
                string time = recvJson["output"]["institute"]["finish"].Value;
                

                WorldManager.GetPtr().m_InstituteDic[item].SetUpdate(level, time);

                // Resource research counts toward the resource achievement and main quest, tool
                // research toward the tool ones.
                if((int)m_Type == (int)ITEM_TYPE.RESOURCE) {
					AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.RESOURCE_INSTITUTE, 1);	//업적

					//메인퀘스트
					QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.RESEARCH_RESOURCE, 11009, 1);
				}
				else {
					AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.TOOL_INSITITUTE, 1);
					//메인퀘스트
					QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.RESEARCH_TOOL, 11010, 1);
				}

                //텍스트창 닫기, 인스티튜트 닫기
                Close();

                break;
            default:
                //에러창 닫기, 인스티튜트 닫기
                Close();

                // The box closes before the error is reported.
                Network.GetPtr().NetError(res);
                break;
        }
    }
}
