/*
 * Runs the hut popup that lists workers for hire in two tabs. InitHutBox loads the prefab and sets
 * the tab to NATIVE. InitButton then stores the two tab buttons and calls ChangeTabSpr, which
 * swaps the tab sprites and rebuilds the scroll list through CreateScroll. Each list cell carries
 * its worker id in its button names, and BuyWorker and WorkerInfo parse that id back before
 * opening a child box over the hidden panel. SendWorkerAddPacket sends the hire request, and a
 * zero result closes the popup and creates the worker in the hut.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class HutBox : MonoBehaviour {

	/// <summary>
	/// Order matters: ChangeTextureBtn appends a job's numeric value to cabin_icon_, and NONE (-1)
	/// means no job was found for the worker.
	/// </summary>
	enum THINGS { NONE = -1, HUNTING, FARM, MINE, WOOD_CUTTING, SMITHY, WORK_SHOP, WOOD_FACTORY, FARM_TOOL, IDLE }

	GameObject m_BoxObj = null;							// 박스 오브젝트
	GameObject m_BoxBgObj = null;						// 박스 배경
	UIPanel m_BoxPanel;
	

	Hut m_Hut;
	public TAB m_Tab;
	/// <summary>
	/// Indexed by the integer value of TAB; ChangeTabSpr reads slots 0 and 1, so both tab buttons
	/// must be found in the prefab.
	/// </summary>
	UIButton[] m_TabBtn;

	// Use this for initialization
	void Start () {


	}
	
	// Update is called once per frame
	void Update () {
	}

	public void InitHutBox(Hut hut)
	{
		Sound.Play (Sound.SND.CABINBD);

		m_TabBtn = new UIButton[2];
		m_Hut = hut;
		// Must be set before InitButton, whose call to ChangeTabSpr builds the list for this tab.
		m_Tab = TAB.NATIVE;
		GameObject obj = GameObject.Find ("UI Root");										// 북쪽 UI, Main UI
		// 박스 불러옴
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/HutBox")) as GameObject;										// 박스 오브젝트 로드
		m_BoxObj.transform.parent = obj.transform;
		m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		m_BoxBgObj = GameObject.Find ("HutBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

		Extern.AppearBox (m_BoxBgObj);

		// 이미지 스프라이트 세팅
		LocalizationImg ();

		InitLabel();
		InitButton();					// 버튼 초기화
		Extern.AddPopupList(m_BoxObj);
	}

	void LocalizationImg()
	{
		// 스프라이트
		UISprite[] sprArr = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach (UISprite spr in sprArr) {
			// 타이틀
			if( spr.name.Equals("BoxTitle") )
			{
				spr.spriteName = "title_cabin_" + Extern.GetLanguage ();
			}
		}
	}

	// 박스 삭제
	void DeleteHutBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy (m_BoxObj);
		Destroy (gameObject);
	}

	
	// 버튼 초기화
	void InitButton()
	{
		// 버튼
		UIButton[] btnArr = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton btn in btnArr) {
			// 닫기 버튼
			if( btn.name.Equals("CloseBtn") )
			{
				EventDelegate ed = new EventDelegate(ClickClose);
				EventDelegate.Add( btn.onClick, ed );
			}

			// 탭 버튼
			if( btn.name.Equals("Native_Tab_Btn") )
			{
				m_TabBtn[(int)TAB.NATIVE] = btn;
				EventDelegate ed = new EventDelegate(ClickNativeTab);
				EventDelegate.Add( btn.onClick, ed );
			}
			else if( btn.name.Equals("Elite_Tab_Btn") )
			{
				m_TabBtn[(int)TAB.ELITE] = btn;
				EventDelegate ed = new EventDelegate(ClickEliteTab);
				EventDelegate.Add( btn.onClick, ed );
			}

		}

		ChangeTabSpr();
	}
	
	void InitLabel()
	{
		// Whichever UILabel GetComponentInChildren finds first under the prefab receives the hut
		// explanation text.
		UILabel label = m_BoxObj.GetComponentInChildren<UILabel>();
		label.text = Extern.GetMsg ("HUT_EXPLAIN");
	}

	// 닫기 버튼 함수포인트
	void ClickClose(){
		if (WorldManager.GetPtr ().m_TutorialManager) {
			return;
		}

		Close ();
	}


	// 박스 닫기 - 연출 처리
	void Close () 
	{
		if (m_BoxBgObj) {
			Extern.DisAppearBox (m_BoxBgObj, gameObject, "DeleteHutBox");
		}
	}


	// 원시인 탭 버튼 클릭
	void ClickNativeTab()
	{
		// Clicking the tab already shown does nothing, so the list is not rebuilt needlessly.
		if (m_Tab == TAB.NATIVE)
			return;

		if (WorldManager.GetPtr ().m_TutorialManager) {
			return;
		}

		m_Tab = TAB.NATIVE;
		ChangeTabSpr ();
	}

	// 엘리트 탭 버튼 클릭
	void ClickEliteTab()
	{
		if (m_Tab == TAB.ELITE)
			return;

		if (WorldManager.GetPtr ().m_TutorialManager) {
			return;
		}

		m_Tab = TAB.ELITE;
		ChangeTabSpr ();
	}

	// 탭 버튼 스프라이트 변경
	void ChangeTabSpr()
	{
		for (int i=0; i<2; i++) {
			// For example, with NATIVE at index 0 active, the native button gets cabin_1 and the
			// elite button gets cabin_2; with ELITE active they get cabin_0 and cabin_3. The loop
			// relies on the two tabs being 0 and 1.
			if( m_Tab == (TAB)i )
			{
				m_TabBtn[i].normalSprite = "cabin_" + (i*2+1);
			}
			else
			{
				m_TabBtn[i].normalSprite = "cabin_" + (i*2);
			}
		}

		CreateScroll (m_Tab);
	}


	// 스크롤 뷰 갱신
	void CreateScroll(TAB tab)
	{
		UIScrollView scrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();

		// 리스트 삭제
		List<Transform> scrollList = grid.GetChildList();
		for( int i=0; i<scrollList.Count; i++)
		{
			// Detaching first matters because Destroy only takes effect at the end of the frame;
			// without it, Reposition below would still lay out the old cells.
			scrollList[i].gameObject.transform.parent = null;
			Destroy(scrollList[i].gameObject);
			
		}
		
		
		// 고용 가능한 일꾼 목록 표시
		Dictionary<int ,WorkerHut> workers = null;
		if (tab == TAB.NATIVE) {
			// The native tab lists GetEnableWorker, and the other tab lists GetEnableWorkerExtend.
			workers = Extern.m_Parse.GetEnableWorker ();
		} else {
			workers = Extern.m_Parse.GetEnableWorkerExtend ();
		}

		// Dictionary to List
		List<WorkerHut> worker_list = workers.Values.ToList ();
		
		for (int i=0; i<worker_list.Count; i++) {
			
			// 셀 불러옴
			GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/WorkerAndPetCell")) as GameObject;
			cell.name = "cell_" + i;
			cell.transform.parent = grid.gameObject.transform;
			cell.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		
			// 버튼
			UIButton[] btnArr = cell.GetComponentsInChildren<UIButton>();
			foreach (UIButton btn in btnArr) {
				// 고용 버튼
				if( btn.name.Equals("HutCellBtn") )
				{
					// The worker id is stored in the button name, so a name such as btn_12 lets
					// BuyWorker and WorkerInfo recover id 12 by stripping the prefix.
					btn.name = "btn_" + worker_list[i].ID;
					// The delegate binds the method by name and passes the clicked button's
					// GameObject as its single argument.
					EventDelegate ed = new EventDelegate(this, "BuyWorker");
	                ed.parameters[0] = new EventDelegate.Parameter();
	                ed.parameters[0].obj = btn.gameObject;
	                ed.parameters[0].expectedType = typeof(GameObject);
					EventDelegate.Add( btn.onClick, ed );

					ChangeTextureBtn(worker_list[i].ID, btn.GetComponentInParent<UISprite>(), btn,worker_list[i].OpenLv);
					
				}

				if( btn.name.Equals("HutCellInfoBtn") )
				{
					btn.name = "btn_" + worker_list[i].ID;
					EventDelegate ed = new EventDelegate(this, "WorkerInfo");
	                ed.parameters[0] = new EventDelegate.Parameter();
	                ed.parameters[0].obj = btn.gameObject;
	                ed.parameters[0].expectedType = typeof(GameObject);
					EventDelegate.Add( btn.onClick, ed );
					
				}
			}
			
			// 텍스쳐
			UITexture tex = cell.GetComponentInChildren<UITexture>();
			Extern.ChangeUITextures(tex, "Devil/Textures/WorkerIcon/char_" + worker_list[i].ID, 1.0f);
		}

        grid.Reposition();
        scrollView.ResetPosition();

        // 튜토리얼 처리용
        if (WorldManager.GetPtr().m_TutorialManager && WorldManager.GetPtr().m_Chief.m_Lv.INT <= 2)
        {
            scrollView.movement = UIScrollView.Movement.Custom;
            scrollView.customMovement = new Vector2(0, 0);
        }
	}

	// 일자리에 따른 버튼 텍스쳐변경
	void ChangeTextureBtn( int worker_id, UISprite spr, UIButton btn, int open_lv )
	{
		UILabel label = btn.GetComponentInChildren<UILabel>();
		THINGS now = (THINGS)GetWorkerThings (worker_id);
		// There are three outcomes. With no job and a chief level below the worker's open level,
		// the button is disabled and labelled like Lv5. With no job and the level reached, the
		// button gets the check sprite and keeps its enabled state. With any job, the button is
		// disabled and shows that job's icon.
		if (now == THINGS.NONE) {
			if (WorldManager.GetPtr ().m_Chief.m_Lv.INT < open_lv) {
				spr.spriteName = "btn_level";
				btn.isEnabled = false;
				label.text = "Lv" + open_lv;
			} else {
				spr.spriteName = "btn_check_0";
				label.text = string.Empty;
			}
		}
		else {
			btn.isEnabled = false;
			spr.spriteName = "cabin_icon_" + (int)now;
			label.text = string.Empty;
		}

		// Resizes the sprite to the atlas size of whichever sprite was just chosen.
		spr.width = spr.GetAtlasSprite ().width;
		spr.height = spr.GetAtlasSprite ().height;
	}

	// 주인장 현재 일자리 리턴
	// Things enum 과 맞춤
	public int GetWorkerThings( int id )
	{
		int now = -1;
		// Scans every entry, so if several match the id, the last one with a recognised building
		// decides the result.
		for ( int i = 0; i < Extern.m_WorkerList.Count; i++ ) {
			if ( id == Extern.m_WorkerList [i].m_ID ) {
				switch( Extern.m_WorkerList [i].m_Building ) {
				// These buildings leave the result unchanged, as do buildings not listed, so a
				// worker placed there reports -1 unless another match sets it.
				case BuildingNames.PRODUCTION_INSTITUTE:
				case BuildingNames.EQUIPMENT_INSTITUTE:
				case BuildingNames.PET:
				case BuildingNames.MERCHANT:
					{
						break;
					}
				case BuildingNames.BONEFIRE:
					{
						now = (int)THINGS.IDLE;
						break;
					}
				case BuildingNames.FARM_1:
				case BuildingNames.FARM_2:
				case BuildingNames.FARM_3:
				case BuildingNames.FARM_4: {
						now = (int)THINGS.FARM;
						break;
					}
				case BuildingNames.MINE1:
				case BuildingNames.MINE2: {
						now = (int)THINGS.MINE;
						break;
					}
				case BuildingNames.HUNTING_GROUND: {
						now = (int)THINGS.HUNTING;
						break;
					}
				case BuildingNames.FOREST1:
				case BuildingNames.FOREST2: {
						now = (int)THINGS.WOOD_CUTTING;
						break;
					}
				case BuildingNames.SMITHY: {
						now = (int)THINGS.SMITHY;
						break;
					}
				case BuildingNames.WORKSHOP: {
						now = (int)THINGS.WORK_SHOP;
						break;
					}
				case BuildingNames.WOOD_FACTORY:{
						now = (int)THINGS.WOOD_FACTORY;
						break;
					}
				case BuildingNames.FARMTOOL: {
						now = (int)THINGS.FARM_TOOL;
						break;
					}
				}
			}

		}

		return now;
	}

	// 일꾼 구매함수
	void BuyWorker (GameObject btn_obj)
	{
		if (WorldManager.GetPtr ().m_TutorialManager) {
			// In the tutorial, hiring is only allowed on page 4, and it advances the tutorial to
			// its next page.
			if (WorldManager.GetPtr ().m_TutorialManager.m_CurPage != 4) {
				return;
			}
			WorldManager.GetPtr ().m_TutorialManager.NextPage();
		}

		Sound.Play (Sound.SND.DONE);
		// Hides this popup while the buy box is open; the box receives the panel and this HutBox.
		m_BoxPanel.alpha = 0.0f;

		int worker_id = System.Convert.ToInt32( btn_obj.name.Replace ("btn_", string.Empty) );
		// 일꾼 구매 박스 생성
		GameObject obj = new GameObject ("BuyWorkerBox");
		BuyWorkerBox box = (BuyWorkerBox)obj.AddComponent ("BuyWorkerBox");

		box.InitBuyWorkerBox (m_BoxPanel, worker_id, this);
	}

	// 일꾼 정보함수
	void WorkerInfo (GameObject btn_obj)
	{
		if (WorldManager.GetPtr ().m_TutorialManager) {
			return;
		}

		Sound.Play (Sound.SND.DONE);
		m_BoxPanel.alpha = 0.0f;

		int worker_id = System.Convert.ToInt32( btn_obj.name.Replace ("btn_", string.Empty) );
		// 일꾼 정보 박스 생성
		GameObject obj = new GameObject ("WorkerInfoBox");
		WorkerInfoBox box = (WorkerInfoBox)obj.AddComponent ("WorkerInfoBox");

		box.InitWorkerInfoBox (m_BoxPanel, worker_id, this);
	}

	// 일꾼 추가
	public void SendWorkerAddPacket (int worker_id)
	{
		GameObject obj = new GameObject ("Request");
		Request req = (Request)obj.AddComponent ("Request");
		req.JsonInsertString (Network.GetPtr ().GetSessionKey (), "session_key");
		req.JsonInsertInt (worker_id, "worker_id");
		req.JsonAsk (Network.CMD.WORKER_ADD, false);
		// The reply is handled by RecvWorkerAddPacket through this callback.
		req.RecvFun = RecvWorkerAddPacket;
	}

	void RecvWorkerAddPacket (Request req)
	{
		JSONNode res = req.GetRecvBuf ();
		int return_result = res ["result"].AsInt;
		switch (return_result) {
		case 0:
			{
				Sound.Play (Sound.SND.MANADD);
				// On success the popup is closed and destroyed before the money sync and worker
				// creation that follow, and both of these read from the output node.
				DeleteHutBox ();
				WorldManager.GetPtr ().m_Chief.SetUpdateMoney (res ["output"]);	// 재화(경험치) 동기화
				m_Hut.CreateWorker (res ["output"] ["worker"]);					// 일꾼 생성

				// 업적 체크
				AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.BUY_WORKER, 1);

				break;
			}
		default:
			{
				// Any nonzero result goes to the network error handler with its code, and the
				// popup stays open.
				Network.GetPtr ().NetError (return_result);
				break;
			}
		}
	}
}
