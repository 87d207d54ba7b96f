/*
 * Shows one main quest as a popup and lets the player claim its reward. InitMainQuestBox stores
 * the quest, creates the box prefab under "UI Root", and then fills in its sprites, buttons,
 * labels, item icon, NPC animation and reward cells. Every helper reads m_BoxObj and m_QuestData,
 * so InitMainQuestBox has to run first. When a complete quest is accepted, a reward request goes
 * out. Its reply plays reward effects, updates the quest list and the chief, and closes the box
 * after one second.
 */
using UnityEngine;
using System;
using SmoothMoves;

public class MainQuestBox : MonoBehaviour
{
	/// <summary>
	/// The box is its own object and is not this component's gameObject, so DeleteMainQuestBox
	/// destroys both.
	/// </summary>
	GameObject m_BoxObj;
	GameObject m_BoxBgObj;
	QuestData m_QuestData;
	SimpleJSON.JSONNode m_CompleteData;

    // Use this for initialization
    void Start ()
	{
	}

    // Update is called once per frame
    void Update ()
	{
	}

	public void InitMainQuestBox(QuestData quest_data)
	{
		m_QuestData = quest_data;
		
		// 박스 인스턴스 생성
		GameObject root = GameObject.Find ("UI Root");
		
		m_BoxObj = Instantiate (Resources.Load ("Devil/Prefabs/Quest/MainQuestBox")) as GameObject;
		m_BoxObj.transform.parent = root.transform;
		m_BoxObj.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		// GameObject.Find searches the whole scene by name, not only inside m_BoxObj.
		m_BoxBgObj = GameObject.Find ("MainQuestBoxBg");
		
		Extern.AppearBox(m_BoxBgObj);
		
		LocalizationImg();

		// InitButton and InsertBone branch on m_QuestData.m_State, which is why m_QuestData is
		// assigned above.
		InitButton();
		InitLabel ();
		InitQuestItem ();
		InsertBone ();
		CreateScroll ();
		Extern.AddPopupList (m_BoxObj);
	}

	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren <UISprite>();
		foreach(UISprite sp in sprites)
		{
			if( sp.name.Equals("BoxTitle"))
			{
				sp.spriteName = "quest_0_" + Extern.GetLanguage();
			}
			if( sp.name.Equals("RewardText"))
			{
				sp.spriteName = "quest_2_" + Extern.GetLanguage();
			}
		}
	}

	void InitButton()
	{
		UIButton[] btns = m_BoxObj.GetComponentsInChildren <UIButton>();
		foreach(UIButton btn in btns)
		{
			if(btn.name.Equals("AcceptBtn"))
			{
				// Only a COMPLETE quest gets the RewardQuest handler. Any other state disables the
				// button, so no reward request can be sent.
				if(m_QuestData.m_State == QUEST_STATE.COMPLETE)
				{
					EventDelegate dele = new EventDelegate (RewardQuest);
					EventDelegate.Add (btn.onClick, dele);
				}
				else
				{
					btn.isEnabled = false;
				}
			}

			if(btn.name.Equals("CancelBtn"))
			{
				EventDelegate dele2 = new EventDelegate (Close);
				EventDelegate.Add (btn.onClick, dele2);
			}
		}
	}

	void InitLabel()
	{
		TextAsset t = (TextAsset)Resources.Load ("Devil/Crypt/npc_name");
		// The table is keyed by NPC id as a string and then by "Name_" plus the language. For
		// example, NPC 3 reads npc_name["3"]["Name_" + language].
		SimpleJSON.JSONNode npc_name = SimpleJSON.JSONNode.Parse (Crypt.DecryptRJ256FromKey (t.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV));
		string str_npc_name = npc_name [m_QuestData.m_NpcID.ToString()]["Name_" + Extern.GetLanguage()].Value;

		UILabel[] labels = m_BoxObj.GetComponentsInChildren <UILabel>();
		foreach(UILabel lb in labels)
		{
			if(lb.name.Equals("Count"))
			{
				// For example, a current count of 2 and a max of 5 show "2/5".
				lb.text = m_QuestData.m_CurCnt + "/" + m_QuestData.m_MaxCnt;
			}

			if(lb.name.Equals("Explain"))
			{
				lb.text = m_QuestData.m_Explain;
			}
			
			if(lb.name.Equals("NpcName"))
			{
				lb.text = str_npc_name;
			}

			if(lb.name.Equals("QuestTitle"))
			{
				lb.text = "<" + m_QuestData.m_Title + ">";
			}
		}
	}

	void InitQuestItem()
	{
		UITexture pd_tex = m_BoxObj.GetComponentInChildren<UITexture>();
		// The icon path comes from the item id, so item 7 loads ".../icon_7".
		Extern.ChangeUITextures (pd_tex, "Devil/Textures/ProductIcon/icon_" + m_QuestData.m_ItemID , 0.8f);
	}

	void InsertBone()
	{
		GameObject bone_parent = GameObject.Find ("QuestBone");
		int char_id = m_QuestData.m_NpcID;
		
		// The prefab is picked per NPC, so NPC 12 loads "Quest_Char_12".
		GameObject char_bone = Instantiate (Resources.Load ("Devil/Prefabs/Char/Quest_Char_" + char_id)) as GameObject;
		char_bone.transform.parent = bone_parent.transform;
		char_bone.transform.localScale = new Vector3 (0.9f, 0.9f, 1.0f);
		char_bone.transform.localPosition = new Vector3 (-263.0f, -40.0f, 0.0f);
		
		char_bone.layer = LayerMask.NameToLayer ("SMOOTH");
		
		// 캐릭터 동작 조정
		BoneAnimation char_anim = char_bone.GetComponent<BoneAnimation>();
		
		if(m_QuestData.m_State == QUEST_STATE.COMPLETE)
		{
			char_anim.Play ("sucess");
		}
		else
		{
			char_anim.Play ("explain");
		}
	}

	void CreateScroll()
	{
		UIScrollView scroll = m_BoxObj.GetComponentInChildren <UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren <UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren <UIPanel>();
		
		// 보상아이템 입히기
		int idx = 0;
		if(m_QuestData.m_Exp > 0)
		{
			Extern.SetScrollCell(idx, m_QuestData.m_Exp.ToString(), grid, "icon_xp", false, 1.0f, 0.8f);
			idx++;
		}
		if(m_QuestData.m_Gold > 0)
		{
			Extern.SetScrollCell(idx, m_QuestData.m_Gold.ToString(), grid, "icon_gold", false, 1.0f, 0.8f);
			idx++;
		}
		if(m_QuestData.m_Dia > 0)
		{
			Extern.SetScrollCell(idx, m_QuestData.m_Dia.ToString(), grid, "icon_dia", false, 1.0f, 0.8f);
			idx++;
		}
		if(m_QuestData.m_Ticket > 0)
		{
			Extern.SetScrollCell(idx, m_QuestData.m_Ticket.ToString(), grid, "icon_ticket", false, 1.0f, 0.8f);
			idx++;
		}
		
		// 보상이 한개일때 드래그 되지 않게하기
		grid.Reposition ();
		panel.Refresh ();
		// The grid is repositioned and the panel refreshed first, so the fit check sees the final
		// layout.
		scroll.disableDragIfFits = true;
	}

	void RewardQuest()
	{
		SendQuestScenrioRewardPacket (m_QuestData.m_ID);
	}

	void Close()
	{
		// Close does nothing if no background object was found.
		if( m_BoxBgObj )
		{
			// Hands over this object and the name DeleteMainQuestBox. Renaming that method breaks
			// the hand-off.
			Extern.DisAppearBox (m_BoxBgObj, gameObject, "DeleteMainQuestBox");
		}
	}

	void DeleteMainQuestBox()
	{
		Extern.RemovePopupList (m_BoxObj);
		Destroy (m_BoxObj);
		Destroy (gameObject);
	}

	/// <summary>
	/// Reached only through Invoke by name in the reward reply.
	/// </summary>
	void CompleteDone()
	{
		Close ();
	}

	void SendQuestScenrioRewardPacket(int quest_id)
	{
		GameObject obj = new GameObject ("Request");
		Request req = (Request)obj.AddComponent ("Request");
		req.JsonInsertString (Network.GetPtr().GetSessionKey (), "session_key"); 
		req.JsonInsertInt (quest_id, "quest_id");
		req.JsonAsk (Network.CMD.QUEST_SCENRIO_REWARD, false);
		
		// The reply arrives through this callback and not as a return value.
		req.RecvFun = RecvQuestScenrioRewardPacket;
	}
	
	void RecvQuestScenrioRewardPacket(Request req)
	{	
		SimpleJSON.JSONNode recv_buf = req.GetRecvBuf ();
		
		// Result 0 is success. Every other code goes to NetError, and the box stays open.
		int result = recv_buf ["result"].AsInt;
		
		switch(result)
		{
		case 0:
		{
			// xp처리
			int cur_exp = WorldManager.GetPtr().m_Chief.m_Exp.INT;
			// The server sends new totals, so the reward is the difference. For example, 120
			// locally and 150 from the server plays an effect of 30. This works only because the
			// chief is updated at the end.
			int get_exp = recv_buf ["output"] ["chief"] ["exp"].AsInt;
			WorldManager.GetPtr().QuestRewardEffect(new Vector3(11.0f, -60.0f, 0.0f) , WorldManager.GetPtr().m_XpPos, get_exp - cur_exp, "icon_xp");
			
			// gold처리
			int cur_gold = WorldManager.GetPtr().m_Chief.m_Gold.INT;
			int get_gold= recv_buf ["output"] ["chief"] ["gold"].AsInt;
			WorldManager.GetPtr().QuestRewardEffect(new Vector3(127.0f, -60.0f, 0.0f) , WorldManager.GetPtr().m_GoldPos, get_gold - cur_gold, "icon_gold");
			
			// dia처리
			int cur_dia = WorldManager.GetPtr().m_Chief.m_Dia.INT;
			int get_dia = recv_buf ["output"] ["chief"] ["dia"].AsInt;
			
			// The dia effect plays only for a positive gain, while xp and gold always play, even
			// for zero.
			if( get_dia - cur_dia > 0)
				WorldManager.GetPtr().QuestRewardEffect(new Vector3(240.0f, -60.0f, 0.0f) , WorldManager.GetPtr().m_DiaPos, get_dia - cur_dia, "icon_dia");
			
			// The close is scheduled before the quest and chief updates, but it runs a second
			// later.
			Invoke ("CompleteDone", 1.0f);
			
			// 완료된 퀘스트 최신화
			int quest_id =  recv_buf ["output"] ["quest"] ["quest_id"].AsInt;
			// The completed quest is removed before the new ones are added.
			QuestManager.GetPtr ().RemoveMainQuest (quest_id);
			
			// 완료 처리후 다음 퀘스트 초기화
			SimpleJSON.JSONNode new_quest = recv_buf ["output"] ["new_quest"];
			QuestData quest_data;
			// Each entry of the new_quest array becomes one QuestData, and an empty array adds
			// none.
			for(int i =0; i< new_quest.Count ; i++)
			{
				quest_data = new QuestData();
				quest_data.InitQuest(new_quest[i]);
				
				// 신규 메인 퀘스트를 퀘스트 매니저에 추가한다.
				QuestManager.GetPtr().SetMainQuest(quest_data);
			}
			
			// 유저 최신화
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv_buf ["output"]);
			// These updates must stay last, or the cur_ values read above would already hold the
			// new totals and every delta would be zero.
			WorldManager.GetPtr().m_Chief.SetUpdateExp(recv_buf ["output"] ["chief"] ["exp"].AsInt);
		}
		break;
		default:
		{
			Network.GetPtr().NetError(result);
		}
		break;
		}
	}
}
