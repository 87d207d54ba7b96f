/*
 * Shows the mini-game success popup and sends the final result to the server, passing isAdv on as
 * is_adv. Init sends either the building-game result (hunting, mining, woodcutting) or the mart
 * cashier result, then builds the panel and the character animation. The reply handler updates the
 * chief, buildings, guest and quests, and fills the reward scroll through CreateScroll. ClickOk
 * removes the popup, releases the manager of the current mini-game and ends the mini-game. isAdv
 * is also kept in Extern.isAdv_cashier, which the mart reply reads to double the gold it shows.
 */
using UnityEngine;

public class ResultSuccessPopup : MonoBehaviour {

    private GameObject m_objPopupPrefab;
    private GameObject m_CharacterBonePrefab;
    private GameObject m_objBgBox = null;
    private UIPanel m_BgPanel;
    private UISprite m_spBonus;
    private UILabel m_lbBonus;
    private UILabel m_lbExplain;
    private int m_isAdv = 0;

    public void Init(int isAdv)
    {
        // Stored globally because RecvMartGameResultPacket reads this value later rather than
        // receiving the argument.
        Extern.isAdv_cashier = isAdv;
        if (WorldManager.GetPtr().m_PlayingMiniGameType != MiniGameTypes.CASHIER)
        {
            // The request goes out before the panel exists, but both reply handlers write into
            // m_objPopupPrefab, and the mart handler also writes into m_spBonus and m_lbBonus.
            // They therefore depend on the reply being handled after Init has finished.
            SendBuildingGameResultPacket(isAdv);
        }
        else
        {
            SendMartGameResultPacket(isAdv);
        }

        GameObject uiRoot = GameObject.Find("UI Root");
        m_objPopupPrefab = Instantiate(Resources.Load("Over100/Prefabs/Result/Minigame_Success_Panel")) as GameObject;
        m_objPopupPrefab.transform.parent = uiRoot.transform;
        m_objPopupPrefab.transform.localScale = new Vector3(1, 1, 1);
        m_BgPanel = m_objPopupPrefab.GetComponent<UIPanel>();

        // GameObject.Find returns only active objects, so this finds the box in the panel just
        // built as long as no other active object has the same name.
        m_objBgBox = GameObject.Find("SuccessBoxBg");
        Extern.AppearBox(m_objBgBox);

        // The first UIButton found under the panel is used as the OK button.
        UIButton btn = m_BgPanel.GetComponentInChildren<UIButton>();
        EventDelegate evt = new EventDelegate(ClickOk);
        EventDelegate.Add(btn.onClick, evt);

        UISprite[] sprites = m_BgPanel.GetComponentsInChildren<UISprite>();
        foreach (UISprite sprite in sprites)
        {
            if (sprite.name.Equals("Bonus"))
            {
                m_spBonus = sprite;
            }
        }

        UILabel[] labels = m_BgPanel.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            if (label.name.Equals("Bonus_Count"))
            {
                m_lbBonus = label;
            }
            else if (label.name.Equals("labelExplain"))
            {
                m_lbExplain = label;
            }
        }

        // These lines require the prefab to contain children named labelExplain, Bonus and
        // Bonus_Count, found by the loops above.
        m_lbExplain.text = Extern.GetMsg("MINIGAME_SUCCESS");

        // The bonus sprite and count stay hidden until the mart reply turns them on; the
        // building-game reply never shows them.
        m_spBonus.enabled = false;
        m_lbBonus.enabled = false;
        m_lbBonus.text = string.Empty;

        InsertBone();
    }

    private void InsertBone()
    {
        // The code after this switch needs one of these four types to have matched, because it
        // uses m_CharacterBonePrefab directly.
        switch (WorldManager.GetPtr().m_PlayingMiniGameType)
        {
            case MiniGameTypes.HUNTING:
                m_CharacterBonePrefab = Instantiate(Resources.Load("Over100/Prefabs/Hunting/HuntingResultChar")) as GameObject;
                break;

            case MiniGameTypes.CASHIER:
                m_CharacterBonePrefab = Instantiate(Resources.Load("Over100/Prefabs/Casher/CasherResultChar")) as GameObject;
                break;

            case MiniGameTypes.MINING:
                m_CharacterBonePrefab = Instantiate(Resources.Load("Over100/Prefabs/Mine/MineResultChar")) as GameObject;
                break;

            case MiniGameTypes.WOODCUTTING:
                m_CharacterBonePrefab = Instantiate(Resources.Load("Over100/Prefabs/Cutting/CuttingResultChar")) as GameObject;
                break;
        }

        GameObject boneRoot = GameObject.Find("CharacterBone");
        m_CharacterBonePrefab.transform.parent = boneRoot.transform;
        m_CharacterBonePrefab.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_CharacterBonePrefab.transform.localPosition = new Vector3(-250.0f, 140.0f, 0.0f);
        m_CharacterBonePrefab.layer = LayerMask.NameToLayer("SMOOTH");

        SmoothMoves.BoneAnimation bone = m_CharacterBonePrefab.GetComponent<SmoothMoves.BoneAnimation>();
        bone.Play("success");
    }
    
    private void Release()
    {
        // Unity's Destroy takes effect at the end of the frame, so ClickOk keeps running after
        // this call.
        Destroy(m_CharacterBonePrefab);
        Destroy(m_objPopupPrefab);
        Destroy(gameObject);
    }

    /// <summary>
    /// EndMiniGame is called only after the manager for the current mini-game type has been
    /// released.
    /// </summary>
    public void ClickOk()
    {
        Release();
        switch (WorldManager.GetPtr().m_PlayingMiniGameType)
        {
            case MiniGameTypes.HUNTING:
                HuntingGameManager.GetPtr().Release();

                break;
            case MiniGameTypes.CASHIER:
                CasherGameManager.GetPtr().Release();

                break;

            case MiniGameTypes.MINING:
                MineGameManager.GetPtr().Release();

                break;

            case MiniGameTypes.WOODCUTTING:
                CuttingGameManager.GetPtr().Release();

                break;
        }

        WorldManager.GetPtr().EndMiniGame();
    }

    /// <summary>
    /// Adds one cell per reward in this order: exp, gold, each resource entry, each treasure entry.
    /// Each icon name is "icon_" plus the item id.
    /// </summary>
    private void CreateScroll(SimpleJSON.JSONNode data)
    {
        UIScrollView scroll = m_objPopupPrefab.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_objPopupPrefab.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_objPopupPrefab.GetComponentInChildren<UIPanel>();

        int cellCount = 0;
        //===============EXP 출력==============
        int exp = data["exp"].AsInt;
        // A value of zero or less adds no cell. With exp 0 and gold 50, for example, the gold cell
        // gets index 0.
        if (exp > 0)
        {
            Extern.SetScrollCell(cellCount, exp.ToString(), grid, "icon_xp");
            cellCount++;
        }

        //==============GOLD 출력===============
        int gold = data["gold"].AsInt;
        if (gold > 0)
        {
            string goldStr = string.Empty;
            // For the cashier game, the gold text comes from BuffManager's bonus formatting for
            // the mart cashier building instead of the plain number.
            if(WorldManager.GetPtr().m_PlayingMiniGameType == MiniGameTypes.CASHIER)
                goldStr = BuffManager.GetPtr().BuffBonusPercent(BuildingNames.JURASSIC_MART_CASHIER, gold);
            else
                goldStr = gold.ToString();

            Extern.SetScrollCell(cellCount, goldStr, grid, "icon_gold");
            cellCount++;
        }

        //==============RESOURCE 출력===============
        SimpleJSON.JSONNode resourceArray = data["resource"];

        // Each entry supplies an item id and a count; the count is shown as its raw string value.
        for (int i = 0; i < resourceArray.Count; i++)
        {
            cellCount++;
            int resourceItemID = resourceArray[i]["item"].AsInt;
            Extern.SetScrollCell(cellCount, resourceArray[i]["count"].Value.ToString(), grid, ("icon_" + resourceItemID));
        }

        //==============TREASURE 출력===============
        SimpleJSON.JSONNode treasureArray = data["treasure"];

        for (int i = 0; i < treasureArray.Count; i++)
        {
            cellCount++;
            int treasureItemID = treasureArray[i]["item"].AsInt;
            Extern.SetScrollCell(cellCount, treasureArray[i]["count"].Value.ToString(), grid, ("icon_" + treasureItemID));
        }

        //===============재배치==================
        grid.Reposition();
        panel.Refresh();

        // Dragging is turned off once the repositioned cells fit inside the view.
        scroll.disableDragIfFits = true;
    }

    /// <summary>
    /// Wrappers with no parameters that send 0 or 1, so they can be hooked up where a callback
    /// takes no argument.
    /// </summary>
    public void SendBuildingGameResultPacketNormal()
    {
        SendBuildingGameResultPacket(0);
    }

    public void SendBuildingGameResultPacketDouble()
    {
        SendBuildingGameResultPacket(1);
    }

    /// <summary>
    /// Builds one BUILDING_GAME_RESULT request from the active mini-game manager: building id, game
    /// id, resource kind, success count, continue count and is_adv. CASHIER matches no case here;
    /// Init sends that type through SendMartGameResultPacket instead.
    /// </summary>
    public void SendBuildingGameResultPacket(int isAdv)
    {
        Request req = new GameObject("Request").AddComponent<Request>();
        req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");

        switch (WorldManager.GetPtr().m_PlayingMiniGameType)
        {
            case MiniGameTypes.HUNTING:
                req.JsonInsertInt((int)BuildingNames.HUNTERS_HUT, "building_id");
                req.JsonInsertString(Extern.m_MiniGameID, "game_id");
                req.JsonInsertInt(HuntingGameManager.GetPtr().m_DinosaurKind, "resource_id");
                req.JsonInsertInt(HuntingGameManager.GetPtr().m_HuntingSuccessCount, "success");
                req.JsonInsertInt(HuntingGameManager.GetPtr().m_ContinueCount, "continue");
                req.JsonInsertInt(isAdv, "is_adv");
                break;

            case MiniGameTypes.MINING:
                req.JsonInsertInt((int)BuildingNames.PICKAXE, "building_id");
                req.JsonInsertString(Extern.m_MiniGameID, "game_id");
                req.JsonInsertInt(MineGameManager.GetPtr().m_MinenalKind, "resource_id");
                req.JsonInsertInt(MineGameManager.GetPtr().m_MineralSuccessCount, "success");
                req.JsonInsertInt(MineGameManager.GetPtr().m_CountinueCount, "continue");
                req.JsonInsertInt(isAdv, "is_adv");
                break;

            case MiniGameTypes.WOODCUTTING:
                req.JsonInsertInt((int)BuildingNames.SAW, "building_id");
                req.JsonInsertString(Extern.m_MiniGameID, "game_id");
                req.JsonInsertInt(CuttingGameManager.GetPtr().m_WoodKind, "resource_id");
                req.JsonInsertInt(CuttingGameManager.GetPtr().m_CuttingSuccessCount, "success");
                req.JsonInsertInt(CuttingGameManager.GetPtr().m_ContinueCount, "continue");
                req.JsonInsertInt(isAdv, "is_adv");
                break;
        }

        // The handler is attached to the same Request object, so RecvBuildingGameResultPacket can
        // read back the parameters set above.
        req.JsonAsk(Network.CMD.BUILDING_GAME_RESULT, false);
        req.RecvFun = RecvBuildingGameResultPacket;
    }

    private void RecvBuildingGameResultPacket(Request req)
    {
        SimpleJSON.JSONNode recvObj = req.GetRecvBuf();
        int result = recvObj["result"].AsInt;
        // Result 0 means success; any other code goes to Network.NetError, and no reward is shown.
        switch (result)
        {
            default:
                Network.GetPtr().NetError(result);
                break;

            case 0:
                // The resource and building ids are read back from the request's own parameters
                // rather than from the reply, so they match what was sent.
                int resourceItemID = System.Convert.ToInt32(req.GetJsonParmeter("resource_id"));
                BuildingNames buildingID = (BuildingNames)(System.Convert.ToInt32(req.GetJsonParmeter("building_id")));

                WorldManager.GetPtr().m_Chief.SetUpdateTicket(recvObj["output"]["chief"]);
                // The building id chooses which main-quest type to check. Each branch then stores
                // the game result in that building's m_BuildingDic entry, which must exist.
                switch (buildingID)
                {
                    case BuildingNames.HUNTERS_HUT:
                        //퀘스트 수주 체크
                        QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.HUNTING_GAME, resourceItemID);
                        WorldManager.GetPtr().m_BuildingDic[buildingID].SetStorageItem(recvObj["output"]["game_result"]);
                        break;

                    case BuildingNames.PICKAXE:
                        //퀘스트 수주 체크
                        QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.MINING_GAME, resourceItemID);
                        WorldManager.GetPtr().m_BuildingDic[buildingID].SetStorageItem(recvObj["output"]["game_result"]);
                        break;

                    case BuildingNames.SAW:
                        //퀘스트 수주 체크
                        QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.WOODCUTTING_GAME, resourceItemID);
                        WorldManager.GetPtr().m_BuildingDic[buildingID].SetStorageItem(recvObj["output"]["game_result"]);
                        break;
                }

                // The same game_result node also fills the reward scroll.
                CreateScroll(recvObj["output"]["game_result"]);

                break;
        }
    }

    /// <summary>
    /// Wrappers with no parameters for the mart request, sending 0 or 1.
    /// </summary>
    public void SendMartGameResultPacketNormal()
    {
        SendMartGameResultPacket(0);
    }

    public void SendMartGameResultPacketDouble()
    {
        SendMartGameResultPacket(1);
    }

    private void SendMartGameResultPacket(int isAdv)
    {
        Debug.LogError("isAdv:   " + isAdv);

        // The grade comes from WorldManager's mapping of the cashier bonus count.
        int grade = (int)WorldManager.GetPtr().GetMiniGameBonusGrade(CasherGameManager.GetPtr().m_BonusCount);

        Request req = new GameObject("Request").AddComponent<Request>();
        req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req.JsonInsertString(Extern.m_GuestID, "guest_id");
        req.JsonInsertString(Extern.m_MiniGameID, "game_id");
        req.JsonInsertInt(grade, "grade");
        req.JsonInsertInt(CasherGameManager.GetPtr().m_ContinueCount, "continue");
        req.JsonInsertInt(isAdv, "is_adv");

        req.JsonAsk(Network.CMD.MART_GAME_RESULT, false);
        req.RecvFun = RecvMartGameResultPacket;
    }

    private void RecvMartGameResultPacket(Request req)
    {
        SimpleJSON.JSONNode recvObj = req.GetRecvBuf();
        int result = recvObj["result"].AsInt;
        switch (result)
        {
            default:
                Network.GetPtr().NetError(result);
                break;

            case 0:
                WorldManager.GetPtr().m_Chief.SetUpdateTicket(recvObj["output"]["chief"]);

                // The guest id from the server marks that guest's mini-game as done.
                // SuccessMiniGame then uses Extern.m_GuestID and the finish value to work out the
                // gold total.
                string guestID = recvObj["output"]["guest"]["guest_id"].Value;
                MartManager.GetPtr().DoneMiniGame(guestID);

                string finishStr = recvObj["output"]["guest"]["finish"].Value;
                int bonusGold = recvObj["output"]["storage"]["bonus"].AsInt;
                int totalGold = MartManager.GetPtr().SuccessMiniGame(Extern.m_GuestID, finishStr);

                // Init set isAdv_cashier. A value of 1 doubles the gold shown, so a total of 120
                // is shown as 240, before CreateScroll applies the buff formatting.
                if (Extern.isAdv_cashier == 1)
                {
                    totalGold = totalGold * 2;
                }

                m_spBonus.enabled = true;
                m_lbBonus.enabled = true;
                // The bonus comes straight from storage.bonus; a bonus of 30, for example, reads
                // "+30".
                m_lbBonus.text = "+" + bonusGold;

                // Only a gold field is built, so the scroll gets no exp cell, and the gold cell is
                // skipped when totalGold is 0 or less.
                SimpleJSON.JSONClass data = new SimpleJSON.JSONClass();
                data["gold"] = totalGold.ToString();
                CreateScroll(data);

                //메인퀘스트 체크
                QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.MART_GAME, (int)ResourceItemID.JURASSIC_LOTTO);

                break;
        }
    }
}
