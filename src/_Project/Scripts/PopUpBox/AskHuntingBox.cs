/*
 * Asks whether to send an idle worker to hunt a given dinosaur. InitAskHuntingBox instantiates the
 * prefab under "UI Root", shows the smithy buff, and fills in the title, buttons, explanation,
 * production time and dinosaur icon. Accepting reserves an idle worker for this dinosaur. It then
 * either sends a worker-resource request or, when tools are missing, opens a NotEnoughBox that can
 * call back with a diamond cost. During the level-1 tutorial, the buttons respond only on specific
 * tutorial pages. A successful reply closes the box and hands the response to the Dinosaur.
 */
using UnityEngine;
using SimpleJSON;

public class AskHuntingBox : MonoBehaviour {
    /// <summary>
    /// Set by InitAskHuntingBox. Its worker, ID, tool check and name drive every part of the box.
    /// </summary>
    public Dinosaur m_Dinosaur;

    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
    private UIPanel m_BoxPanel;

    // Use this for initialization
    void Start () {}
	
	// Update is called once per frame
	void Update () {}


    /// <summary>
    /// Init steps must follow prefab creation, since every lookup below searches m_BoxObj or the
    /// scene for the new objects.
    /// </summary>
    public void InitAskHuntingBox(Dinosaur dino) {
        m_Dinosaur = dino;

        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/AskHuntingBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
        m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

        m_BoxBgObj = GameObject.Find("AskHuntingBoxBg");
        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        // Shows the smithy buff on the box background at a fixed offset.
        BuffManager.GetPtr().CheckBuff(BuildingNames.SMITHY, m_BoxBgObj, new Vector3(-308, 226, 0));

        Extern.AppearBox(m_BoxBgObj);
        LocalizationImg();
        InitButton();
        InitLabel();
        InsertDinoIcon();
        Extern.AddPopupList(m_BoxObj);
    }

    private void LocalizationImg() {
        UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();

        foreach (UISprite sprite in sprites) {
            if (sprite.name.Equals("BoxTitle")) {
                sprite.spriteName = "title_hunting_1_" + Extern.GetLanguage();
                // Resizes the title to the atlas sprite's own size so titles of different widths
                // are not stretched.
                sprite.width = sprite.GetAtlasSprite().width;
                sprite.height = sprite.GetAtlasSprite().height;
            }
        }
    }

    /// <summary>
    /// Invoked by name through DisAppearBox from Close; unregisters the popup and destroys both the
    /// prefab and this object.
    /// </summary>
    private void DeleteAskHuntingBox() {
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    #region InitMethod ---------------------------------------
    private void InitButton() {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach (UIButton button in buttons) {
            if (button.name.Equals("AcceptBtn")) {
                // The sprite only signals whether the required tools are present. The click
                // handler is added either way, and AcceptHunting decides what happens.
                if (m_Dinosaur.CheckRequireTool()) {
                    button.normalSprite = "btn_yes";
                }
                else {
                    button.normalSprite = "btn_not";
                }

                EventDelegate eventDelegate = new EventDelegate(AcceptHunting);
                EventDelegate.Add(button.onClick, eventDelegate);
            }

            if (button.name.Equals("CancelBtn")) {
                EventDelegate eventDelegate = new EventDelegate(ClickCloseBtn);
                EventDelegate.Add(button.onClick, eventDelegate);
            }

            if (button.name.Equals("InfoBtn")) {
                EventDelegate eventDelegate = new EventDelegate(DinosaurInfo);
                EventDelegate.Add(button.onClick, eventDelegate);
            }
        }
    }

    private void InitLabel() {
        UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels) {
            if (label.name.Equals("labelExplain")) {
                label.text = string.Format(Extern.GetMsg("ASK_HUNTING"), m_Dinosaur.m_szName);
            }

            if (label.name.Equals("labelOpenTime")) {
                // Production time comes from WorldManager for this dinosaur as a resource,
                // adjusted by Extern.GetAdjustTime before it is formatted.
                int makeTime = WorldManager.GetPtr().GetMakeTime(m_Dinosaur.m_ID, ITEM_TYPE.RESOURCE, m_Dinosaur.m_WorkTime);
                makeTime = Extern.GetAdjustTime(makeTime);
                label.text = Extern.GetStringTime(makeTime);
            }
        }
    }

    private void InsertDinoIcon() {
        // Uses the first UITexture in the box as the icon slot.
        UITexture texture = m_BoxObj.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + m_Dinosaur.m_ID, 1.2f);
    }
    #endregion

    private void AcceptHunting() {
        // In the level-1 tutorial, accepting works only on page 7, which it also advances.
        if (WorldManager.GetPtr().m_TutorialManager && (WorldManager.GetPtr().m_Chief.m_Lv.INT == 1)) {
            if (WorldManager.GetPtr().m_TutorialManager.m_CurPage != 7) {
                return;
            }

            WorldManager.GetPtr().m_TutorialManager.NextPage();
        }

        // Assigns an idle worker up front. When none is available, the box closes with a
        // lack-of-workers message.
        m_Dinosaur.m_Worker = Extern.GetIdleWorker();

        if (m_Dinosaur.m_Worker) {
            // Clears this worker from any other field dinosaur that references the same worker ID,
            // so the worker is not attached to two dinosaurs.
            for (int index = 0; index < DinosaurManager.GetPtr().m_FieldDino.Count; index++) {
                Dinosaur dino = DinosaurManager.GetPtr().m_FieldDino[index];

                if ((dino != m_Dinosaur) &&
                    (dino.m_Worker != null) &&
                    (dino.m_Worker.m_ID == m_Dinosaur.m_Worker.m_ID)) {
                    dino.m_Worker = null;
                }
            }

            // When no hunting position is free, the box closes with a full-positions message
            // instead of sending a request.
            if (DinosaurManager.GetPtr().IsFightPos()) {
                if (m_Dinosaur.CheckRequireTool()) {
                    SendWorkerResourcePacket(0);
                }
                else {
                    // Tools are missing, so NotEnoughBox offers completion; CompleteWithDia then
                    // sends the request with the chosen diamonds.
                    CreateNotEnoughBox();
                }
            }
            else {
                Close();
                Extern.OkBox(Extern.GetMsg("FULL_HUNTINGPOS"), null);
            }
        }
        else {
            Close();
            Extern.OkBox(Extern.GetMsg("LACK_WORKER"), null);
        }
    }

    private void ClickCloseBtn() {
        // Cancel is ignored throughout the level-1 tutorial.
        if (WorldManager.GetPtr().m_TutorialManager && (WorldManager.GetPtr().m_Chief.m_Lv.INT == 1)) {
            return;
        }

        Close();
    }

    private void Close() {
        if (m_BoxBgObj) {
            Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteAskHuntingBox");
        }
    }

    private void DinosaurInfo() {
        // In the level-1 tutorial, the info button works only on page 3.
        if (WorldManager.GetPtr().m_TutorialManager && (WorldManager.GetPtr().m_Chief.m_Lv.INT == 1)) {
            if (WorldManager.GetPtr().m_TutorialManager.m_CurPage != 3) {
                return;
            }

            WorldManager.GetPtr().m_TutorialManager.NextPage();
        }
        m_BoxPanel.alpha = 0f;

        GameObject obj = new GameObject("DinoInfoBox");
        DinoInfoBox popup = obj.AddComponent("DinoInfoBox") as DinoInfoBox;
        // Passes this box so DinoInfoBox can call ShowDino to bring the faded panel back.
        popup.InitDinoInfoBox(m_BoxPanel, this);
    }

    public void ShowDino() {
        m_BoxPanel.alpha = 1f;
        Extern.AppearBox(m_BoxBgObj);
    }

    private void CreateNotEnoughBox() {
        m_BoxPanel.alpha = 0f;

        GameObject box = new GameObject("NotEnoughBox");
        NotEnoughBox script = box.AddComponent(typeof(NotEnoughBox)) as NotEnoughBox;
        // Passes the dinosaur's missing-tool list and CompleteWithDia as the callback that
        // receives the diamond amount.
        script.InitNotEnoughBox(m_BoxPanel, 0, 0, null, null, m_Dinosaur.m_NotEnoughToolList, CompleteWithDia);
    }

    private void CompleteWithDia(int dia) {
        SendWorkerResourcePacket(dia);

        GoogleAnalyticsManager.GetPtr().LogEvent("즉시시작", "사냥", "공룡:" + m_Dinosaur.m_ID, 1);
    }
    #region Packet --------------------------------------------
    /// <summary>
    /// Sends the worker already assigned in AcceptHunting, so m_Worker must be set before this
    /// runs.
    /// </summary>
    private void SendWorkerResourcePacket(int dia) {
        Request reqScript = new GameObject("Request").AddComponent<Request>();
        reqScript.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        reqScript.JsonInsertInt(107, "building_id");
        reqScript.JsonInsertInt(m_Dinosaur.m_Worker.m_ID, "worker_id");
        reqScript.JsonInsertInt(m_Dinosaur.m_ID, "resource_id");
        reqScript.JsonInsertInt(dia, "require_dia");
        reqScript.JsonAsk(Network.CMD.WORKER_RESOURCE, false);

        reqScript.RecvFun = RecvWorkerResourcePacket;
    }
    /// <summary>
    /// On success, closes the box and lets the dinosaur apply the reply. It then stores the
    /// returned dragon_times count, refreshes the related button and records quest and achievement
    /// progress. Failures go to NetError.
    /// </summary>
    private void RecvWorkerResourcePacket(Request req) {
        JSONNode recvBuf = req.GetRecvBuf();
        int jsonResult = recvBuf["result"].AsInt;
        Debug.LogError("生产资源");

        switch (jsonResult) {
            case (int)SERVER_ERROR_CODE.SUCCESS:
                Close();
                m_Dinosaur.SuccessAskHunting(recvBuf);
                Debug.LogError("生产次数：" + recvBuf["output"]["dragon_times"].AsInt);
                Extern.SetDragonTimes(recvBuf["output"]["dragon_times"].AsInt);
                WorldManager.GetPtr().UpdateGanJinManManBtn();
                QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.WORKER);
                AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.HUNTING, 1);
                break;
            default:
                Network.GetPtr().NetError(jsonResult);
                break;
        }
    }
    #endregion
}
