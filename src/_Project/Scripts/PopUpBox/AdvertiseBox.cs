/*
 * Shows a popup for one cart slot of a booth, listing the slot's item, count, price and advert
 * state, with a countdown for the booth's promotion time. InitAdvertiseBox must run first: it
 * instantiates the prefab under "UI Root", fills it and binds the countdown label that Update
 * refreshes. The advertise and discard buttons hide the main panel and open a confirmation popup,
 * held in the shared m_Popup field. Confirming sends a request. The success handler writes the
 * server's cart data back into the BoothBox, updates money, deletes the popup and closes the box.
 * Closing happens in two steps: Close starts the disappear effect, and DeleteAdvertiseBox
 * unregisters and destroys both objects.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class AdvertiseBox : MonoBehaviour {
    //AdvertiseBoxBg
    private GameObject m_BoxObj;
    /// <summary>
    /// Looked up by name in the scene after the prefab is instantiated. It is the object that
    /// AppearBox and DisAppearBox animate.
    /// </summary>
    private GameObject m_BoxBgObj;
    /// <summary>
    /// Destroyed in Close, separately from the box itself.
    /// </summary>
    private GameObject m_AlphaBg;
    /// <summary>
    /// Set to alpha 0 while a confirmation popup is open and back to 1 when that popup is
    /// cancelled, so the box is hidden without being destroyed.
    /// </summary>
    private UIPanel m_BoxPanel;
    /// <summary>
    /// Panel supplied by the caller. Close restores its alpha to 1.
    /// </summary>
    private UIPanel m_ParentPanel;
    /// <summary>
    /// Source of the promotion time and the cart list. Every displayed value and every server
    /// result for m_Slot goes through it.
    /// </summary>
    private BoothBox m_BoothBox;

    //ComfirmAdvertiseBoxBg
    //GarbageBoxBg
    private GameObject m_Popup;
    /// <summary>
    /// Background of the current confirmation popup, passed to AppearBox when the popup opens.
    /// </summary>
    private GameObject m_PopupBg;

    /// <summary>
    /// Stays null unless InitLabel finds the promotion_time label.
    /// </summary>
    private UILabel m_labelPromotionTime;

    /// <summary>
    /// Index into m_BoothBox.m_CartList. It is also sent to the server as slot_id.
    /// </summary>
    private int m_Slot;

    /// <summary>
    /// Accumulates frame time so the countdown text is rebuilt about once per second rather than
    /// every frame.
    /// </summary>
    private float m_UpdateTime = 0f;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // At 60 frames per second, about 60 frames pass before the sum reaches 1.0.
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1.0f) {
            // Resetting to zero drops any time beyond one second, so the refresh interval never
            // shortens to catch up.
            m_UpdateTime = 0f;

            // Once no seconds remain, the label is blanked instead of showing a zero or negative
            // duration.
            if (Extern.GetRemainderTimeFromSecond(m_BoothBox.m_PromotionTime) <= 0) {
                m_labelPromotionTime.text = string.Empty;
            }
            else {
                m_labelPromotionTime.text = Extern.GetRemainderTimeFromString(m_BoothBox.m_PromotionTime);
            }
        }

    }

    /// <summary>
    /// Caller passes the panel to restore on close, the cart slot index and the booth that owns the
    /// cart list.
    /// </summary>
    public void InitAdvertiseBox(UIPanel panel, int slot, BoothBox box) {
        m_Slot = slot;
        m_BoothBox = box;
        m_ParentPanel = panel;

        // GameObject.Find searches the whole scene. The name lookups here and below pick up the
        // new prefab's children only if no other active object has the same name.
        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/AdvertiseBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
        m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

        // Found after the prefab is parented, so the freshly created background can be matched by
        // name.
        m_BoxBgObj = GameObject.Find("AdvertiseBoxBg");
        m_AlphaBg = GameObject.Find("AlphaBg");
        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        // Order matters: InitLabel binds m_labelPromotionTime, which Update reads. InsertItem
        // indexes m_CartList with m_Slot, so the slot must be a valid index.
        Extern.AppearBox(m_BoxBgObj);
        LocalizationImg();
        InitLabel();
        InitButton();
        InsertItem();
        // Registered as an open popup. DeleteAdvertiseBox removes it from the same list.
        Extern.AddPopupList(m_BoxObj);
    }

    private void InitLabel() {
        // Only the first UILabel under the box is examined. It becomes the countdown label only
        // when it is named promotion_time.
        UILabel label = m_BoxObj.GetComponentInChildren<UILabel>();

        if (label.name.Equals("promotion_time")) {
            m_labelPromotionTime = label;
            m_labelPromotionTime.text = Extern.GetRemainderTimeFromString(m_BoothBox.m_PromotionTime);

            // Same rule as Update: no remaining seconds gives an empty label.
            if (Extern.GetRemainderTimeFromSecond(m_BoothBox.m_PromotionTime) <= 0) {
                label.text = string.Empty;
            }
            else {
                label.text = Extern.GetRemainderTimeFromString(m_BoothBox.m_PromotionTime);
            }
        }
    }

    /// <summary>
    /// Picks localized sprites by appending the current language code to a base sprite name.
    /// </summary>
    private void LocalizationImg() {
        UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();

        foreach (UISprite sprite in sprites) {
            if (sprite.name.Equals("BoxTitle")) {
                sprite.spriteName = "stall_11_" + Extern.GetLanguage();
            }
        }

        UIButton[] btns = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach (UIButton btn in btns) {
            if (btn.name.Equals("AdvertiseBtn")) {
                // The advertise button shows stall_9 once the promotion time has run out and
                // stall_8 while it is still running.
                if (Extern.GetRemainderTimeFromSecond(m_BoothBox.m_PromotionTime) <= 0) {
                    btn.normalSprite = "stall_9_" + Extern.GetLanguage();
                }
                else {
                    btn.normalSprite = "stall_8_" + Extern.GetLanguage();
                }
            }
        }
    }

    private void InsertItem() {
        // Reads the cart at m_Slot, so an out-of-range slot fails here.
        CartData cart = m_BoothBox.m_CartList[m_Slot];
        // SellItem is located scene-wide by name, not inside m_BoxObj.
        GameObject sellInfo = GameObject.Find("SellItem");

        UILabel[] labels = sellInfo.GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels) {
            if (label.name.Equals("ItemCnt")) {
                // Counts get an x prefix; for example, 3 items are shown as x3.
                label.text = "x" + cart.m_ItemCnt;
            }

            if (label.name.Equals("PriceCnt")) {
                label.text = "x" + cart.m_Gold;
            }

            if (label.name.Equals("time")) {
                // An advert time with no ticks means no advert is running, so the time label is
                // left empty.
                if (cart.m_Ad_Time.Ticks <= 0) {
                    label.text = string.Empty;
                }
                else {
                    label.text = Extern.GetRemainderTimeFromString(cart.m_Ad_Time);
                }
            }
        }

        UISprite[] sprites = sellInfo.GetComponentsInChildren<UISprite>();

        foreach (UISprite sprite in sprites) {
            if (sprite.name.Equals("PriceBg")) {
                sprite.enabled = true;
            }

            // The advert marker is visible only while the cart's advert time is positive, matching
            // the time label above.
            if (sprite.name.Equals("Advertise")) {
                if (cart.m_Ad_Time.Ticks > 0) {
                    sprite.enabled = true;
                }
                else {
                    sprite.enabled = false;
                }
            }
        }

        UITexture itemTexture = sellInfo.GetComponentInChildren<UITexture>();
        // Icon path is built from the item ID; item 1005 loads
        // Devil/Textures/ProductIcon/icon_1005, drawn at scale 1.2.
        Extern.ChangeUITextures(itemTexture, "Devil/Textures/ProductIcon/icon_" + cart.m_ItemID, 1.2f);
    }

    private void InitButton() {
        // Handlers are attached by button name; buttons with other names get no handler.
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach (UIButton button in buttons) {
            if (button.name.Equals("CloseBtn")) {
                EventDelegate eventDelegate = new EventDelegate(ClickClose);
                EventDelegate.Add(button.onClick, eventDelegate);
            }

            if (button.name.Equals("AdvertiseBtn")) {
                EventDelegate eventDelegate = new EventDelegate(CallBackAdvertise);
                EventDelegate.Add(button.onClick, eventDelegate);
            }

            if (button.name.Equals("GarbageBtn")) {
                EventDelegate eventDelegate = new EventDelegate(CallBackGarbage);
                EventDelegate.Add(button.onClick, eventDelegate);
            }
        }
    }

    /// <summary>
    /// Ignored while a tutorial manager exists, so the tutorial cannot be escaped by closing the
    /// box.
    /// </summary>
    private void ClickClose() {
        if (WorldManager.GetPtr().m_TutorialManager) {
            return;
        }

        Close();
    }

    /// <summary>
    /// Only starts closing. Destruction happens later in DeleteAdvertiseBox, whose name is handed
    /// to DisAppearBox.
    /// </summary>
    private void Close() {
        //배경을 원래대로
        m_ParentPanel.alpha = 1.0f;

        Destroy(m_AlphaBg);

        // Without a background object, DisAppearBox is not called, so this path does not reach
        // DeleteAdvertiseBox.
        if (m_BoxBgObj) {
            Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteAdvertiseBox");
        }
    }

    private void DeleteAdvertiseBox() {
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    /// <summary>
    /// Unlike close and discard, the tutorial does not block this button; it also advances the
    /// tutorial page.
    /// </summary>
    private void CallBackAdvertise() {
        if (WorldManager.GetPtr().m_TutorialManager) {
            WorldManager.GetPtr().m_TutorialManager.NextPage();
        }

        // A strictly negative remaining time sends the request at once with a diamond cost of 0.
        // Zero or more seconds goes through the paid confirmation popup.
        if (Extern.GetRemainderTimeFromSecond(m_BoothBox.m_PromotionTime) < 0) {
            SendCartPromotionPacket(m_Slot, 0);
        }
        else {
            CreateAdvertisePopup();
        }
    }

    private void CallBackGarbage() {
        if (WorldManager.GetPtr().m_TutorialManager) {
            return;
        }

        CreateGarbagePopup();
    }

    /// <summary>
    /// The main panel is faded out rather than destroyed so CancelAdvertise can bring it back.
    /// </summary>
    private void CreateAdvertisePopup() {
        m_BoxPanel.alpha = 0f;

        GameObject uiRoot = GameObject.Find("UI Root");
        m_Popup = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/ComfirmAdvertiseBox")) as GameObject;
        m_Popup.transform.parent = uiRoot.transform;
        m_Popup.transform.localScale = new Vector3(1, 1, 1);

        m_PopupBg = GameObject.Find("ComfirmAdvertiseBoxBg");

        //Title Localization
        UISprite[] sprites = m_Popup.GetComponentsInChildren<UISprite>();

        foreach (UISprite sprite in sprites) {
            if (sprite.name.Equals("BoxTitle")) {
                sprite.spriteName = "stall_11_" + Extern.GetLanguage();
            }
        }

        UIButton[] btns = m_Popup.GetComponentsInChildren<UIButton>();

        foreach (UIButton btn in btns) {
            if (btn.name.Equals("ComfirmBtn")) {
                EventDelegate eventDelegate = new EventDelegate(StartAdvertise);
                EventDelegate.Add(btn.onClick, eventDelegate);
            }

            if (btn.name.Equals("CancelBtn")) {
                EventDelegate eventDelegate = new EventDelegate(CancelAdvertise);
                EventDelegate.Add(btn.onClick, eventDelegate);
            }
        }

        UILabel[] labels = m_Popup.GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels) {
            if (label.name.Equals("DiaCnt")) {
                // Shows the diamond cost from the promotion's remaining time, the same call
                // StartAdvertise makes again when the player confirms.
                label.text = "x" + Extern.GetDiaFromTime(m_BoothBox.m_PromotionTime);
            }

            if (label.name.Equals("Explain")) {
                // Inserts the slot's item name into the localized ADVERTISE message.
                label.text = string.Format(Extern.GetMsg("ADVERTISE"), m_BoothBox.m_CartList[m_Slot].m_ItemName);
            }
        }

        Extern.AppearBox(m_PopupBg);
        Extern.AddPopupList(m_Popup);
    }

    /// <summary>
    /// Safe to call with no popup open; m_Popup is checked before it is unregistered and destroyed.
    /// </summary>
    private void DeletePopup() {
        if (m_Popup) {
            Extern.RemovePopupList(m_Popup);
            Destroy(m_Popup);
        }
    }

    private void StartAdvertise() {
        // The cost is recomputed at click time, so the value sent reflects the remaining time at
        // that moment, not when the popup opened.
        int dia = Extern.GetDiaFromTime(m_BoothBox.m_PromotionTime);

        SendCartPromotionPacket(m_Slot, dia);
    }

    private void CancelAdvertise() {
        m_BoxPanel.alpha = 1f;
        DeletePopup();
    }

    /// <summary>
    /// Same layout steps as CreateAdvertisePopup, with the GarbageBox prefab, its own title sprite
    /// and gold instead of diamonds.
    /// </summary>
    private void CreateGarbagePopup() {
        m_BoxPanel.alpha = 0f;

        GameObject uiRoot = GameObject.Find("UI Root");
        m_Popup = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/GarbageBox")) as GameObject;
        m_Popup.transform.parent = uiRoot.transform;
        m_Popup.transform.localScale = new Vector3(1, 1, 1);

        m_PopupBg = GameObject.Find("GarbageBoxBg");

        //Title Localization
        UISprite[] sprites = m_Popup.GetComponentsInChildren<UISprite>();

        foreach (UISprite sprite in sprites) {
            if (sprite.name.Equals("BoxTitle")) {
                sprite.spriteName = "stall_24_" + Extern.GetLanguage();
            }
        }

        UIButton[] btns = m_Popup.GetComponentsInChildren<UIButton>();

        foreach (UIButton btn in btns) {
            if (btn.name.Equals("ComfirmBtn")) {
                EventDelegate eventDelegate = new EventDelegate(StartGarbage);
                EventDelegate.Add(btn.onClick, eventDelegate);
            }

            if (btn.name.Equals("CancelBtn")) {
                EventDelegate eventDelegate = new EventDelegate(CancelGarbage);
                EventDelegate.Add(btn.onClick, eventDelegate);
            }
        }

        UILabel[] labels = m_Popup.GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels) {
            if (label.name.Equals("GoldCnt")) {
                label.text = "x" + GetGarbageGold();
            }

            if (label.name.Equals("Explain")) {
                label.text = string.Format(Extern.GetMsg("GARBAGE"), m_BoothBox.m_CartList[m_Slot].m_ItemName);
            }
        }

        Extern.AppearBox(m_PopupBg);
        Extern.AddPopupList(m_Popup);
    }

    /// <summary>
    /// Returns one fifth of the stack's gold value, rounded up. For example, 7 gold × 3 items = 21,
    /// and 21 / 5 = 4.2 rounds up to 5.
    /// </summary>
    private int GetGarbageGold() {
        int value = m_BoothBox.m_CartList[m_Slot].m_GoldValue * m_BoothBox.m_CartList[m_Slot].m_ItemCnt;

        return (int)Math.Ceiling((double)value / 5d);
    }

    private void StartGarbage() {
        SendCartDestoryPacket(m_Slot);
    }

    private void CancelGarbage() {
        m_BoxPanel.alpha = 1f;
        DeletePopup();
    }
    #region Packet --------------------------------------------
    /// <summary>
    /// Each request gets its own GameObject carrying a Request component. The reply is routed to
    /// RecvCartPromotionPacket through RecvFun.
    /// </summary>
    private void SendCartPromotionPacket(int slot_id, int dia) {
        Request reqScript = new GameObject("Request").AddComponent<Request>();
        reqScript.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        reqScript.JsonInsertInt(slot_id, "slot_id");
        reqScript.JsonInsertInt(dia, "require_dia");
        reqScript.JsonAsk(Network.CMD.CART_PROMOTION, false);

        reqScript.RecvFun = RecvCartPromotionPacket;
    }
    /// <summary>
    /// On success, applies the server's time, cart, promotion time and money, then removes the
    /// popup and the box. Any other result is passed to NetError, and both stay open.
    /// </summary>
    private void RecvCartPromotionPacket(Request req) {
        JSONNode recvBuf = req.GetRecvBuf();
        int jsonResult = recvBuf["result"].AsInt;

        switch (jsonResult) {
            case (int)SERVER_ERROR_CODE.SUCCESS:
                // Server time is synced before the promotion time is set, since remaining time is
                // measured against it.
                Extern.SetServerTime(recvBuf["output"]["datetime"].Value);

                JSONNode cart = recvBuf["output"]["cart"];
                m_BoothBox.m_CartList[m_Slot].UpdateCart(cart);
                m_BoothBox.SetPromotionTime(recvBuf["output"]["promotion"].Value);
                // Refreshes the booth's cell for this slot so it shows the updated cart.
                m_BoothBox.UpdateCellInfo(m_Slot);

                WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvBuf["output"]);

                DeletePopup();
                Close();
                QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.BOOTH_ADVERTISE);
                GoogleAnalyticsManager.GetPtr().LogEvent("거래", "광고", string.Empty, 1);
                break;
            default:
                Network.GetPtr().NetError(jsonResult);
                break;
        }
    }

    /// <summary>
    /// Sends only the session key and slot. No cost is sent, since the discard gold is displayed
    /// but computed on the client.
    /// </summary>
    private void SendCartDestoryPacket(int slot_id) {
        Request reqScript = new GameObject("Request").AddComponent<Request>();
        reqScript.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        reqScript.JsonInsertInt(slot_id, "slot_id");
        reqScript.JsonAsk(Network.CMD.CART_DESTORY, false);

        reqScript.RecvFun = RecvCartDestoryPacket;
    }
    /// <summary>
    /// On success, plays the delete sound, replaces the slot's cart with the server's version and
    /// updates money before closing. Failures go to NetError.
    /// </summary>
    private void RecvCartDestoryPacket(Request req) {
        JSONNode recvBuf = req.GetRecvBuf();
        int jsonResult = recvBuf["result"].AsInt;

        switch (jsonResult) {
            case (int)SERVER_ERROR_CODE.SUCCESS:
                Sound.Play(Sound.SND.DELETE);

                JSONNode cart = recvBuf["output"]["cart"];

                m_BoothBox.m_CartList[m_Slot].UpdateCart(cart);
                m_BoothBox.UpdateCellInfo(m_Slot);

                WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvBuf["output"]);

                DeletePopup();
                Close();
                break;
            default:
                Network.GetPtr().NetError(jsonResult);
                break;
        }
    }
    #endregion
}
