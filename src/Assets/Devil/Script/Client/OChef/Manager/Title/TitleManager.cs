/*
 * Runs the title screen. Awake starts the static data download. Start finds labels and buttons
 * under "UI Root" by name, wires the Google login and achievement buttons, localizes the title
 * sprite and may show a full-screen ad. Update shows an exit confirmation on the back key and
 * opens the login box on a tap once the banner has fully shown and the parser is loaded.
 * SendSessionPacket posts the credentials. RecvSessionPacket stores the session and encryption
 * keys, then opens profile creation or loads the WorldMap scene.
 */
using UnityEngine;
using SimpleJSON;  // https://github.com/Bunny83/SimpleJSON

public class TitleManager : MonoBehaviour {
	
	private static TitleManager m_Ptr = null;
	
	/// <summary>
	/// These are found by name in Start and stay null if no match exists, so UpdateGoogleButton
	/// checks each one.
	/// </summary>
	private UIButton m_GoogleLogin = null;
	private UIButton m_GoogleAchieve = null;
	private UIButton m_GoogleController = null;
	private UILabel m_InfoText = null;
	
	/// <summary>
	/// Copied in SendSessionPacket and saved to the config only when the session reply succeeds.
	/// </summary>
	public string m_username = string.Empty;
	public string m_password = string.Empty;
	
	/// <summary>
	/// Update also checks this field, so a tap opens a new box only after the previous one has been
	/// destroyed. Unity's null comparison treats a destroyed component as null.
	/// </summary>
	LoginBox m_loginBox = null;	// 창을 닫을때 필요한 것
	
	// ----------------------------------------------------
	
	public static TitleManager GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(TitleManager)) as TitleManager;
		}
		if (m_Ptr == null)
		{
			m_Ptr = new GameObject("TitleManager").AddComponent(typeof(TitleManager)) as TitleManager;
		}
		
		return m_Ptr;
	}
	
	// ----------------------------------------------------
	
	void Awake()
	{
        // 정적 데이터를 다운 받고, 파싱한다.
        GameObject obj = new GameObject("StaticData");
        StaticData data = obj.AddComponent("StaticData") as StaticData;
        data.SetStaticFileFromCdn();

        Extern.InitVariable();
    }
	
	void Start()
	{
        // 버전 및 터치 관련 라벨 설정
        GameObject uiRoot = GameObject.Find("UI Root");
		UILabel[] label = uiRoot.GetComponentsInChildren<UILabel>();
		foreach (UILabel temp in label)
		{
			if(temp.name.Equals("Version"))
			{
				temp.text = Extern.GetVersionFromString();
			}
			if(temp.name.Equals("Info"))
			{
				this.m_InfoText = temp;
				// m_InfoText must be assigned here before any UpdateInfoText call, because that
				// method dereferences it without checking.
				this.UpdateInfoText(Extern.GetMsg("GET_INFO"));
			}
		}
       
        // 구글 업적 버튼 설정
		UIButton[] button = uiRoot.GetComponentsInChildren<UIButton>();
        foreach (UIButton temp in button)
		{
			if(temp.name.Equals("Login"))
			{
				this.m_GoogleLogin = temp;
				EventDelegate agreeEvent = new EventDelegate(GoogleLogin);
				EventDelegate.Add(temp.onClick, agreeEvent);
			}
			if(temp.name.Equals("Achievement"))
			{
				this.m_GoogleAchieve = temp;
				EventDelegate agreeEvent = new EventDelegate(GoogleAchievement);
				EventDelegate.Add(temp.onClick, agreeEvent);
			}
			if(temp.name.Equals("Controller"))
			{
				// The controller button gets no click handler. UpdateGoogleButton only swaps its
				// sprite.
				this.m_GoogleController = temp;
			}
		}

		// A stored value of 1 means logged in.
		this.UpdateGoogleButton(Extern.m_Config.m_Google);
		
		// 구글 어날리틱스
		GoogleAnalyticsManager.GetPtr().LogScreen("标题画面타이틀 화면");

		// 구글 팔로그인 설정, (구글 로그인 & 업적 얻기)
		GooglePlayManager.GetPtr().Init();

		// 이미지에 국가별 텍스트 적용
		this.LocalizationImg();
		
		// 전면광고 로드
		if(Network.USE_ADMOB)
		{
			this.ShowFullBanner();
		}
	}

	void GoogleLogin()
	{
		Debug.Log("GoogleLogin " + Extern.m_Config.m_Google);
		// The same button toggles: a stored 0 logs in, and any other value logs out.
		if(Extern.m_Config.m_Google == 0)
		{
			GooglePlayManager.GetPtr().Login(ExternCallback.GooglePlayCallback.TITLE_CALLBACK);
		}
		else
		{
			GooglePlayManager.GetPtr().Logout(ExternCallback.GooglePlayCallback.TITLE_CALLBACK);
		}
	}

	void GoogleAchievement()
	{
		GooglePlayManager.GetPtr().ShowAcheivement();
	}

	public void UpdateGoogleButton(int login)
	{
		// Only 1 shows the logout and controller sprites. Any other value shows the login and
		// crossed-out controller sprites.
		if(login == 1)
		{
			if(this.m_GoogleLogin)
			{
				this.m_GoogleLogin.normalSprite = "g_logout";
			}
			if(this.m_GoogleController)
			{
				this.m_GoogleController.normalSprite = "g_controller";
			}
		}
		else
		{
			if(this.m_GoogleLogin)
			{
				this.m_GoogleLogin.normalSprite = "g_login";
			}
			if(this.m_GoogleController)
			{
				this.m_GoogleController.normalSprite = "g_controller_x";
			}
		}
	}

	void ShowFullBanner()
	{
        if (Extern.m_objAdmob)
        {
            AdmobManager admob = Extern.m_objAdmob.GetComponent<AdmobManager>();
            // While the ad cannot be shown and the banner is not complete, this method calls
            // itself again after one second. The retries stop once the ad shows, the banner
            // completes, or no ad object exists.
            if (!admob.ShowFullBanner())
            {
                if (!BannerManager.GetPtr().m_CompleteShow)
                {
                    base.Invoke("ShowFullBanner", 1f);
                }
            }
        }
	}

	void LocalizationImg()
	{
		GameObject imgTitle = GameObject.Find("Title");
		UISprite sprite = imgTitle.GetComponent<UISprite>();
		// The sprite name adds the language code to "title_", so the atlas needs one title sprite
		// per language.
		sprite.spriteName = "title_" + Extern.GetLanguage();
	}
	
	public void LoadDoneParser(string str)
	{
        // 구글 로그인
        if (Extern.m_Parse.GetConfigAsInt("google_login") == 1)
        {
            GooglePlayManager.GetPtr().Login(ExternCallback.GooglePlayCallback.TITLE_CALLBACK);
        }
        else if (Extern.m_Config.m_Google == 1)
        {
            GooglePlayManager.GetPtr().Login(ExternCallback.GooglePlayCallback.TITLE_CALLBACK);
        }

        // Title에 적용된 정보 업데이트
        UpdateInfoText(str);
    }
	
	public void UpdateInfoText(string str)
	{
		m_InfoText.text = str;
	}
	
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// The exit confirmation opens only when DeletePopupList returns false. The back key is
			// handled before the hover and banner checks below, so it works while those block
			// taps.
			if (!Extern.DeletePopupList())
			{
				// 종료확인창 띄우기
				Extern.ConfirmBox(
					Extern.GetMsg("EXIT_GAME"),
					new MsgBoxFunc(this.OkExitGame),
					new MsgBoxFunc(this.CancelExitGame)
				);
			}
		}
		
		// UI가 입력을 가로막는 상태는 리턴
		if (UICamera.hoveredObject != null)
			return;

		// 배너가 완전히 표시되지 않은 상태는 리턴
		if (!BannerManager.GetPtr().m_CompleteShow)
			return;

		// 화면을 터치하면 로그인 창을 연다
		if (Input.GetMouseButtonDown(0) && Extern.m_Parse != null && m_loginBox == null)
			CreateLogin();
	}
	
	void CancelExitGame()
	{
		Extern.DeletePopupList();		
	}
	
	void OkExitGame()
	{
		Application.Quit();	
	}
	
	// -------------------- Request Send & Recv -------------------------------------------------------------

	public void SendSessionPacket(int type, string userName, string passWard, string unionid = "")
	{
        // The session fields are filled in the order the ACCOUNT_SESSION command expects. The
        // reply comes back through RecvSessionPacket.
        Extern.m_Restart = false;
		
		m_username = userName;
		m_password = passWard;
		
		Request req = new GameObject("Request").AddComponent("Request") as Request;
        // The platform is always sent as the ANDROID enum value, converted to text.
        req.JsonInsertString(((int)Network.PLATFORM.ANDROID).ToString(), "platform");
		req.JsonInsertString(string.Empty, "guid");
		req.JsonInsertString(userName, "username");
		req.JsonInsertString(passWard, "password");
		req.JsonInsertInt(type, "logintype");
		req.JsonInsertString(unionid, "unionid");
		req.JsonAsk(Network.CMD.ACCOUNT_SESSION, false);
		req.RecvFun = this.RecvSessionPacket;
	}
	
	void RecvSessionPacket(Request req)
	{
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		// Codes 6000 and 6001 show fixed message boxes. Any other non-zero code goes to NetError.
		Debug.LogError("Session返回码: " + result);
		switch(result)
		{
		case 0:
		{
			// 1. 받아온 데이터 client에 저장
			string session_key = json["output"]["session_key"].Value;
			// Other managers read this key for their requests, for example QuestManager's progress
			// packets.
			Network.GetPtr().SetSessionKey(session_key);
			string crypt_key = json["output"]["encrypt_key"].Value;
			Crypt.SetKey(crypt_key);
			Crypt.SetIv("00000000000000000000000000000000");
			string guid = json["output"]["guid"].Value;
			
			// 게임의 GUID가 바뀌었으면, PlayInfo를 최초화 한다.
			if(!guid.Equals(Extern.m_Config.m_GUID))
			{
				// A new account id resets the tutorial step and the stored day before the new id
				// is saved.
				Extern.m_Config.InitTutorialStep();
				Extern.m_Config.SetDay(string.Empty);
			}
			Extern.m_Config.SetGUID(guid);
            Extern.m_Config.SetUsernameAndPassword(this.m_username, this.m_password);

            Debug.LogError(
                "资源：" + json["output"]["dragon_times"].AsInt +
                "  工具：" + json["output"]["tool_times"].AsInt
                );
            Extern.SetDragonTimes(json["output"]["dragon_times"].AsInt);
			Extern.SetToolTimes(json["output"]["tool_times"].AsInt);

			int is_create = json["output"]["is_create"].AsInt;

			// 2. 캐릭터 생성, 혹은 월드맵 이동
			if(is_create == 1)
			{
				// Expects the box opened by CreateLogin to still be referenced in m_loginBox.
				m_loginBox.DeleteLogin();
				CreateProfile(guid);
			}
			else
			{
                // 전면광고 삭제
                if (Network.USE_ADMOB && Extern.m_objAdmob)
                {
                    // The ad object is released and destroyed before the scene change, so it is
                    // not carried into WorldMap.
                    AdmobManager admob = Extern.m_objAdmob.GetComponent<AdmobManager>();
                    admob.Release();
                    Destroy(Extern.m_objAdmob);
                }

				Application.LoadLevel("WorldMap");
			}
			break;
		}
        // username이 존재한다.
        case 6000:
            {
                Extern.OkBox("用户名已存在", null);
                break;
            }
        // username 또는 password가 잘못되었다.
        case 6001:
            {
                Extern.OkBox("用户名或者密码错误", null);
                break;
            }
        default:
		{
			Network.GetPtr().NetError(result);
			break;
		}
		}
	}
	
	void CreateProfile(string guid)
	{
		GameObject obj = new GameObject("ProfileBox");
		ProfileBox box = obj.AddComponent("ProfileBox") as ProfileBox;
		
		box.InitProfile(guid);
	}
	
	public void CreateLogin()
	{
		GameObject obj = new GameObject("LoginBox");
		LoginBox box = obj.AddComponent("LoginBox") as LoginBox;
		this.m_loginBox = box;	// 창을 닫을때 필요한 것
		
		box.InitLogin();
	}


    #region 데이터를 읽어 txt로 저장
    void SaveJsonData()
    {
    }

    void SaveJsonData2()
    {
        TextAsset textAsset = Resources.Load("Devil/Data/ochef_msg") as TextAsset;

        // Encrypts the message resource text with the save key and IV. CreateText replaces any
        // existing file at the path, and Close flushes the writer.
        string strEncrypt = Crypt.EncryptRJ256FromKey(textAsset.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV);
        string path = Extern.GetFilePath("Devil/OutPut/ochef_msg.txt");
        
        System.IO.StreamWriter sw = System.IO.File.CreateText(path);
        sw.Write(strEncrypt);
        sw.Close();
    }
    #endregion

}
