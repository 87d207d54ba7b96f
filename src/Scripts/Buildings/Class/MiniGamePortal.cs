/*
 * A portal building that leads to the mini-game and collects its rewards. About once a second it
 * updates the repair timer and its gauge. A click on a COMPLETE portal advances the tutorial, if
 * there is one. It then opens the mini-game when there is no storage object, or sends
 * BUILDING_COLLECT with the building id. A successful reply destroys the storage object, applies
 * the money update and plays a harvest effect. That effect also reports the first treasure entry
 * to the quest and achievement managers.
 */
using SimpleJSON;
using UnityEngine;

public class MiniGamePortal : Building
{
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
        switch (m_State)
        {
            case BuildingState.POSITION:
            case BuildingState.BROKEN:
                // 건물을 지을 수 있다
                if (m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT)
                    AskRepair();
                else    // 잠김 상태의 건물
                    RockInfo();
                break;
            case BuildingState.COMPLETE:
                if (WorldManager.GetPtr().m_TutorialManager)
                    WorldManager.GetPtr().m_TutorialManager.NextPage();

                // Even with the note that a portal has no storage, this branch still collects
                // whenever m_Storage is set.
                if (m_Storage == null)      // 포탈이라서 완료 창고는 없다.
                    CreateMiniGame();
                else
                    SendBuildingCollectPacket();
                break;
            case BuildingState.REPAIR:
                Repairing();
                break;
        }
    }

    #region MiniGame
    /// <summary>
    /// 건물 수금 요청
    /// </summary>
    void SendBuildingCollectPacket()
    {
		// The enum id is sent as its integer value.
		int building_id = (int)m_ID;

        GameObject obj = new GameObject("Request");
        Request pack = obj.AddComponent("Request") as Request;
        pack.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        pack.JsonInsertInt(building_id, "building_id");
        pack.JsonAsk(Network.CMD.BUILDING_COLLECT, false);
        pack.RecvFun = this.RecvBuildingCollectPacket;
    }

    /// <summary>
    /// 건물 수금 정산
    /// </summary>
    void RecvBuildingCollectPacket(Request req)
    {
        JSONNode node = req.GetRecvBuf();
        int result = node["result"].AsInt;
        switch (result)
        {
            case 0:
				Sound.Play(Sound.SND.GET);

                // Unity destroys the object at the end of the frame. After that, Unity's
                // overloaded null check makes m_Storage compare equal to null, so the next click
                // opens the mini-game.
                Destroy(m_Storage);

                WorldManager.GetPtr().m_Chief.SetUpdateMoney(node["output"]);
                CreateHarvestEffect(node["output"]);
                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }

    void CreateHarvestEffect(JSONNode data)
    {
        HarvestEffect effect = new GameObject("HarvestEffect").AddComponent("HarvestEffect") as HarvestEffect;
		effect.InitHarvestEffect(data);

		// 보물을 채집했다면
		JSONNode treasureNode = data["treasure"];
		// Only the first treasure entry is reported. If it has add 3, the quest counts 3 but the
		// achievement always counts 1.
		if (treasureNode.Count > 0)
		{
			int item = treasureNode[0]["item"].AsInt;
			int count = treasureNode[0]["add"].AsInt;
			QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.COLLECT_TREASURE, item, count);
			AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.COLLECT_TREASURE, 1);
		}
    }
    #endregion
}
