/*
 * Builds and runs the harbor popup. InitHarborBox loads the prefab under UI Root, shows any harbor
 * buff, localizes sprites, wires the close, upgrade and call buttons, fills the labels and
 * registers the popup. Each frame, Update rewrites the arrival-time and gem-price labels from
 * MartManager's ship time. Close starts the disappear effect, which calls DeleteHarborBox by name
 * to unregister the popup and destroy both the prefab instance and this component's object. While
 * a tutorial manager exists, close, upgrade and call clicks do nothing.
 */
using UnityEngine;

// 선착장 함
public class HarborBox : MonoBehaviour {

	/// <summary>
	/// Base guest cap; InitLabel adds the harbor buff bonus to it.
	/// </summary>
	const int MAX_SHIP_GUEST = 5;
	GameObject m_BoxObj = null;							// 박스 오브젝트
	GameObject m_BoxBgObj = null;						// 박스 배경
	UIPanel m_BoxPanel;

	Harbor m_Harbor;

    /// <summary>
    /// Both stay null until InitLabel finds the labels named CallTime and DiaCnt, and UpdateLabel
    /// skips any that are still null.
    /// </summary>
    UILabel m_CallShipTime;     // 쥬라기 마트 호출시간
    UILabel m_CallShipPrice;    // 쥬라기 마트 호출 보석값

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
        UpdateLabel();
	}


	// 선착장 박스 생성
	public void InitHarborBox(Harbor harbor)
	{
		Sound.Play (Sound.SND.PORTBD);

		int building_id = (int)BuildingNames.HARBOR;
		// Opens the harbor building tutorial only when the config entry keyed by the harbor's
		// numeric id is 0.
		if (Extern.m_Config.m_BuildingTutorial [building_id.ToString ()].AsInt == 0) {
			WorldManager.GetPtr ().CreateBuildingTutorial (building_id);
		}

		m_Harbor = harbor;
		GameObject obj = GameObject.Find ("UI Root");										// 북쪽 UI, Main UI
		// 박스 불러옴
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/HarborBox")) as GameObject;										// 박스 오브젝트 로드
		m_BoxObj.transform.parent = obj.transform;
		m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// GameObject.Find searches the whole scene by name, so this finds the background inside
		// the prefab just instantiated only while it is active.
		m_BoxBgObj = GameObject.Find ("HarborBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

		BuffManager.GetPtr ().CheckBuff (BuildingNames.HARBOR, m_BoxBgObj, new Vector3 (-407.0f, 204.0f, 0.0f));
		Extern.AppearBox (m_BoxBgObj);

		// 이미지 세팅
		LocalizationImg ();
		InitButton ();					// 버튼 초기화
		InitLabel ();
		Extern.AddPopupList(m_BoxObj);
	}


	void LocalizationImg()
	{
		// 스프라이트
		UISprite[] sprArr = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach (UISprite spr in sprArr) {
			if( spr.name.Equals("BoxTitle") )
			{
				spr.spriteName = "dock_4_" + Extern.GetLanguage ();
			}

			if( spr.name.Equals("CallShipBtn") )
			{
				spr.spriteName = "dock_0_" + Extern.GetLanguage ();
			}
		}
		
		
		// 버튼 스프라이트
		UIButton[] btnArr = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton btn in btnArr) {
			// 강화 버튼
			if( btn.name.Equals("UpgradeBtn") )
			{
				btn.normalSprite = "dock_1_" + Extern.GetLanguage ();
			}	
		}
	}

	// 박스 삭제
	void DeleteHarborBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy (m_BoxObj);
		Destroy (gameObject);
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
			// The string must match DeleteHarborBox exactly, because that method is invoked by
			// name once the disappear effect ends.
			Extern.DisAppearBox (m_BoxBgObj, gameObject, "DeleteHarborBox");
		}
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

			// 강화 버튼
			if( btn.name.Equals("UpgradeBtn") )
			{
				int max = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_Harbor.m_ID);
				// At max level the button is disabled instead of wired, and HarborUpgrade checks
				// the level again anyway.
				if (m_Harbor.m_Lv < max)
				{
					EventDelegate ed = new EventDelegate (HarborUpgrade);
					EventDelegate.Add (btn.onClick, ed);
				}
				else
				{
					btn.isEnabled = false;
				}
			}	

			// 바로호출(보석소모)버튼
			if( btn.name.Equals("CallShipBtn") )
			{
				EventDelegate ed = new EventDelegate(CallShip);
				EventDelegate.Add( btn.onClick, ed );
			}
		}
	}


	// 라벨 초기화
	void InitLabel()
	{
		
		Building mart_hall = WorldManager.GetPtr ().m_BuildingDic [BuildingNames.JURASSIC_MART_HALL];
		// For example, with a buff bonus of 2 the cap is 7, and a visit count of 9 is then shown
		// as 7/7.
		int max_count = MAX_SHIP_GUEST + BuffManager.GetPtr().BuffBonusCount(BuildingNames.HARBOR);
		int now_count = MartManager.GetPtr().GetVisitCustomerCount(Extern.m_Parse.GetUpgradeVolumes(mart_hall.m_ID, mart_hall.m_Lv));
		
		// 이번에 내 쥬라기 마트로 입장하는 인원 
		if (now_count >= max_count) {
			now_count = max_count;
		}
		
        // 라벨
        UILabel[] labelArr = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labelArr) 
        {
            if (label.name.Equals("CallTime"))
            {
                m_CallShipTime = label;
            }

            if (label.name.Equals("DiaCnt"))
            {
                m_CallShipPrice = label;
            }

            // 라벨설명
            if (label.name.Equals("CallTimeExplain"))
            {
                label.text = Extern.GetMsg("ARRIVAL_TIME");
            }

            // 라벨설명
            if (label.name.Equals("HarborExplain"))
            {
                label.text = Extern.GetMsg("HARBOR_EXPLAIN");
            }

			// 라벨설명
			if( label.name.Equals("GuestExplain") )
			{
				label.text = string.Format( Extern.GetMsg("MAX_HARBORGUEST"), max_count, now_count );
			}
			// 입장인원
			if( label.name.Equals("GuestCnt") )
			{
				if( BuffManager.GetPtr().BuffBonusCount(BuildingNames.HARBOR) == 0 )
				{
					label.text = now_count + "/" + max_count;
				}
				else
				{
					// NGUI color markup tints the count cyan to show that a buff raised the cap.
					label.text = "[00FFFF]" + now_count + "/" + max_count + "[-]";
				}
			}
			
        }
    }

    void UpdateLabel()
    {
		if (m_CallShipTime != null)
        {
            m_CallShipTime.text = Extern.GetRemainderTimeFromString(MartManager.GetPtr().m_ShipTime);
					
        }

		if (m_CallShipPrice != null)
        {
            // The price is recomputed every frame from the same ship time that CallShip later
            // charges for.
            m_CallShipPrice.text = "x" + Extern.GetDiaFromTime(MartManager.GetPtr().m_ShipTime);
        }
    }

	    // 강화박스 불러옴.
	void HarborUpgrade()
	{
		if (WorldManager.GetPtr ().m_TutorialManager) {
			return;
		}
		
		// 강화가능한지 판단
		int max = Extern.m_Parse.GetBuildingUpgradeMaxLevel (m_Harbor.m_ID);
		if (max <= m_Harbor.m_Lv) {
			return;
		}
		
		// Hides this popup instead of closing it; the panel is handed to the upgrade box together
		// with the harbor building.
		m_BoxPanel.alpha = 0.0f;
		// 강화박스 불러옴
		GameObject obj = new GameObject ("UpgradeBox");
		UpgradeBox upgrade = obj.AddComponent (typeof(UpgradeBox)) as UpgradeBox;
		upgrade.InitUpgradeBox (m_BoxPanel, WorldManager.GetPtr ().m_BuildingDic [BuildingNames.HARBOR], null);
	}

	// 호출 버튼 눌렀을때
	void CallShip()
	{
		if (WorldManager.GetPtr ().m_TutorialManager) {
			return;
		}

		Building mart = WorldManager.GetPtr ().m_BuildingDic [BuildingNames.JURASSIC_MART_HALL];
		// The call only goes ahead when MartManager accepts the mart hall's current upgrade
		// volume; otherwise a message box reports that the hall is full.
		if (MartManager.GetPtr ().IsCallShipCondition (Extern.m_Parse.GetUpgradeVolumes(mart.m_ID, mart.m_Lv))) {
			Close();
			// The gem cost is worked out again at click time instead of being read from the label,
			// so it matches the ship time at the moment the packet is sent.
			int iDia = Extern.GetDiaFromTime(MartManager.GetPtr().m_ShipTime);
			MartManager.GetPtr().SendMarkArrivalPacket(iDia);
            
            GoogleAnalyticsManager.GetPtr().LogEvent("즉시완료", "선착장", string.Empty, 1);
			
		}
		else {
			Extern.OkBox(Extern.GetMsg("FULL_MARTHALL"), null);
		}
	}
}
