/*
 * Shows the mart cashier popup: a scrolling list of waiting guests, each with a gold reward and a
 * countdown, plus the chief's ticket count. InitCounterBox copies the guest list, builds one cell
 * per guest, and keeps three parallel lists (guests, time labels and cell buttons) that share the
 * same index. Once a second the ticket labels and countdowns refresh, and an expired guest is
 * dropped from all three lists. Clicking a cell starts a cashier mini game through a server
 * request, or opens the ticket shop when no tickets remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class CounterBox : MonoBehaviour
{
	GameObject					m_BoxObj;
	GameObject					m_BoxBgObj;
	
	/// <summary>
	/// m_GuestList, m_labelTime and m_CellBtn stay index-aligned, and each cell's button name
	/// carries that index, so any removal must update all three lists and rename the buttons after
	/// it.
	/// </summary>
	List<Guest>					m_GuestList;
	List<UILabel>				m_labelTime;
	List<UIButton>				m_CellBtn;
	
	UILabel						m_labelTicket;
	UILabel						m_labelTicketTime;
	float						m_UpdateTime;
	
	/// <summary>
	/// Index of the guest whose cell was clicked, read back when the confirm reply arrives.
	/// </summary>
	int							m_ChoiceIdx;
	
	public						CounterBox()
	{
        
	}
	
	void 						Start()
	{
        
	}
	
	void 						Update()
	{
		// Accumulates frame time and refreshes once the total reaches one second; the leftover
		// fraction is dropped on reset, so at a steady 60 fps this runs roughly once every 60
		// frames.
		m_UpdateTime += Time.deltaTime;
		if( m_UpdateTime >= 1.0f ) {
			m_UpdateTime = 0.0f;	
			UpdateLabel();
			UpdateFinishTime();
		}
	}
	
	public void					InitCounterBox( List<Guest> guest_list )
	{
		Sound.Play( Sound.SND.MARTCASHBD );
		m_labelTime = new List<UILabel>();
		m_CellBtn = new List<UIButton>();
		
		m_GuestList = new List<Guest>();
		// Copies the caller's list, so removing expired guests here leaves the caller's list
		// unchanged.
		for( int i = 0; i < guest_list.Count; i++ )
			m_GuestList.Add( guest_list[i] );
		
		GameObject uiroot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate( Resources.Load( "Devil/Prefabs/BuildingPopup/CounterBox" ) ) as GameObject;
		m_BoxObj.transform.parent = uiroot.transform;		
		m_BoxObj.transform.localScale = new Vector3( 1,1,1 );
		
		m_BoxBgObj = GameObject.Find("CounterBoxBg");		
		BuffManager.GetPtr().CheckBuff( BuildingNames.JURASSIC_MART_CASHIER, m_BoxBgObj, new Vector3( -417.0f, 325.0f, 0.0f ) );
		Extern.AppearBox( m_BoxBgObj );
		
		LocalizationImg();
		InitLabel();
		InitButton();
		CreateScroll();
		
		Extern.AddPopupList( m_BoxObj );
	}
	
	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in sprites ) {
			if( sprite.name.Equals("BoxTitle") ) {				
				sprite.spriteName = "box_hall_7_" + Extern.GetLanguage();
			}
		}
	}
	
	void 						InitLabel()
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach( UILabel label in labels) {
			if( label.name.Equals("TicketCnt") ) {
				m_labelTicket = label;
			}
			
			if( label.name.Equals("Time") ) {				
				m_labelTicketTime = label;
			}			
		}
		
		UpdateLabel();
	}
	
	void						UpdateLabel()
	{
		// Shows current/maximum tickets; the refill countdown is blank when the count is at or
		// above the maximum.
		m_labelTicket.text = WorldManager.GetPtr().m_Chief.m_Ticket.INT + "/" + Extern.MAX_TICKET;
		
		if( WorldManager.GetPtr().m_Chief.m_Ticket.INT >= Extern.MAX_TICKET ) {
			m_labelTicketTime.text = string.Empty;
		}
		else {
			m_labelTicketTime.text = Extern.GetRemainderTimeFromString( WorldManager.GetPtr().m_Chief.m_TicketUpdateTime );
		}
	}
	
	void						InitButton()
	{
		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();		
		foreach( UIButton button in buttons) {
			if( button.name.Equals("CloseBtn") ) {				
				EventDelegate onClick = new EventDelegate(Close);
				EventDelegate.Add( button.onClick, onClick );		
			}
			
			if( button.name.Equals("MiniGameBtn") ) {				
				EventDelegate onClick = new EventDelegate(BuyMiniGameCoupon);
				EventDelegate.Add( button.onClick, onClick );		
			}
		}
	}
	
	void						DeleteCounterBox()
	{
		Extern.RemovePopupList( m_BoxObj );
		Destroy(m_BoxObj);		
		Destroy(this.gameObject);
	}
	
	void						Close()
	{
		if( m_BoxBgObj ) {
			Extern.DisAppearBox( m_BoxBgObj, this.gameObject, "DeleteCounterBox");
		}
	}
	
	void						CreateScroll()
	{
		UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
		
		for( int i=0; i<m_GuestList.Count; i++ ) {			
			GameObject obj = Instantiate( Resources.Load( "Devil/Prefabs/BuildingCell/CounterCell" ) ) as GameObject;
			obj.name = "cell_" + i;
			obj.transform.parent = grid.gameObject.transform;
			obj.transform.localScale = new Vector3( 1,1,1 );

			UITexture img = obj.GetComponentInChildren<UITexture>();
			Extern.ChangeUITextures( img, "Devil/Textures/WorkerIcon/" +
																"guest_" + m_GuestList[i].m_Skin, 1.0f );			
			ItemStruct item;
			// Wish pairs an item id (Key), which is cast to the enum for the guest's item type,
			// with a quantity (Value) that is passed to the gold formula.
			int Wish = m_GuestList[i].m_Wish.Value;
			int gold = 0;
			// A type other than these three leaves gold at 0.
			switch( m_GuestList[i].m_Type ) {
				case ITEM_TYPE.RESOURCE:
					item = Extern.m_Parse.GetResource( (ResourceItems)m_GuestList[i].m_Wish.Key );
					gold = MartManager.GetPtr().GetMartGold( m_GuestList[i].m_GuestType, item.Gold, Wish );
					break;
				case ITEM_TYPE.TOOL:
					item = Extern.m_Parse.GetTool( (ToolItems)m_GuestList[i].m_Wish.Key );
					gold = MartManager.GetPtr().GetMartGold( m_GuestList[i].m_GuestType, item.Gold, Wish );
					break;	
				case ITEM_TYPE.TREASURE:
					item = Extern.m_Parse.GetTreasure( (TreasureItems)m_GuestList[i].m_Wish.Key );
					gold = MartManager.GetPtr().GetMartGold( m_GuestList[i].m_GuestType, item.Gold, Wish );
					break;
			}
			
			UIButton cell_btn = obj.GetComponentInChildren<UIButton>();
			cell_btn.name = "CounterCell_" + i;            
			// The handler is bound by method name, with the button's own GameObject as its
			// argument, so ClickCounterCell can read the index from the button name; for example,
			// CounterCell_2 gives 2.
			EventDelegate onClick = new EventDelegate(this, "ClickCounterCell");
			onClick.parameters[0] = new EventDelegate.Parameter();
			onClick.parameters[0].obj = cell_btn.gameObject;
			onClick.parameters[0].expectedType = typeof(GameObject);
			EventDelegate.Add( cell_btn.onClick, onClick );			
			m_CellBtn.Add( cell_btn );
			
			UILabel[] labels = obj.GetComponentsInChildren<UILabel>(); 
			foreach( UILabel label in labels ) {
				if( label.name.Equals("GoldCnt") ) {
					label.text = BuffManager.GetPtr().BuffBonusPercent( BuildingNames.JURASSIC_MART_CASHIER, gold );					
				}
				
				if( label.name.Equals("FinishTime") ) {
					// Each cell is expected to have one FinishTime label, so this list lines up
					// with the guest at the same index.
					m_labelTime.Add( label );
				} 
			}			
		}

		// Cell sprites, layout, scroll position and the panel are refreshed only after every cell
		// exists; the first countdown text is written now instead of a second later in Update.
		UpdateCellBtn();		
		grid.Reposition();
		scroll.ResetPosition();				
		panel.Refresh();  
		
		UpdateFinishTime();
	}
	
	void ClickCounterCell( GameObject obj ) 
	{		
		Sound.Play( Sound.SND.DONE );

		// With no tickets left, the popup is destroyed at once and the ticket shop opens instead
		// of a game.
		if( WorldManager.GetPtr().m_Chief.m_Ticket.INT > 0 ) {
			m_ChoiceIdx = System.Convert.ToInt32(obj.name.Replace("CounterCell_",string.Empty));
			Extern.m_GuestID = m_GuestList[m_ChoiceIdx].m_ID;
			SendMartGameConfirmPacket();		
		} else {    
			DeleteCounterBox();
			WorldManager.GetPtr().GoShop( PurchasedItem.TICKET );			
		}
	}
	
	void						BuyMiniGameCoupon()
	{
		DeleteCounterBox();
		WorldManager.GetPtr().GoShop( PurchasedItem.TICKET );
	}
	
	void						RemoveCell( GameObject obj )
	{
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();		
		// Detaching before Destroy matters because Unity destroys objects at the end of the frame;
		// without it, Reposition would still lay out the dying cell.
		obj.transform.parent = null;
		Destroy(obj);
		grid.Reposition();
	}
	
	void						UpdateFinishTime()
	{
		for( int i = 0; i < m_GuestList.Count; i ++ ) {
			m_labelTime[i].text = Extern.GetRemainderTimeFromString( m_GuestList[i].m_FinishTime );
			// Negative remaining seconds mean the guest has left. Only one guest is removed per
			// call, so several that expire together disappear on successive seconds, and the break
			// stops the loop from stepping over shifted indexes.
			if( Extern.GetRemainderTimeFromSecond( m_GuestList[i].m_FinishTime ) < 0 ) {								
				RemoveCell( m_labelTime[i].transform.parent.gameObject.transform.parent.gameObject );
				m_GuestList.Remove( m_GuestList[i] );
				m_labelTime.Remove( m_labelTime[i] );
				m_CellBtn.RemoveAt( i );
				// Renames the later buttons to match their new indexes: if cell 1 of 3 expires,
				// the button that was CounterCell_2 becomes CounterCell_1.
				for( int k = i; k < m_CellBtn.Count; k++ ) m_CellBtn[ k ].name = "CounterCell_" + k;
				break;
			}
		}
	}
	
	void						UpdateCellBtn()
	{
		for( int i = 0; i < m_CellBtn.Count; i ++ ) {
			if( WorldManager.GetPtr().m_Chief.m_Ticket.INT > 0 ) {
				// The sprite reflects whether any ticket is available, and every cell gets the
				// same one.
				m_CellBtn[ i ].normalSprite = "box_hall_10";
			} else {
				m_CellBtn[ i ].normalSprite = "box_hall_11";
			}
		}
	}
	
	void						SendMartGameConfirmPacket()
	{
		Request req = new GameObject("Request").AddComponent<Request>();
		req.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertString( Extern.m_GuestID, "guest_id" );
		req.JsonAsk( Network.CMD.MART_GAME_COMFIRM, false );
		req.RecvFun = RecvMartGameConfirmPacket;
	}
	
	void						RecvMartGameConfirmPacket( Request req )
	{        
		SimpleJSON.JSONNode jsonParser = req.GetRecvBuf();	
        int result = jsonParser[ "result" ].AsInt;
		switch(result) {
			case 0:				
				// On success, the game id and the updated ticket count are stored, the guest is
				// marked as having played, and the mini game starts with the guest's remaining
				// seconds as its time.
				Extern.m_MiniGameID = jsonParser[ "output" ][ "game_id" ].Value;
				WorldManager.GetPtr().m_Chief.SetUpdateTicket( jsonParser[ "output" ][ "chief" ] );
				m_GuestList[ m_ChoiceIdx ].m_IsPlayMiniGame = true;
				
				WorldManager.GetPtr().GoMiniGame( MiniGameTypes.CASHIER, m_GuestList[ m_ChoiceIdx ].m_Skin,
					Extern.GetRemainderTimeFromSecond( m_GuestList[ m_ChoiceIdx ].m_FinishTime ) );
				Close();
				break;
				
			default:
				Network.GetPtr().NetError(result);
				break;
		}
	}
}
