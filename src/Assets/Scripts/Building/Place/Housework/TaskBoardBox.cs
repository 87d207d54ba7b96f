/*
 * Builds and runs a popup that shows four delivery-board tasks held in Extern.m_Task. The player
 * picks one, then completes it, discards it, or pays diamonds to skip its cooldown.
 * InitTaskBoardBox must run first: it creates the lists, instantiates the prefab under "UI Root"
 * and wires the buttons. CreateCell then binds each cell's icon, check and timer widgets onto the
 * matching Task object, so every later refresh writes through those Task fields. m_ChoiceIndex is
 * shared state naming the slot that OkBtn, GarbageBtn, the reward panel and the shortfall lists
 * act on. Every server request disables OK and Close until its reply, or the completion tween,
 * enables them again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;
using System.Globalization;

public class TaskBoardBox : MonoBehaviour {

    /// <summary>
    /// Number of cells built. CreateCell reads Extern.m_Task[0] to [3], so the task list needs at
    /// least four entries, and CheckOkDia does nothing unless the count is exactly four.
    /// </summary>
    const int MAX_CELL = 4;

    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
    private UIPanel m_BoxPanel;


    /// <summary>
    /// Cell roots and their buttons, both indexed by slot. Each is appended once per slot in
    /// CreateCell, and m_CellButton sets how many slots UpdateCellImage redraws.
    /// </summary>
    private List<GameObject> m_Cell;
    private List<UIButton> m_CellButton;


    /// <summary>
    /// Selected slot, 0 to MAX_CELL-1. It is reset to 0 on init and changed only by ClickCell or
    /// ClickCellFromItem.
    /// </summary>
    private int m_ChoiceIndex;

    private UISprite m_RewardGold;
    private UISprite m_RewardExp;


    private UIButton m_OkBtn;
    private UIButton m_CloseBtn;

    private UILabel m_OkDia;

    /// <summary>
    /// Shortfall for the selected task, rebuilt by CheckNotEnoughItem. Each pair is an item and how
    /// many more are needed (need - have), and the lists are handed to NotEnoughBox.
    /// </summary>
    List< KeyValuePair<ResourceItems, int> > m_NotEnoughResList;
    List< KeyValuePair<ToolItems, int> > m_NotEnoughToolList;
    List< KeyValuePair<TreasureItems, int> > m_NotEnoughTreasureList;

    /// <summary>
    /// Reply of the last successful completion, kept so CompleteDone can apply it one second later.
    /// </summary>
    private JSONNode m_CompleteData;



    // Use this for initialization
    void Start ()
    {
        
    }
    
    // Update is called once per frame
    void Update () 
    {
        // Runs every frame: refreshes cooldown timers and the diamond cost on the OK button for
        // the selected slot.
        CheckCoolDown();
        CheckOkDia();
    }

    public void InitTaskBoardBox()
    {
        //소리 추가 
        Sound.Play( Sound.SND.DELIVERYBOARDBD );

        int id = (int)BuildingNames.TASK_BOARD;
        // The building tutorial is created only while the config flag for this building is 0.
        if (Extern.m_Config.m_BuildingTutorial[id.ToString()].AsInt == 0)
            WorldManager.GetPtr().CreateBuildingTutorial(id);

        // 재료, 도구, 보물이 부족
        m_NotEnoughResList = new List<KeyValuePair<ResourceItems, int>>();
        m_NotEnoughToolList = new List<KeyValuePair<ToolItems, int>>();
        m_NotEnoughTreasureList = new List<KeyValuePair<TreasureItems, int>>();

        m_Cell = new List<GameObject>();
        m_CellButton = new List<UIButton>();
        
        m_ChoiceIndex = 0;
        
        GameObject canvas = GameObject.Find("UI Root");
        // Setting transform.parent keeps the world transform, so localScale is reset to 1 to keep
        // the prefab at its authored size under the UI root.
        m_BoxObj = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/TaskBoardBox"));
        m_BoxObj.transform.parent = canvas.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        
        // GameObject.Find matches by name across the scene; here and for "RewardBg" it is expected
        // to hit the objects inside the prefab just created.
        m_BoxBgObj = GameObject.Find("TaskBoardBoxBg");
        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        
        BuffManager.GetPtr().CheckBuff( BuildingNames.TASK_BOARD, m_BoxBgObj,
                                        new Vector3(-393, 282, 0) );
        
        GameObject rewardBg = GameObject.Find("RewardBg");
        
        // Picks the "Exp" and "Gold" sprites under RewardBg; UpdateReward writes into their child
        // labels.
        UISprite[] rewardSprites =rewardBg.GetComponentsInChildren<UISprite>();
        foreach( UISprite sp in rewardSprites )
        {
            if(sp.name.Equals("Exp"))
            {
                m_RewardExp = sp;
            }
            if(sp.name.Equals("Gold"))
            {
                m_RewardGold = sp;
            }
        }
        
        Extern.AppearBox(m_BoxBgObj);
        
        // Order matters: InitButton must set m_OkBtn before CreateCell, because CreateCell reaches
        // UpdateReward, which changes m_OkBtn's sprite. Cells are also created after InitButton,
        // so their buttons are not bound by button name.
        LocalizationImg();
        InitButton();
        CreateCell();
        
        Extern.AddPopupList(m_BoxObj);
    }


    void LocalizationImg()
    {
        UISprite[] sprite = m_BoxObj.GetComponentsInChildren<UISprite>();
        foreach( UISprite sp in sprite )
        {
            if(sp.name.Equals("BoxTitle"))
            {
                // The sprite name gets the current language code appended, giving one title image
                // per language.
                sp.spriteName = "board_title_" + Extern.GetLanguage();
            }
       
            if(sp.name.Equals("RewardBg"))
            {
                sp.spriteName = "board_reward_" + Extern.GetLanguage();
            }       
        }
    }
    
    
    /// <summary>
    /// Close passes this method's name to Extern.DisAppearBox, which runs it after the box's exit.
    /// It counts the completed tasks and passes that count to the board building's ChangeMotion,
    /// then destroys the popup and this component's object.
    /// </summary>
    void DeleteTaskBoardBox()
    {
        Extern.RemovePopupList(m_BoxObj);
        Extern.DestroyExplainBox();
        
        int byCompleteCount = 0;
        
        for (int i = 0; i < Extern.m_Task.Count; ++i)
        {
            if (Extern.m_Task[i].IsComplete())
                byCompleteCount++;
        }
        
        WorldManager.GetPtr().m_TaskBoardBuilding.ChangeMotion(byCompleteCount);
        
        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }
    
    void Close()
    {
        // Skipped if the background was never found or is already destroyed.
        if (m_BoxBgObj)
        {
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteTaskBoardBox");
        }
    }
    
    void InitButton()
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
        foreach (UIButton btn in buttons)
        {
            // Each prefab button calls the method on this component whose name equals the button's
            // name (OkBtn, CloseBtn, GarbageBtn), so renaming either side breaks the click.
            EventDelegate ed = new EventDelegate( this, btn.name );
            EventDelegate.Add(btn.onClick, ed);
            if (btn.name.Equals("OkBtn"))
            {
                m_OkBtn = btn;
                m_OkDia = btn.GetComponentInChildren<UILabel>();
            }
            
            if (btn.name.Equals("CloseBtn"))
            {
                m_CloseBtn = btn;
            }
        }
    }
    
    void CloseBtn()
    {
        
        
        
        // Any active tutorial manager blocks closing; the same guard stops discarding and
        // confirming below.
        if( WorldManager.GetPtr().m_TutorialManager )
            return;
        
        Close();
    }
    
    void GarbageBtn()
    {
        if( WorldManager.GetPtr().m_TutorialManager )
            return;
        
        Sound.Play(Sound.SND.DONE);
        
        // Asks the server to discard the selected task; the reply replaces it and may start a
        // cooldown.
        SendTaskBoardDiscardPacket(m_ChoiceIndex);
    }

    void OkBtn()
    {
        
        
        if( WorldManager.GetPtr().m_TutorialManager )
            return;
        
        
        Sound.Play(Sound.SND.DONE);
        
        // Three cases. If a cooldown is running, the player pays its diamond cost (GetDiaFromTime)
        // to end it. If every requirement is met, the task is completed for 0 diamonds. Otherwise
        // the shortfall box opens so the missing items can be bought.
        Task task = Extern.m_Task[m_ChoiceIndex];
        // 쿨타임
        if (task.m_CoolTime.Ticks > 0)
        {
            int byDia = Extern.GetDiaFromTime(task.m_CoolTime);
            SendTaskBoardCoolDownPacket(m_ChoiceIndex, byDia);

        }
        // 보상 받기
        else if (task.IsComplete())
        {
            SendTaskBoardCompletePacket(m_ChoiceIndex, 0);
        }
        // 재료, 도구, 보물이 부족하다
        else
        {
            CreateNotEnoughBox();
        }
        
              
    }
    
    
    void CreateNotEnoughBox()
    {
        // Hides this popup while the shortfall box is open; CompleteWithDia makes it visible
        // again.
        m_BoxPanel.alpha = 0.0f;
        
        GameObject obj = new GameObject("NotEnoughBox");
        NotEnoughBox box = obj.AddComponent(typeof(NotEnoughBox)) as NotEnoughBox;
        // Hands over the current shortfall lists and CompleteWithDia as the callback that receives
        // the diamond price.
        box.InitNotEnoughBox(m_BoxPanel, 0, 0, m_NotEnoughTreasureList, m_NotEnoughResList, m_NotEnoughToolList, CompleteWithDia);
    }
    
    /// <summary>
    /// Called back by NotEnoughBox with the diamonds agreed. It completes the selected task through
    /// the same request as a normal completion, only with a non-zero price.
    /// </summary>
    void CompleteWithDia(int dia)
    {
        m_BoxPanel.alpha = 1.0f;
        
        SendTaskBoardCompletePacket(m_ChoiceIndex, dia);
        
        GoogleAnalyticsManager.GetPtr().LogEvent("즉시완료", "택배", string.Empty, 1);
    }
    
    
    void CreateCell()
    {
        // Lays cells out in a row at x = -240 + cnt*160, so slots 0..3 sit at -240, -80, 80 and
        // 240.
        for (int cnt = 0; cnt < MAX_CELL; ++cnt)
        {
            GameObject obj = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/TaskBoardCell"));
            obj.transform.parent = m_BoxBgObj.transform;
            obj.transform.localPosition = new Vector3(-240 + (cnt * 160), 0, 0);
            obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            
            // The "TaskBoardCell_<n>" suffix is parsed back into a slot by ClickItem, and
            // "TaskCell_<n>" by ClickCell.
            obj.name = "TaskBoardCell_" + cnt;
            
            UIButton btn = obj.GetComponentInChildren<UIButton>();
            btn.name = "TaskCell_" + cnt;
            
            // The delegate's single parameter is set to the button's GameObject, so ClickCell
            // receives the clicked button and reads its name.
            EventDelegate ed = new EventDelegate(this, "ClickCell");
            ed.parameters[0] = new EventDelegate.Parameter();
            ed.parameters[0].obj = btn.gameObject;
            ed.parameters[0].expectedType = typeof(GameObject);
            
            EventDelegate.Add(btn.onClick, ed);

            // Stores this cell's widgets on Extern.m_Task[cnt]; from here on the Task object, not
            // this class, holds the references UpdateCell and CheckCoolDown write to.
            UITexture[] icons = obj.GetComponentsInChildren<UITexture>();
            foreach (UITexture icon in icons)
            {
                if (icon.name.Equals("Icon_0"))
                {
                    Extern.m_Task[cnt].m_Icon[0] = icon;
                    Extern.m_Task[cnt].label_Cnt[0] = icon.GetComponentInChildren<UILabel>();
                }
                if (icon.name.Equals("Icon_1"))
                {
                    Extern.m_Task[cnt].m_Icon[1] = icon;
                    Extern.m_Task[cnt].label_Cnt[1] = icon.GetComponentInChildren<UILabel>();
                }
            }
            
            UISprite[] sprites = obj.GetComponentsInChildren<UISprite>();
            foreach (UISprite sp in sprites)
            {
                if (sp.name.Equals("Check"))
                {
                    Extern.m_Task[cnt].m_Check = sp;
                }
                if (sp.name.Equals("CoolDown"))
                {
                    Extern.m_Task[cnt].m_Timer = sp;
                    Extern.m_Task[cnt].labelCoolTime = sp.GetComponentInChildren<UILabel>();
                }
            }
            
            m_Cell.Add(obj);
            m_CellButton.Add(btn);
        }
        // Initial fill: contents, then cell sprites and reward panel, then shortfall lists for
        // slot 0.
        UpdateCell();
        UpdateCellImage();
        CheckNotEnoughItem();
    }
    
    /// <summary>
    /// Two passes over the tasks. The first hides every check, timer and icon and clears every
    /// label. The second shows only what each task needs, so stale icons from a replaced task never
    /// remain.
    /// </summary>
    void UpdateCell()
    {
        Debug.Log("UpdateCell ");
        Debug.Log("Extern.m_Task.Count " + Extern.m_Task.Count);
        
        for (int i = 0; i < Extern.m_Task.Count; ++i)
        {
            Task task = Extern.m_Task[i];
            
            task.m_Check.enabled = false;
            task.m_Timer.enabled = false;
            task.labelCoolTime.text = string.Empty;
            
            for (int j = 0; j < 2; ++j)
            {
                task.m_Icon[j].enabled = false;
                task.label_Cnt[j].text = string.Empty;
            }
        }
        
        for (int i = 0; i < Extern.m_Task.Count; ++i)
        {
            Task task = Extern.m_Task[i];
            
            // One running index shared by resources, tools and treasures, filled in that order.
            // For example, one resource and one tool land in icon 0 and icon 1.
            int num = 0;
            
            for (int j = 0; j < task.m_Res.Count; ++j)
            {
                task.m_Icon[num].enabled = true;
                
                Extern.ChangeUITextures(task.m_Icon[num], "Devil/Textures/ProductIcon/icon_" + (int)task.m_Res[j].Key, 0.8f);
                
                // m_Complete[num] records whether that requirement is met, from UpdateLabel's
                // result.
                task.m_Complete[num] = UpdateLabel(task.label_Cnt[num], WorldManager.GetPtr().m_Chief.GetResourceItemCount(task.m_Res[j].Key), task.m_Res[j].Value);
                
                // Renames the icon button to "res_<id>" (or "tool_" or "treasure_") so ClickItem
                // can tell the kind from its name.
                SetButtonEventFunc(task.m_Icon[num].GetComponent<UIButton>(), "res_" + (int)task.m_Res[j].Key);
                
                ++num;
            }
            
            for (int j = 0; j < task.m_Tool.Count; ++j)
            {
                task.m_Icon[num].enabled = true;
                
                Extern.ChangeUITextures(task.m_Icon[num], "Devil/Textures/ProductIcon/icon_" + (int)task.m_Tool[j].Key, 0.8f);
                
                task.m_Complete[num] = UpdateLabel(task.label_Cnt[num], WorldManager.GetPtr().m_Chief.GetToolItemCount(task.m_Tool[j].Key), task.m_Tool[j].Value);
                
                SetButtonEventFunc(task.m_Icon[num].GetComponent<UIButton>(), "tool_" + (int)task.m_Tool[j].Key);
                
                ++num;
            }
            
            for (int j = 0; j < task.m_Treasure.Count; ++j)
            {
                task.m_Icon[num].enabled = true;
                
                Extern.ChangeUITextures(task.m_Icon[num], "Devil/Textures/ProductIcon/icon_" + (int)task.m_Treasure[j].Key, 0.8f);
                
                task.m_Complete[num] = UpdateLabel(task.label_Cnt[num], WorldManager.GetPtr().m_Chief.GetTreasureItemCount(task.m_Treasure[j].Key), task.m_Treasure[j].Value);
                
                SetButtonEventFunc(task.m_Icon[num].GetComponent<UIButton>(), "treasure_" + (int)task.m_Treasure[j].Key);
                
                ++num;
            }
            
            // With no cooldown, the check mark shows only when the task is complete. During a
            // cooldown, the timer and remaining time are shown instead.
            if (task.m_CoolTime.Ticks <= 0)
            {
                if (task.IsComplete())
                {
                    task.m_Check.enabled = true;
                }
                else
                {
                    task.m_Check.enabled = false;
                }
            }
            else
            {
                task.m_Timer.enabled = true;
                task.labelCoolTime.text = Extern.GetRemainderTimeFromString(task.m_CoolTime);
            }
        }
    }
    
    void SetButtonEventFunc(UIButton btn, string name)
    {
        // The renamed button's name carries the item kind and id read by ClickItem and the
        // WorldManager click handlers.
        btn.name = name;
        
        EventDelegate ed = new EventDelegate(this, "ClickItem");
        ed.parameters[0] = new EventDelegate.Parameter();
        ed.parameters[0].obj = btn.gameObject;
        ed.parameters[0].expectedType = typeof(GameObject);
        
        EventDelegate.Add(btn.onClick, ed);
    }
    
    void ClickItem(GameObject obj)
    {
        // The icon's direct parent must be the cell root named "TaskBoardCell_<n>"; that suffix
        // selects the slot before the item click is forwarded.
        GameObject parent = obj.transform.parent.gameObject;
        
        if (parent.name.Contains("TaskBoardCell_"))
        {
            int idx = Convert.ToInt32(parent.name.Replace("TaskBoardCell_", string.Empty));
            ClickCellFromItem(idx);
            
            Sound.Play(Sound.SND.DONE);
            
            // The name prefix picks which WorldManager handler gets the icon.
            if (obj.name.Contains("res"))
            {
                WorldManager.GetPtr().ClickResource(obj);
            }

            if (obj.name.Contains("tool"))
            {
                WorldManager.GetPtr().ClickTool(obj);
            }

            if (obj.name.Contains("treasure"))
            {
                WorldManager.GetPtr().ClickTreasure(obj);
            }

        }
    }
    
    /// <summary>
    /// Writes "have/need", with the have part red via NGUI colour tags when short. For example,
    /// have 3 and need 5 gives "[FF0000]3/[-]5" and returns false, while have 5 and need 5 gives
    /// "5/5" and true.
    /// </summary>
    bool UpdateLabel(UILabel label, int have_cnt, int require_cnt)
    {
        if (have_cnt >= require_cnt)
        {
            label.text = have_cnt + "/" + require_cnt;
            return true;
        }
        
        label.text = "[FF0000]" + have_cnt + "/[-]" + require_cnt;
        return false;
    }
    
    void ClickCell(GameObject btnObj)
    {
        // Selection changes only while OK is enabled, that is, while no request is pending.
        // "TaskCell_2" parses to slot 2, and nothing is redrawn if that slot is already selected.
        if (m_OkBtn.isEnabled)
        {
            int idx = Convert.ToInt32(btnObj.name.Replace("TaskCell_", string.Empty));
            if (m_ChoiceIndex != idx)
            {
                m_ChoiceIndex = idx;
                
                UpdateCellImage();
                
                CheckNotEnoughItem();            
            }
        }
    }
    
    void ClickCellFromItem(int idx)
    {
        if (m_OkBtn.isEnabled)
        {
            if (m_ChoiceIndex != idx)
            {
                m_ChoiceIndex = idx;
                
                UpdateCellImage();
                
                CheckNotEnoughItem();            
            }
        }
    }
    
    /// <summary>
    /// Rebuilds the shortfall lists for the selected task only. For example, need 5 with 2 owned
    /// adds the pair (item, 3).
    /// </summary>
    void CheckNotEnoughItem()
    {
        m_NotEnoughResList.Clear();
        m_NotEnoughToolList.Clear();
        m_NotEnoughTreasureList.Clear();
        
        Task task = Extern.m_Task[m_ChoiceIndex];
        
        for (int i = 0; i < task.m_Res.Count; ++i)
        {
            int have = WorldManager.GetPtr().m_Chief.GetResourceItemCount(task.m_Res[i].Key);
            int need = task.m_Res[i].Value;
            
            if (have < need)
                m_NotEnoughResList.Add(new KeyValuePair<ResourceItems, int>(task.m_Res[i].Key, need - have));
        }
        
        for (int i = 0; i < task.m_Tool.Count; ++i)
        {
            int have = WorldManager.GetPtr().m_Chief.GetToolItemCount(task.m_Tool[i].Key);
            int need = task.m_Tool[i].Value;
            
            if (have < need)
                m_NotEnoughToolList.Add(new KeyValuePair<ToolItems, int>(task.m_Tool[i].Key, need - have));
        }
        
        for (int i = 0; i < task.m_Treasure.Count; ++i)
        {
            int have = WorldManager.GetPtr().m_Chief.GetTreasureItemCount(task.m_Treasure[i].Key);
            int need = task.m_Treasure[i].Value;
            
            if (have < need)
                m_NotEnoughTreasureList.Add(new KeyValuePair<TreasureItems, int>(task.m_Treasure[i].Key, need - have));
        }
    }
    
    /// <summary>
    /// Chooses each cell's sprite from two facts. With no cooldown it is board_box_1 when selected,
    /// else board_box_0. During a cooldown it is board_box_3 when selected, else board_box_2. The
    /// reward panel is then redrawn.
    /// </summary>
    void UpdateCellImage()
    {
        for (int i = 0; i < m_CellButton.Count; ++i)
        {
            if (Extern.m_Task[i].m_CoolTime.Ticks <= 0)
            {
                if (m_ChoiceIndex == i)
                {
                    m_CellButton[i].normalSprite = "board_box_1";
                }
                else
                {
                    m_CellButton[i].normalSprite = "board_box_0";
                }
            }
            else
            {
                if (m_ChoiceIndex == i)
                {
                    m_CellButton[i].normalSprite = "board_box_3";
                }
                else
                {
                    m_CellButton[i].normalSprite = "board_box_2";
                }
            }
        }

        UpdateReward();
    }
    
    void UpdateReward()
    {
        Task task = Extern.m_Task[m_ChoiceIndex];
        
        UILabel label = m_RewardExp.GetComponentInChildren<UILabel>();
        // The experience text goes through the board's buff bonus, while gold is shown as "x" plus
        // the raw amount.
        label.text = BuffManager.GetPtr().BuffBonusPercent( BuildingNames.TASK_BOARD, task.m_Exp);
        
        label = m_RewardGold.GetComponentInChildren<UILabel>();
        label.text = "x" + task.m_Gold;
        
        // OK sprite: board_btn_1 when ready to complete, board_btn_0 when items are missing,
        // board_btn_3 during a cooldown.
        if (task.m_CoolTime.Ticks <= 0)
        {
            if (task.IsComplete())
            {
                m_OkBtn.normalSprite = "board_btn_1";
            }
            else
            {
                m_OkBtn.normalSprite = "board_btn_0";
            }
        }
        else
        {
            m_OkBtn.normalSprite = "board_btn_3";
        }
    }
    
    void CheckCoolDown()
    {
        // Update can run before the tasks exist, so a null list is skipped.
        if (Extern.m_Task == null)
            return;
        
        for (int i = 0; i < Extern.m_Task.Count; ++i)
        {
            // 쿨타임이음
            if (Extern.m_Task[i].m_CoolTime.Ticks > 0)
            {
                Extern.m_Task[i].labelCoolTime.text = Extern.GetRemainderTimeFromString(Extern.m_Task[i].m_CoolTime);
                
                // Once remaining time drops below zero, a free cooldown clear (0 diamonds) is
                // requested. The m_OkBtn.isEnabled check stops repeat sends every frame, because
                // the send disables OK until the reply arrives.
                if (Extern.GetRemainderTimeFromSecond(Extern.m_Task[i].m_CoolTime) < 0 && m_OkBtn.isEnabled)
                {
                    SendTaskBoardCoolDownPacket(i, 0);
                }
            }
        }
    }
    
    void CheckOkDia()
    {
        if (Extern.m_Task == null || Extern.m_Task.Count != MAX_CELL)
            return;
        
        // During a cooldown, the OK label shows the diamond price to skip it; otherwise the label
        // is cleared.
        if (Extern.m_Task[m_ChoiceIndex].m_CoolTime.Ticks > 0)
        {
            m_OkDia.text = "x" + Extern.GetDiaFromTime(Extern.m_Task[m_ChoiceIndex].m_CoolTime);
        }
        else
        {
            m_OkDia.text = string.Empty;
        }
    }
    
    
    
    void SendTaskBoardCompletePacket(int slot, int dia)
    {
        // Each request lives on a new "Request" GameObject, and its reply comes back through
        // RecvFun.
        Request req_ = new GameObject("Request").AddComponent<Request>();
        
        req_.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req_.JsonInsertInt(slot, "slot_id");
        req_.JsonInsertInt(dia, "require_dia");
        req_.JsonAsk(Network.CMD.BOARD_TASKBOARD_COMPLETE, false);
        req_.RecvFun = RecvTaskBoardCompletePacket;
        
        // Blocks OK and Close until the reply handler, or CompleteDone's tween, re-enables them.
        NotButtonClick();
    }
    
    void RecvTaskBoardCompletePacket(Request req)
    {
        JSONNode result = req.GetRecvBuf();
        
        // A result of 0 means success; any other code is passed to NetError and the buttons are
        // re-enabled.
        int ret = result["result"].AsInt;
        
        switch (ret)
        {
            case 0:
                
                Sound.Play(Sound.SND.GET);
                
                // Hides the reward icons during the fly-out effect; CompleteDone shows them again.
                m_RewardExp.alpha = 0.0f;
                m_RewardGold.alpha = 0.0f;
                
                m_CompleteData = result;
                
                

                // Local totals are not updated until CompleteDone, so the server total minus the
                // local total is the gain. For example, local gold 100 and server gold 150 plays
                // an effect of 50.
                int exp1 = WorldManager.GetPtr().m_Chief.m_Exp.INT;
                int exp2  = result["output"]["chief"]["exp"].AsInt;
                WorldManager.GetPtr().QuestRewardEffect(new Vector3(-80.0f, -160.0f, 0.0f), WorldManager.GetPtr().m_XpPos, exp2 - exp1, "icon_xp");

                   
                int gol1 = WorldManager.GetPtr().m_Chief.m_Gold.INT;
                int gol2 = result["output"]["chief"]["gold"].AsInt;
                WorldManager.GetPtr().QuestRewardEffect(new Vector3(40.0f, -160.0f, 0.0f), WorldManager.GetPtr().m_GoldPos, gol2 - gol1, "icon_gold");
                
                // CompleteDone runs one second later. Meanwhile the selected cell slides 700 units
                // down over 0.2 seconds.
                Invoke("CompleteDone", 1.0f);
                
                
                
                Vector3 pos = m_Cell[m_ChoiceIndex].transform.localPosition;
                
                TweenPosition tp = m_Cell[m_ChoiceIndex].AddComponent<TweenPosition>();
                tp.from = pos;
                pos.y -= 700;
                tp.to = pos;
                tp.duration = 0.2f;
                
                QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.TASKBOARD, 10115, 1);
                
                AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.TASKBOARD, 1);
                
                GoogleAnalyticsManager.GetPtr().LogEvent("택배", "택배이용", string.Empty, 1);
            
                break;
                
            default:
            {
                Network.GetPtr().NetError(ret);
                EnableButtonClick();                
                break;
            }
        }
    }
    
    /// <summary>
    /// Applies the stored reply. The slot comes from the server's board data rather than
    /// m_ChoiceIndex, and the task is cleared and refilled from it. Money, experience and every
    /// view are updated, then the selected cell slides in from y=300 back to 0.
    /// </summary>
    void CompleteDone()
    {
        m_RewardExp.alpha = 1.0f;
        m_RewardGold.alpha = 1.0f;
        int slot = m_CompleteData["output"]["board"]["slot"].AsInt;
        
        Extern.SetServerTime( m_CompleteData["output"]["datetime"].Value );
                
        Extern.m_Task[slot].ClearTaskBoard();
        Extern.m_Task[slot].UpdateTaskInfo(m_CompleteData["output"]["board"]);
        
        WorldManager.GetPtr().m_Chief.SetUpdateMoney( m_CompleteData["output"] );
        WorldManager.GetPtr().m_Chief.SetUpdateExp( m_CompleteData["output"]["chief"]["exp"].AsInt );
        
        
        UpdateCell();
        UpdateCellImage();
        CheckNotEnoughItem();
        
        Vector3 pos = m_Cell[m_ChoiceIndex].transform.localPosition;
        pos.y = 300;
        TweenPosition tp = m_Cell[m_ChoiceIndex].AddComponent<TweenPosition>();
        tp.from = pos;
        tp.to = new Vector3(pos.x, 0, pos.z);
        tp.duration = 0.2f;
        // The tween's finish callback is the only place the buttons are re-enabled after a
        // successful completion.
        tp.callWhenFinished = "EnableButtonClick";
        tp.eventReceiver = this.gameObject;
    }
    
    /// <summary>
    /// Disables the two buttons; ClickCell, ClickCellFromItem and CheckCoolDown also read
    /// m_OkBtn.isEnabled as a "request pending" flag.
    /// </summary>
    void NotButtonClick()
    {
        m_OkBtn.isEnabled = false;
        m_CloseBtn.isEnabled = false;
    }
    
    void EnableButtonClick()
    {
        m_OkBtn.isEnabled = true;
        m_CloseBtn.isEnabled = true;
    }
    
    
    
    
    
    
    void SendTaskBoardDiscardPacket(int slot)
    {
        Request req_ = new GameObject("Request").AddComponent<Request>();
        
        req_.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req_.JsonInsertInt(slot, "slot_id");
        req_.JsonAsk(Network.CMD.BOARD_TASKBOARD_DISCARD, false);
        req_.RecvFun = RecvTaskBoardDiscardPacket;
        
        NotButtonClick();
    }
    
    void RecvTaskBoardDiscardPacket(Request req)
    {
        JSONNode result = req.GetRecvBuf();
        
        int ret = result["result"].AsInt;
        
        switch (ret)
        {
            case 0:

                Sound.Play(Sound.SND.DELETE);
                
                Extern.SetServerTime( result["output"]["datetime"].Value );
                
                int slot = result["output"]["board"]["slot"].AsInt;
                
                string cool = result["output"]["board"]["cooldown"].Value;
                // The reply's cooldown timestamp is parsed with the fixed "yyyy-MM-dd HH:mm:ss"
                // pattern and invariant culture, so device locale cannot change the parse.
                Extern.m_Task[slot].m_CoolTime = DateTime.ParseExact(cool, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Extern.m_Task[slot].ClearTaskBoard();
                Extern.m_Task[slot].UpdateTaskInfo(result["output"]["board"]);
                
                
                UpdateCell();
                UpdateCellImage();
                EnableButtonClick();
            
                break;
                
            default:
            {
                Network.GetPtr().NetError(ret);
                EnableButtonClick();                
                break;
            }
        }
    }
    
    
    void SendTaskBoardCoolDownPacket(int slot, int dia)
    {
        Request req_ = new GameObject("Request").AddComponent<Request>();
        
        req_.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req_.JsonInsertInt(slot, "slot_id");
        
        req_.JsonInsertInt(dia, "require_dia");
        
        req_.JsonAsk(Network.CMD.BOARD_TASKBOARD_COOLDOWN, false);
        req_.RecvFun = RecvTaskBoardCoolDownPacket;
        
        NotButtonClick();
    }
    
    void RecvTaskBoardCoolDownPacket(Request req)
    {
        JSONNode result = req.GetRecvBuf();
        
        int ret = result["result"].AsInt;
        
        switch (ret)
        {
            case 0:
                
                Extern.SetServerTime( result["output"]["datetime"].Value );
                
                int slot = result["output"]["board"]["slot"].AsInt;
                // The task is refreshed from the reply's board data, and SetUpdateMoney applies
                // the diamonds spent. The shortfall lists are recomputed because the selected task
                // may have changed state.
                Extern.m_Task[slot].UpdateTaskInfo(result["output"]["board"]);
                
                UpdateCell();
                UpdateCellImage();
                
                WorldManager.GetPtr().m_Chief.SetUpdateMoney( result["output"] );
                
                CheckNotEnoughItem();
            
                EnableButtonClick();
                
                break;
                
            default:
            {
                Network.GetPtr().NetError(ret);
                EnableButtonClick();
                break;
            }
        }
    }
}
