/*
 * Popup that offers to finish a dinosaur's hunting worker at once for diamonds.
 * InitCompleteHuntingBox builds the CompleteBox prefab, wires the buttons and caches the cost and
 * time labels. Update then recomputes the diamond cost from the worker's finish time every frame.
 * The box deletes itself when the worker is gone and starts closing once the cost reaches zero.
 * Complete sends WORKER_COMPLETE with the current cost, and on success the box is removed and the
 * worker's finish time is shifted by the returned degree_time.
 */
using UnityEngine;
using SimpleJSON;
using System;

/// @file		CompleteHuntingBox.cs
/// @ingroup 	Popup
/// @brief   	사냥 도감 완료 박스 클래스
public class CompleteHuntingBox : MonoBehaviour
{
	Dinosaur m_Dinosaur;			///< 공룡 데이타
	GameObject m_BoxObj;			///< 공룡 완료 뇽 오브젝트
	GameObject m_BoxBgObj;			///< 공룡 완료 뇽 배경 오브젝트
	UILabel m_RepairTime;			///< 남은 시간
	UILabel m_CompleteDia;			///< 즉시 완료 비용
	UIButton m_CompleteBtn;			///< 즉시 완료

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateLabel();
	}
	
	/// @brief UI 라벨을 갱신
	void UpdateLabel()
	{
		// When the dinosaur no longer has a worker, the box removes itself at once.
		if(m_Dinosaur.m_Worker == null) {
			DeleteCompleteHuntingBox();
			return;
		}

		if(m_CompleteBtn == null)		return;
		// Once the button is disabled, per-frame updating stops, so Close is not started again on
		// every frame.
		if(!m_CompleteBtn.isEnabled)	return;

		int dia = Extern.GetDiaFromTime(m_Dinosaur.m_Worker.m_FinishTime);
		// At zero cost the button is disabled and closing begins, but the labels below are still
		// written for this frame.
		if(dia <= 0) {
			m_CompleteBtn.isEnabled = false;
			Close();
		}

		m_CompleteDia.text = "x" + dia;
		m_RepairTime.text = Extern.GetRemainderTimeFromString(m_Dinosaur.m_Worker.m_FinishTime);
	}

	/// @brief 사냥 완료 뇽 박스 초기화
	/// @param dino 공룡
	public void InitCompleteHuntingBox(Dinosaur dino)
	{
        Sound.Play( Sound.SND.HUNTINGDINO );
		m_Dinosaur = dino;

		GameObject ui_root = GameObject.Find("UI Root");

		m_BoxObj = GameObject.Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/CompleteBox")) as GameObject;
		m_BoxObj.transform.parent = ui_root.transform;
		m_BoxObj.transform.localScale = new Vector3(1f,1f,1f);
		
		m_BoxBgObj = GameObject.Find("CompleteBoxBg");

		Extern.AppearBox(m_BoxBgObj);

		LocalizationImg();
		InitButton();
		InitLabel();
		InsertDinoIcon();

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

	void DeleteCompleteHuntingBox()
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
				// The cost label is the first UILabel under the complete button.
				m_CompleteDia = btn.GetComponentInChildren<UILabel>();
			}
			
			if(btn.name.Equals("CloseBtn")) {
				EventDelegate close = 					new EventDelegate(Close);
				EventDelegate.Add(btn.onClick,			close);
			}
		}
	}
	
	/// @brief 즉시 완료
	void Complete()
	{
		// The cost is recomputed at click time from the finish time, not taken from the label
		// text.
		int dia = Extern.GetDiaFromTime(m_Dinosaur.m_Worker.m_FinishTime);
		SendWorkerCompletePacket( dia );

		GoogleAnalyticsManager.GetPtr().LogEvent("즉시완료", "사냥", "공룡:"+m_Dinosaur.m_ID, 1);
	}

	/// @brief 사냥 완료 박스 닫기
	void Close()
	{
		if(m_BoxBgObj)
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteCompleteHuntingBox");
	}

	void InitLabel()
	{
		UILabel[] label = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach(UILabel lb in label) {
			if(lb.name.Equals("labelExplain"))		lb.text = String.Format( Extern.GetMsg("HUNTING"), m_Dinosaur.m_szName);
			if(lb.name.Equals("labelRepairTime"))	m_RepairTime = lb;
		}
	}
	
	void InsertDinoIcon()
	{
		UITexture texture = m_BoxObj.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + m_Dinosaur.m_ID, 1.2f);
	}

	/// @brief 워커 완료 패킷 보내기
	void SendWorkerCompletePacket(int dia)
	{
		Request req = (Request) new GameObject("Request").AddComponent("Request");
		req.JsonInsertString(Network.GetPtr().GetSessionKey(),	"session_key");
		req.JsonInsertInt(m_Dinosaur.m_Worker.m_ID,				"worker_id");
		req.JsonInsertInt(dia,									"require_dia");		
		req.JsonAsk(Network.CMD.WORKER_COMPLETE, false);
		req.RecvFun = new DeleFunc(RecvWorkerCompletePacket);
	}

	/// @brief 워커 완료 패킷 받기
	void RecvWorkerCompletePacket(Request req)
	{
		JSONNode recv_buf = req.GetRecvBuf();
		
		int result = recv_buf["result"].AsInt;
		switch( result )
		{
		case 0:
		{
			// The box is deleted before the output is applied; the dinosaur reference stays usable
			// in the code that follows.
			DeleteCompleteHuntingBox();
			Extern.SetServerTime(recv_buf["output"]["datetime"].Value);
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv_buf["output"]);

			int worker_id = recv_buf["output"]["worker"]["worker_id"].AsInt;
			int degree = recv_buf["output"]["worker"]["degree_time"].AsInt;

			// The shift applies only if the response names this dinosaur's worker. For example, a
			// degree_time of -600 moves the finish time 600 seconds earlier.
			if(m_Dinosaur.m_Worker.m_ID == worker_id)
			{
				m_Dinosaur.m_Worker.m_FinishTime = m_Dinosaur.m_Worker.m_FinishTime.AddSeconds(degree);
			}

		}break;
		default:
		{
			Network.GetPtr().NetError(result);
		}break;
		}
	}
}
