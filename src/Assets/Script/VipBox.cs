/*
 * Shows a VIP reward popup that pages between levels. InitVipBox clamps the starting level to at
 * least 1, instantiates the prefab under UI Root, animates the background in, binds the Cancel,
 * Left and Right buttons, caches labels by name, and fills them for the current level. Left and
 * Right step m_Lv between 1 and the parsed maximum and refresh every label from that level's
 * VipReward. Close restores the parent panel's alpha to 1 before animating out, and DeleteVipBox,
 * reached by name, destroys the popup and this GameObject.
 */
using UnityEngine;

public class VipBox : MonoBehaviour
{
    GameObject m_BoxObj;
    GameObject m_BoxBgObj;

    /// <summary>
    /// Panel supplied by the caller; Close sets its alpha back to 1 when the popup closes.
    /// </summary>
    UIPanel m_ParentPanel;

    int m_Lv; 
    
    UILabel m_VipLv;
    UILabel m_Dia;
    UILabel m_Gold;
    UILabel m_Ticket;
    UILabel m_ShipTime;
    UILabel m_TicketTime;
    UILabel m_DinoTime;
    UILabel m_MerchantTime;

    void Start()
    {

    }

    void Update()
    {
    }

    public void InitVipBox(int lv, UIPanel panel)
    {
        m_ParentPanel = panel;

        // Zero or negative levels become 1, e.g. lv 0 or -3 both show level 1; larger values are
        // kept as given.
        if (lv <= 1)
            m_Lv = 1;
        else
            m_Lv = lv;

        // 박스 애니메이션 시 부모는 UI Root
        GameObject parent_ui = GameObject.Find("UI Root");

        // 프리팹 
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/VipBox")) as GameObject;
        m_BoxObj.transform.parent = parent_ui.transform;
        m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);

        // 스프라이트 배경 
        m_BoxBgObj = GameObject.Find("VipBoxBg");
        Extern.AppearBox(m_BoxBgObj);

        InitButton();
        InitLabel();

        // 팝업이 2개 이상 겹칠 경우 처리하기 위해 등록해준다
        Extern.AddPopupList(m_BoxObj);
    }

    // 창 닫기 종료.. 
    void Close()
    {
        m_ParentPanel.alpha = 1f;

        if (m_BoxBgObj)
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteVipBox");
    }

    void DeleteVipBox()
    {
        // 팝업 리스트에서 제거 해준다.
        Extern.RemovePopupList(m_BoxObj);

        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }

    void InitButton()
    {
        // 버튼 이벤트 등록 
        UIButton[] child_button = m_BoxObj.GetComponentsInChildren<UIButton>();
        foreach (UIButton button in child_button)
        {
            if (button.name.Equals("CancelBtn"))
            {
                EventDelegate ee = new EventDelegate(Close);
                EventDelegate.Add(button.onClick, ee);
            }

            if (button.name.Equals("LeftBtn"))
            {
                EventDelegate ee = new EventDelegate(Left);
                EventDelegate.Add(button.onClick, ee);
            }
            else if (button.name.Equals("RightBtn"))
            {
                EventDelegate ee = new EventDelegate(Right);
                EventDelegate.Add(button.onClick, ee);
            }
        }
    }

    void InitLabel()
    {
        UILabel[] child_label = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in child_label)
        {
            if (label.name.Equals("VipLv"))
                m_VipLv = label;
            else if (label.name.Equals("DiaCnt"))
                m_Dia = label;
            else if (label.name.Equals("GoldCnt"))
                m_Gold = label;
            else if (label.name.Equals("TicketCnt"))
                m_Ticket = label;
            else if (label.name.Equals("ShipTime"))
                m_ShipTime = label;
            else if (label.name.Equals("TicketTime"))
                m_TicketTime = label;
            else if (label.name.Equals("DinoTime"))
                m_DinoTime = label;
            else if (label.name.Equals("MerchantTime"))
                m_MerchantTime = label;
            else if (label.name.Equals("RewardExplain"))
                label.text = Extern.GetMsg("VIP_REWARD_MSG");
            else if (label.name.Equals("TimeExplain"))
                label.text = Extern.GetMsg("VIP_TIME_MSG");
        }

        // UpdateLabel writes to all eight cached label fields, so each named label must have been
        // found above.
        UpdateLabel();
    }

    void UpdateLabel()
    {
        VipReward reward = Extern.m_Parse.GetVIPReward(m_Lv);

        m_VipLv.text = m_Lv.ToString();

        m_Dia.text = "x" + reward.DailyGem;
        m_Gold.text = "x" + reward.DailyGold;
        m_Ticket.text = "x" + reward.DailyTicket;

        // GetStringTime receives each reduce value times 60; e.g. MartReduce 30 is passed as 1800.
        m_ShipTime.text = Extern.GetStringTime(reward.MartReduce * 60);
        m_TicketTime.text = Extern.GetStringTime(reward.TicketReduce * 60);
        m_DinoTime.text = Extern.GetStringTime(reward.NestReduce * 60);
        m_MerchantTime.text = Extern.GetStringTime(reward.MerchantReduce * 60);
    }

    void Left()
    {
        // The lower bound of 1 matches the clamp in InitVipBox, so clicking Left at level 1
        // changes nothing.
        if (m_Lv <= 1)
            return;

        m_Lv--;

        UpdateLabel();
    }

    void Right()
    {
        // Stops at GetVIPMaxLV; with a maximum of 10, clicking Right at level 10 leaves m_Lv and
        // the labels unchanged.
        if (m_Lv >= Extern.m_Parse.GetVIPMaxLV())
            return;
        
        m_Lv++;

        UpdateLabel();
    }
}
