/*
 * A nest building whose ready state follows a nest time sent by the server. SendCartNestPacket
 * asks for CART_NEST, and the reply sets the server time and then calls SetNestTime. SetNestTime
 * parses the time and chooses READY if none remains, or CHARGE if some does. Each second
 * UpdateNestTime moves CHARGE to READY once the time is up, and a CHARGE nest keeps an alert
 * countdown toward m_NestTime. A click on a READY or CHARGE nest opens a PterosaurBox for this
 * building.
 */
using System;
using System.Globalization;
using SimpleJSON;
using UnityEngine;

public class Pterosaurs : Building
{
    /// <summary>
    /// DateTime.MinValue until SetNestTime runs. Fed to the alert and to both ready checks.
    /// </summary>
    public DateTime m_NestTime;
    float m_UpdateTime = 0.0f;

    void Start()
    {

    }

    void Update()
    {
        // 1초마다 한 번씩 실행한다.
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1.0f)
        {
            m_UpdateTime = 0.0f;
            UpdateRepairTime();
            UpdateTimeGage();
            // Runs before the alert check. A nest whose time has just run out becomes READY and
            // skips the alert on that tick.
            UpdateNestTime();

            // 이미 완성된 건물이라면 알람을 표시한다.
            if (m_State == BuildingState.CHARGE)
            {
                // The alert is shown only while the nest is charging.
                UpdateAlert(10119, m_NestTime, 1800);
            }
        }

        if (UICamera.hoveredObject != null) return;

        if (ClickBuilding())
        {
			ChoiceAction();
		}
    }

    /// <summary>
    /// 초기화
    /// </summary>    
    public void Init(GameObject parent, int id)
    {
        InitBuilding(id);

        m_Obj.transform.parent = parent.transform;        
    }

    /// <summary>
    /// 건물 선택
    /// </summary>
    void ChoiceAction()
    {
        switch(m_State)
        {
            case BuildingState.POSITION:
            case BuildingState.BROKEN:
                // 건물을 지을 수 있다
                if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT)
                {
                    if (WorldManager.GetPtr().m_TutorialManager)
                        WorldManager.GetPtr().m_TutorialManager.NextPage();

                    AskRepair();
                }
                else    // 잠김 상태의 건물
                    RockInfo();
                break;
            case BuildingState.READY:
            case BuildingState.CHARGE:
                CreatePterosaur();
                break;
            case BuildingState.REPAIR:
				Repairing();
                break;
		}
    }

    void CreatePterosaur()
    {
        GameObject obj = new GameObject("PterosaurBox");
        PterosaurBox scr = obj.AddComponent("PterosaurBox") as PterosaurBox;
        scr.InitPterosaurBox(this);
    }


    /// <summary>
    /// 둥지 정보 요청
    /// </summary>
    public void SendCartNestPacket()
    {
        GameObject obj = new GameObject("Request");
        Request pack = obj.AddComponent("Request") as Request;
        pack.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        pack.JsonAsk(Network.CMD.CART_NEST, false);
        pack.RecvFun = this.RecvCartNestPacket;
    }

    /// <summary>
    /// 둥지 정보 정산
    /// </summary>
    void RecvCartNestPacket(Request req)
    {
        JSONNode node = req.GetRecvBuf();
        int result = node["result"].AsInt;
        switch (result)
        {
            case 0:
                // The server time is set first, so the remaining-time check in SetNestTime runs
                // after it.
                Extern.SetServerTime(node["output"]["datetime"].Value);
                SetNestTime(node["output"]["nest_time"].Value);
                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }

    /// <summary>
    /// 둥지 시간 셋팅
    /// </summary>
    public void SetNestTime(string time)
    {
        var provider = CultureInfo.InvariantCulture;
        // ParseExact needs this exact pattern with the invariant culture. A string without the
        // seconds part, for example, throws FormatException.
        m_NestTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", provider);

		// Exactly zero seconds left already counts as ready.
		if (Extern.GetRemainderTimeFromSecond(m_NestTime) <= 0)
		{
			SetMotion(BuildingState.READY);
		}		
		else
		{
			SetMotion(BuildingState.CHARGE);
		}
    }

    /// <summary>
    /// 둥지 시간 업데이트 : 다른지점 초록색으로 체인지
    /// </summary>
    void UpdateNestTime()
    {
        // Only CHARGE moves forward. READY stays until some other call changes the state.
        if (m_State == BuildingState.CHARGE && Extern.GetRemainderTimeFromSecond(m_NestTime) <= 0)
        {
            SetMotion(BuildingState.READY);
        }
    }
}
