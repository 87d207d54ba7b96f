/*
 * Failure popup for the mini games. Init loads the fail panel under "UI Root", wires its close and
 * continue buttons, shows the continue cost and adds a character bone animation playing "fail".
 * The character is picked from WorldManager's current mini-game type. Continue destroys the popup
 * and resumes the matching game manager when the chief has tickets, and otherwise opens the ticket
 * shop with the popup still shown. Close destroys the popup, sends the result packet for that game
 * type, releases its manager and ends the mini game.
 */
using UnityEngine;

public class ResultFailPopup : MonoBehaviour {

	private GameObject				m_objPopupPrefab;
	private GameObject				m_CharacterBonePrefab;
	private GameObject				m_objBgBox;

	private UIPanel					m_BgPanel;
	private UILabel					m_lbContinueDia;

	private int						m_ContinueTicketCount;

	public void Init( int ContinueCount )
	{
		m_ContinueTicketCount = 1;
		
		//Root
		GameObject uiRoot = GameObject.Find("UI Root");
		m_objPopupPrefab = Instantiate( Resources.Load( "Over100/Prefabs/Result/Minigame_Fail_Panel") ) as GameObject;
		m_objPopupPrefab.transform.parent = uiRoot.transform;
		m_objPopupPrefab.transform.localScale = new Vector3( 1f, 1f, 1f );
		
		m_BgPanel = m_objPopupPrefab.GetComponent<UIPanel>();

		// Found by name across the whole scene, so this relies on the panel just instantiated
		// holding the only object named FailBoxBg.
		m_objBgBox = GameObject.Find( "FailBoxBg" );
		Extern.AppearBox( m_objBgBox );

		// Buttons are matched by exact name, and any other button gets no handler.
		UIButton[] btns = m_BgPanel.GetComponentsInChildren<UIButton>();
		foreach( UIButton btn in btns )
		{
			if( btn.name.Equals( "CloseBtn" ) )
			{
				EventDelegate evtClose = new EventDelegate( ClickClose );
				EventDelegate.Add( btn.onClick, evtClose );
			}
			else if( btn.name.Equals( "ContinueBtn" ) )
			{
				EventDelegate evtContinue = new EventDelegate( ClickContinue );
				EventDelegate.Add( btn.onClick, evtContinue );
			}
		}

		// Takes the first UILabel under the panel, so the cost label must come first in hierarchy
		// order.
		m_lbContinueDia =  m_BgPanel.GetComponentInChildren<UILabel>();
		m_lbContinueDia.text = "x" + m_ContinueTicketCount;
		

		InsertBone();
	}

	private void InsertBone()
	{
		switch( WorldManager.GetPtr().m_PlayingMiniGameType )
		{
		case MiniGameTypes.HUNTING:
			m_CharacterBonePrefab = Instantiate( Resources.Load("Over100/Prefabs/Hunting/HuntingResultChar" ) ) as GameObject;
			break;
		case MiniGameTypes.CASHIER:
			m_CharacterBonePrefab = Instantiate( Resources.Load("Over100/Prefabs/Casher/CasherResultChar" ) ) as GameObject;	
			break;
		case MiniGameTypes.MINING:
			m_CharacterBonePrefab = Instantiate( Resources.Load("Over100/Prefabs/Mine/MineResultChar" ) ) as GameObject;	
			break;
		case MiniGameTypes.WOODCUTTING:
			m_CharacterBonePrefab = Instantiate( Resources.Load("Over100/Prefabs/Cutting/CuttingResultChar" ) ) as GameObject;	
			break;
		}

		GameObject objCharSpace = GameObject.Find( "CharacterBone" );
		m_CharacterBonePrefab.transform.parent = objCharSpace.transform;
		m_CharacterBonePrefab.transform.localScale = new Vector3( 1f, 1f, 1f );
		// Sits 100 units below the centre of the CharacterBone slot, and is moved to the SMOOTH
		// layer so it is drawn on that layer.
		m_CharacterBonePrefab.transform.localPosition  = new Vector3( 0f, -100f, 0f );
		m_CharacterBonePrefab.layer = LayerMask.NameToLayer( "SMOOTH" );		
		
		SmoothMoves.BoneAnimation tempBone = m_CharacterBonePrefab.GetComponent<SmoothMoves.BoneAnimation>();
		tempBone.Play( "fail" );
	}


	private void Release()
	{
		Destroy( m_CharacterBonePrefab );
		Destroy( m_objPopupPrefab );
		Destroy( gameObject );
	}

	private void ClickContinue()
	{
		// This method only checks that the ticket count is positive and deducts no ticket itself.
		if( WorldManager.GetPtr().m_Chief.m_Ticket.INT > 0 ) 
		{
			// The popup is released before Continue runs, so it is already scheduled for
			// destruction when the game resumes.
			Release();
			switch( WorldManager.GetPtr().m_PlayingMiniGameType)
			{
			case MiniGameTypes.HUNTING :
				HuntingGameManager.GetPtr().Continue();
				break;
			case MiniGameTypes.CASHIER:
				CasherGameManager.GetPtr().Continue();
				break;
			case MiniGameTypes.MINING :
				MineGameManager.GetPtr().Continue();
				break;
			case MiniGameTypes.WOODCUTTING:
				CuttingGameManager.GetPtr().Continue();
				break;				
			}
		}
		else
		{
			// The popup stays open, so the player can come back from the shop and press Continue
			// again.
			WorldManager.GetPtr().GoShop( PurchasedItem.TICKET );
		}
	}

	public void ClickClose()
	{
		Release();

		switch( WorldManager.GetPtr().m_PlayingMiniGameType)
		{
		case MiniGameTypes.HUNTING :
			// The cashier game sends the mart result packet, and the other three send the building
			// one.
			WorldManager.GetPtr().SendBuildingGameResultPacket();
			HuntingGameManager.GetPtr().Release();
			break;
		case MiniGameTypes.CASHIER:
			WorldManager.GetPtr().SendMartGameResultPacket();
			CasherGameManager.GetPtr().Release();
			break;
		case MiniGameTypes.MINING :
			WorldManager.GetPtr().SendBuildingGameResultPacket();
			MineGameManager.GetPtr().Release();
			break;
		case MiniGameTypes.WOODCUTTING:
			WorldManager.GetPtr().SendBuildingGameResultPacket();
			CuttingGameManager.GetPtr().Release();
			break;				
		}


		// Runs last, after the game manager's own Release has already been called.
		WorldManager.GetPtr().EndMiniGame();
	}
}
