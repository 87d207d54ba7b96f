/*
 * Shows a popup that lets the player finish a building's repair early by paying diamonds.
 * InitCompleteRepairBox builds the popup from a prefab under the UI root, wires its buttons and
 * labels, and registers it in the popup list. Update then refreshes the diamond cost and the
 * remaining time every frame. Pressing the complete button sends a request. On success, the reply
 * removes the popup, updates the chief's money and the building's level and state, and starts
 * follow-up requests that depend on the building type.
 */
using UnityEngine;

public class CompleteRepairBox : MonoBehaviour
{
	Building 		m_Building;    
	GameObject		m_BoxObj;
	GameObject		m_BoxBgObj;
	
	UILabel			m_RepairTime;
	UILabel			m_CompleteDia;
	UIButton		m_CompleteBtn;
	
	public						CompleteRepairBox()
	{
	}

	void 						Start()
	{
	}
	
	void 						Update()
	{
		UpdateLabel();
	}
	
	/// <summary>
	/// Must run before Update has anything to show, because the child lookups below fill the fields
	/// that UpdateLabel and Complete read.
	/// </summary>
	public void 				InitCompleteRepairBox( Building building )
	{
		Sound.Play( Sound.SND.REPAIRBD );
		m_Building = building;
		
		GameObject uiroot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate( Resources.Load( "Devil/Prefabs/BuildingPopup/CompleteBox" ) ) as GameObject;
		m_BoxObj.transform.parent = uiroot.transform;		
		m_BoxObj.transform.localScale = new Vector3( 1,1,1 );
		
		// Found by name in the whole scene, so it relies on the prefab just instantiated supplying
		// an object named CompleteBoxBg.
		m_BoxBgObj = GameObject.Find("CompleteBoxBg");
		Extern.AppearBox( m_BoxBgObj );
		
		LocalizationImg();
		InitButton();
		InitLabel();
		InitBuildingIcon();
	
		Extern.AddPopupList( m_BoxObj );
	}
	
	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in sprites ) {
			if( sprite.name.Equals("BoxTitle") ) {
				sprite.spriteName = "title_complete_" + Extern.GetLanguage();
			}
			if( sprite.name.Equals("CompleteBtn") ) {
				sprite.spriteName = "btn_complete_" + Extern.GetLanguage();
			}
		}
	}
	
	void						DeleteCompleteRepairBox()
	{
		Extern.RemovePopupList( m_BoxObj );
		Destroy(m_BoxObj);		
		Destroy(this.gameObject);
	}
	
	void						InitButton()
	{
		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();		
		foreach( UIButton button in buttons) {
			if( button.name.Equals("CompleteBtn") ) {
				m_CompleteBtn = button;
				
				// Besides getting the click handler, the complete button's child label is kept as
				// the place where the diamond cost is written.
				EventDelegate onClick = new EventDelegate(Complete);
				EventDelegate.Add( button.onClick, onClick );	
				
				m_CompleteDia = button.GetComponentInChildren<UILabel>();
			}
			
			if( button.name.Equals("CloseBtn") ) {				
				EventDelegate onClick = new EventDelegate(Close);
				EventDelegate.Add( button.onClick, onClick );		
			}
		}
	}
	
	void						InitLabel()
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach( UILabel label in labels ) {
			if( label.name.Equals("labelExplain") ) {
				// The localized message is used as a format string, with the building name as its
				// first argument.
				label.text = string.Format(Extern.GetMsg("REPAIRING"), m_Building.m_szName);
			}
			
			if( label.name.Equals("labelRepairTime") ) {			
				m_RepairTime = label;
			}
		}
	}
	
	void 						InitBuildingIcon()
	{
		UITexture icon = m_BoxObj.GetComponentInChildren<UITexture>();	
		Extern.ChangeUITextures( icon, "Devil/Textures/BuildingIcon/" +
			"open_" + (int)m_Building.m_ID, 1.0f);
	}
	
	void 						Complete()
	{
		// The cost is recomputed from the finish time at click time rather than read from the
		// label, so it matches the remaining time when the request is sent.
		int dia = Extern.GetDiaFromTime( m_Building.m_FinishTime );
		SendBuildingCompletePacket( dia );
	}
	
	void 						Close()
	{
		if( m_BoxBgObj ) {
			// The delete method is named by a string here, so renaming DeleteCompleteRepairBox
			// means changing this literal too; with no background object, nothing closes.
			Extern.DisAppearBox( m_BoxBgObj, this.gameObject, "DeleteCompleteRepairBox");
		}
	}
	
	void 						UpdateLabel()
	{
		// Both guards keep this method idle before InitButton has run and after the box has
		// started closing.
		if( m_CompleteBtn == null )
			return;
			
		if( m_CompleteBtn.isEnabled == false )
			return;
			
		int dia = Extern.GetDiaFromTime( m_Building.m_FinishTime );
		// When the remaining time costs nothing, the button is disabled so this branch and Close
		// run only once; the labels below still get one last update in that frame.
		if( dia <= 0 ) {
			m_CompleteBtn.isEnabled = false;
			Close();
		}
		
		m_CompleteDia.text = "x"+ dia;		
		m_RepairTime.text = Extern.GetRemainderTimeFromString( m_Building.m_FinishTime );		
	}
	
	
	public void					SendBuildingCompletePacket( int dia )
	{
		Request req = new GameObject("Request").AddComponent<Request>();
		req.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt( (int)m_Building.m_ID, "building_id" );
		req.JsonInsertInt( dia, "require_dia" );
		req.JsonAsk( Network.CMD.BUILDING_COMPLETE, false );
		req.RecvFun = RecvBuildingCompletePacket;
	}
	
	void 						RecvBuildingCompletePacket( Request req )
	{
		SimpleJSON.JSONNode jsonParser = req.GetRecvBuf();	
        int result = jsonParser[ "result" ].AsInt;   
		
		switch(result) {
			case 0:
				// Result 0 means success; any other value goes to the network error handler and
				// the popup stays open.
				DeleteCompleteRepairBox();
				
				WorldManager.GetPtr().m_Chief.SetUpdateMoney( jsonParser[ "output" ] );
				
				if( m_Building.m_ID == BuildingNames.NEST_OF_PTEROSAURS )
					m_Building.SetMotion( BuildingState.CHARGE );
				else 
					m_Building.SetMotion( BuildingState.COMPLETE );
				
				SimpleJSON.JSONNode parser = jsonParser[ "output" ][ "building" ];
				
				m_Building.m_Lv = parser[ "level" ].AsInt;      
				// A default DateTime, year 1, clears the finish time so the building no longer
				// counts as being under repair.
				m_Building.m_FinishTime = new System.DateTime();
				m_Building.DestoryTimeGage();      
				
				// Follow-up requests per building type; types not listed need none. The mart and
				// harbor refresh only when the open-mark condition holds.
				switch( m_Building.m_ID ) {
					case BuildingNames.JURASSIC_MART_HALL:
					case BuildingNames.JURASSIC_MART_CASHIER:
					case BuildingNames.HARBOR:
						if( WorldManager.GetPtr().CheckOpenMarkCondition() ) {
							MartManager.GetPtr().SendMartPacket();
						}
						break;
					case BuildingNames.TASK_BOARD:
						WorldManager.GetPtr().SendQuestTaskBoardPacket();
						break;
					case BuildingNames.NEST_OF_PTEROSAURS:
						WorldManager.GetPtr().m_PterosaurBuilding.SendCartNestPacket();
						break;
					case BuildingNames.MERCHANT:
						MerchantManager.GetPtr().SendMerchantPacketAndCreateDino( 0 );
						break;
					case BuildingNames.HUNTING_GROUND:
						if( WorldManager.GetPtr().m_StopCloudEffect )
							WorldManager.GetPtr().CheckLevelTutorial();
						break;
					case BuildingNames.GOLD_MINE:
						WorldManager.GetPtr().m_GoldMine.CheckSendPacket();
						WorldManager.GetPtr().m_GoldMine.SetMotion( BuildingState.GOLD_MINE_START );
						break;
				}	
				
				m_Building.CreateNewOpenMark();
				break;
				
			default:
				Network.GetPtr().NetError(result);
				break;
		}		
	}
}
