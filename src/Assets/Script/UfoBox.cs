/*
 * Shows a timed UFO trade popup whose fields are filled by InitUfoBox, which instantiates the
 * prefab under UI Root, animates the background in, wires the close button and countdown label,
 * builds one cell per UfoManager store entry and spawns an alien. Update replays a random motion
 * whenever the alien stops and, about once per second, refreshes the countdown and closes when
 * time runs out. A click on a cell or its buy button recovers the store number from the button's
 * name and sends a purchase request. Closing animates out, then DeleteUfoBox, reached by name,
 * destroys the popup and this GameObject.
 */
using UnityEngine;
using SmoothMoves;

public class UfoBox : MonoBehaviour 
{
    GameObject m_BoxObj;
    GameObject m_BoxBgObj;
    BoneAnimation m_AlienBone;
    UILabel m_GetOutTime;

    /// <summary>
    /// Seconds accumulated since the last countdown refresh; reset to zero each time it reaches
    /// one, so the label update and close check run roughly once per second instead of every frame.
    /// </summary>
    float m_UpdateTime;

	void Start () 
    {

	}

	void Update () 
    {
        if (m_AlienBone)
        {
            if (m_AlienBone.isPlaying == false)
            {
                // Integer Random.Range excludes its upper bound, so this picks 0 to 3 and casts it
                // to ALIEN_MOTION; a value matching none of SetAlienMotion's cases plays nothing.
                ALIEN_MOTION motion = (ALIEN_MOTION)UnityEngine.Random.Range(0, 4);
                SetAlienMotion(motion);
            }
        }

        m_UpdateTime += Time.deltaTime;

        if (m_UpdateTime >= 1f)
        {
            m_UpdateTime = 0f;

            UpdateLabel();

            // Closes once the remaining time until UfoManager's close time is zero or negative.
            if( Extern.GetRemainderTimeFromSecond(UfoManager.GetPtr().m_CloseTime) <= 0 )
                Close();
        }
	}

    public void InitUfoBox()
    {
        // 박스 애니메이션 시 부모는 UI Root
        GameObject parent_ui = GameObject.Find("UI Root");

        // 프리팹 
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/UfoBox")) as GameObject;
        // Setting parent keeps the world transform, so localScale is reset to one afterwards to
        // keep the prefab at its authored size under UI Root.
        m_BoxObj.transform.parent = parent_ui.transform;
        m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);

        // 스프라이트 배경 
        m_BoxBgObj = GameObject.Find("UfoBoxBg");
        Extern.AppearBox(m_BoxBgObj);

        InitButton();
        InitLabel();
        InsertCell();
        InsertBone();

        // 팝업이 2개 이상 겹칠 경우 처리하기 위해 등록해준다
        Extern.AddPopupList(m_BoxObj);
    }

    void DeleteUfoBox()
    {
        // 팝업 리스트에서 제거 해준다.
        Extern.RemovePopupList(m_BoxObj);

        Destroy(m_BoxObj);
        Destroy(this.gameObject);
    }

    // 창 닫기 종료.. 
    void Close()
    {
        // DisAppearBox receives this GameObject and the method name, and DeleteUfoBox is reached
        // only through that string, so renaming it breaks the close path.
        if (m_BoxBgObj)
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteUfoBox");
    }

    void InitButton()
    {
        // 버튼 이벤트 등록 
        UIButton child_button = m_BoxObj.GetComponentInChildren<UIButton>();
        EventDelegate ee = new EventDelegate(Close);
        EventDelegate.Add(child_button.onClick, ee);
    }

    void InitLabel()
    {
        // Takes the first UILabel found under the popup as the countdown label, so the prefab's
        // hierarchy order decides which label shows the time.
        m_GetOutTime = m_BoxObj.GetComponentInChildren<UILabel>();
        UpdateLabel();
    }

    void UpdateLabel()
    {
        m_GetOutTime.text = Extern.GetRemainderTimeFromString(UfoManager.GetPtr().m_CloseTime);
    }

    void InsertCell()
    {
        for (int i = 0; i < UfoManager.GetPtr().m_StoreList.Count; i++)
        {
            UfoStore store = UfoManager.GetPtr().m_StoreList[i];

            GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/Popup/UfoCell")) as GameObject;
            obj.transform.parent = m_BoxBgObj.transform;
            obj.transform.localScale = new Vector3(1f, 1f, 1f);
            // Cells are laid out 200 units apart from x = -200: index 0 at -200, index 1 at 0,
            // index 2 at 200.
            obj.transform.localPosition = new Vector3(-200 + (i * 200), -200f, 0f);

            UILabel[] cell_label = obj.GetComponentsInChildren<UILabel>();
            foreach (UILabel label in cell_label)
            {
                if (label.name.Equals("ItemCnt"))
                    label.text = "x" + store.item_count;
                else if (label.name.Equals("DiaCnt"))
                    label.text = "x" + store.gem;
            }

            UITexture texture = obj.GetComponentInChildren<UITexture>();

			// 실제 서버 데이터에는 우주선에서 보상으로 주는 아이템 값으로 스트링 키값을 정해 놓았기 때문에 예외 처리
			// 0 : 다이아 / 1 : 골드 / 2 : 티켓 / 100 ~ : 기타 몬스터
			switch(store.item_type)
            {
                // 다이아
                case 0:
					Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_dia", 1f);
                    break;
                // 골드
                case 1:
					Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_gold", 1f);
                    break;
				// 티켓
                case 2:
					Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_ticket", 1f);
                    break;
                default:
					// Any other item_type builds the icon path from item_no, e.g. item_no 105
					// loads icon_105.
					Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + store.item_no, 1f);
                    break;
            }

            UIButton[] cell_button = obj.GetComponentsInChildren<UIButton>();
            foreach (UIButton button in cell_button)
            {
                if (button.name.Contains("BuyBtn"))
                {
                    button.normalSprite = "ufo_2_" + Extern.GetLanguage();
                    // The store number is stored in the button's name so ClickBuyBtn can parse it
                    // back; e.g. store.no 7 gives ufo_store_7, which yields 7 after stripping the
                    // prefix.
                    button.name = "ufo_store_" + store.no;

                    EventDelegate ee = new EventDelegate(this, "ClickBuyBtn");
                    // Parameter zero passes the button's own GameObject to ClickBuyBtn, which is
                    // invoked by name with a single GameObject argument.
                    ee.parameters[0] = new EventDelegate.Parameter();
                    ee.parameters[0].obj = button.gameObject;
                    ee.parameters[0].expectedType = typeof(GameObject);

                    EventDelegate.Add(button.onClick, ee);
                }

                // 셀 전체에도 이벤트를 붙여준다. 
                if (button.name.Contains("UfoCell"))
                {
                    // Renamed with the UfoCell_ prefix that ClickBuyFromIconBtn strips, so tapping
                    // anywhere on the cell sends the same purchase request as the buy button.
                    button.name = "UfoCell_" + store.no;

                    EventDelegate ee = new EventDelegate(this, "ClickBuyFromIconBtn");
                    ee.parameters[0] = new EventDelegate.Parameter();
                    ee.parameters[0].obj = button.gameObject;
                    ee.parameters[0].expectedType = typeof(GameObject);
                    EventDelegate.Add(button.onClick, ee);                    
                }
            }
        }
    }

    void ClickBuyFromIconBtn(GameObject obj)
    {
        // Convert.ToInt32 throws FormatException if the text left after removing the prefix is not
        // a number, so the names set in InsertCell must stay prefix plus store number.
        int store_no = System.Convert.ToInt32( obj.name.Replace("UfoCell_", string.Empty) );
        SendShopUfoBuyPacket(store_no);
    }

    void ClickBuyBtn(GameObject obj)
    {
        int store_no = System.Convert.ToInt32(obj.name.Replace("ufo_store_", string.Empty) );
        SendShopUfoBuyPacket(store_no);
    }


    void InsertBone()
    { 
        GameObject parentObj = GameObject.Find("UfoBone");

        GameObject alien_obj = Instantiate(Resources.Load("Devil/Prefabs/Event/Alien")) as GameObject;

        // 강제로 패스 설정 
        alien_obj.transform.parent = parentObj.transform;
        alien_obj.transform.localScale = new Vector3(1f, 1f, 1f);
        alien_obj.transform.localPosition = new Vector3(-200f, -200f, 0f);

        // 레이어 값을 설정해줘야 제대로 된다
        alien_obj.layer = LayerMask.NameToLayer("SMOOTH");
        // Update only starts motions once this is set, because it checks m_AlienBone before use.
        m_AlienBone = alien_obj.GetComponent<BoneAnimation>();
    }

    void SetAlienMotion(ALIEN_MOTION motion)
    {
        switch (motion)
        {
            case ALIEN_MOTION.WAIT_0:
                m_AlienBone.Play("wait_0");
                break;
            case ALIEN_MOTION.WAIT_1:
                m_AlienBone.Play("wait_1");
                break;
            case ALIEN_MOTION.WAIT_2:
                m_AlienBone.Play("wait_2");
                break;
            case ALIEN_MOTION.WAIT_3:
                m_AlienBone.Play("wait_3");
                break;
        }
    }

    void SendShopUfoBuyPacket(int product_id)
    {
        GameObject go = new GameObject("Request");
        // The request runs on its own new GameObject; the reply comes back through RecvFun, which
        // routes it to RecvShopUfoBuyPacket.
        Request request = go.AddComponent("Request") as Request;

        request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        request.JsonInsertInt(product_id, "product_id");
        request.JsonAsk(Network.CMD.SHOP_UFO_BUY, false);
        request.RecvFun = RecvShopUfoBuyPacket;
    }

    void RecvShopUfoBuyPacket(Request req)
    {
        SimpleJSON.JSONNode recv = req.GetRecvBuf();

        int result = recv["result"].AsInt;

        switch (result)
        {
            // Result zero is success: the popup begins closing, then the server time, money, next
            // open and close times, mission success and the alien-trade achievement are applied
            // from the output node.
            case 0:
                Close();
                // 처리 완료.
                Extern.SetServerTime(recv["output"]["datetime"].Value);
                WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv["output"]);

                // 다음번 방문 시간과 종료 시간 갱신 
                UfoManager.GetPtr().SetOpenTime( recv["output"]["open"].Value );
                UfoManager.GetPtr().SetCloseTime( recv["output"]["close"].Value );

                UfoManager.GetPtr().SuccessUfoMission();

				AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.TRADE_ALIEN, 1);

                GoogleAnalyticsManager.GetPtr().LogEvent("UFO", "구매", string.Empty,1);
                break;
            default:
                // Every non-zero result goes to the shared network error handler, and the popup is
                // left open.
                Network.GetPtr().NetError(result);
                break;
        }
    }
}
