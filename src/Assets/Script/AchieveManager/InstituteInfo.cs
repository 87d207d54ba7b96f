/*
 * Tracks one institute research slot: product id, level, finish time and item type. A past finish
 * time is ended both at construction and by CheckInstituteEnd. Ending clears the time and sends an
 * INSTITUTE_END request, and the reply goes to RecvInstituteEndPacket. That reply refreshes the
 * matching entry in WorldManager's institute dictionary through SetUpdate, which in turn calls
 * WorldManager.CheckInstitute.
 */
using System;
using UnityEngine;
using Devil;
using SimpleJSON;

public class InstituteInfo
{
    public int m_ID;
    public int m_Lv;
    public DateTime m_FinishTime;
    public ITEM_TYPE m_Type;

    public InstituteInfo(JSONNode data, ITEM_TYPE type)
    {
        m_Type = type;

        m_ID = data["product"].AsInt;
        m_Lv = data["level"].AsInt;

        SetFinishTime(data["finish_time"].Value);

        // Ticks above 0 means a timer is running; a negative remainder means it has already
        // passed.
        if (m_FinishTime.Ticks > 0 && Extern.GetRemainderTimeFromSecond(m_FinishTime) < 0)
        {
            // Cleared before sending so a later CheckInstituteEnd will not send the request again.
            m_FinishTime = new DateTime();
            SendInstituteEndPacket(0, m_ID, (int)m_Type);
        }
    }

    void SetFinishTime(string time)
    {
        if (time.Length > 0)
        {
            m_FinishTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            // An empty string gives a default DateTime (Ticks 0), which the checks treat as no
            // timer.
            m_FinishTime = new DateTime();
        }
    }

    public void SetUpdate(int lv, string time)
    {
        m_Lv = lv;
        SetFinishTime(time);

        WorldManager.GetPtr().CheckInstitute(m_Type, true);
    }

    public void CheckInstituteEnd()
    {
        // Nothing to do when no finish time is set.
        if (m_FinishTime.Ticks <= 0)
        {
            return;
        }

        if (Extern.GetRemainderTimeFromSecond(m_FinishTime) < 0)
        {
            m_FinishTime = new DateTime();
            SendInstituteEndPacket(0, m_ID, (int)m_Type);
        }
    }
    
    void SendInstituteEndPacket(int dia, int item, int type)
    {
        Request req = (Request)(new GameObject("Request").AddComponent("Request"));
        req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req.JsonInsertInt(type, "type");
        req.JsonInsertInt(item, "product");
        // Both callers pass 0, ending the research by elapsed time.
        req.JsonInsertInt(dia, "require_dia");
        req.JsonAsk(Network.CMD.INSTITUTE_END, true);
        req.RecvFun = RecvInstituteEndPacket;
    }

    void RecvInstituteEndPacket(Request req)
    {
        SimpleJSON.JSONNode recvData = req.GetRecvBuf();
        int result = recvData["result"].AsInt;


		
        switch (result)
        {
            case 0:
                {
                    // The entry to update is found by the product id the server returns, not by
                    // this object's m_ID.
                    int product = recvData["output"]["institute"]["product"].AsInt;
                    int level = recvData["output"]["institute"]["level"].AsInt;

                    // Passing an empty string clears the finish time while applying the new level.
                    WorldManager.GetPtr().m_InstituteDic[product].SetUpdate(level, String.Empty);
                    WorldManager.GetPtr().SendWorkerUpdatePacket();		
                }					
                break;
            default:
                // Any nonzero result is handed to the shared network error handler.
                Network.GetPtr().NetError(result);
                break;
        }
    }
}
