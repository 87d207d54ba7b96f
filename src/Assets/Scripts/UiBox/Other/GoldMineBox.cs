/*
 * Builds a popup for a gold-producing building. InitGoldMineBox loads a prefab under the UI root,
 * fills in its language-specific title, upgrade sprite and labels, and wires the close and upgrade
 * clicks. Upgrading hides the panel and hands it, the building and UpdateLabel to an UpgradeBox.
 * Closing plays the background's disappear effect with DeleteGoldMineBox named as the follow-up,
 * which destroys the popup and this component.
 */
using UnityEngine;

public class GoldMineBox : MonoBehaviour {

	Building m_Building;

	GameObject m_BoxObj = null;							// 박스 오브젝트
	GameObject m_BoxBgObj = null;						// 박스 배경
	UIPanel m_BoxPanel;									// 박스패널
	/// <summary>
	/// Cached from the child label named "Count" in LocalizationImg; UpdateLabel writes into it, so
	/// that label must have been found first.
	/// </summary>
	UILabel m_CollectGoldCnt;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	
	// 골드 생산 건물
	public void InitGoldMineBox(Building building)
	{
		m_Building = building;

		GameObject obj = GameObject.Find ("UI Root");
		// 박스 불러옴
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/GoldMineBox")) as GameObject;										// 박스 오브젝트 로드
		m_BoxObj.transform.parent = obj.transform;
		m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// Found by scene name rather than through m_BoxObj, so it returns whichever active object
		// with this name Unity finds first.
		m_BoxBgObj = GameObject.Find ("GoldMineBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

		Extern.AppearBox (m_BoxBgObj);

		// 박스 초기화
		LocalizationImg ();				// 이미지 스프라이트 세팅
		InitButton();					// 버튼 초기화
		Extern.AddPopupList(m_BoxObj);
	}

	void Close () 
	{
		if (m_BoxBgObj) {
			// This gameObject and the method name DeleteGoldMineBox are passed along, so teardown
			// is left to the disappear effect.
			Extern.DisAppearBox (m_BoxBgObj, gameObject, "DeleteGoldMineBox");
		}
	}

	void DeleteGoldMineBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Extern.DestroyExplainBox ();
		Destroy (m_BoxObj);
		Destroy (gameObject);
	}

	// 이미지 세팅
	void LocalizationImg()
	{
		// 스프라이트
		UISprite[] sprArr = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach (UISprite spr in sprArr) {
			// 타이틀
			if( spr.name.Equals("BoxTitle") )
			{
				spr.spriteName = "goldplacer_" + Extern.GetLanguage ();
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

        // 라벨
        UILabel[] labelArr = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labelArr) 
        {
            // 라벨설명
            if (label.name.Equals("labelExplain"))
            {
                label.text = Extern.GetMsg("COLLECT_GOLD");
            }

            // 라벨설명
            if (label.name.Equals("MaxGold"))
            {
                label.text = Extern.GetMsg("MAX_COLLECT_GOLD");
            }

            // 라벨설명
            if (label.name.Equals("MaxGoldCnt"))
            {
                // Shows the shared gold mine's maximum, not a value read from m_Building.
                label.text = WorldManager.GetPtr().m_GoldMine.m_MaxGold.ToString();
            }

            if (label.name.Equals("Count"))
            {
                m_CollectGoldCnt = label;
            }
        }

        UpdateLabel();
	}

	// 버튼 초기화
	void InitButton()
	{
		// 버튼
		UIButton[] btnArr = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton btn in btnArr) {
			// 버튼 끄기
			if( btn.name.Equals("CloseBtn") )
			{
				EventDelegate ed = new EventDelegate(Close);
				EventDelegate.Add( btn.onClick, ed );
			}

            // The upgrade click is wired only below the max level; for example, with max 5 and
            // level 5 the button is disabled instead.
            if (m_Building != null && btn.name.Equals("UpgradeBtn"))
            {
                int max = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_Building.m_ID);
                if (max > m_Building.m_Lv)
                {
                    EventDelegate ed = new EventDelegate(UpgradeGoldMine);
                    EventDelegate.Add(btn.onClick, ed);
                }
                else
                {
                    btn.isEnabled = false;
                }
            }
			
		}
	}

	// 강화박스 불러옴
	void UpgradeGoldMine()
	{
		int max = Extern.m_Parse.GetBuildingUpgradeMaxLevel (m_Building.m_ID);
		// The button stays wired after an upgrade, so the level is checked again here and a click
		// at max level does nothing.
		if (max <= m_Building.m_Lv) {
			return;
		}

		// Hidden through alpha rather than destroyed, and the panel itself is handed to
		// UpgradeBox.
		m_BoxPanel.alpha = 0.0f;
		// 강화박스 불러옴
		GameObject obj = new GameObject ("UpgradeBox");
		UpgradeBox upgrade = obj.AddComponent (typeof(UpgradeBox)) as UpgradeBox;
        upgrade.InitUpgradeBox(m_BoxPanel, m_Building, new UpgradeCallBackFunc(UpdateLabel));
	}

    public void UpdateLabel()
    {
        int iVolume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
        // The per-level volume is scaled by 60, so a volume of 5 displays 300.
        iVolume *= 60;
        m_CollectGoldCnt.text = iVolume.ToString();
    }
}
