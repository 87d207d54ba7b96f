using UnityEngine;
using SimpleJSON;
using System;

/// @file		BuyWorkerBox.cs
/// @ingroup 	Popup
/// @brief   	일꾼 구매 박스 클래스
/// 일꾼 구매 정보 박스
public class BuyWorkerBox : MonoBehaviour
{
	HutBox m_HutBox;					///< 오두막 박스
	int m_WorkerID;						///< 일꾼 타입
	GameObject m_BoxObj;				///< 일꾼 구매 박스 오브젝트
	GameObject m_BoxBgObj;				///< 일꾼 구매 박스 배경 오브젝트
	UIPanel m_ParentPanel;				///< 부모 패널

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/// @brief 일꾼 구매 박스 초기화
	/// @param panel 부모 패널
	/// @param id 고용될 일꾼 ID
	/// @param hut_box 오두막 박스
	public void InitBuyWorkerBox(UIPanel panel, int id, HutBox hut_box)
	{
		m_ParentPanel = panel;
		m_HutBox = hut_box;
		m_WorkerID = id;

		GameObject ui_root = GameObject.Find("UI Root");
		// The box is parented under the scene's "UI Root", not under this component, so its scale
		// is reset to 1 and it must be destroyed separately.
		m_BoxObj = GameObject.Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/BuyWorkerBox")) as GameObject;
		m_BoxObj.transform.parent = ui_root.transform;
		m_BoxObj.transform.localScale = new Vector3(1f,1f,1f);
		
		// GameObject.Find returns the first active object with this name, so this finds the new
		// box's background only if no other active object has the same name.
		m_BoxBgObj = GameObject.Find("BuyWorkerBoxBg");

		Extern.AppearBox(m_BoxBgObj);

		WorkerHut worker;
		
		// The HUT tab reads the worker from GetWorker and every other tab from GetWorkerExtend, so
		// the same ID can name different workers.
		if(m_HutBox.m_Tab == TAB.HUT)		worker = Extern.m_Parse.GetWorker(m_WorkerID);
		else								worker = Extern.m_Parse.GetWorkerExtend(m_WorkerID);

		LocalizationImg();
		InitButton();
		InitLabel(worker);
		InsertTexture(worker);

		Extern.AddPopupList(m_BoxObj);
	}
	
	/// @brief 스프라이트 이미지 현지화
	void LocalizationImg()
	{
		UISprite[] sprite = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite spr in sprite) {
			if(spr.name.Equals("BoxTitle")) {
				spr.spriteName = "title_info_" + Extern.GetLanguage();
			}
		}
	}

	void DeleteBuyWorkerBox()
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
			if(btn.name.Equals("CloseBtn")) {
				EventDelegate close = 					new EventDelegate(ClickClose);
				EventDelegate.Add(btn.onClick,			close);
			}
			
			if(btn.name.Equals("BuyBtn")) {
				EventDelegate buy = 					new EventDelegate(BuyWorker);
				EventDelegate.Add(btn.onClick,			buy);
			}
		}
	}
	
	/// @brief UI 라벨 초기화
	void InitLabel(WorkerHut hut)
	{
		UILabel[] label = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach(UILabel lb in label) {
			if(lb.name.Equals("labelExplain"))	lb.text = hut.Description;
			if(lb.name.Equals("WorkerName"))	lb.text = hut.Name;

			if(lb.name.Equals("labelDia"))
			{
				UIButton btn = lb.GetComponentInParent<UIButton>(); 
				// A nonzero diamond price always wins; the gold price is shown only when the
				// diamond price is zero.
				if(hut.GetDia != 0) {
					btn.normalSprite = "btn_recruit_diamond_" + Extern.GetLanguage();
					lb.text = "x" + hut.GetDia;
				} else {
					btn.normalSprite = "btn_recruit_gold_" + Extern.GetLanguage();
					lb.text = "x" + hut.GetGold;
				}
			}
		}
	}
	
	/// @brief 일꾼 텍스처 삽입
	void InsertTexture(WorkerHut hut)
	{
		UITexture tex = m_BoxObj.GetComponentInChildren<UITexture>();
		
		Extern.ChangeUITextures(tex, "Devil/Textures/WorkerIcon/char_" + hut.ID, 1f);
	}
	
	/// @brief 구매 박스 닫기
	void ClickClose()
	{
		// Closing is blocked while a tutorial manager exists.
		if(WorldManager.GetPtr().m_TutorialManager) 
			return;

		Close();
	}
	
	/// @brief 구매 박스 닫기
	void Close()
	{
		if(m_BoxBgObj)
		{
			// Restores the parent panel to full opacity before the box fades out.
			m_ParentPanel.alpha = 1;
			// The cleanup method is passed by name as a string, so renaming DeleteBuyWorkerBox
			// breaks this call.
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteBuyWorkerBox");
		}
	}
	
	/// @brief 일꾼 구매 하기
	void BuyWorker()
	{
		if(WorldManager.GetPtr().m_TutorialManager) {
			WorldManager.GetPtr().m_TutorialManager.NextPage();
		}

		// Destroy takes effect at the end of the frame, so m_HutBox and m_WorkerID can still be
		// read after this call.
		DeleteBuyWorkerBox();
		m_HutBox.SendWorkerAddPacket(m_WorkerID);
		
		// Only purchases from the ELITE tab are logged.
		if(m_HutBox.m_Tab == TAB.ELITE)		GoogleAnalyticsManager.GetPtr().LogEvent("일꾼", "구매", string.Empty, 1);
	}
}
