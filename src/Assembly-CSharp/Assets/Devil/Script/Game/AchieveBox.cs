/*
 * Shows the achievement popup under "UI Root", with one cell per achievement sorted by completion
 * percent. While building each cell, CreateScroll stores that cell's widgets in its AchieveData,
 * so UpdateCell can refresh them later without searching. Clicking an enabled cell sends an
 * ACHIEVEMENT_REWARD request for the next level. A successful response updates money, shows a
 * reward message, applies the server's achievement data and redraws that cell. Close clears the
 * town hall alert and animates the background out, and the animation then calls DeleteAchieveBox
 * to unregister and destroy the popup.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;

public class AchieveBox : MonoBehaviour 
{
    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;

    /// <summary>
    /// Keeps the display order of the cells. The number in each button's name is an index into this
    /// list.
    /// </summary>
    private List<AchieveData> m_List;


	// Use this for initialization
	void Start () 
    {
		
	}
	
	// Update is called once per frame
	void Update () 
    {
	    
	}

    public void InitAchieveBox()
    {
        GameObject root = GameObject.Find("UI Root");

        // The popup is parented to "UI Root" and its scale is reset to 1 after parenting.
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/AchieveBox")) as GameObject;
        m_BoxObj.transform.parent = root.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Found by name in the scene, not under m_BoxObj, and animated in by AppearBox.
        m_BoxBgObj = GameObject.Find("AchieveBoxBg");
        Extern.AppearBox(m_BoxBgObj);
        LocalizationImg();
        InitButton();
        CreateScroll();   
        Extern.AddPopupList(m_BoxObj);
    }

    private void LocalizationImg()
    {
        UISprite[] objs = m_BoxObj.GetComponentsInChildren<UISprite>();
        foreach (UISprite obj in objs)
        {
            // The title sprite name ends with the current language code, so each language needs
            // its own sprite.
            if(obj.name.Equals("BoxTitle"))
                obj.spriteName = "achievement_0_" + Extern.GetLanguage();
        }
    }

    private void InitButton()
    {
        UIButton[] btnObj = m_BoxObj.GetComponentsInChildren<UIButton>();
        foreach (UIButton btn in btnObj)
        {
            if (btn.name.Equals("CancelBtn"))
            {
                // CancelBtn closes the popup, and GoogleBtn opens the Google Play achievements
                // view.
                EventDelegate eve = new EventDelegate(Close);
                EventDelegate.Add(btn.onClick, eve);
            }

            if (btn.name.Equals("GoogleBtn"))
            {
                EventDelegate eve = new EventDelegate(SendGoogleAchieve);
                EventDelegate.Add(btn.onClick, eve);
            }
        }
    }

    private void SendGoogleAchieve()
    {
        GooglePlayManager.GetPtr().ShowAcheivement();
    }

    private void DeleteAchieveBox()
    {
        // Removes the popup from the popup list before destroying both the popup and this
        // component's object.
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }


    private void Close()
    {
        WorldManager.GetPtr().m_TownHall.DeleteAchievementAlert();

        // DisAppearBox receives this object and the name of DeleteAchieveBox so it can call that
        // method afterwards. Without the background object, nothing is destroyed.
        if (m_BoxBgObj)
            Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteAchieveBox");
    }

    private void CreateScroll()
    {
        UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        m_List = AchieveManager.GetPtr().m_AchieveDic.Values.ToList();
        // The negated comparison sorts in descending order: percents 20, 80, 50 are ordered 80,
        // 50, 20.
        m_List.Sort((a1, a2) => -a1.m_Percent.CompareTo(a2.m_Percent));

        for(int i=0; i<m_List.Count; i++)
        {
            AchieveData data = m_List[i];
            GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/Popup/AchieveBoxCell")) as GameObject;
            cell.name = "cell_" + i;
            cell.transform.parent = grid.gameObject.transform;
            cell.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            data.m_Bar = cell.GetComponentInChildren<UIProgressBar>();
            // The float cast avoids integer division, so 3 of 10 gives 0.3 rather than 0.
            data.m_Bar.value = (float)data.m_CurCnt / data.m_MaxCnt;

            UISprite[] spriteObj = cell.GetComponentsInChildren<UISprite>();
            foreach (UISprite obj in spriteObj)
            {
                if (obj.name.Equals("RewardIcon"))
                {
                    switch (data.m_RewardType)
                    {
                        case DailyRewardItems.GEM: obj.spriteName = "icon_dia"; break;
                        case DailyRewardItems.GOLD: obj.spriteName = "icon_gold"; break;
                        case DailyRewardItems.TICKET: obj.spriteName = "icon_ticket"; break;
                    }
                }

                if (obj.name.Equals("LvMark"))
                {
                    data.m_Mark = obj;

                    // Below max level the mark shows the current level. At max it shows the last
                    // level below max: MaxLv 3 and Lv 3 give "level_2".
                    if (data.m_MaxLv > data.m_Lv)
                        obj.spriteName = "level_" + data.m_Lv;
                    else
                        obj.spriteName = "level_" + (data.m_MaxLv - 1);
                }

                if (obj.name.Equals("CompleteMark"))
				{
                    obj.spriteName = "achievement_5_" + Extern.GetLanguage();
					data.m_Complete = obj;

					// The complete mark stays visible only once m_Lv reaches m_MaxLv.
					if (data.m_MaxLv > data.m_Lv)
						obj.enabled = false;
				}
            }

            UILabel[] labelObj = cell.GetComponentsInChildren<UILabel>();
            foreach (UILabel obj in labelObj)
            {
                if (obj.name.Equals("RewardCnt"))
                {
                    data.m_labelReward = obj;
                    data.m_labelReward.text = "x" + data.m_RewardCnt;
                }

                if (obj.name.Equals("AchieveTitle"))
                {
                    obj.text = data.m_Title;
                }

                if (obj.name.Equals("AchieveMsg"))
                {
                    obj.text = data.m_Comment;
                }

                if (obj.name.Equals("PointCnt"))
                {
                    data.m_labelPoint = obj;

                    // Reads "max" at max level, otherwise a count such as "7/10".
                    if (data.m_MaxLv <= data.m_Lv)
                        obj.text = "max";
                    else
                        obj.text = data.m_CurCnt + "/" + data.m_MaxCnt;
                }
            }

            UIButton btn = cell.GetComponentInChildren<UIButton>();
            data.m_Btn = btn;
            btn.name = "AchieveCell_" + i;

            // NGUI resolves ClickAchieveCell by name and passes it the button's GameObject, whose
            // name carries the cell index.
            EventDelegate eve = new EventDelegate(this, "ClickAchieveCell");
            eve.parameters[0] = new EventDelegate.Parameter();
            eve.parameters[0].obj = btn.gameObject;
            eve.parameters[0].expectedType = typeof(GameObject);
            EventDelegate.Add(btn.onClick, eve);

            // The button stays enabled only below max level with the count reached. Lv 1 of 3 at
            // 10/10 stays enabled, while 7/10 disables it.
            if (data.m_Lv < data.m_MaxLv)
            {
                if (data.m_CurCnt < data.m_MaxCnt)
                {
                    btn.isEnabled = false;
                }
            }

            else
            {
                btn.isEnabled = false;
            }
        }

        grid.Reposition();
        panel.Refresh();
    }

    private void ClickAchieveCell(GameObject obj)
    {
        // Parses the index back from the button name, so "AchieveCell_4" gives 4 and selects
        // m_List[4]. The request asks for the level after the current one.
        int idx = System.Convert.ToInt32(obj.name.Replace("AchieveCell_", string.Empty));
        SendAchievementRewardPacket(m_List[idx].m_ID, m_List[idx].m_Lv + 1);
    }

    private void UpdateCell(AchieveData data)
    {
        if (data.m_Lv < data.m_MaxLv)
        {
            if (data.m_CurCnt < data.m_MaxCnt)
            {
                // Uses the same enabling rule as CreateScroll, and can also re-enable the button
                // once the count is reached.
                data.m_Btn.isEnabled = false;
            }
            else
            {
                data.m_Btn.isEnabled = true;
            }
        }

        else
        {
            data.m_Btn.isEnabled = false;
        }

        data.m_Bar.value = (float)data.m_CurCnt / data.m_MaxCnt;


        if (data.m_MaxLv <= data.m_Lv)
            data.m_labelPoint.text = "max";

        else
            data.m_labelPoint.text = data.m_CurCnt + "/" + data.m_MaxCnt;


        data.m_labelReward.text = "x" + data.m_RewardCnt;

        if (data.m_MaxLv > data.m_Lv)
            data.m_Mark.spriteName = "level_" + data.m_Lv;
        else
            data.m_Mark.spriteName = "level_" + (data.m_MaxLv - 1);


        if (data.m_MaxLv > data.m_Lv)
            data.m_Complete.enabled = false;
        else
            data.m_Complete.enabled = true;

    }

    private void SendAchievementRewardPacket(int achievement_id, int level)
    {
        // The request is sent by JsonAsk, and its reply is handled by
        // RecvSendAchievementRewardPacket through RecvFun.
        Request req = new GameObject("Request").AddComponent("Request") as Request;

        req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req.JsonInsertInt(achievement_id, "achievement_id");
        req.JsonInsertInt(level, "level");

        req.JsonAsk(Network.CMD.ACHIEVEMENT_REWARD, false);
        req.RecvFun = RecvSendAchievementRewardPacket;
    }

    private void RecvSendAchievementRewardPacket(Request req)
    {
        JSONNode jsonRoot = req.GetRecvBuf();
        int result = jsonRoot["result"].AsInt;

        // Any result other than 0 goes to NetError, and the handler returns without changing money
        // or achievement data.
        switch (result)
        {
            case 0: break;
            default: Network.GetPtr().NetError(result); return;
        }

        WorldManager.GetPtr().m_Chief.SetUpdateMoney(jsonRoot["output"]);

        int id = jsonRoot["output"]["achievement"]["id"].AsInt;
        // An id missing from m_AchieveDic gets no message and no cell refresh.
        if (AchieveManager.GetPtr().m_AchieveDic.ContainsKey(id))
        {
            string msg = string.Empty;
            // The message uses m_RewardCnt as it is before CheckComplete applies the server's
            // achievement node. A reward type outside the three cases leaves the message empty.
            switch (AchieveManager.GetPtr().m_AchieveDic[id].m_RewardType)
            {
                case DailyRewardItems.GEM: msg = string.Format(Extern.GetMsg("REWARD_MSG"), Extern.GetMsg("GEM"), AchieveManager.GetPtr().m_AchieveDic[id].m_RewardCnt); break;
                case DailyRewardItems.GOLD: msg = string.Format(Extern.GetMsg("REWARD_MSG"), Extern.GetMsg("GOLD"), AchieveManager.GetPtr().m_AchieveDic[id].m_RewardCnt); break;
                case DailyRewardItems.TICKET: msg = string.Format(Extern.GetMsg("REWARD_MSG"), Extern.GetMsg("TICKET"), AchieveManager.GetPtr().m_AchieveDic[id].m_RewardCnt); break;
            }
            Extern.OkBox(msg);

            AchieveManager.GetPtr().m_AchieveDic[id].CheckComplete(jsonRoot["output"]["achievement"]);
            // Refreshes the cell through the widget references saved in CreateScroll.
            UpdateCell(AchieveManager.GetPtr().m_AchieveDic[id]);
        }
    }
}
