/*
 * Lists every pet from the parsed data in a scroll, marking each one as locked by chief level,
 * owned or available. Each cell has a buy button and an info button, both renamed btn_<pet
 * number>. The handlers read that number back from the clicked button's name. Buying an owned pet
 * moves the camera to it, and AutoClickPet then closes the list and clicks the pet. Otherwise, and
 * for info, a BuyPetBox opens over this hidden panel. SendPetBuyPacket sends the purchase; on
 * success RecvPetBuyPacket closes the list, updates money and creates the pet.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class PetBox : MonoBehaviour
{
	GameObject m_BoxObj;
	GameObject m_BoxBgObj;
	
	UIPanel m_BoxPanel;
	int m_ChoicePet;
	
	void Start()
	{
	}

	void Update()
	{
	}
	
	public void InitPetBox()
	{
		GameObject root = GameObject.Find( "UI Root" ) ;
		m_BoxObj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/BuildingPopup/PetBox") ) ;
		m_BoxObj.transform.parent = root.transform ;
		m_BoxObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f ) ;
		
		m_BoxBgObj = GameObject.Find("PetBoxBg");
		
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		
		// Asks BuffManager to check the pet building's buff against the background object at the
		// given position.
		BuffManager.GetPtr().CheckBuff( BuildingNames.PET, m_BoxBgObj, new Vector3( -420f, 282f, 0f ) );

		Extern.AppearBox( m_BoxBgObj );
		
		LocalizationImg();
		
		InitLabel();
		InitButton();
		
		CreateScroll();
		
		Extern.AddPopupList(m_BoxObj);
	}
	
	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites)
		{
			if( sprite.name.Equals("BoxTitle") )
			{
				sprite.spriteName = "pet_title_"+Extern.GetLanguage();
			}
		}
	}

	void DeletePetBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	void InitButton()
	{
		UIButton btn = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate click = new EventDelegate(Close);
		EventDelegate.Add(btn.onClick, click);
	}

	void InitLabel()
	{
		UILabel label = m_BoxObj.GetComponentInChildren<UILabel>();
		label.text = Extern.GetMsg("PET_EXPLAIN");
	}
	
	void Close()
	{
		if( m_BoxBgObj )
		{
			Extern.DisAppearBox( m_BoxBgObj, gameObject, "DeletePetBox" );
		}
	}

	void CreateScroll()
	{
		UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		
		List<Pets> pets = Extern.m_Parse.GetPetList();
		for( int i = 0; i < pets.Count; i++ )
		{
			GameObject obj = (GameObject)Instantiate( Resources.Load( "Devil/Prefabs/BuildingCell/WorkerAndPetCell" ) ) ;
			obj.name = "cell_" + i;
			obj.transform.parent = grid.gameObject.transform;
			obj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
			
			UIButton[] btns = obj.GetComponentsInChildren<UIButton>();
			foreach( UIButton btn in btns )
			{
				if( btn.name.Equals("HutCellBtn") )
				{
					// Renaming stores the pet number for BuyPet to parse. It also keeps the second
					// name check below from matching this same button.
					btn.name = "btn_" + pets[i].No;
					// Bound by method name, with one GameObject parameter set to the clicked
					// button itself.
					EventDelegate click = new EventDelegate( this, "BuyPet" );
					click.parameters[0] = new EventDelegate.Parameter();
					click.parameters[0].obj = btn.gameObject;
					click.parameters[0].expectedType = typeof( GameObject );
					EventDelegate.Add(btn.onClick, click);
					ChangeTextureBtn( pets[i].No, btn.GetComponentInParent<UISprite>(), btn, pets[i].OpenLv );
				}
				if( btn.name.Equals("HutCellInfoBtn") )
				{
					btn.name = "btn_" + pets[i].No;
					EventDelegate click = new EventDelegate( this, "PetInfo" );
					click.parameters[0] = new EventDelegate.Parameter();
					click.parameters[0].obj = btn.gameObject;
					click.parameters[0].expectedType = typeof( GameObject );
					EventDelegate.Add(btn.onClick, click);
				}
				
			}
			UITexture resTex = obj.GetComponentInChildren<UITexture>();
			Extern.ChangeUITextures( resTex, "Devil/Textures/PetIcon/pet_" + pets[i].No );
		}
		
		grid.Reposition();
		scroll.ResetPosition();
		
		scroll.disableDragIfFits = true;
	}

	/// <summary>
	/// When the chief's level is below open_lv, for example level 7 with open_lv 10, the cell shows
	/// the level sprite, the button is disabled and the label reads Lv10. Otherwise the label is
	/// cleared and the normal sprite shows whether the pet is already owned. In every case the
	/// sprite is then resized to its atlas frame.
	/// </summary>
	void ChangeTextureBtn( int pet_id, UISprite spr, UIButton btn, int open_lv )
	{
		UILabel label = btn.GetComponentInChildren<UILabel>();
		if( WorldManager.GetPtr().m_Chief.m_Lv.INT < open_lv )
		{
			spr.spriteName = "btn_level";
			btn.isEnabled = false;
			label.text = "Lv" + open_lv;
		}
		else
		{
			label.text = string.Empty;
			if( IsHavePet(pet_id) != null )
			{
				// HAVE PET TEXTURE CHANGE
				btn.normalSprite = "pet_13";
			}
			else
			{
				btn.normalSprite = "btn_check_0";
			}
		}
		spr.width = spr.GetAtlasSprite().width;
		spr.height = spr.GetAtlasSprite().height;
	}
	
	/// <summary>
	/// Searches PetManager's list by ID and returns the first match or null. Callers use it both as
	/// an ownership test and as a lookup.
	/// </summary>
	Pet IsHavePet( int id )
	{
		for( int i = 0; i < PetManager.GetPtr().m_PetList.Count; i++ )
		{
			if( PetManager.GetPtr().m_PetList[i].m_ID == id )
			{
				return PetManager.GetPtr().m_PetList[i];
			}
		}
		return null;
	}

	void BuyPet( GameObject btn_obj )
	{
		// Hides this list's panel, which is also handed to BuyPetBox.
		m_BoxPanel.alpha = 0f;
		m_ChoicePet = System.Convert.ToInt32( btn_obj.name.Replace( "btn_", string.Empty ) );
		
		Pet pet = IsHavePet( m_ChoicePet );
		if( pet != null )
		{
			// camera focus petBounce
			Vector3 pos = pet.m_Obj.transform.position;
			WorldManager.GetPtr().m_ScrollCamera.MoveCameraToBuildingPos(pos);
			// AutoClickPet is registered on ScrollCameraManager and looks the pet up again by
			// m_ChoicePet when it runs.
			ScrollCameraManager.m_Func = new ScrollCameraFunc( AutoClickPet );
		}
		else
		{
			GameObject sub_root_obj = new GameObject("BuyPetBox");
			BuyPetBox popup = (BuyPetBox)sub_root_obj.AddComponent("BuyPetBox");
			popup.InitBuyPetBox( this, m_BoxPanel, m_ChoicePet, true );
		}
	}
	
	void AutoClickPet()
	{
		Pet pet = IsHavePet( m_ChoicePet );
		DeletePetBox();
		// DeletePetBox runs first, so the list is gone before the pet's own click handling starts.
		pet.ClickPet();
	}
	
	void PetInfo( GameObject btn_obj )
	{
		m_BoxPanel.alpha = 0f;
		int choice_pet = System.Convert.ToInt32( btn_obj.name.Replace( "btn_", string.Empty ) );
		
		// isComing stays true only for a pet that is not yet owned.
		bool isComing = true;
		Pet pet = IsHavePet( choice_pet );
		if( pet != null )
		{
			isComing = false;
		}
		
		GameObject sub_root_obj = new GameObject("BuyPetBox");
		BuyPetBox popup = (BuyPetBox)sub_root_obj.AddComponent("BuyPetBox");
		popup.InitBuyPetBox( this, m_BoxPanel, choice_pet, isComing );
	}
	
	public void SendPetBuyPacket( int pet_id )
	{
		Request req = (Request)new GameObject("Request").AddComponent("Request");
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(pet_id, "pet_id");
		
		req.JsonAsk(Network.CMD.PET_BUY, false );
		// The server's reply reaches RecvPetBuyPacket through RecvFun.
		req.RecvFun = RecvPetBuyPacket;
	}

	void RecvPetBuyPacket( Request req )
	{
		JSONNode jsonData = req.GetRecvBuf();
		
		int result = jsonData["result"].AsInt;
		
		// Result 0 means success. Any other code goes to Network's error handling and leaves the
		// list open.
		switch(result)
		{
		case 0:			// ok
			Sound.Play(Sound.SND.MANADD);
			DeletePetBox();
			
			WorldManager.GetPtr().m_Chief.SetUpdateMoney( jsonData["output"] );
			WorldManager.GetPtr().m_DragonPet.CreatePet( jsonData["output"]["pet"] );
			break;
		default:		// error
			Network.GetPtr().NetError(result);
			break;	
		}
	}
}
