/*
 * Builds one daily quest from server JSON: id, state and progress count come from the server.
 * Target count, diamond reward and unlock level come from the parsed daily-quest table, and the
 * explanation comes from fixed text picked by id.
 */
using Devil;
using SimpleJSON;

public class DailyQuest {
    public int m_ID;
    public QUEST_STATE m_State;
    public int m_CurCnt;
    public int m_MaxCnt;
    public int m_RewardDia;
    public int m_OpenLv;
    public string m_Explain;

    public void InitDailyQuest(JSONNode data) {
        m_ID = data["quest_id"].AsInt;
        m_State = (QUEST_STATE)data["state"].AsInt;
        m_CurCnt = data["count"].AsInt;

        DailyStruct info = Extern.m_Parse.GetDailyQuest(m_ID);

        m_MaxCnt = info.Count;
        m_Explain = GetTextById(m_ID);
        m_RewardDia = info.RewardDia;
        m_OpenLv = info.OpenLv;
    }

    string GetTextById(int id)
    {
        // An id with no case below returns an empty string.
        string msg = string.Empty;

        switch (id)
        {
            case (int)DailyID.CART_CNT_EVENT:
                msg = "提供超市顾客所需要的物品。";
                break;
            case (int)DailyID.PORT_CNT_EVENT:
                msg = "提供水上客商所需要的物品。";
                break;
            case (int)DailyID.MINIGAME_CNT_EVENT:
                msg = " 快来进行狩猎、采矿、伐木以及计算等迷你游戏！";
                break;
            case (int)DailyID.PRODUCT_SUCCESS_EVENT:
                msg = "给出指示，让部落人员制作工具。";
                break;
            case (int)DailyID.RADAR_SEARCH_EVENT:
                msg = "通过千里眼查找所需要的物品。";
                break;
            case (int)DailyID.GACHA_UNIQUER_EVENT:
                msg = "为了您方便进行游戏，请充值您的游戏入场卷。";
                break;
            case (int)DailyID.ADIIOS_PROMOTION_EVENT:
                msg = "为了货摊上的物品出售做宣传。";
                break;
        }

        return msg;
    }

    public bool IsComplete()
    {
        // Complete means the target is reached but the reward is not yet claimed: count 5 of 5 in
        // any state except REWARD returns true.
        if (m_State != QUEST_STATE.REWARD && m_CurCnt >= m_MaxCnt)
        {
            return true;
        }

        return false;
    }
}
