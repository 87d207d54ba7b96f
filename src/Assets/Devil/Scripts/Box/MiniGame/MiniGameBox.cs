/*
 * Shows a gathering building's mini-game popup: it lists that building's production recipes as
 * cells, shows the ticket count and refill timer, and starts the chosen game through a server
 * request. InitMiniGameBox must be called first; the building it stores selects the title, the
 * recipe list and the game type, and only the hunter's hut, pickaxe and saw ids are handled. A
 * cell click uses a ticket: with none left the popup is removed and the ticket shop opens, and
 * during a tutorial only one fixed recipe is accepted. A successful confirm reply stores the game
 * id, updates the chief's tickets, switches to the mini-game and closes the popup. Info buttons
 * hide this panel and open an info box over it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class MiniGameBox : MonoBehaviour
{
	Building		m_Building		= null;
	
	GameObject		m_BoxObj;
	GameObject		m_BoxBgObj;
	
	UIPanel			m_BoxPanel;
	
	UILabel			m_labelTicket;
	UILabel			m_labelTime;

	/// <summary>
	/// Seconds since the last label refresh; it resets to zero at one second, the same way as in
	/// the merchant popup.
	/// </summary>
	float			m_UpdateTime	= 0.0f;

	//----------------------------------------------------------------------
	void Start()
	{
		
	}
	
	//----------------------------------------------------------------------
	void Update()
	{
		m_UpdateTime += Time.deltaTime;
		
		if (m_UpdateTime >= 1.0f)
		{
			m_UpdateTime = 0.0f;
			
			UpdateLabel();
		}
	}

	//----------------------------------------------------------------------
	public void InitMiniGameBox(Building building)
	{
		Sound.Play(Sound.SND.GAMEBD);

		m_Building = building;

		//----------------------------------------------------------
		GameObject uiroot_object = GameObject.Find("UI Root");

		m_BoxObj	= Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/MiniGameBox")) as GameObject;

		m_BoxObj.transform.parent	= uiroot_object.transform;

		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		m_BoxBgObj	= GameObject.Find("MiniGameBoxBg");

		// Passed to the info box so that box can show this panel again later; InfoClick sets its
		// alpha to 0.
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

		//----------------------------------------------------------
		Extern.AppearBox(m_BoxBgObj);
		
		// LocalizationImg and CreateScroll both read m_Building, so it must be set before they
		// run.
		LocalizationImg();

		InitLabel();

		InitButton();

		CreateScroll();

		Extern.AddPopupList(m_BoxObj);
	}

	//----------------------------------------------------------------------
	void InitButton()
	{
		UIButton[] Buttons	= m_BoxObj.GetComponentsInChildren<UIButton>();
		
		foreach (UIButton Obj in Buttons)
		{
			if (Obj.name.Equals("CloseBtn"))
			{
				EventDelegate Delegate = new EventDelegate(ClickClose);

				EventDelegate.Add(Obj.onClick, Delegate);
			}

			if (Obj.name.Equals("MiniGameBtn"))
			{
				EventDelegate Delegate = new EventDelegate(BuyTicket);

				EventDelegate.Add(Obj.onClick, Delegate);
			}
		}
	}

	//----------------------------------------------------------------------
	void BuyTicket()
	{
		// Removes the popup at once, with no disappear animation, before opening the ticket shop.
		DeleteMiniGameBox();
		WorldManager.GetPtr().GoShop(PurchasedItem.TICKET);
	}

	//----------------------------------------------------------------------
	void LocalizationImg()
	{
		UISprite[] Image		= m_BoxObj.GetComponentsInChildren<UISprite>();
		
		foreach (UISprite Obj in Image)
		{
			if (Obj.name.Equals("BoxTitle"))
			{
				// Any other building id leaves the prefab's title sprite unchanged.
				switch(m_Building.m_ID)
				{
				case BuildingNames.HUNTERS_HUT:
					Obj.spriteName = "title_hunting_" + Extern.GetLanguage();
					break;
				case BuildingNames.PICKAXE:
					Obj.spriteName = "title_catear_" + Extern.GetLanguage();
					break;
				case BuildingNames.SAW:
					Obj.spriteName = "title_logging_" + Extern.GetLanguage();
					break;
				}
			}
		}
	}

	//----------------------------------------------------------------------
	void InitLabel()
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		
		foreach (UILabel Obj in labels)
		{
			if (Obj.name.Equals("TicketCnt"))
			{
				m_labelTicket = Obj;
			}
			
			if (Obj.name.Equals("Time"))
			{
				m_labelTime = Obj;
			}
		}


		UpdateLabel();
	}

	//----------------------------------------------------------------------
	void UpdateLabel()
	{
		// Shows a count such as "3/5" with 3 tickets and a maximum of 5.
		m_labelTicket.text = WorldManager.GetPtr().m_Chief.m_Ticket.INT + "/" + Extern.MAX_TICKET;

		// At or above the maximum no refill is pending, so the timer text is cleared.
		if (WorldManager.GetPtr().m_Chief.m_Ticket.INT >= Extern.MAX_TICKET)
		{
			m_labelTime.text = string.Empty;
		}
		else
		{
			m_labelTime.text = Extern.GetRemainderTimeFromString(WorldManager.GetPtr().m_Chief.m_TicketUpdateTime);
		}
	}

	//----------------------------------------------------------------------
	void DeleteMiniGameBox()
	{
		Extern.RemovePopupList(m_BoxObj);

		Destroy(m_BoxObj);
		
		Destroy(this.gameObject);
	}

	//----------------------------------------------------------------------
	void ClickClose()
	{		
		// Unity object truthiness: while a tutorial manager exists, the close button does nothing.
		if (WorldManager.GetPtr().m_TutorialManager)
			return;

		Close();
	}

	//----------------------------------------------------------------------
	void Close()
	{
		if (m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteMiniGameBox");
		}
	}

	//----------------------------------------------------------------------
	void CreateScroll()
	{
		UIScrollView scroll_view	= m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid					= m_BoxObj.GetComponentInChildren<UIGrid>();

		// Stays null unless the building is one of the three handled ids, so ToList below needs
		// one of them.
		Dictionary<ProductionList, ResourceRecipe> recipe_list = null;
		
		switch(m_Building.m_ID)
		{
		case BuildingNames.HUNTERS_HUT:
			recipe_list = Extern.m_Parse.GetProduction(ProductTypes.DINO);
			break;
		case BuildingNames.PICKAXE:
			recipe_list = Extern.m_Parse.GetProduction(ProductTypes.ROCK);
			break;
		case BuildingNames.SAW:
			recipe_list = Extern.m_Parse.GetProduction(ProductTypes.TREE);
			break;
		}

		List<KeyValuePair<ProductionList, ResourceRecipe>> recipe = recipe_list.ToList();
		
		for (int i = 0; i < recipe.Count; i++)
		{			
			GameObject slot_obj			= Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/MiniGameCell")) as GameObject;
			
			slot_obj.name				= "cell_" + i;
			
			slot_obj.transform.parent	= grid.gameObject.transform;
			
			slot_obj.transform.localScale	= new Vector3(1, 1, 1);

			UIButton[] Buttons	= slot_obj.GetComponentsInChildren<UIButton>();
			
			foreach (UIButton Obj in Buttons)
			{
				if (Obj.name.Equals("CheckBtn"))
				{
					// Renamed to "btn_" plus the production enum value so GoMiniGame can parse the
					// recipe back; the info button in the same cell gets the same name.
					Obj.name = "btn_" + (int)recipe[i].Key;

					UILabel CellText = Obj.GetComponentInChildren<UILabel>();

					// A locked cell is disabled and shows the opening level, for example "Lv7"
					// when the recipe opens at level 7 and the chief is level 4.
					if (WorldManager.GetPtr().m_Chief.m_Lv.INT < recipe[i].Value.OpenLv)
					{
						Obj.normalSprite = "btn_level";
						Obj.isEnabled	 = false;

						CellText.text	 = "Lv" + recipe[i].Value.OpenLv;
					}
					else
					{
						// The sprite only reflects whether any ticket is left; with none the cell
						// stays clickable and GoMiniGame sends the player to the shop.
						if(WorldManager.GetPtr().m_Chief.m_Ticket.INT > 0)
						{
							Obj.normalSprite = "box_hall_10";						
						}
						else
						{
							Obj.normalSprite = "box_hall_11";	
						}

						CellText.text = string.Empty;
					}

					EventDelegate CellDelegate	= new EventDelegate(this, "GoMiniGame");
					
					CellDelegate.parameters[0]				= new EventDelegate.Parameter();
					CellDelegate.parameters[0].obj			= Obj.gameObject;
					CellDelegate.parameters[0].expectedType = typeof(GameObject);
					
					EventDelegate.Add(Obj.onClick, CellDelegate);
				}
				
				if (Obj.name.Equals("InfoBtn"))
				{
					Obj.name = "btn_" + (int)recipe[i].Key;
					
					EventDelegate InfoDelegate	= new EventDelegate(this, "InfoClick");
					
					InfoDelegate.parameters[0]				= new EventDelegate.Parameter();
					InfoDelegate.parameters[0].obj			= Obj.gameObject;
					InfoDelegate.parameters[0].expectedType = typeof(GameObject);
					
					EventDelegate.Add(Obj.onClick, InfoDelegate);
				}
			}
			
			UITexture cell_texture			= slot_obj.GetComponentInChildren<UITexture>();
			
			Extern.ChangeUITextures(cell_texture, "Devil/Textures/ProductIcon/icon_" + (int)recipe[i].Key, 1.0f);
		}

		// Cells are laid out only after all of them are parented, and the scroll view is reset
		// afterwards so its bounds match the final grid.
		grid.Reposition();
		
		scroll_view.ResetPosition();

		//----------------------------------------------------------
		// Tutorial
		if (WorldManager.GetPtr().m_TutorialManager)
		{
			// A custom movement axis of zero stops all dragging, so the tutorial cell stays in
			// place.
			scroll_view.movement		= UIScrollView.Movement.Custom;
			scroll_view.customMovement	= new Vector2(0, 0);
		}
	}

	//----------------------------------------------------------------------
	void GoMiniGame(GameObject obj)
	{
		Sound.Play(Sound.SND.DONE);

		// Without a ticket no request is sent; the popup is removed at once and the ticket shop
		// opens.
		if (WorldManager.GetPtr().m_Chief.m_Ticket.INT <= 0)
		{
			DeleteMiniGameBox();

			WorldManager.GetPtr().GoShop(PurchasedItem.TICKET);

			return;
		}

		int resource_id	= System.Convert.ToInt32(obj.name.Replace("btn_", string.Empty));

		switch (m_Building.m_ID)
		{
		case BuildingNames.HUNTERS_HUT:
			{
				if (WorldManager.GetPtr().m_TutorialManager)
				{
					// In the tutorial any other recipe is ignored silently, and the tutorial
					// advances a page before the request goes out.
					if (resource_id != (int)ProductionList.DINO_MANMAN_SAWOORUSEU)
						return;

					WorldManager.GetPtr().m_TutorialManager.NextPage();
				}

				SendBuildingGameConfirmPacket((int)m_Building.m_ID, resource_id);
			}
			break;
		case BuildingNames.PICKAXE:
			{
				if (WorldManager.GetPtr().m_TutorialManager)
				{
					if (resource_id != (int)ProductionList.ROCK_COMMON)
						return;

					WorldManager.GetPtr().m_TutorialManager.NextPage();
				}

				SendBuildingGameConfirmPacket((int)m_Building.m_ID, resource_id);
			}
			break;
		case BuildingNames.SAW:
			{
				if (WorldManager.GetPtr().m_TutorialManager)
				{
					if (resource_id != (int)ProductionList.TREE_COMMON)
						return;

					WorldManager.GetPtr().m_TutorialManager.NextPage();
				}

				SendBuildingGameConfirmPacket((int)m_Building.m_ID, resource_id);
			}
			break;
		}
	}

	//----------------------------------------------------------------------
	void InfoClick(GameObject obj)
	{
		// Info is blocked during the tutorial.
		if (WorldManager.GetPtr().m_TutorialManager)
			return;

		Sound.Play(Sound.SND.DONE);

		int resource_id	= System.Convert.ToInt32(obj.name.Replace("btn_", string.Empty));
		
		// Hides this popup while the info box is open.
		m_BoxPanel.alpha	= 0.0f;

		GameObject box_object = new GameObject("MiniGameInfoBox");
		
		MiniGameInfoBox com = box_object.AddComponent("MiniGameInfoBox") as MiniGameInfoBox;
		
		com.InitMiniGameInfoBox(m_BoxPanel, resource_id);
	}

	//----------------------------------------------------------------------
	void SendBuildingGameConfirmPacket(int building_id, int resource_id)
	{
		Request req = new GameObject("Request").AddComponent<Request>();

		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		
		req.JsonInsertInt(building_id, "building_id");
		req.JsonInsertInt(resource_id, "resource_id");
		
		req.JsonAsk(Network.CMD.BUILDING_GAME_CONFIRM, false);

		req.RecvFun = RecvBuildingGameConfirmPacket;
	}
	
	//----------------------------------------------------------------------
	void RecvBuildingGameConfirmPacket(Request req)
	{
		JSONNode root = req.GetRecvBuf();
		
		int result = root["result"].AsInt;
		
		switch (result)
		{
		case 0:
			{
				// The resource id is read back from the request's own parameters, so the game
				// starts with the recipe that was actually sent.
				int resource_id			= System.Convert.ToInt32(req.GetJsonParmeter("resource_id"));

				// The game id is kept in shared static state for the mini-game to read.
				Extern.m_MiniGameID		= root["output"]["game_id"].Value;
				
				WorldManager.GetPtr().m_Chief.SetUpdateTicket(root["output"]["chief"]);

				// The building id picks the game type; the last argument is always 0 here.
				switch (m_Building.m_ID)
				{
				case BuildingNames.HUNTERS_HUT:
					WorldManager.GetPtr().GoMiniGame(MiniGameTypes.HUNTING, resource_id, 0);
					break;
				case BuildingNames.PICKAXE:
					WorldManager.GetPtr().GoMiniGame(MiniGameTypes.MINING, resource_id, 0);
					break;
				case BuildingNames.SAW:
					WorldManager.GetPtr().GoMiniGame(MiniGameTypes.WOODCUTTING, resource_id, 0);
					break;
				}
				
				// Closed after switching to the game; the disappear step then calls
				// DeleteMiniGameBox.
				Close();
			}
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
}
