/*
 * Builds and runs a popup for the current mission, filling it from MissionManager. It loads a
 * prefab under "UI Root" and finds its bars, buttons, labels and texture by child name. Once a
 * second, Update refreshes the remaining-time label and closes the popup once the end date has
 * passed. Accept sends MISSION_PERFORM, and the reply redraws the labels and bars. The tab button
 * reuses the cached chief list or requests MISSION_RECENT, then replaces this popup with a
 * MissionChiefListBox.
 */
using UnityEngine;

public class MissionOnBox : MonoBehaviour
{
    /// <summary>
    /// Seconds added to the current time after a successful recent-list reply; until that moment
    /// passes, the tab button reuses m_ChiefList instead of asking the server again.
    /// </summary>
    private const int REFRESH_CHIEFLIST = 300;

    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
	
	private UIButton m_AcceptBtn;
	
	private UILabel m_AllApplyCnt;
	private UILabel m_MeApplyCnt;
	private UILabel m_HaveCnt;
	private UILabel m_LimitTime;
	private UIProgressBar m_AllBar;
	private UIProgressBar m_MeBar;
	
	/// <summary>
	/// Five reward tiers each, slotted by label-name suffix in InitLabel; UpdateLabel walks all
	/// five, so every slot must be filled by then.
	/// </summary>
	private UILabel[] m_AllPercent = new UILabel[5];
	private UILabel[] m_MePercent = new UILabel[5];
	
	/// <summary>
	/// Seconds accumulated since the last timer refresh.
	/// </summary>
	private float m_Time;
   
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
		m_Time += Time.deltaTime;
		// Resetting to 0 rather than subtracting 1 drops the leftover fraction, so refreshes drift
		// slightly later than exact one-second steps.
		if(m_Time >= 1.0f)
		{
			UpdateTime();	
			m_Time = 0;
		}
	}

    public void InitMissionOnBox()
    {
        GameObject uiRoot = GameObject.Find("UI Root");
        // The prefab holds the visuals while this component's own gameObject holds the logic;
        // DeleteMissionOnBox destroys both.
        m_BoxObj =  Instantiate(Resources.Load("Devil/Prefabs/Mission/MissionOnBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Found by global scene name, not searched inside m_BoxObj.
        m_BoxBgObj = GameObject.Find("MissionOnBoxBg");
		// Order matters: InitButton must find m_AcceptBtn before InitLabel calls UpdateLabel and
		// before LocalizationImg sets its sprite, since both touch that field.
		InitProgressBar();
		InitButton();
		InitLabel();
        InitTexture();

        InsertBone();
		Extern.AppearBox(m_BoxBgObj);
		Extern.AddPopupList(m_BoxObj);
		LocalizationImg();
    }
	
	void LocalizationImg(){
	
		UISprite[] Sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		
		foreach(UISprite Sprite in Sprites ){
		
			if(Sprite.name.Equals("BoxTitle")){
				// Sprite names get the language from Extern.GetLanguage appended, so a sprite must
				// exist for each language returned.
				Sprite.spriteName ="chief_title_"+Extern.GetLanguage();
			}
			if(Sprite.name.Equals("All")){
                Sprite.spriteName = "chief_5_" + Extern.GetLanguage();
			}		
			if(Sprite.name.Equals("Me")){
                Sprite.spriteName = "chief_6_" + Extern.GetLanguage();
			}						
		}
		
		m_AcceptBtn.normalSprite = "chief_9_"+Extern.GetLanguage();
	}
	
	void UpdateTime(){
		if(m_LimitTime == null){
			return;
		}
	
		// Both the label text and the close check are derived from the same m_End_date.
		m_LimitTime.text = Extern.GetRemainderTimeFromString(MissionManager.GetPtr().m_End_date);
		
		// At zero or fewer remaining seconds the popup starts closing itself.
		if(Extern.GetRemainderTimeFromSecond(MissionManager.GetPtr().m_End_date) <= 0 ){
			MissionOnClose();
		}
	}
	
	void InsertBone(){

		GameObject MissionOnBone =  GameObject.Find("MissionOnBone");
		
		GameObject BoneObj =  Instantiate(Resources.Load("Devil/Prefabs/Mission/Chief")) as GameObject;
		BoneObj.transform.parent = MissionOnBone.transform;
		BoneObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// The bone object sits at a fixed local offset under MissionOnBone and is moved to the
		// "SMOOTH" layer.
		BoneObj.transform.localPosition = new Vector3(-360f, -100f, 0f);
		
		BoneObj.layer = LayerMask.NameToLayer("SMOOTH");
	}
	
	void InitProgressBar(){
		
		UIProgressBar[] Bars = m_BoxObj.GetComponentsInChildren<UIProgressBar>();
		
		foreach (UIProgressBar Bar in Bars)
		{
			if (Bar.name.Equals("All"))
			{
				m_AllBar = Bar;
			}
			if (Bar.name.Equals("Me"))
			{
				m_MeBar = Bar;
			}
		}	
		
		UpdateBar();
	}
	
	void InitTexture()
    {
        UITexture product =  m_BoxObj.GetComponentInChildren<UITexture>();

		// The icon path is built from the mission's item id.
		Extern.ChangeUITextures(product, "Devil/Textures/ProductIcon/icon_" + MissionManager.GetPtr().m_Item);
		
    }
	
	void InitLabel()
    {
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		
		foreach (UILabel label in labels)
		{
			if (label.name.Equals("labelTime"))
			{
				m_LimitTime = label;
			}
			if (label.name.Equals("ItemCnt"))
			{
				// ItemCnt shows the limit count, the same value compared against held items to
				// enable Accept.
				label.text = "x" +MissionManager.GetPtr().GetLimitCnt();
			}
			if (label.name.Equals("HaveCnt"))
			{
				m_HaveCnt = label;
			}
			if (label.name.Equals("labelExplain"))
			{
				label.text = MissionManager.GetPtr().GetMissionText();
			}
			if (label.name.Equals("All_Apply_Cnt"))
			{
				m_AllApplyCnt = label;
			}
			if (label.name.Equals("Me_Apply_Cnt"))
			{
				m_MeApplyCnt = label;
			}
			if (label.name.Contains("All_Cnt"))
			{
				// The suffix maps to a tier slot by suffix / 20 - 1, e.g. "All_Cnt_20" gives 0 and
				// "All_Cnt_100" gives 4.
				int idx = System.Convert.ToInt32(label.name.Replace("All_Cnt_", string.Empty)) / 20 - 1;
				m_AllPercent[idx] = label;
			}	
			if (label.name.Contains("Me_Cnt"))
			{
				int idx = System.Convert.ToInt32(label.name.Replace("Me_Cnt_", string.Empty)) / 20 - 1;
				m_MePercent[idx] = label;
			}			
		}
		
		UpdateLabel();
		
    }
	
	void UpdateLabel(){
	
		m_AllApplyCnt.text = MissionManager.GetPtr().GetAllApply();
		m_MeApplyCnt.text = MissionManager.GetPtr().GetMeApply();
		m_HaveCnt.text =MissionManager.GetPtr().GetHaveItem().ToString();
		
		for(int i=0;i<m_AllPercent.Length; ++i){
			m_AllPercent[i].text = "x" +MissionManager.GetPtr().GetAllRewardCnt(i);
		
			// Unreached tiers grey both the label and its parent sprite; reached ones are set back
			// to white, so calls after an accept show the new state.
			if(MissionManager.GetPtr().IsPassAllPercent(i) == false){
				m_AllPercent[i].color = Color.gray;
                UISprite m_Sprite = m_AllPercent[i].transform.parent.gameObject.GetComponent<UISprite>();
                m_Sprite.color = Color.gray;
			}else{
			
				m_AllPercent[i].color = Color.white;
                UISprite m_Sprite = m_AllPercent[i].transform.parent.gameObject.GetComponent<UISprite>();
                m_Sprite.color = Color.white;
			}
		}
		
		for(int i=0;i<m_MePercent.Length; ++i){
			m_MePercent[i].text = "x" +MissionManager.GetPtr().GetMeRewardCnt(i);
			
			if(MissionManager.GetPtr().IsPassMePercent(i) == false){

				
				m_MePercent[i].color = Color.gray;
                UISprite m_Sprite = m_MePercent[i].transform.parent.gameObject.GetComponent<UISprite>();
                m_Sprite.color = Color.gray;
		
			}else{
				
				m_MePercent[i].color = Color.white;
                UISprite m_Sprite = m_MePercent[i].transform.parent.gameObject.GetComponent<UISprite>();
                m_Sprite.color = Color.white;
			}
		}
		
		// This only disables; nothing here re-enables the button, so once off it stays off for
		// this popup.
		if(MissionManager.GetPtr().GetLimitCnt() > MissionManager.GetPtr().GetHaveItem()){

			m_AcceptBtn.isEnabled = false;
		}
	
	}
	
	void UpdateBar(){
	
		m_AllBar.value = MissionManager.GetPtr().GetAllPercent();
		m_MeBar.value = MissionManager.GetPtr().GetMePercent();		
	}
	
    void InitButton()
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		
        foreach (UIButton button in buttons)
        {
            if (button.name.Equals("CancelBtn"))
            {
                EventDelegate e = new EventDelegate(MissionOnClose);
                EventDelegate.Add(button.onClick, e);
            }
            if (button.name.Equals("TabBtn"))
            {
				EventDelegate e = new EventDelegate(MissionOnTab);
                EventDelegate.Add(button.onClick, e);
            }
			if (button.name.Equals("AcceptBtn"))
			{
				m_AcceptBtn = button;
				// The same check at creation: Accept is disabled while held items are fewer than
				// the limit.
				if(MissionManager.GetPtr().GetLimitCnt() > MissionManager.GetPtr().GetHaveItem()){
				
                    m_AcceptBtn.isEnabled = false;
				}
				
				EventDelegate e = new EventDelegate(MissionOnAccept);
				EventDelegate.Add(button.onClick, e);
			}
        }
    }

    void DeleteMissionOnBox()
    {
		// The popup is unregistered from the popup list before both objects are destroyed.
		Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    void MissionOnClose()
    {
        if (m_BoxBgObj)
        {
			// Passes this gameObject and the name of DeleteMissionOnBox to DisAppearBox; without a
			// background object nothing happens.
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteMissionOnBox");
        }
    }

    void MissionOnTab()
    {
		// An empty cache or a passed refresh time asks the server; a remainder of exactly 0 still
		// reuses the cache.
		if(MissionManager.GetPtr().m_ChiefList.Count == 0){
			
			SendMissionRecentPacket();
		}else{
			if(Extern.GetRemainderTimeFromSecond(MissionManager.GetPtr().m_SendChiefListTime) < 0){
				SendMissionRecentPacket();
			}else{
				CreateMissionChiefListBox();
			}
		}
    }
	
	void CreateMissionChiefListBox(){
	
        // This popup is torn down first, then the chief list box is built on a fresh GameObject,
        // its component added by type name.
        DeleteMissionOnBox();
		GameObject tempObj = new GameObject("MissionChiefListBox");
        MissionChiefListBox tempBox = (MissionChiefListBox)tempObj.AddComponent("MissionChiefListBox");
        
        tempBox.InitMissionChiefListBox();
	}

	void MissionOnAccept()
	{	
		SendMissionPerformPacket();
	}
	
	public void SendMissionPerformPacket(){

		// Each request lives on its own new GameObject, and its reply is delivered through
		// RecvFun.
		Request newRequest = new GameObject("Request").AddComponent<Request>();

		newRequest.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		newRequest.JsonAsk(Network.CMD.MISSION_PERFORM);
		newRequest.RecvFun = RecvMissionPerformPacket;
	}
	
	void RecvMissionPerformPacket(Request req)
	{
		SimpleJSON.JSONNode data = req.GetRecvBuf();
		
		int iNetResult = data["result"].AsInt;
		
		// On success, money is updated from output, mission data from output.mission, then labels
		// and bars are redrawn; any other result closes the popup and passes the code to NetError.
		switch ((NETWORK_SUCCESS)iNetResult)
		{
			case NETWORK_SUCCESS.SUCCESS:
			{
			
				WorldManager.GetPtr().m_Chief.SetUpdateMoney(data["output"]);
				
				MissionManager.GetPtr().UpdateInfo(data["output"]["mission"]);
				
				UpdateLabel();
				UpdateBar();
				
				GoogleAnalyticsManager.GetPtr().LogEvent("미션", "공급", "ItemID:"+MissionManager.GetPtr().m_Item, 1);	
			}
			break;

		default:
			{
				DeleteMissionOnBox();
				Network.GetPtr().NetError(iNetResult);
			}
			break;
		}
	}
	
	void SendMissionRecentPacket(){
	
		Debug.Log("SendMissionRewardPacket");
		Request newRequest = new GameObject("Request").AddComponent<Request>();

		newRequest.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		newRequest.JsonAsk(Network.CMD.MISSION_RECENT);
		newRequest.RecvFun = RecvMissionRecentPacket;	
	}
	
	void RecvMissionRecentPacket(Request req)
	{
		SimpleJSON.JSONNode data = req.GetRecvBuf();
		Debug.Log(data.ToString());

		int iNetResult = data["result"].AsInt;
		
		switch ((NETWORK_SUCCESS)iNetResult)
		{
			case NETWORK_SUCCESS.SUCCESS:
			{
				// The cache expiry is set on every successful reply, even when the list comes back
				// empty.
				MissionManager.GetPtr().m_SendChiefListTime =   Extern.GetCurTime().AddSeconds(REFRESH_CHIEFLIST); 
				SimpleJSON.JSONNode recent_list =data["output"]["recents"];
				// A non-empty list is stored and shown; an empty one closes the popup and shows
				// the NOT_FIND_CHIEF message instead.
				if(recent_list.Count > 0){

                    MissionManager.GetPtr().RecentList(recent_list);
 					CreateMissionChiefListBox();
				}else{
					
					DeleteMissionOnBox();
					Extern.OkBox(Extern.GetMsg("NOT_FIND_CHIEF"), null);
				}
			}
			break;

		default:
			{
				DeleteMissionOnBox();
				Network.GetPtr().NetError(iNetResult);
			}
			break;
		}
	}
}
