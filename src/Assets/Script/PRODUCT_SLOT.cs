using UnityEngine;

public class PRODUCT_SLOT
{
    public Worker m_Worker;
    public int m_ProductID;
    public SLOT_STATE m_State;

    public UITexture m_WorkerIcon;      // 알바생 아이콘 텍스쳐
    public UITexture m_ProductIcon;     // 제품 아이콘 텍스쳐
    public UISprite m_SlotBg;
    public UISprite m_OpenCost;
    public UILabel m_labelCost;         // 잠겨있을때만 설정해주자.
    public UILabel m_labelWorkTime;     // 버튼 갱신될 때 마다 설정해주자..
}
