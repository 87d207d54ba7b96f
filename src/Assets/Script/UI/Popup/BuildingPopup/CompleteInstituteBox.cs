/*
 * Popup that offers to finish an institute research item at once for diamonds. The item's finish
 * time is read from WorldManager.m_InstituteDic using m_ItemID, so that entry must exist while the
 * box is open. Each frame UpdateLabel recomputes the cost and remaining time, and disables the
 * button and closes the box when the cost reaches zero. Complete sends INSTITUTE_END with the item
 * type, id and current cost. The response updates the institute entry and requests a worker
 * update, and the box closes whether or not the request succeeded.
 */
using UnityEngine;
using SimpleJSON;
using System;

/// @file		CompleteInstituteBox.cs
/// @ingroup 	Popup
/// @brief   	연구소 완료 박스 클래스
public class CompleteInstituteBox : MonoBehaviour
{
	int m_ItemID;					///< 연구 재료 ID
	ITEM_TYPE m_ItemType;			///< 연구 재료 타입
	GameObject m_BoxObj;			///< 연구소 완료 뇽 오브젝트
	GameObject m_BoxBgObj;			///< 연구소 완료 뇽 배경 오브젝트

	UILabel m_RepairTime;			///< 남은 시간
	UILabel m_CompleteDia;			///< 즉시 완료 비용
	UIButton m_CompleteBtn;			///< 즉시 완료
	UIPanel m_ParentPanel;			///< 부모 패널

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateLabel();
	}
	
	/// @brief 연구소 완료 창 박스 초기화
	/// @param panel 부모 패널
	/// @param id 제작 아이템 ID
	/// @param type 제작 아이템 타입
	public void InitCompleteInstituteBox(UIPanel panel, int id, ITEM_TYPE type)
	{
		m_ItemID = id;
		m_ItemType = type;
		m_ParentPanel = panel;

		GameObject ui_root = GameObject.Find("UI Root");

		m_BoxObj = GameObject.Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/CompleteBox")) as GameObject;
		m_BoxObj.transform.parent = ui_root.transform;
		m_BoxObj.transform.localScale = new Vector3(1f,1f,1f);
		
		m_BoxBgObj = GameObject.Find("CompleteBoxBg");

		Extern.AppearBox(m_BoxBgObj);

		LocalizationImg();
		InitButton();
		InitLabel();
		InitItemIcon();

		Extern.AddPopupList(m_BoxObj);
	}
	
	/// @brief 스프라이트 이미지 현지화
	void LocalizationImg()
	{
		UISprite[] sprite = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite spr in sprite) {
			if(spr.name.Equals("BoxTitle")) {
				spr.spriteName = "title_complete_" + Extern.GetLanguage();
			}
			
			if(spr.name.Equals("CompleteBtn")) {
				spr.spriteName = "btn_complete_" + Extern.GetLanguage();
			}
		}
	}
	
	void DeleteCompleteInstituteBox()
	{
        Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	/// @brief 버튼 초기화
	void InitButton()
	{
		UIButton[] button = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach(UIButton btn in button) {
			if(btn.name.Equals("CompleteBtn")) {
				m_CompleteBtn = btn;
				
				EventDelegate complete = 				new EventDelegate(Complete);
				EventDelegate.Add(btn.onClick,			complete);
				m_CompleteDia = btn.GetComponentInChildren<UILabel>();
			}
			
			if(btn.name.Equals("CloseBtn")) {
				EventDelegate close = 					new EventDelegate(Close);
				EventDelegate.Add(btn.onClick,			close);
			}
		}
	}
	
	/// @brief UI 라벨 초기화
	void InitLabel()
	{
		UILabel[] label = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach(UILabel lb in label) 
		{
			if(lb.name.Equals("labelExplain")) {
				// RESOURCEITEM ids are looked up as productions; every other type is cast to a
				// tool recipe id.
				if(m_ItemType == ITEM_TYPE.RESOURCEITEM) {
					ResourceRecipe resource = Extern.m_Parse.GetProduction((ProductionList)m_ItemID);
					lb.text = String.Format( Extern.GetMsg("INSTITUTE"), resource.Name);
				} else {
					ToolRecipe tool = Extern.m_Parse.GetToolRecipe((ToolItems)m_ItemID);
					lb.text = String.Format( Extern.GetMsg("INSTITUTE"), tool.Name);					
				}
			}
			
			if(lb.name.Equals("labelRepairTime"))	m_RepairTime = lb;
		}
	}
	
	void InitItemIcon()
	{
		UITexture texture = m_BoxObj.GetComponentInChildren<UITexture>();
		
		Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + m_ItemID, 1f);
	}
	
	void Complete()
	{
		// Uses the cost at click time, derived from the same finish time that UpdateLabel shows.
		int dia = Extern.GetDiaFromTime(WorldManager.GetPtr().m_InstituteDic[m_ItemID].m_FinishTime);
		SendInstituteEndPacket( dia, m_ItemID, (int)m_ItemType);
	}
	
	/// @brief 연구소 완료 박스 닫기
	void Close()
	{
		// The parent panel's alpha is restored even when the background object is already gone.
		m_ParentPanel.alpha = 1;
		if(m_BoxBgObj)
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteCompleteInstituteBox");
	}
	
	void UpdateLabel()
	{
		// Has no null check on the button, so it relies on InitButton having found a CompleteBtn.
		// Once the button is disabled, updates stop.
		if(!m_CompleteBtn.isEnabled)	 return;

		DateTime finish_time = WorldManager.GetPtr().m_InstituteDic[m_ItemID].m_FinishTime;
		int dia = Extern.GetDiaFromTime(finish_time);
		// At zero cost the button is disabled and closing begins; the labels below are still
		// written this once.
		if(dia <= 0) {
			m_CompleteBtn.isEnabled = false;
			Close();
		}
		
		m_CompleteDia.text = "x" + dia;
		m_RepairTime.text = Extern.GetRemainderTimeFromString(finish_time);
	}
	
	/// @brief 연구소 패킷 보내기
	void SendInstituteEndPacket(int dia, int item, int type)
	{
		Request req = (Request) new GameObject("Request").AddComponent("Request");
		req.JsonInsertString(Network.GetPtr().GetSessionKey(),	"session_key");
		req.JsonInsertInt(type,									"type");
		req.JsonInsertInt(item,									"product");
		req.JsonInsertInt(dia,									"require_dia");
		req.JsonAsk(Network.CMD.INSTITUTE_END, true);
		req.RecvFun = new DeleFunc(RecvInstituteEndPacket);
	}
	
	/// @brief 연구소 패킷 받기
	void RecvInstituteEndPacket(Request req)
	{
		JSONNode recv_buf = req.GetRecvBuf();
		
		int result = recv_buf["result"].AsInt;
		switch( result )
		{
		case 0:
		{
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv_buf["output"]);
			int product = recv_buf["output"]["institute"]["product"].AsInt;
			int level = recv_buf["output"]["institute"]["level"].AsInt;

			// The entry is chosen by the product id in the response, not by m_ItemID, and is given
			// the returned level.
			WorldManager.GetPtr().m_InstituteDic[product].SetUpdate(level, String.Empty);
			WorldManager.GetPtr().SendWorkerUpdatePacket();
		}break;
		default:
		{
			Network.GetPtr().NetError(result);
		}break;
		}
		
		// Runs for both success and error results, so the box always closes after a response.
		Close();
	}
}
