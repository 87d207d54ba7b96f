/*
 * Shows a popup that counts down to a merchant's visit and lets the player either pay diamonds to
 * bring the merchant now or pay gold to open one merchant slot. InitMerchantOffBox builds the
 * popup under "UI Root", wires its buttons, fills labels and slots and adds it to the popup list.
 * Update then redraws the diamond cost and remaining time once a second and closes the box when
 * the wait reaches zero. Each click sends a server request whose reply updates MerchantManager and
 * the chief's money, then either redraws the slots or closes the box. Close hands the background
 * to a disappear step that ends in DeleteMerchantOffBox, which destroys the popup and this object.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class MerchantOffBox:MonoBehaviour
{
    GameObject m_BoxObj;
    /// <summary>
    /// Found by name across the whole scene, not inside m_BoxObj; the label lookup in InitLabel
    /// searches this object.
    /// </summary>
    GameObject m_BoxBgObj;
    UIPanel m_BoxPanel;

    UILabel m_labelTime;
    UILabel m_labelDia;

    /// <summary>
    /// Seconds gathered since the last label refresh.
    /// </summary>
    float m_UpdateTime;

    /// <summary>
    /// Gold cost of opening a slot. It is shown on every unopened slot and checked before the slot
    /// request is sent.
    /// </summary>
    int m_OpenGold;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // At 60 frames per second each frame adds about 0.0167, so the labels refresh about every
        // 60 frames.
        m_UpdateTime += Time.deltaTime;

        if (m_UpdateTime >= 1.0f)
        {
            // Resetting to 0 drops any overshoot, so each interval runs slightly longer than one
            // second.
            m_UpdateTime = 0;

            UpdateLabel();
        }
    }

    /// <summary>
    /// Update reads the labels found here, so this must run before the first one-second refresh.
    /// </summary>
    public void InitMerchantOffBox()
    {
        Sound.Play(Sound.SND.PORTBD);

        // Set before UpdateSlot, which prints this cost on unopened slots.
        m_OpenGold = 500;

        GameObject ui_root = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/MerchantOffBox")) as GameObject;
        m_BoxObj.transform.parent = ui_root.transform;
        m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);

        m_BoxBgObj = GameObject.Find("MerchantOffBoxBg");
        m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

        Extern.AppearBox(m_BoxBgObj);

        LocalizationImg();
        InitButton();
        // Needs m_BoxBgObj, which is found above.
        InitLabel();
        UpdateSlot();
        Extern.AddPopupList(m_BoxObj);
    }

    void DeleteMerchantOffBox()
    {
        // Taken out of the popup list before the popup object is destroyed.
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }

    void Close()
    {
        // Skips when the background was not found or is already destroyed. A destroyed Unity
        // object converts to false.
        if (m_BoxBgObj)
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteMerchantOffBox");
    }

    void LocalizationImg()
    {
        UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();

        foreach (UISprite sprite in sprites)
        {
            if(sprite.name.Equals("BoxTitle"))
            {
                // The title sprite name takes the current language as a suffix, so every language
                // needs its own sprite.
                sprite.spriteName = "merchant_6_" + Extern.GetLanguage();
            }
        }
    }

    void InitButton()
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

        foreach(UIButton button in buttons)
        {
            if(button.name.Equals("CancelBtn"))
            {
                EventDelegate ed = new EventDelegate(Close);
                EventDelegate.Add(button.onClick, ed);
            }

            if(button.name.Equals("CallMerchantBtn"))
            {
                button.normalSprite = "merchant_7_" + Extern.GetLanguage();

                EventDelegate ed = new EventDelegate(CallMerchantBtn);
                EventDelegate.Add(button.onClick, ed);
            }
        }
    }

    void CallMerchantBtn()
    {
        // The cost is recomputed from the visit time at click time, not read from the label, so it
        // can differ from a label that is up to a second old.
        int require_dia = Extern.GetDiaFromTime(MerchantManager.GetPtr().m_VisitTime);
        
        SendMerchantPacket(require_dia);
    }

    void InitLabel()
    {
        UILabel[] labels = m_BoxBgObj.GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            if (label.name.Equals("labelTimeInfo"))
                label.text = Extern.GetMsg("MERCHANT_VISIT");

            if (label.name.Equals("labelDia"))
                m_labelDia = label;

            if (label.name.Equals("labelTime"))
                m_labelTime = label;
        }

        UpdateLabel();
    }

    void UpdateLabel()
    {
        // With a cost of 12 this shows "x12".
        m_labelDia.text = "x" + Extern.GetDiaFromTime(MerchantManager.GetPtr().m_VisitTime);
        m_labelTime.text = Extern.GetRemainderTimeFromString(MerchantManager.GetPtr().m_VisitTime);

        // Once no time remains, the box closes itself from the next refresh.
        if(Extern.GetRemainderTimeFromSecond(MerchantManager.GetPtr().m_VisitTime) <= 0)
        {
            Close();
        }
    }

    void UpdateSlot()
    {
        UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();

        foreach(UISprite sprite in sprites)
        {
            if(sprite.name.Contains("Slot_"))
            {
                // "Slot_3" gives 3. Any sprite whose name contains "Slot_" goes through this
                // parse, and Convert.ToInt32 throws a FormatException if the rest is not a number.
                int slot = Convert.ToInt32(sprite.name.Replace("Slot_", string.Empty));
                int have_count = MerchantManager.GetPtr().GetSlotHaveItemCount(slot);
                int require_count = MerchantManager.GetPtr().GetSlotRequireItemCount(slot);

                UILabel[] labels = sprite.GetComponentsInChildren<UILabel>();

                foreach(UILabel label in labels)
                {
                    if(label.name.Equals("labelGold"))
                    {
                        // The gold cost is shown only while the slot is still unopened (state
                        // NONE).
                        if (MerchantManager.GetPtr().GetSlotState(slot) == MerchantState.NONE)
                            label.text = "x" + m_OpenGold;
                        else
                            label.text = string.Empty;
                    }

                    if(label.name.Equals("labelItemCnt"))
                    {
                        switch (MerchantManager.GetPtr().GetSlotState(slot))
                        {
                            case MerchantState.SHOW_ITEM:
                                label.text = "?";
                                break;
                            case MerchantState.SHOW_ITEM_COUNT:
                                // With 5 of 5 items the label reads "5/5". With 2 of 5, the NGUI
                                // color tags turn the "2/" red, giving "[FF0000]2/[-]5".
                                if (have_count >= require_count)
                                {
                                    label.text = have_count + "/" + require_count;
                                }
                                else
                                {
                                    label.text = "[FF0000]" + have_count + "/[-]" + require_count;
                                }
                                break;
                            default:
                                label.text = string.Empty;
                                break;
                        }
                    }
                }

                UISprite[] sprites2 = sprite.GetComponentsInChildren<UISprite>();

                foreach(UISprite sprite2 in sprites2)
                {
                    // Once the slot is opened, the Cap sprite over it is hidden.
                    if(sprite2.name.Equals("Cap") && MerchantManager.GetPtr().GetSlotState(slot) != MerchantState.NONE)
                    {
                        sprite2.enabled = false;
                    }
                }

                UITexture texture = sprite.GetComponentInChildren<UITexture>();
                // The icon path ends in the slot's item ID, and 1.1 is passed as the scale
                // argument.
                Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + MerchantManager.GetPtr().GetSlotItemID(slot), 1.1f);

                UIButton button = sprite.GetComponentInChildren<UIButton>();
                button.normalSprite = "merchant_8_" + Extern.GetLanguage();

                // An opened slot hides the sprite holding its button. An unopened one gets a click
                // handler instead.
                if (MerchantManager.GetPtr().GetSlotState(slot) != MerchantState.NONE)
                {
                    button.GetComponentInParent<UISprite>().enabled = false;
                }
                else
                {
                    // The slot number is stored in the button's name because ClickSlotButton reads
                    // it back from there. "SlotBtn_" does not contain "Slot_", so the renamed
                    // button does not match the slot search above.
                    button.name = "SlotBtn_" + slot;

                    // This is a delegate bound by method name, with a single GameObject parameter
                    // set to the button itself.
                    EventDelegate ed = new EventDelegate(this, "ClickSlotButton");
                    ed.parameters[0] = new EventDelegate.Parameter();
                    ed.parameters[0].obj = button.gameObject;
                    ed.parameters[0].expectedType = typeof(GameObject);

                    EventDelegate.Add(button.onClick, ed);
                }
            }
        }
    }

    void ClickSlotButton(GameObject obj)
    {
        int slot = Convert.ToInt32(obj.name.Replace("SlotBtn_", string.Empty));

        // When the chief lacks the gold, nothing is sent and the click has no visible effect here.
        if (WorldManager.GetPtr().m_Chief.IsEnoughGold(m_OpenGold))
        {
            SendMerchantHintPacket(slot);
        }
    }

    void SendMerchantHintPacket(int slot)
    {
        // Each request is a new GameObject carrying a Request component; its reply arrives through
        // RecvFun.
        Request request = new GameObject("Request").AddComponent("Request") as Request;

        request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        request.JsonInsertInt(slot, "slot");
        request.JsonAsk(Network.CMD.MERCHANT_HINT, false);

        request.RecvFun = RecvMerchantHintPacket;
    }

    void RecvMerchantHintPacket(Request req)
    {
        JSONNode json = req.GetRecvBuf();
        int result = json["result"].AsInt;

        switch (result)
        {
            case (int)RESULT_TYPE.RES_SUCC:
                
                // Money is taken from "output", and the merchant info from the whole reply. The
                // slots are then redrawn, so the opened slot loses its gold cost and cap.
                WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);
                MerchantManager.GetPtr().UpdateMerchantInfo(json);
                UpdateSlot();
                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }

    public void SendMerchantPacket(int dia)
    {
        Request request = new GameObject("Request").AddComponent("Request") as Request;

        request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        request.JsonInsertInt(dia, "require_dia");
        request.JsonAsk(Network.CMD.MERCHANT, false);

        request.RecvFun = RecvMerchantPacket;
    }

    void RecvMerchantPacket(Request req)
    {
        JSONNode json = req.GetRecvBuf();
        int result = json["result"].AsInt;

        switch (result)
        {
            case (int)RESULT_TYPE.RES_SUCC:

                WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);
                MerchantManager.GetPtr().UpdateMerchantInfo(json);
                // On success the merchant is called and the box closes.
                MerchantManager.GetPtr().CallMerchantDino();
                Close();
                break;
            // An already-present merchant is ignored without an error, and the box stays open.
            case (int)RESULT_TYPE.RES_ERR_ALREADY_MERCHANT:

                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }
}
