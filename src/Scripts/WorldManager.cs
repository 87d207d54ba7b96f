/*
 * Runs the village scene: it restores the player's world from the server, then serves the main UI,
 * mini-games and tutorials. Awake builds the camera scroller, the loading cloud and the UI hooks,
 * then starts a chain of requests in which each receive handler fires the next send: chief,
 * quests, institutes, workers, pets, buildings, building storage. Only the last step,
 * RecvBuildingStoragePacket, calls StartGame. So anything that reads m_Chief, m_BuildingDic, the
 * building fields or the worker lists is only valid once the step that fills it has answered.
 * m_TutorialManager and m_PlayingMiniGameType are shared flags that many handlers read to block
 * input while a tutorial or mini-game is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class WorldManager : MonoBehaviour {

	/// <summary>
	/// Cached instance that GetPtr returns. It is filled lazily, so it stays null until the first
	/// GetPtr call.
	/// </summary>
	private static WorldManager m_Ptr = null;
	/// <summary>
	/// Looks first for a WorldManager already in the scene, and creates a new GameObject to hold
	/// one only if none exists. Because of the creation branch, callers never get null, but an
	/// instance made this way has none of the scene references this class expects.
	/// </summary>
	public static WorldManager GetPtr() {
		if( m_Ptr == null ) {
			m_Ptr = FindObjectOfType( typeof( WorldManager )) as WorldManager;
		}
		if( m_Ptr == null ) {
			m_Ptr = new GameObject("WorldManager").AddComponent( typeof( WorldManager ))  as WorldManager;
		}
		return m_Ptr;
	}

	/// <summary>
	/// Holds resource and tool institutes in one map, keyed by the id the server sends.
	/// RecvInstitutePacket uses Add, so the same id in both lists throws ArgumentException.
	/// </summary>
	public Dictionary<int, InstituteInfo> m_InstituteDic;
	public Chief m_Chief = null;
	private Cloud m_Cloud = null;
	public ScrollCameraManager m_ScrollCamera = null;

	/// <summary>
	/// Looked up by BuildingNames throughout this class. Any index into it throws
	/// KeyNotFoundException for a building that has no entry.
	/// </summary>
	public Dictionary<BuildingNames,Building> m_BuildingDic;
	public JurassicMartHall m_MartHall;
	public JurassicMartCashier m_CashierBuilding;
	public TaskBoard m_TaskBoardBuilding;
	public Pterosaurs m_PterosaurBuilding;
	public Hotel m_HotelBuilding;
	public TownHall m_TownHall;
	public ResourceWarehouse m_ResourceInven;
	public ToolWarehouse m_ToolInven;
	public DragonPet m_DragonPet;
	public GoldMine m_GoldMine;
	public TutorialManager m_TutorialManager;
	public bool m_StopCloudEffect = false;
	public OptionBox m_OptionBox = null;

	public UnityEngine.Vector2 m_XpPos;		// 카메라 스크롤을 위한 리소스 아이콘들의 초기 위치 값
	public UnityEngine.Vector2 m_GoldPos;
	public UnityEngine.Vector2 m_DiaPos;
	public UISprite m_DailyQuestMark;		// 데일리 퀘스트 마크
	public UISprite m_NewPostMark;			// 도착한 우편물 마크
	public LoginReward m_LoginRewardPopup;	// 출석부 보상 창
	public bool m_LevelUpBox = false;		// 튜토리얼 - 레벨업 강제 조건 체크
	public SimpleJSON.JSONNode m_CartViewData;						// 주변 상가 도우미 조회 데이터

	// 25193주변 상가 도우미 조회 전송 시각
	public DateTime m_SendCartViewTime = new DateTime();			

	/// <summary>
	/// MAX is the "no mini-game running" sentinel. GoMiniGame sets the real type and EndMiniGame
	/// puts MAX back. Update only offers the exit box while it is MAX.
	/// </summary>
	public MiniGameTypes m_PlayingMiniGameType = MiniGameTypes.MAX;

	UISprite m_ChiefMissionBtn = null;					// 추장 미션 버튼 이미지
	/// <summary>
	/// Kept so OnApplicationPause builds the StaticData object once and reuses it on every later
	/// resume.
	/// </summary>
	GameObject m_StaticFileObj = null;

	/// <summary>
	/// Set only by ShowDailyPacket. RecvChiefDailyPacket calls into it, so the daily-info popup has
	/// to exist before the chief daily request is answered.
	/// </summary>
	public LoginReward m_loginReward;				// 일일 보상
	public bool playLoginAd;						// 광고를 시청하면서 로그인 보상을 받는가를 확인하기 위한 변수

	UILabel m_speedUpLabel;							// 스피드업 남은 시간
	GameObject m_GanJinManMan;						// 간진만만 버튼

	/// <summary>
	/// Order matters here. InitUIButton must run before UpdateGanJinManManBtn, because it finds the
	/// button that method toggles. It also finds m_speedUpLabel, which Update uses on every frame.
	/// SendChiefPacket starts the loading chain and sets the cloud text, so m_Cloud must already
	/// exist.
	/// </summary>
	void Awake () {

		m_StopCloudEffect = false;
		m_InstituteDic = new Dictionary<int, InstituteInfo>();

		m_BuildingDic = new Dictionary<BuildingNames, Building>();

		//카메라 스크롤을 위한 객체 넣기
		GameObject cameraObj = GameObject.Find ( "Main Camera" );
		// Needs an object named exactly "Main Camera". GameObject.Find returns null otherwise, and
		// AddComponent then throws.
		m_ScrollCamera = cameraObj.AddComponent( typeof (ScrollCameraManager) ) as ScrollCameraManager;

		// 클라우드 객체 생성
		GameObject cloudObj = new GameObject( "Cloud" );
		m_Cloud = cloudObj.AddComponent( "Cloud" ) as Cloud;	
		m_Cloud.Init();
		
		InitUIButton();
		UpdateGanJinManManBtn();

		// 플레이 서버에서 넘어오는 캐릭터 정보 패킷 보내기
		SendChiefPacket();

		// 사운드
		Sound.Play( Sound.SND.TOWN );

		// GA - 정글촌 화면
		GoogleAnalyticsManager.GetPtr().LogScreen("完整映射屏幕전체 맵 화면");
		m_PlayingMiniGameType = MiniGameTypes.MAX;
	}

	/// <summary>
	/// Formats a seconds count for the speed-up timer. For example, 45 gives "45s", 60 gives "1m0s"
	/// and 125 gives "2m5s". Minutes are not padded or wrapped into hours, so 3725 gives "62m5s".
	/// </summary>
	public string GetLabelText(int s){
		string str = string.Empty;
		if(s < 60)
			str = s + "s";
		else
			str = s/60 + "m" + s%60 + "s";
		return str;
	}

	// 스피드업 남은 시간 계산
	private void SpeedUpControl(int time) {
		// A finish time of 0 means no speed-up was ever set. The label is then left as it was.
		if(time == 0)
			return;

		// time and the current stamp are both seconds from Extern. A finish of 1000 at stamp 880
		// leaves 120, which shows as "2m0s". Once the gap reaches 0 or less, the label is hidden.
		int gapTime = time - Extern.GetCurTimeStamp();
		if(gapTime <= 0){
			if(m_speedUpLabel.transform.gameObject.activeSelf)
				m_speedUpLabel.transform.gameObject.SetActive(false);
		}
		else{
			if(!m_speedUpLabel.transform.gameObject.activeSelf)
				m_speedUpLabel.transform.gameObject.SetActive(true);
		
			m_speedUpLabel.text = GetLabelText(gapTime);
		}
	}

	/// <summary>
	/// Asks the server for ad-based speed-up time and sends only the session key. Like every sender
	/// here, it makes a throwaway Request GameObject and sets RecvFun only after JsonAsk.
	/// </summary>
	public void SendSpeedUpPacket() {
		
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		
		request.JsonAsk(Network.CMD.ACCOUNT_ADD_ADVTIME);
		request.RecvFun = RecvSpeedUpPacket;
	}
	
	/// <summary>
	/// On result 0, stores the server's adv_expiretime through Extern. Any other code goes to the
	/// shared network error handler.
	/// </summary>
	private void RecvSpeedUpPacket(Request req) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		 case 0:
			Extern.SetSpeedUpFinshTime(jNode["output"]["adv_expiretime"].AsInt);
			break;
		 default:
			Network.GetPtr().NetError(result);
			break;
		}
	}

	/// <summary>
	/// Does nothing when the app is paused. On resume, it makes sure one StaticData object exists,
	/// creating it only on the first resume. It then re-runs InitMission when the mission start
	/// date was never set (Ticks at or below 0) or when no time is left on the reward date.
	/// </summary>
	void OnApplicationPause(bool pause) {
		
		if(pause) { // 어플리케이션 종료
		}
		else { 	// 어플리케이션이 다시 되돌아왔을 때
			Debug.Log ("进入后台时");
			// staticData is assigned on both branches but not read again in this method.
			StaticData staticData = null;
			if(m_StaticFileObj == null) {
				m_StaticFileObj = new GameObject("StaticData");
				staticData = m_StaticFileObj.AddComponent("StaticData") as StaticData;
			}
			else {
				staticData = m_StaticFileObj.GetComponent<StaticData>();
			}
			
			
			// 레벨업 후 미션리스트 갱신
			if(MissionManager.GetPtr().m_Start_date.Ticks <= 0)
				MissionManager.GetPtr().InitMission();
			else if(Extern.GetRemainderTimeFromSecond(MissionManager.GetPtr().m_Reward_date) <= 0)
				MissionManager.GetPtr().InitMission();
			
		}
	}

	// 정글촌 환영 메세지
	public void WellcomeToJurassicVillage() {

		// 데일리 정보 내용 전송
		SendDailyInfoPacket();

		// 공지 보이기
		StartCoroutine(ShowNotice());

		//업적 매니저 초기화
		AchieveManager.GetPtr().Init();

		// 초기화가 끝난 후 가방이 50이상 찰 경우 강제로 팝업 생성
		m_ResourceInven.CheckInvenPercent();
		// The resource warehouse is checked before the tool warehouse. Both fields are filled by
		// InitBuilding, so this must run after the building step of the loading chain.
		m_ToolInven.CheckInvenPercent();
		
		// 연구소 상태 체크 안끝난 연구소 있을 경우 화면에 이펙트 켜주기
		CheckInstitute( ITEM_TYPE.RESOURCE, false );
		// done_motion is false here, so these calls only switch an unfinished institute to its
		// PRODUCT motion. They never force the COMPLETE motion.
		CheckInstitute( ITEM_TYPE.TOOL, false );
		
		// 오크 컨트롤 관련 오크 남은 시간 체크
		OakManager.GetPtr().InitOakControl();
		
		// 광고 컨트롤 관련 광고 체크
		TvManager.GetPtr().InitTvControl( Extern.m_Parse.GetConfigAsInt( "ads_cooltime" ));


		//이것도 마찬가지로 여기서 최초로 체크시켜야 하는줄 알았..... 한번 임무보기를 해야지 받아지다니.....
		MissionManager.GetPtr().InitMission();

		// UFO shop data and the opening-time symbol are only requested from chief level 5 upward.
		if( m_Chief.m_Lv.INT >= 5 ) {
			UfoManager.GetPtr().SendShopUfoStorePacket();

			//UFO 등장시간
			UfoManager.GetPtr().CreateOpenTimeSymbol();
		}
	}

	/// <summary>
	/// Wires handlers by matching each UIButton's GameObject name under MainUI_Panel against fixed
	/// strings. A renamed button simply gets no handler, and a field that depends on it, such as
	/// m_GanJinManMan, stays null.
	/// </summary>
	private void InitUIButton() { // 버튼에 클릭 이벤트 넣어주기
		
		GameObject uiObj = GameObject.Find ("MainUI_Panel");
		
		// GetComponentsInChildren also returns the panel's own UIButton, if it has one. Each name
		// is tested with its own if, so a name matches at most one block.
		UIButton[] uiButton = uiObj.GetComponentsInChildren<UIButton>();
		for( int i = 0 ; i<uiButton.Length ; i++ ) {
			
			if(uiButton[i].name.Equals("UserInfo")) {
				EventDelegate evtFunction = new EventDelegate( UIVillageLvButton );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			if(uiButton[i].name.Equals("Treasure")) {
				EventDelegate evtFunction = new EventDelegate( UITreasureButton );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			if(uiButton[i].name.Equals("DiaPlus")) {
				EventDelegate evtFunction = new EventDelegate( UIDiaButton );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			if(uiButton[i].name.Equals("GoldPlus")) {
				EventDelegate evtFunction = new EventDelegate( UIGoldButton );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			if( uiButton[i].name.Equals( "DailyQuest" )) {
				EventDelegate evtFunction = new EventDelegate( UIDailyQuestButton );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
				
				// If several child sprites are named QuestMark, the last one found wins.
				UISprite[] Sprites = uiButton[i].GetComponentsInChildren<UISprite>();
				foreach( UISprite sprite in Sprites) {
					if( sprite.name.Equals( "QuestMark" )) {
						m_DailyQuestMark = sprite;
					}
				}
			}
			// The mark is shown or hidden right after it is found, so it reflects
			// Extern.m_PostAlert from the moment the scene loads.
			if( uiButton[i].name.Equals( "PostBtn" )) {
				EventDelegate evtFunction = new EventDelegate( UIPostButton );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
				
				UISprite[] Sprites = uiButton[i].GetComponentsInChildren<UISprite>();
				foreach( UISprite sprite in Sprites) {
					if( sprite.name.Equals( "NewPost" )) {
						m_NewPostMark = sprite;

						ShowNewPostMark( Extern.m_PostAlert );
					}
				}
			}
			if(uiButton[i].name.Equals("Setup")) {
				EventDelegate evtFunction = new EventDelegate( UISetup );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			// The chief mission sprite starts disabled. ShowChiefMissionBtn turns it on later, and
			// it throws NullReferenceException if this button was never found.
			if( uiButton[i].name.Equals( "ChiefMission" )) {
				m_ChiefMissionBtn = uiButton[i].GetComponent<UISprite>();
				ShowChiefMissionBtn( false );
				
				EventDelegate evtFunction = new EventDelegate( UIChiefMission );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			if( uiButton[i].name.Equals( "HuntSpeedUp" )) {
				EventDelegate evtFunction = new EventDelegate( UISpeedUp );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			// GetDiaBtn and DiaPlus share the same diamond shop handler.
			if( uiButton[i].name.Equals( "GetDiaBtn" )) {
				EventDelegate evtFunction = new EventDelegate( UIDiaButton );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
			if( uiButton[i].name.Equals( "GanJinManManBtn" )) {
				m_GanJinManMan = uiButton[i].gameObject;
				EventDelegate evtFunction = new EventDelegate( OnClickGanJinManMan );
				EventDelegate.Add(uiButton[i].onClick, evtFunction);
			}
		}

		// Stores the local positions of the resource icons, which camera scrolling uses as their
		// starting values. If an icon name is absent, its vector keeps the default (0,0).
		UISprite[] uiSprites = uiObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite uiSprite in uiSprites) {
			if( uiSprite.name.Equals( "XpIcon" )) {
				m_XpPos = new UnityEngine.Vector2( uiSprite.transform.localPosition.x, 
				                                  uiSprite.transform.localPosition.y );
			}
			if( uiSprite.name.Equals( "GoldIcon" )) {
				m_GoldPos = new UnityEngine.Vector2( uiSprite.transform.localPosition.x, 
				                                    uiSprite.transform.localPosition.y );
			}
			if( uiSprite.name.Equals( "DiaIcon" )) {
				m_DiaPos = new UnityEngine.Vector2( uiSprite.transform.localPosition.x, 
				                                    uiSprite.transform.localPosition.y );
			}
		}

		// Only the label named Label_SpeedUp is kept. SpeedUpControl writes to it on every frame
		// once a speed-up time exists.
		UILabel[] uiLabels = uiObj.GetComponentsInChildren<UILabel>();

		foreach(UILabel uilabel in uiLabels){
			if(uilabel.name.Equals("Label_SpeedUp")){
				m_speedUpLabel =uilabel.transform.GetComponent<UILabel>();
			}
		}
	}

	/// <summary>
	/// The tutorial test uses Unity's object-to-bool conversion. A destroyed TutorialManager counts
	/// as false, so input is allowed again as soon as the tutorial object is gone.
	/// </summary>
	void UIChiefMission() {	// 추장 미션 버튼 클릭 이벤트

		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		MissionManager.GetPtr().ShowChiefPopup();
	}
	/// <summary>
	/// m_ChiefMissionBtn is only set in InitUIButton, so this must not be called before Awake has
	/// run.
	/// </summary>
	public void ShowChiefMissionBtn( bool flag ) {
		m_ChiefMissionBtn.enabled = flag;
	}
	
	/// <summary>
	/// Like the other menu buttons, it refuses to open during a tutorial. It clears every open
	/// popup before creating its own box, so only one menu box is up at a time.
	/// </summary>
	void UISetup() {	// 설정 들어가기 버튼
		
		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		// The OptionBox is kept in m_OptionBox, unlike most boxes here, which are only held in
		// locals.
		Extern.DeletePopupList();
		
		GameObject obj = new GameObject( "OptionBox" );
		m_OptionBox = obj.AddComponent("OptionBox") as OptionBox;
		m_OptionBox.InitOptionBox();
	}
	
	void UIVillageLvButton() {
		
		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		Extern.DeletePopupList();
		
		GameObject obj = new GameObject("VillageLvBox");
		VillageLvBox lvBox = obj.AddComponent("VillageLvBox") as VillageLvBox;
		lvBox.InitVillageLvBox(); 
	}
	void UITreasureButton() {
		
		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		Extern.DeletePopupList();
		
		GameObject obj = new GameObject("InvenBox");
		InvenBox invenBox = obj.AddComponent("InvenBox") as InvenBox;
		invenBox.InitInvenBox(null);
	
	}
	void UIDiaButton() {
		
		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		Extern.DeletePopupList();
		
		GoShop( PurchasedItem.DIAMOND );
	}
	void UIGoldButton() {
		
		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		Extern.DeletePopupList();
		
		GoShop( PurchasedItem.GOLD );
	}
	void UIDailyQuestButton() {
		
		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		Extern.DeletePopupList();
		
		QuestManager.GetPtr().CreateDailyQuestBox();
	}
	/// <summary>
	/// When the post alert is set, the mail list is requested with the arguments 0 and 50 and no
	/// box is opened here. Otherwise the post box is built at once from whatever data is already
	/// held.
	/// </summary>
	void UIPostButton() {
		
		// 튜토리얼 중에는 표시 안해주기
		if( WorldManager.GetPtr().m_TutorialManager ) {
			return;
		}
		
		Extern.DeletePopupList();

		if( Extern.m_PostAlert ) {
			PostManager.GetPtr().SendPostPacket( 0, 50 );
		}
		else {
			CreatePostBox();
		}

		// Opening the mailbox counts as having seen the new mail, so the flag and its mark are
		// cleared on both paths.
		Extern.m_PostAlert = false;
		ShowNewPostMark( Extern.m_PostAlert );
	}

	public void UISpeedUp() {
		GameObject obj = new GameObject("SpeedUpBox");
		SpeedUpBox Box = obj.AddComponent("SpeedUpBox") as SpeedUpBox;
		Box.InitSpeedUpBox();
	}

	void OnClickGanJinManMan() {
		GameObject obj = new GameObject("GanJinManManBox");
		GanJinManManBox Box = obj.AddComponent("GanJinManManBox") as GanJinManManBox;
		Box.InitGanJinManManBox();
	}

	
	/// <summary>
	/// Also called from outside this class when mail is updated. Each call makes a new PostBox
	/// GameObject.
	/// </summary>
	public void CreatePostBox() {	// 우체통 버튼을 누를 경우 or 메일 업데이트
		
		GameObject obj = new GameObject("PostBox");
		PostBox postBox = obj.AddComponent("PostBox") as PostBox;
		postBox.InitPostBox();
	}
	
	/// <summary>
	/// The item passed in chooses which shop tab InitShop starts on, for example DIAMOND from the
	/// diamond buttons and GOLD from the gold button.
	/// </summary>
	public void GoShop( PurchasedItem item ) {
		
		GameObject obj = new GameObject("ShopBox");
		ShopBox shopBox = obj.AddComponent("ShopBox") as ShopBox;
		shopBox.InitShop(item);
	}
	
	// 데일리 퀘스트 마크 on/off
	public void ShowDailyQuestMark(bool flag) {
		m_DailyQuestMark.enabled = flag;
	}

	// 우편 알림 이미지 On/OFF
	public void ShowNewPostMark( bool flag ) {
		m_NewPostMark.enabled = flag;
	}

	void Start () {
	}
	
	/// <summary>
	/// Back/Escape handling comes first. Then come the per-frame tickers: workers move, institutes
	/// check their finish times and the speed-up label updates. The tickers run every frame,
	/// tutorial or not.
	/// </summary>
	void Update () {
		
		// During a tutorial, Escape does nothing at all, not even closing popups.
		if( Input.GetKeyDown(KeyCode.Escape)){

			if( WorldManager.GetPtr().m_TutorialManager ) {
				// 튜토리얼에서는 종료 막기
			}
			else {
				Debug.Log( m_PlayingMiniGameType );
				// The exit box only appears in the village, never during a mini-game.
				if(m_PlayingMiniGameType == MiniGameTypes.MAX) {
					// The first Escape press closes open popups. Only when DeletePopupList returns
					// false does the confirm box appear. A later press with the confirm box
					// showing is meant to go back through DeletePopupList first.
					if(!Extern.DeletePopupList())
					
						Extern.ConfirmBox(Extern.GetMsg("EXIT_GAME"), OkExitGame, CancelExitGame);
				}
			}
		}

		// 남은 시간은 
		WorkerControl();
		// Every institute in m_InstituteDic gets a CheckInstituteEnd call on every frame.
		// Institutes only exist after RecvInstitutePacket, so before that the loop body never
		// runs.
		InstituteControl();
		SpeedUpControl ( Extern.m_huntSpeedUpFinishTime );

		if (UICamera.hoveredObject != null) {
			return;
		}
	}

	void CancelExitGame() {
		Extern.DeletePopupList();
	}

	void OkExitGame() {

		Application.Quit();
	}
	
	/// <summary>
	/// Iterates the dictionary directly. Anything that adds to or removes from m_InstituteDic
	/// inside CheckInstituteEnd would throw InvalidOperationException.
	/// </summary>
	private void InstituteControl() {
		
		foreach( KeyValuePair<int,InstituteInfo> instituteIter in m_InstituteDic )
		{
			instituteIter.Value.CheckInstituteEnd();
		}
		
	}

	/// <summary>
	/// Invoke finds CheckLevelTutorial by its string name after 1 second. Renaming that method
	/// silently stops the delayed check.
	/// </summary>
	public void DelayCheckLevelTutorial() {

		Invoke( "CheckLevelTutorial", 1.0f );
	}

	/// <summary>
	/// Chooses a level-up tutorial from the chief level and the saved tutorial step. Levels without
	/// a case, such as 13, 15 or 17, never start one. Every branch ends in CreateLevelTutorial,
	/// which does nothing while another tutorial object exists, so repeated calls are harmless.
	/// </summary>
	public void CheckLevelTutorial( ) {	// 레벨업 튜토리얼 체크

		// Needs m_Chief to exist, so calling this before RecvChiefPacket throws
		// NullReferenceException.
		switch( WorldManager.GetPtr().m_Chief.m_Lv.INT ) {

			case 1:	// 정글촌 레벨 1~2. 첫 사냥
				if( Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv1.STEP0 ) {		// 사냥터 업그레이드 하기전
					// In the building checks, Lv 0 together with FinishTime.Ticks 0 means the
					// building has no level and no finish time set. Only then is the upgrade
					// tutorial offered.
					if( m_BuildingDic[BuildingNames.HUNTING_GROUND].m_Lv == 0
					   	&& m_BuildingDic[BuildingNames.HUNTING_GROUND].m_FinishTime.Ticks == 0 ){

						CreateLevelTutorial();
					}
				}
				else if( Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv1.STEP1 ) {	// 사냥터 업그레이드 하고, 일하러 가기 전

					// Step 1 of level 1 needs the hunting ground to have reached level 1. At any
					// other level the tutorial waits for a later call.
					if( m_BuildingDic[BuildingNames.HUNTING_GROUND].m_Lv == 1 ) {
						CreateLevelTutorial();
					}
				
				}
				else if( Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv1.STEP2 ) {	// 수확물 획득, 주스톤으로 이동하기 전

					// GetHavestWorker returning non-null means some worker is ready to hand in a
					// harvest.
					if( Extern.GetHavestWorker() != null ) {
					
						CreateLevelTutorial();
					}
				}
				break;

			case 2:	// 정글촌 레벨 2. 한번 더 채집하고 주스톤으로 이동
				// The two ifs in level 2 are separate. If both were true in one call, the second
				// CreateLevelTutorial would return early because m_TutorialManager is already set.
				if( Extern.m_WorkerList.Count == 1
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv2.STEP0 ) {	// 사냥하고 와서 일 하러 가기 전

					CreateLevelTutorial();
				}
				if( m_BuildingDic[BuildingNames.TASK_BOARD].m_Lv == 0
				        && m_BuildingDic[BuildingNames.TASK_BOARD].m_FinishTime.Ticks == 0
				        && Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv2.STEP1 ) {	// 주스톤 업그레이드 하기전
					
					CreateLevelTutorial();
				}
				break;

			case 3:	// 정글촌 레벨 3.  추장 만나러 가기
				// Level 3 needs at least two of the DINO_31_BONE resource and an idle worker
				// before the chief tutorial starts.
				if( m_Chief.GetResourceItemCount( ResourceItems.DINO_31_BONE ) >= 2
				   	&& Extern.GetIdleWorker() != null
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv3.STEP0 ) {
						
					CreateLevelTutorial();
				}
				break;

			case 4:
				if( Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv4.STEP0 ) {
					CreateLevelTutorial();
				}
				break;
			case 6:

				// Levels 6, 11 and 20 share one pattern: the tutorial fires only while the chief
				// holds at least one ticket.
				if( m_Chief.m_Ticket.INT > 0 && Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv6.STEP0 ) {
					CreateLevelTutorial();
				}
				break;
			case 11:
				if( m_Chief.m_Ticket.INT > 0 && Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv11.STEP0 ) {
					CreateLevelTutorial();
				}
				break;
			case 20:
				if( m_Chief.m_Ticket.INT > 0 && Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv20.STEP0 ) {
					CreateLevelTutorial();
				}
				break;

			case 5:	// 정글촌 레벨 5.
				// 항구 업그레이드
				if( m_BuildingDic[BuildingNames.HARBOR].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.HARBOR].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv5.STEP0 ) {

					CreateLevelTutorial();
				}
				break;
			case 7:
				// 워크샵 업그레이드
				if( m_BuildingDic[BuildingNames.WORKSHOP].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.WORKSHOP].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv7.STEP0 ) {

					CreateLevelTutorial();
				}
				break;
			case 8:
				// 금광 업그레이드
				if( m_BuildingDic[BuildingNames.MINE1].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.MINE1].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv8.STEP0 ) {
					
					CreateLevelTutorial();
				}
				break;

			case 9:
				// 수리소 업그레이드하기 전 튜토리얼
				if( Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv9.STEP0 ) {
					
					CreateLevelTutorial();
				}
				break;
			case 10:
				// 걸상 업그레이드 하기전
				if( m_BuildingDic[BuildingNames.BOOTH].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.BOOTH].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv10.STEP0 ) {
					
					CreateLevelTutorial();
				}
				break;
		
			case 12:
				// 구르마 업그레이드하기 전
				if( m_BuildingDic[BuildingNames.BULLOCK_CART].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.BULLOCK_CART].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv12.STEP0 ) {

					CreateLevelTutorial();
				}
				break;
			case 14:
				// 연구소 업그레이드하기 전
				if( m_BuildingDic[BuildingNames.EQUIPMENT_INSTITUTE].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.EQUIPMENT_INSTITUTE].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv14.STEP0 ) {
					
					CreateLevelTutorial();
				}
				break;
			case 16:
				// 제재소 업그레이드
				if( m_BuildingDic[BuildingNames.WOOD_FACTORY].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.WOOD_FACTORY].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv16.STEP0 ) {
					
					CreateLevelTutorial();
				}
				break;
			case 21:
				// 세틀 업그레이드
				if( m_BuildingDic[BuildingNames.NEST_OF_PTEROSAURS].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.NEST_OF_PTEROSAURS].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv21.STEP0 ) {

					CreateLevelTutorial();
				}
				break;
			
			case 25:
				// 호텔 업그레이드
				if( m_BuildingDic[BuildingNames.MERCHANT].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.MERCHANT].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv25.STEP0 ) {

					CreateLevelTutorial();
				}
				break;
			
			case 30:
				// 농기구 상점 업그레이드
				if( m_BuildingDic[BuildingNames.FARMTOOL].m_Lv == 0
				   	&& m_BuildingDic[BuildingNames.FARMTOOL].m_FinishTime.Ticks == 0
				   	&& Extern.m_Config.m_TutorialStep.INT == (int)LevelFlagLv30.STEP0 ) {

					CreateLevelTutorial();
				}
				break;
		}
	} 

	public void CreateUpgradeCompleteBox( Building building ) {
		
		GameObject obj = new GameObject("UpgradeCompleteBox");
		UpgradeCompleteBox completeBox = obj.AddComponent(typeof (UpgradeCompleteBox) ) as UpgradeCompleteBox;
		completeBox.InitUpgradeCompleteBox( building );
	}
		
	/// <summary>
	/// Guard: only one tutorial object can exist. Background music is stopped and popups cleared
	/// before the manager is created. InitTutorial gets the chief level and the current tutorial
	/// step as its first two arguments.
	/// </summary>
	private void CreateLevelTutorial() {

		if( m_TutorialManager != null ) {
			return;
		}

		Sound.RemoveBgm();	// 현재 재생중인 배경음 정지
		Extern.DeletePopupList();

		GameObject obj = new GameObject("TutorialManager");
		m_TutorialManager = obj.AddComponent(typeof (TutorialManager) ) as TutorialManager;
		m_TutorialManager.InitTutorial( m_Chief.m_Lv.INT, Extern.m_Config.m_TutorialStep.INT, TUTORIAL_TYPE.LEVEL );
	}

	/// <summary>
	/// Same guard and clean-up as CreateLevelTutorial. Here the second argument to InitTutorial is
	/// the building id, not a tutorial step, and the type is BUILDING.
	/// </summary>
	public void CreateBuildingTutorial( int building_id  ) {
		
		if( m_TutorialManager != null ) {
			return;
		}

		Sound.RemoveBgm();

		Extern.DeletePopupList();
		
		GameObject obj = new GameObject("TutorialManager");
		m_TutorialManager = obj.AddComponent(typeof (TutorialManager) ) as TutorialManager;
		m_TutorialManager.InitTutorial( m_Chief.m_Lv.INT, building_id, TUTORIAL_TYPE.BUILDING );
	}

	//------------------------------------------------------------------------
	private void ShowDailyPacket( int day ) {
		// Also records the popup in m_loginReward, which the chief daily receive handler needs.
		// CreateLoginRewardBox does not do this.
		GameObject obj = new GameObject("LoginReward");
		m_LoginRewardPopup = obj.AddComponent( typeof( LoginReward ) ) as LoginReward;
		m_loginReward = m_LoginRewardPopup;
		m_LoginRewardPopup.InitLoginReward( day );
	}

	// 출석부 보상 창 생성
	public void CreateLoginRewardBox( int day ) {
		// Builds the attendance popup without setting m_loginReward. A later RecvChiefDailyPacket
		// still acts on whatever popup ShowDailyPacket stored.
		GameObject obj = new GameObject("LoginReward");
		m_LoginRewardPopup = obj.AddComponent( typeof( LoginReward ) ) as LoginReward;
		m_LoginRewardPopup.InitLoginReward( day );
	}

	/// <summary>
	/// Coroutine: it waits for the server's notice text to download and opens a NoticeBox only if
	/// the download succeeded.
	/// </summary>
	private IEnumerator ShowNotice() {
		WWW www = new WWW(Network.GetServerUrl() + "notice/notice.txt");	// 정글촌 공지
		yield return www;
		// On a download error, only a log line is written and no box is shown.
		if( www.error != null ) {
			Debug.LogError("没读到公告文字");
			yield break;
		}
		
		GameObject obj = new GameObject("NoticeBox");
		NoticeBox box = obj.AddComponent("NoticeBox") as NoticeBox;
		box.InitNoticeBox(www.text);
	}
	
	//------------------------------------------------------------------------

	public void DropItemEffect( UnityEngine.Vector3 obj_pos, int item, int cnt, UnityEngine.Vector2 End ) {

		// Turns a world position into a spot on the UI. Main-camera viewport coordinates are
		// mapped back out through the UI camera, so the icon appears over the object that dropped
		// it. The icon then flies along a Bezier curve to End.
		Camera uiCamera = GameObject.Find( "UI Root" ).GetComponentInChildren<Camera>();
		// Viewport coordinates run from 0 to 1 across the screen. That is why they can be handed
		// from one camera to the other.
		UnityEngine.Vector3 orgPos = Camera.main.WorldToViewportPoint( obj_pos );	// 월드 카메라
		UnityEngine.Vector3 viewPos = uiCamera.ViewportToWorldPoint( orgPos );		// ui 카메라
						   
		GameObject uiRoot = GameObject.Find ("UI Root");					   
		GameObject obj = Instantiate( Resources.Load( "Devil/Prefabs/Effect/RewardIcon")) as GameObject;
		obj.transform.parent = uiRoot.transform;
		obj.transform.localScale = new UnityEngine.Vector3( 1F, 1F, 1F ); 
		obj.transform.position = new UnityEngine.Vector3( viewPos.x, viewPos.y, 0 ); 
		UILabel label = obj.GetComponentInChildren<UILabel>();
		label.text = "x" + cnt;

		// 스프라이트 변경
		UITexture itemTexture = obj.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures(itemTexture, "Devil/Textures/ProductIcon/icon_" + item, 0.8f);


		UnityEngine.Vector3 ObjPos = obj.transform.localPosition;
		Bezier bezier = new GameObject( "Bezier" ).AddComponent( "Bezier" ) as Bezier;
		UnityEngine.Vector2 Start = new UnityEngine.Vector2( ObjPos.x, ObjPos.y );
		// The control point sits straight below the start, by half the vertical distance to the
		// end. For example, start y 100 and end y 300 give control y 100 − 100 = 0, so the icon
		// dips before rising.
		UnityEngine.Vector2 Control = new UnityEngine.Vector2( ObjPos.x, ObjPos.y - (Math.Abs( Start.y - End.y ) / 2));
		bezier.InitBezier( obj, Start, Control, End, 0.02f );
		
	}

	/// <summary>
	/// Called every frame from Update. It does nothing until Extern.m_WorkerList exists, then steps
	/// each worker in list order.
	/// </summary>
	private void WorkerControl() {
		
		if(Extern.m_WorkerList == null)
			return;
		
		for( int i = 0 ; i < Extern.m_WorkerList.Count ; i++ ) {
			
			Extern.m_WorkerList[i].Move();
		}

		return;
	}

	//-------------------------------------------------------------
	// Object 생성
	//-------------------------------------------------------------
	private void CreateChief( SimpleJSON.JSONNode data ) {
		// Chief is created from the chief packet's output node. Everything that reads m_Chief
		// depends on this having run.
		GameObject obj = new GameObject("Chief");		// 추장 객체 생성
		m_Chief = obj.AddComponent(typeof (Chief) ) as Chief;
		m_Chief.Init( obj, data );
	}
	
	
	/// <summary>
	/// Walks the BuildingNames values from TOWN_HALL up to MAX, not counting MAX. Each gets a
	/// GameObject named after the enum value and the matching component with Init(obj, i). Some
	/// buildings are also kept in fields for direct access.
	/// </summary>
	private void InitBuilding() {
		for(int i = (int)BuildingNames.TOWN_HALL ; i < (int)BuildingNames.MAX ; i++) {
			
			// The GameObject is created before the switch, so an enum value that reaches default
			// still leaves an empty object in the scene.
			GameObject obj = new GameObject( ((BuildingNames)i).ToString() );
			
			
			switch((BuildingNames)i) {
			
			case BuildingNames.TOWN_HALL:						// 정글촌 회관
				m_TownHall = obj.AddComponent(typeof (TownHall))as TownHall;
				m_TownHall.Init(obj, i);
				break;
			case BuildingNames.TASK_BOARD:						// 과제게시판
				m_TaskBoardBuilding = obj.AddComponent(typeof (TaskBoard))as TaskBoard;
				m_TaskBoardBuilding.Init(obj, i);
				break;
			case BuildingNames.JURASSIC_MART_HALL:			// 다이노 잡화점
				m_MartHall = obj.AddComponent(typeof (JurassicMartHall))as JurassicMartHall;
				m_MartHall.Init(obj, i);
				break;
			case BuildingNames.RESOURCE_WAREHOUSE: 			// 재료 창고
				m_ResourceInven = obj.AddComponent(typeof (ResourceWarehouse))as ResourceWarehouse;
				m_ResourceInven.Init(obj, i);
				break;
			case BuildingNames.TOOL_WAREHOUSE:				// 도구 창고
				m_ToolInven = obj.AddComponent(typeof (ToolWarehouse))as ToolWarehouse;
				m_ToolInven.Init(obj, i);
				break;
			case BuildingNames.HUNTING_GROUND:				// 사냥터
				HuntingGround hGround = obj.AddComponent(typeof (HuntingGround))as HuntingGround;
				hGround.Init(obj, i);
				break;
			// These three share MiniGamePortal. They are the building ids that
			// SendBuildingGameResultPacket reports for hunting, mining and woodcutting.
			case BuildingNames.HUNTERS_HUT:					// 헌터들의 오두막
			case BuildingNames.PICKAXE:						// 곡괭이
			case BuildingNames.SAW:							// 톱
				MiniGamePortal miniGame = obj.AddComponent(typeof (MiniGamePortal))as MiniGamePortal;
				miniGame.Init(obj, i);
				break;
			case BuildingNames.MINE1:						// 민트 광석
			case BuildingNames.MINE2:						// 운석
				Mine mine = obj.AddComponent(typeof (Mine))as Mine;
				mine.Init(obj, i);
				break;
			case BuildingNames.FOREST1:						// 나무
			case BuildingNames.FOREST2:						// 개암나무숲
				Forest forest = obj.AddComponent(typeof (Forest))as Forest;
				forest.Init(obj, i);
				break;
			case BuildingNames.SMITHY:						// 대장간
				Smithy smithy = obj.AddComponent(typeof (Smithy))as Smithy;
				smithy.Init(obj, i);
				break;
			case BuildingNames.WORKSHOP:					// 공방
				WorkShop workShop = obj.AddComponent(typeof (WorkShop))as WorkShop;
				workShop.Init(obj, i);
				break;
			case BuildingNames.WOOD_FACTORY:				// 제재소
				WoodFactory woodFactory = obj.AddComponent(typeof (WoodFactory))as WoodFactory;
				woodFactory.Init(obj, i);
				break;
			case BuildingNames.PRODUCTION_INSTITUTE:		// 생산연구소
			case BuildingNames.EQUIPMENT_INSTITUTE:			// 장비연구소
				Institute institute = obj.AddComponent(typeof (Institute))as Institute;
				institute.Init(obj, i);
				break;
			case BuildingNames.FARM_1:						// 토지 - 1
			case BuildingNames.FARM_2:						// 토지 - 2
			case BuildingNames.FARM_3:						// 토지 - 3
			case BuildingNames.FARM_4:						// 토지 - 4
				Farm farm = obj.AddComponent(typeof (Farm))as Farm;
				farm.Init(obj, i);
				break;
			case BuildingNames.HUT:							// 딘가의 오두막
				Hut hut = obj.AddComponent(typeof (Hut))as Hut;
				hut.Init(obj, i);
				break;
			case BuildingNames.PET:							// 펫
				m_DragonPet = obj.AddComponent(typeof (DragonPet))as DragonPet;
				m_DragonPet.Init(obj, i);
				break;
			case BuildingNames.BOOTH:						// 돗자리
				Booth booth = obj.AddComponent(typeof (Booth))as Booth;
				booth.Init(obj, i);
				break;
			case BuildingNames.BULLOCK_CART:				// 구르마
				Cart cart = obj.AddComponent(typeof (Cart))as Cart;
				cart.Init(obj, i);
				break;
			case BuildingNames.NEST_OF_PTEROSAURS:			// 세틀
				m_PterosaurBuilding = obj.AddComponent(typeof (Pterosaurs))as Pterosaurs;
				m_PterosaurBuilding.Init(obj, i);
				break;
			case BuildingNames.MERCHANT:
				m_HotelBuilding = obj.AddComponent(typeof (Hotel))as Hotel;
				m_HotelBuilding.Init(obj, i);
				break;
			case BuildingNames.BONEFIRE:
				BoneFire fire = obj.AddComponent(typeof (BoneFire))as BoneFire;
				fire.Init(obj, i);
				break;
			case BuildingNames.JURASSIC_MART_CASHIER:
				m_CashierBuilding = obj.AddComponent(typeof (JurassicMartCashier))as JurassicMartCashier;
				m_CashierBuilding.Init(obj, i);
				break;
			case BuildingNames.HARBOR:
				Harbor harbor = obj.AddComponent(typeof (Harbor))as Harbor;
				harbor.Init(obj, i);
				break;
			case BuildingNames.FARMTOOL:
				FarmTool farmTool = obj.AddComponent(typeof (FarmTool))as FarmTool;
				farmTool.Init(obj, i);
				break;
			case BuildingNames.GOLD_MINE:
				m_GoldMine = obj.AddComponent(typeof (GoldMine))as GoldMine;
				m_GoldMine.Init(obj, i);
				break;
			// Only a log line is written, and the loop moves on to the next id.
			default:
				Debug.Log( "Not Find Building!!!" );
				break;
			}
		}
	}
	
	/// <summary>
	/// Each server entry is routed to its building by building_id cast to BuildingNames. An id with
	/// no entry in m_BuildingDic throws KeyNotFoundException.
	/// </summary>
	private void UpdateBuildingInfo(SimpleJSON.JSONNode node) {

		for( int i = 0; i < node.Count ; ++i ) {
			int id = node[i]["building_id"].AsInt;

			// 빌딩 id가 서버에서 받아온 정보와 맞는 건물을 초기화시켜준다.
			m_BuildingDic[(BuildingNames)id].UpdateBuildingInfo( node[i] );
		}
		// m_GoldMine is set by InitBuilding, so this must follow it. RecvBuildingPacket keeps that
		// order.
		m_GoldMine.CheckSendPacket();
	}

	
	/// <summary>
	/// Creates one Worker per entry in the node. Each worker is added to both the ordered list that
	/// WorkerControl walks and the id dictionary that UpdateWorker uses.
	/// </summary>
	private void CreateWorker( SimpleJSON.JSONNode node ) {
		for( int i = 0 ; i < node.Count ; i++ ) {
			
			GameObject obj = new GameObject( "Worker" );
			Worker worker = obj.AddComponent( typeof( Worker ) ) as Worker;
			worker.InitWorker( obj, node[i] );
			Extern.m_WorkerList.Add( worker );
			
			// Dictionary.Add throws ArgumentException if the server sends two workers with the
			// same id.
			Extern.m_WorkerDic.Add( worker.m_ID, worker );
		}	
	}

	/// <summary>
	/// Returns true as soon as any institute of the given type still has time left, and sets that
	/// type's building to PRODUCT. When none are running, it returns false and, only if done_motion
	/// is true, sets the building to COMPLETE.
	/// </summary>
	public bool CheckInstitute( ITEM_TYPE type, bool done_motion ) {
		// Before the buildings are loaded, the check returns false without looking at institutes
		// or touching motions.
		if( m_BuildingDic.Count <= 0 ) {
			return false;
		}

		foreach( KeyValuePair<int,InstituteInfo> instituteIter in m_InstituteDic )
		{						
			// 타입이 같은 나머지 연구소의 상태 체크(있을 경우 이미지 남은 만큼 넣어주고 강제로 연구 중으로 실시)
			if( type == instituteIter.Value.m_Type 
				&& Extern.GetRemainderTimeFromSecond( instituteIter.Value.m_FinishTime ) > 0) {
				
				// Only the first unfinished institute is needed. The return below stops the loop,
				// so later entries are not checked.
				if( instituteIter.Value.m_Type == ITEM_TYPE.RESOURCE ) {
					m_BuildingDic[ BuildingNames.PRODUCTION_INSTITUTE ].SetMotion( BuildingState.PRODUCT );
				}
				else if( instituteIter.Value.m_Type == ITEM_TYPE.TOOL ) {
					m_BuildingDic[ BuildingNames.EQUIPMENT_INSTITUTE ].SetMotion( BuildingState.PRODUCT );
				}

				return true;
			}
		}
		//사람이 있는 연구소도 없다.
		if(done_motion) {
			// Any type other than RESOURCE falls to the equipment institute branch.
			if( type == ITEM_TYPE.RESOURCE ) {
				m_BuildingDic[ BuildingNames.PRODUCTION_INSTITUTE ].SetMotion( BuildingState.COMPLETE );
			}
			else  {
				m_BuildingDic[ BuildingNames.EQUIPMENT_INSTITUTE ].SetMotion( BuildingState.COMPLETE );
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike CreateWorker, this only refreshes workers that already exist. A worker_id not in
	/// Extern.m_WorkerDic throws KeyNotFoundException.
	/// </summary>
	private void UpdateWorker( SimpleJSON.JSONNode node ) {
		for( int i = 0 ; i < node.Count ; ++i ) {
			int id = node[i]["worker_id"].AsInt;
			
			// 셀러리맨이 가지고 있는 id하고 객체 id하고 비교해서 순서대로 해준다.
			Extern.m_WorkerDic[id].UpdateWorker( node[i] );
		}
		
	}
	
	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so this returns 301 or 302.
	/// </summary>
	private int GetDinoIndex() {
		return UnityEngine.Random.Range( 301, 303 );
	}


	//--------------------------------------------------------------------
	// 미니게임
	//--------------------------------------------------------------------
	public void GoMiniGame( MiniGameTypes Kind, int id, int value ) {
		
		// Hides the village rather than unloading it. The main camera is disabled and MainUI_Panel
		// is scaled to zero. EndMiniGame undoes both, so the two calls must come in pairs.
		Sound.RemoveBgm();	// 현재 재생중인 배경음 정지
		m_PlayingMiniGameType = Kind;

		// 카메라를 끈다.
		Camera mainCamera = GameObject.Find( "Main Camera" ).GetComponent<Camera>();
		// Needs "Main Camera" to have a Camera component. GetComponent returning null would throw
		// here.
		mainCamera.enabled = false;

		// 미니게임 후 다시 NGUI의 크기를 원상복귀 시켜줘야 한다.
		GameObject mainUI = GameObject.Find("MainUI_Panel");
		mainUI.transform.localScale = new UnityEngine.Vector3(0, 0, 0);

		GameObject miniGameObj = new GameObject("Minigame");

		switch(Kind){
		case MiniGameTypes.HUNTING:
			Sound.Play( Sound.SND.MINIGAME );

			HuntingGameManager huntGame = miniGameObj.AddComponent( "HuntingGameManager") as HuntingGameManager;
			huntGame.Init( id );

			// GA, 업적 이벤트
			AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.HUNTING_GAME, 1);
			break;

		case MiniGameTypes.CASHIER:
			Sound.Play( Sound.SND.TOWN );

			CasherGameManager casher = miniGameObj.AddComponent( "CasherGameManager") as CasherGameManager;
			casher.Init( id, value );

			// GA, 업적 이벤트
			AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.MART_GAME, 1);
			break;

		case MiniGameTypes.MINING:

			Sound.Play( Sound.SND.TOWN );

			MineGameManager mine = miniGameObj.AddComponent( "MineGameManager") as MineGameManager;
			mine.Init( id );
			
			// GA, 업적 이벤트
			AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.MINING_GAME, 1);

			break;
			
		case MiniGameTypes.WOODCUTTING:

			// The wood object index comes from the recipe's reward keys. When there are several,
			// the last key enumerated wins. When there are none, the index stays 0.
			ResourceRecipe productRecipe = Extern.m_Parse.GetProduction( (ProductionList)id );
			int woodObjIndex =0;
			foreach( KeyValuePair<ResourceItems, int> itemPair in productRecipe.Reward ) {
				woodObjIndex = (int)itemPair.Key;
			}
			CuttingGameManager cutting = miniGameObj.AddComponent( "CuttingGameManager") as CuttingGameManager;
			cutting.Init( woodObjIndex, id );

			// GA, 업적 이벤트
			AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.WOODCUTTING_GAME, 1);
			break;
		case MiniGameTypes.PET_TRAINNING:
			Sound.Play( Sound.SND.TOWN );
			// Linear search by pet id. If no pet matches, Init gets null.
			Pet trainningPet = null;
			for(int i=0; i<PetManager.GetPtr().m_PetList.Count; i++){
				if(PetManager.GetPtr().m_PetList[i].m_ID == id){
					trainningPet = PetManager.GetPtr().m_PetList[i];
					break;
				}
			}
			PetTrainningGameManager petGame = miniGameObj.AddComponent( "PetTrainningGameManager") as PetTrainningGameManager;
			// Pet training is the one mode that does not count toward the daily mini-game quest
			// below.
			petGame.Init( trainningPet );
			break;

		default:
			break;
		}
		
		// 데일리 퀘스트 - 미니 게임 판수
		if(Kind != MiniGameTypes.PET_TRAINNING)
			QuestManager.GetPtr().CheckDailyQuest( DAILY_QUEST_TYPE.MINI_GAME );
		
	}
	/// <summary>
	/// Resets the mini-game flag first, so Update's exit box is allowed again. Then it restores the
	/// camera and UI scale, re-centres the background camera on x and y while keeping its z, and
	/// switches back to the town music.
	/// </summary>
	public void EndMiniGame() {
		
		m_PlayingMiniGameType = MiniGameTypes.MAX;

		//카메라를 켜준다.
		Camera mainCamera = GameObject.Find( "Main Camera"  ).GetComponent<Camera>();
		mainCamera.enabled = true;

		// NGUI의 크기를 원상복구 시킨다.
		GameObject mainUI = GameObject.Find("MainUI_Panel");
		mainUI.transform.localScale = new UnityEngine.Vector3(1, 1, 1);

		// Needs an object named "Bg Camera". Find returns null otherwise, and the next line
		// throws.
		GameObject backgroundObj = GameObject.Find("Bg Camera");
		UnityEngine.Vector3 backgroundPos = backgroundObj.transform.position;
		backgroundPos.x = 0;
		backgroundPos.y = 0;
		backgroundObj.transform.position = backgroundPos;

		Sound.RemoveBgm();	// 현재 재생중인 배경음 정지
		Sound.Play( Sound.SND.TOWN );
	}
	

	/// <summary>
	/// Maps a bonus count to a grade. For example, 0–2 give C, 3–4 give B, 5–6 give A and 7 or more
	/// give S. A negative count also skips every range and gives S.
	/// </summary>
	public MiniGameBonusGrade GetMiniGameBonusGrade( int BonusCount ) {

		if( BonusCount >= 0 && BonusCount <= 2 ) {
			return MiniGameBonusGrade.C;
		}
		else if( BonusCount >= 3 && BonusCount <= 4 ) {
			return MiniGameBonusGrade.B;
		}
		else if( BonusCount >= 5 && BonusCount <= 6 ) {
			return MiniGameBonusGrade.A;
		}
		else {
			return MiniGameBonusGrade.S;
		}
		
	}

	/// <summary>
	/// True only when the harbor, the mart cashier and the mart hall all have a level above 0.
	/// </summary>
	public bool CheckOpenMarkCondition() {

		if( m_BuildingDic[ BuildingNames.HARBOR ].m_Lv > 0 
			&& m_BuildingDic[ BuildingNames.JURASSIC_MART_CASHIER ].m_Lv > 0
		    && m_BuildingDic[BuildingNames.JURASSIC_MART_HALL].m_Lv > 0 ) {
			return true;
		}

	
		return false;
	}

	//연구 소 단축
	public int GetReducePercent(int id, ITEM_TYPE type){
		
		// Current-level bonus for an institute. The id is cast to ToolItems or ProductionList
		// depending on type. Bonus is truncated to int, so 12.7 gives 12.
		int level = WorldManager.GetPtr().m_InstituteDic[id].m_Lv;
		InstituteDetail institute;
		if(type == ITEM_TYPE.TOOL)
			institute = Extern.m_Parse.GetInstituteDetail((ToolItems)id, level);
		else
			institute = Extern.m_Parse.GetInstituteDetail((ProductionList)id, level);
		return (int)institute.Bonus;
	}
	
	public int GetNextReducePercent(int id, ITEM_TYPE type){
		// Same lookup one level higher. At the top level, the result depends on what
		// GetInstituteDetail returns for a level past the end.
		int level = WorldManager.GetPtr().m_InstituteDic[id].m_Lv + 1;
		InstituteDetail institute;
		if(type == ITEM_TYPE.TOOL)
			institute = Extern.m_Parse.GetInstituteDetail((ToolItems)id, level);
		else
			institute = Extern.m_Parse.GetInstituteDetail((ProductionList)id, level);
		return (int)institute.Bonus;
	}
	
	/// <summary>
	/// Applies the institute's current bonus percent to a base time. Mutation recipes skip the
	/// reduction and keep the full time. For example, 600 seconds with a bonus of 15 gives 600 − 90
	/// = 510, and 7 seconds with 15 gives 7 − 1 = 6, because the reduction is truncated.
	/// </summary>
	public int GetMakeTime(int id, ITEM_TYPE type, int make_time){
		int reduce_percent = 0;
		Dictionary<ProductionList, ResourceRecipe> mutationRecipe = Extern.m_Parse.GetProduction(ProductTypes.MUTATION);
		List<ProductionList> listMutation = mutationRecipe.Keys.ToList();
		
		// The mutation check casts id to ProductionList even when type is TOOL. A tool id that
		// happens to match a mutation recipe value also skips the reduction.
		if(!listMutation.Contains((ProductionList)id))
		{
			int level = WorldManager.GetPtr().m_InstituteDic[id].m_Lv;
			InstituteDetail institute;
			if(type == ITEM_TYPE.TOOL)
				institute = Extern.m_Parse.GetInstituteDetail((ToolItems)id, level);
			else
				institute = Extern.m_Parse.GetInstituteDetail((ProductionList)id, level);

			reduce_percent = (int)(make_time * institute.Bonus / 100.0f);
		}
		

		return make_time - reduce_percent;
	}
	
	/// <summary>
	/// Like GetMakeTime but at the next level and without the mutation exemption. It previews the
	/// time after an institute upgrade.
	/// </summary>
	public int GetNextMakeTime(int id, ITEM_TYPE type, int make_time){
		int level = WorldManager.GetPtr().m_InstituteDic[id].m_Lv + 1;
		InstituteDetail institute;
		if(type == ITEM_TYPE.TOOL)
			institute = Extern.m_Parse.GetInstituteDetail((ToolItems)id, level);
		else
			institute = Extern.m_Parse.GetInstituteDetail((ProductionList)id, level);
		
		int reduce_percent = (int)(make_time * institute.Bonus / 100.0f);
		return make_time - reduce_percent;
	}
	
	// 재료 아이템 드랍
	public void ResourceDropPlace(UIButton btn, int item_id) {
		// The item id is stored in the button's own name, for example "res_12". ClickResource
		// strips the prefix to get it back, so nothing may rename the button afterwards.
		btn.name = "res_" + item_id;
		// This EventDelegate looks up ClickResource by its string name on this component. Renaming
		// the method breaks the click without a compile error.
		EventDelegate evtFunction = new EventDelegate( this, "ClickResource" );
		evtFunction.parameters[0] = new EventDelegate.Parameter();
		evtFunction.parameters[0].obj = btn.gameObject;
		evtFunction.parameters[0].expectedType = typeof( GameObject );
		EventDelegate.Add(btn.onClick, evtFunction);
	}
	
	/// <summary>
	/// During the early tutorial (level 3 or lower with a tutorial running), clicks are only
	/// accepted on tutorial page 5 and while no ExplainBox is open. An accepted click also
	/// schedules NextPage after 1.5 seconds.
	/// </summary>
	public void ClickResource(GameObject obj) {

		if( WorldManager.GetPtr().m_TutorialManager 
		   && WorldManager.GetPtr().m_Chief.m_Lv.INT <= 3 ) {

			if( WorldManager.GetPtr().m_TutorialManager.m_CurPage != 5 ) {
				return;
			}

			// GameObject.Find matches by name. Any active object named ExplainBox blocks the
			// click, so repeated clicks cannot queue more NextPage calls.
			if( GameObject.Find( "ExplainBox" )) {
				return;
			}
			
			// 설명 상자가 보일 시간
			Invoke( "ShowDropInfoTime" ,1.5f );
		}


		Sound.Play(Sound.SND.DONE);
		
		// Convert.ToInt32 throws FormatException if the name has anything after "res_" other than
		// a number.
		int item_id = System.Convert.ToInt32( obj.name.Replace("res_","") );
		
		ItemStruct item = Extern.m_Parse.GetResource((ResourceItems)item_id);
		
		Extern.GetDropPlace(item);
	}
	
	/// <summary>
	/// Runs through Invoke from ClickResource. It assumes the tutorial still exists 1.5 seconds
	/// later.
	/// </summary>
	void ShowDropInfoTime() {	
		GetPtr().m_TutorialManager.NextPage();
	}
	
	// 도구 아이템 드랍
	public void ToolDropPlace(UIButton btn, int item_id) {
		// Same name-encoding trick as ResourceDropPlace, with the "tool_" prefix and ClickTool as
		// the target. There is no tutorial gate on the tool path.
		btn.name = "tool_" + item_id;
		EventDelegate evtFunction = new EventDelegate( this, "ClickTool" );
		evtFunction.parameters[0] = new EventDelegate.Parameter();
		evtFunction.parameters[0].obj = btn.gameObject;
		evtFunction.parameters[0].expectedType = typeof( GameObject );
		EventDelegate.Add(btn.onClick, evtFunction);
	}
	
	public void ClickTool(GameObject obj) {
		
		Sound.Play(Sound.SND.DONE);
		
		// The prefix here must match the one ToolDropPlace wrote into the name.
		int item_id = System.Convert.ToInt32( obj.name.Replace("tool_","") );
		
		ItemStruct item = Extern.m_Parse.GetTool((ToolItems)item_id);

		Extern.GetDropPlace(item);
	}
	
	// 보물 아이템 드랍
	public void TreasureDropPlace(UIButton btn, int item_id) {
		// Treasure variant of the same pattern. The "treasure_" prefix ties it to ClickTreasure.
		btn.name = "treasure_" + item_id;
		EventDelegate evtFunction = new EventDelegate( this, "ClickTreasure" );
		evtFunction.parameters[0] = new EventDelegate.Parameter();
		evtFunction.parameters[0].obj = btn.gameObject;
		evtFunction.parameters[0].expectedType = typeof( GameObject );
		EventDelegate.Add(btn.onClick, evtFunction);
	}
	
	public void ClickTreasure(GameObject obj) {
		
		Sound.Play(Sound.SND.DONE);
		
		// Parses the id back out of the name set by TreasureDropPlace.
		int item_id = System.Convert.ToInt32( obj.name.Replace("treasure_","") );
		
		ItemStruct item = Extern.m_Parse.GetTreasure((TreasureItems)item_id);

		Extern.GetDropPlace(item);
	}
	

	// 팝업창이 있을 경우 나머지 객체들의 버튼 컨트롤행
	public void BuildingClickControl( bool flag, BuildingNames id ) {

		// With flag true, every building is first blocked and then only the given one is allowed
		// and the camera is centred on it. With flag false, every building becomes clickable again
		// and the id is ignored.
		foreach( var iter in m_BuildingDic ) {
			iter.Value.m_NotClick = flag;
		}

		if( flag ) {
			m_BuildingDic[ id ].m_NotClick = false;

			// The bonfire is the one building the camera is never moved to.
			if( id != BuildingNames.BONEFIRE) {
				m_ScrollCamera.MoveCameraToBuildingPos( m_BuildingDic[ id ].m_Obj.transform.position );
			}
		}
	}

	// 로딩 끝난 후 클라우드 이동하면서 게임 시작
	private void StartGame() {

		// 월드에 대한 모든 정보를 받아온 후 클라우드는 치워지고 게임은 시작된다.
		m_Cloud.Open();		// 로딩 화면 클라우드 걷어내고 게임시작
		
		// 카메라 스크롤 시작
		m_ScrollCamera.InitScrollCamera();

		// 월드 진입시, 랜덤으로 만들기
		DinosaurManager.GetPtr().CreateDinosaur();
	}

	/// <summary>
	/// Like DropItemEffect, but start is used directly as a local position under UI Root, not
	/// converted from world space. img is a texture file name under ProductIcon, not an item
	/// number.
	/// </summary>
	public void QuestRewardEffect( UnityEngine.Vector3 start, UnityEngine.Vector2 end,  int cnt, string img ) {

		// 아이템 획득 이펙트 시작
		GameObject uiObj = GameObject.Find ("UI Root");

		GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/Effect/RewardIcon")) as GameObject;
		obj.transform.parent = uiObj.transform;
		obj.transform.localScale = new UnityEngine.Vector3( 1F, 1F, 1F );
		// The Bezier control point below uses the same half-height dip as DropItemEffect.
		obj.transform.localPosition = new UnityEngine.Vector3(start.x, start.y, 0); 

		UITexture item_image = obj.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures( item_image, "Devil/Textures/ProductIcon/" + img, 1.0f );

		UILabel iTem = obj.GetComponentInChildren<UILabel>();
		iTem.text = "x" + cnt;

		UnityEngine.Vector3 positions = obj.transform.localPosition;

		Bezier bezier = new GameObject("Bezier").AddComponent("Bezier") as Bezier;
		UnityEngine.Vector2 Start = new UnityEngine.Vector2(positions.x, positions.y);
		UnityEngine.Vector2 Control = new UnityEngine.Vector2(positions.x, positions.y - (Math.Abs(Start.y - end.y) / 2));
		bezier.InitBezier( obj, Start, Control, end, 0.02f );
	}

	/// <summary>
	/// id tells the box which full building to show.
	/// </summary>
	public void CreateFullInvenBox( BuildingNames id ) {
		
		GameObject obj = new GameObject("FullInvenBox");
		FullInvenBox fullInvenBox = obj.AddComponent(typeof (FullInvenBox) ) as FullInvenBox;
		fullInvenBox.InitFullInvenBox(id);
	}
	

	//-------------------------------------------------------------
	// Send / Recv Packet
	//-------------------------------------------------------------
	private void SendChiefPacket() {
		// First link of the loading chain started from Awake. Only the session key is sent.
		Request request = new GameObject( "Request" ).AddComponent( "Request" ) as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk( Network.CMD.CHIEF );
		request.RecvFun = RecvChiefPacket;
		
		// The cloud text tells the player which data the current step is loading. The worker and
		// building steps change it again.
		m_Cloud.SetExplain( Extern.GetMsg( "CHIEF_INFO" ));
	}
	
	/// <summary>
	/// The chief object is created from this reply, and the mart, merchant and buff managers are
	/// set up next. These managers are started here, right after CreateChief.
	/// </summary>
	private void RecvChiefPacket( Request req ) {	// 이놈들은 CreateChief 이전에 들어온다. 
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:	
		{	// 초기화 캐릭터를 받아오면 월드 재료를 요청한다.
			// RecvChiefPacket() call 하기전에 먼저 chief 생성[객체를 생성하기 전에 데이터를 받으면 안되니까]
			
			CreateChief( jNode["output"] );
			// These managers are started only after m_Chief exists, so they can read it.
			MartManager.GetPtr().InitMart();
			MerchantManager.GetPtr().InitMerchantManager();
			BuffManager.GetPtr().InitBuffControl();
				
			// The daily quest request goes out in parallel. Only the scenario quest reply
			// continues the loading chain, so a failure of the daily request does not stop the
			// world from loading.
			SendQuestDailyPacket();
			SendQuestScenrioPacket();
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	/// <summary>
	/// Public so the daily quest list can be re-requested outside the loading chain. Its reply goes
	/// straight to QuestManager.
	/// </summary>
	public void SendQuestDailyPacket() {
		Request request = new GameObject("Request").AddComponent( "Request" ) as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk( Network.CMD.QUEST_DAILY );
		request.RecvFun = RecvQuestDailyPacket;
	}
	private void RecvQuestDailyPacket( Request req ) {
		
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{
			// The whole reply, not just its output node, is handed over.
			QuestManager.GetPtr().SetDailyQuest( jNode );

			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	/// <summary>
	/// Third link of the chain. Its reply starts the institute request.
	/// </summary>
	private void SendQuestScenrioPacket() {
		Request request = (new GameObject("Request")).AddComponent( "Request" ) as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk( Network.CMD.QUEST_SCENRIO );
		request.RecvFun = RecvQuestScenrioPacket;
	}
	
	private void RecvQuestScenrioPacket( Request req ) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{
			// 퀘스트 정보
			SimpleJSON.JSONNode node = jNode["output"]["quest"];
			// Each in-progress quest in the reply is built and registered with QuestManager one by
			// one. An empty list registers nothing but still continues the chain.
			for( int i = 0; i < node.Count; ++i ) {	// 현재 진행중인 퀘스트
				QuestData scenrio = new QuestData();
				scenrio.InitQuest( node[i] );
				
				QuestManager.GetPtr().SetMainQuest( scenrio );
			}

			// Sent only on success. Any error stops the loading chain here, after the error
			// handler runs.
			SendInstitutePacket();
			break;
		}
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	
	// 연구소 정보
	private void SendInstitutePacket() {

		// Requests institute state. The reply fills m_InstituteDic, which Update's
		// InstituteControl and CheckInstitute rely on.
		Request request = new GameObject("Request").AddComponent( "Request" ) as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk( Network.CMD.INSTITUTE );
		request.RecvFun = RecvInstitutePacket;
	}
	
	private void RecvInstitutePacket( Request req ) {
		
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{		
			// The server time is updated before any institute timers are built from this reply.
			Extern.SetServerTime( jNode["output"]["datetime"].Value );
			// 연구소의 id 별로 인스턴스 만들어주기
			SimpleJSON.JSONNode itemInstituteList = jNode["output"]["institute"]["resource"];
			for( int i = 0 ; i < itemInstituteList.Count ; ++i ) {
				InstituteInfo ItemInstituteInfo = new InstituteInfo( itemInstituteList[i], ITEM_TYPE.RESOURCE );
				// Resource and tool institutes go into one dictionary, each tagged with its type.
				// A repeated m_ID across the two lists throws here and stops the chain.
				m_InstituteDic.Add( ItemInstituteInfo.m_ID, ItemInstituteInfo );
			}
			
			SimpleJSON.JSONNode toolInstituteList = jNode["output"]["institute"]["tool"];
			for( int i = 0 ; i < toolInstituteList.Count ; ++i ) {
				InstituteInfo toolInstituteInfo = new InstituteInfo( toolInstituteList[i], ITEM_TYPE.TOOL );
				m_InstituteDic.Add( toolInstituteInfo.m_ID, toolInstituteInfo );
			}

			// Workers are only requested after institutes are loaded.
			SendWorkerPacket();
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}

	/// <summary>
	/// First worker load. Its reply creates Worker objects, while SendWorkerUpdatePacket uses the
	/// same command only to refresh existing ones.
	/// </summary>
	private void SendWorkerPacket() {
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		request.JsonAsk(Network.CMD.WORKER);
		request.RecvFun = RecvWorkerPacket;
		
		m_Cloud.SetExplain( Extern.GetMsg( "WORKER_INFO" ));
	}
	
	private void RecvWorkerPacket(Request req) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{

			// The server time is set before the workers are built, so their timers start from it.
			Extern.SetServerTime( jNode["output"]["datetime"].Value );
			CreateWorker( jNode["output"]["worker"] );
			// The pet request goes out only after the workers exist.
			SendPetPacket();
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}
	

	/// <summary>
	/// Pet step of the chain. Its reply leads on to the building request.
	/// </summary>
	private void SendPetPacket() {
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		request.JsonAsk(Network.CMD.PET);
		request.RecvFun = RecvPetPacket;
	}
	
	private void RecvPetPacket(Request req) {
		
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{
			Extern.SetServerTime( jNode["output"]["datetime"].Value );
			// PetManager builds its pets from this list before the building step begins.
			PetManager.GetPtr().CreatePet( jNode["output"]["pet"] );
			
			SendBuildingPacket();
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	/// <summary>
	/// Building step. Its reply creates every building object and then applies the server's state
	/// to them.
	/// </summary>
	private void SendBuildingPacket() {
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk(Network.CMD.BUILDING);
		request.RecvFun = RecvBuildingPacket;
		
		m_Cloud.SetExplain( Extern.GetMsg( "BUILDING_INFO" ));
	}
	
	private void RecvBuildingPacket(Request req) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{
			Extern.SetServerTime( jNode["output"]["datetime"].Value );
			// InitBuilding must run before UpdateBuildingInfo, because the update looks up entries
			// by building id.
			InitBuilding ();
			
				// Storage is requested only after buildings exist, because its reply writes into
				// m_BuildingDic.
				UpdateBuildingInfo(jNode["output"]["building"]);
				SendBuildingStoragePacket();		// 샌딩머신 정보 보낸다.						

				// 세틀에 수레 올 때쯤 10초에 한번씩 체크
				if( m_PterosaurBuilding.m_Lv >= 1 ) {
					// A level 1 or higher pterosaur nest also starts its own cart request here.
					m_PterosaurBuilding.SendCartNestPacket();
				}
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}

	/// <summary>
	/// Public so the board can be refreshed later. Its reply replaces Extern.m_Task completely and
	/// updates the task board's motion.
	/// </summary>
	public void SendQuestTaskBoardPacket() {
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk( Network.CMD.BOARD_TASKBOARD );
		request.RecvFun = RecvQuestTaskBoardPacket;
	}
	private void RecvQuestTaskBoardPacket(Request req) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{
			// A new list is made on each reply, so tasks from earlier calls never pile up.
			Extern.m_Task = new List<Task>();
			
			SimpleJSON.JSONNode node = jNode["output"]["board"];
			int compCount = 0;
			for( int i = 0; i < node.Count; ++i ) {
				Task task = new Task();
				task.InitTask( node[i] );
				
				// compCount counts completed tasks. For example, three tasks with two complete
				// give ChangeMotion(2).
				if(task.IsComplete())
					compCount++;
				
				Extern.m_Task.Add(task);
			}
			// Sorted by slot after loading, so list order follows m_Slot and not the server's
			// order.
			Extern.m_Task.Sort((t1, t2) => t1.m_Slot.CompareTo(t2.m_Slot));
			
			// m_TaskBoardBuilding comes from InitBuilding and is null before the building step.
			m_TaskBoardBuilding.ChangeMotion(compCount);
			break;
			
		}
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}

	/// <summary>
	/// Chooses the building, resource and continue count from m_PlayingMiniGameType. It must be
	/// sent before EndMiniGame puts the type back to MAX. With MAX or any other type, no case
	/// matches and only the session key is sent.
	/// </summary>
	public void SendBuildingGameResultPacket() {
		
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );

		// Each case reads its game manager through GetPtr, so that mini-game's manager has to be
		// the one still running.
		switch(GetPtr().m_PlayingMiniGameType) {	// 빌딩 종류 받아옴
			case MiniGameTypes.HUNTING:
				request.JsonInsertInt( (int)BuildingNames.HUNTERS_HUT, "building_id" );
				request.JsonInsertString( Extern.m_MiniGameID, "game_id" );
				request.JsonInsertInt( HuntingGameManager.GetPtr().m_DinosaurKind, "resource_id" );
				// success and is_adv are always sent as 0 for all three games.
				request.JsonInsertInt( 0, "success" );
				request.JsonInsertInt( HuntingGameManager.GetPtr().m_ContinueCount, "continue");
				request.JsonInsertInt( 0, "is_adv");
			break;
			
		case MiniGameTypes.MINING:
				request.JsonInsertInt( (int)BuildingNames.PICKAXE, "building_id" );
				request.JsonInsertString( Extern.m_MiniGameID, "game_id" );
				request.JsonInsertInt( MineGameManager.GetPtr().m_MinenalKind, "resource_id" );
				request.JsonInsertInt( 0, "success" );
				request.JsonInsertInt( MineGameManager.GetPtr().m_CountinueCount, "continue");
				request.JsonInsertInt( 0, "is_adv");
			break;
			
		case MiniGameTypes.WOODCUTTING:
				request.JsonInsertInt( (int)BuildingNames.SAW, "building_id" );
				request.JsonInsertString( Extern.m_MiniGameID, "game_id" );
				request.JsonInsertInt( CuttingGameManager.GetPtr().m_WoodKind, "resource_id" );	// 재료 현황을 업그레드해주기 위해 보낸다.
				request.JsonInsertInt( 0, "success" );
				request.JsonInsertInt( CuttingGameManager.GetPtr().m_ContinueCount, "continue");
				request.JsonInsertInt( 0, "is_adv");
			break;
		}
		
		request.JsonAsk( Network.CMD.BUILDING_GAME_RESULT );
		request.RecvFun = RecvBuildingGameResultPacket;
	}
	private void RecvBuildingGameResultPacket(Request req){
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		
		switch(result){
		case 0:
		{
			GetPtr().m_Chief.SetUpdateTicket( jNode["output"]["chief"] );
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	/// <summary>
	/// Last request of the loading chain. Its reply fills building storages and then calls
	/// StartGame.
	/// </summary>
	private void SendBuildingStoragePacket() {
		
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk(Network.CMD.BUILDING_STORAGE);
		request.RecvFun = RecvBuildingStoragePacket;
	}
	
	private void RecvBuildingStoragePacket( Request req ) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{		
			// For each mini-game building, a source of 0 means nothing is stored, and that
			// building's storage is left untouched.
			int existHunt = jNode["output"]["storage"]["hunt"]["source"].AsInt;
			if(existHunt != 0)
				m_BuildingDic[BuildingNames.HUNTERS_HUT].SetStorageItem( jNode["output"]["storage"]["hunt"]["result"] );
			
			int existMine = jNode["output"]["storage"]["mine"]["source"].AsInt;
			if(existMine != 0)
				m_BuildingDic[BuildingNames.PICKAXE].SetStorageItem( jNode["output"]["storage"]["mine"]["result"] );
			
			int existWood = jNode["output"]["storage"]["wood"]["source"].AsInt;
			if(existWood != 0)
				m_BuildingDic[BuildingNames.SAW].SetStorageItem( jNode["output"]["storage"]["wood"]["result"] );
			
			// The task board is only fetched when the board building is in the COMPLETE state.
			if(m_TaskBoardBuilding.m_State == BuildingState.COMPLETE) 
				SendQuestTaskBoardPacket();
			
			// The READY_WORLD message gets the chief's name placed into its first format slot.
			m_Cloud.SetExplain( string.Format( Extern.GetMsg( "READY_WORLD" ), GetPtr().m_Chief.m_szName ));
			
			// 월드 인터넷 연결이 성공적으로 끝났으므로 시작 시킨다.
			StartGame();
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
	}

	/// <summary>
	/// Reports the cashier game result. grade and is_adv are always sent as 0, along with the guest
	/// and game ids from Extern and the cashier manager's continue count.
	/// </summary>
	public void SendMartGameResultPacket() {
		
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
    	request.JsonInsertString( Extern.m_GuestID, "guest_id" );
    	request.JsonInsertString( Extern.m_MiniGameID, "game_id" );	
		// Fields are inserted before JsonAsk. JsonAsk is what sends them, so adding a field after
		// it would leave it out of this request.
		request.JsonInsertInt( 0, "grade" );
		request.JsonInsertInt( CasherGameManager.GetPtr().m_ContinueCount, "continue");
		request.JsonInsertInt( 0, "is_adv");
		
		request.JsonAsk( Network.CMD.MART_GAME_RESULT );
		request.RecvFun = RecvMartGameResultPacket;
	}
	
	private void RecvMartGameResultPacket( Request req ) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		string szID;
		switch(result){
		case 0:
		{
			GetPtr().m_Chief.SetUpdateTicket( jNode["output"]["chief"] );
			szID = jNode["output"]["guest"]["guest_id"].Value;
			
			MartManager.GetPtr().DoneMiniGame( szID );
			break;
		}
		default:
			// 에러 메세지 창 표시
			Network.GetPtr().NetError(result);
			break;
		}
		
	}
	

	// 시스템 시간 체크 아이템 지급 여부 및 다음 아이템 수급 시간 확인
	public void SendChiefDailyPacket(int isAdv) {
		
		// Any non-zero isAdv counts as an ad being watched. The same value is also sent to the
		// server.
		playLoginAd = (isAdv == 0) ? false : true;
		
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		request.JsonInsertInt( isAdv, "is_adv");
		request.JsonAsk( Network.CMD.CHIEF_DAILY );
		request.RecvFun = RecvChiefDailyPacket;
	}
	public void RecvChiefDailyPacket( Request req ) {
		
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
			
			Extern.SetServerTime( jNode["output"]["datetime"].Value );
			// Uses m_loginReward, so the popup created by ShowDailyPacket has to exist when this
			// reply arrives.
			m_Chief.SetUpdateMoney( jNode["output"] );	// the day's reward reaches the chief
			m_loginReward.ReceiveLoginReward( jNode["output"]["day"].AsInt );
			
			// GA, 업적 이벤트
			AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.DAILY_LOGIN,1 );
			break;
		// Code 3002 means the reward was already taken. The popup is closed and the level tutorial
		// check runs, so a blocked tutorial can continue.
		case 3002:	// 이미 받았을 때
			m_loginReward.Close();
			GetPtr().CheckLevelTutorial();
			
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}

	
	/// <summary>
	/// Sent when the player enters the village. Its reply opens the attendance popup through
	/// ShowDailyPacket.
	/// </summary>
	private void SendDailyInfoPacket() {
		
		Request request = new GameObject("Request").AddComponent("Request") as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		request.JsonAsk( Network.CMD.CHIEF_DAILYINFO );
		request.RecvFun = RecvDailyInfoPacket;
	}
	private void RecvDailyInfoPacket( Request req ) {
		
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
			
			// 연속 일수 체크하여 보상 팝업을 생성해준다.
			Extern.SetServerTime( jNode["output"]["datetime"].Value );
			// The day count chooses which attendance day InitLoginReward shows. Because
			// ShowDailyPacket is used, m_loginReward is set here.
			ShowDailyPacket( jNode["output"]["day"].AsInt );
			
			// GA, 업적 이벤트
			AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.DAILY_LOGIN,1 );
			break;
		// When today's reward is already taken, no popup is made. The level tutorial check runs at
		// once instead.
		case 3002:	// 이미 받았을 때
			GetPtr().CheckLevelTutorial();
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
		
	}
	
	/// <summary>
	/// Sends the same WORKER command as the loading chain, but the reply goes to UpdateWorker. No
	/// new worker objects are made.
	/// </summary>
	public void SendWorkerUpdatePacket() {
		Request request = new GameObject( "Request" ).AddComponent( "Request" ) as Request;
		request.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		
		request.JsonAsk( Network.CMD.WORKER );
		request.RecvFun = RecvWorkerUpdatePacket;
	}
	
	private void RecvWorkerUpdatePacket( Request req ) {
		SimpleJSON.JSONNode jNode = req.GetRecvBuf();
		
		int result = jNode["result"].AsInt;
		switch(result){
		case 0:
		{
			Extern.SetServerTime( jNode["output"]["datetime"].Value );
			// Refreshes existing workers by id. A worker the server knows but the client does not
			// throws here.
			UpdateWorker( jNode["output"]["worker"] );
			break;
		}
		default:															// 접속종료
			Network.GetPtr().NetError( result );
			break;
		}
	}
	
	//--------------------------------------------------------------------
	// 스피드업 & 간진만만
	//--------------------------------------------------------------------
	public void UpdateGanJinManManBtn() {
		//20점 이상 확인
		if( Extern.m_dragon_times >= 50 && Extern.m_tool_times >= 20 ) {
			// The button is hidden only when both counts meet their thresholds: dragon at least 50
			// and tool at least 20. If either falls short, it stays visible. m_GanJinManMan must
			// have been found in InitUIButton, or this throws.
			m_GanJinManMan.SetActive( false );
		}else{
			m_GanJinManMan.SetActive( true );
		}
	}
}
