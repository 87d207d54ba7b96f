/*
 * Shows one pet's state in a popup and acts on it. For a FREE pet it shows a countdown, and Ok
 * starts the training mini game. For any other state it shows the harvest look, and Ok claims a
 * reward from the server. InitPetStateBox instantiates the prefab, then sets the sprites, buttons,
 * animated model and labels from m_Pet.m_State. Update refreshes once a second, which also
 * switches the box to the harvest look if the state leaves FREE while the box is open. ClickExit
 * resets the pet's motion and destroys the popup.
 */
using UnityEngine;
using SimpleJSON;

public class PetStateBox : MonoBehaviour
{
	float m_UpdateTime = 0.0f;
	
	Pet m_Pet;
	
	GameObject m_BoxObj;
	GameObject m_BoxBgObj;

	UILabel m_labelTime;
	UIButton m_sprBtn;
	
	UILabel m_labelMent;

	void Start()
	{
	}

	void Update()
	{
		// Frame time is added up and reset to zero after each refresh. At 60 frames per second the
		// label updates about every 60 frames, and any time past 1 second is dropped.
		m_UpdateTime += Time.deltaTime;
		
		if(m_UpdateTime >= 1.0f)
		{
			m_UpdateTime = 0.0f;
			UpdateFinishTime();	
		}
	
	}
	
	public void InitPetStateBox(Pet pet)
	{
		m_Pet = pet;
		
		GameObject root = GameObject.Find( "UI Root" ) ;
		m_BoxObj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Popup/PetStateBox") ) ;
		m_BoxObj.transform.parent = root.transform ;
		m_BoxObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f ) ;
		
		m_BoxBgObj = GameObject.Find("PetStateBoxBg");

		LocalizationImg();
		InitButton();
		InsertBone();
		InitLabel();
		
		Extern.AddPopupList(m_BoxObj);
	}

	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites)
		{
			if( sprite.name.Equals("EnjoyText") )
			{
				sprite.spriteName = "pet_0_"+Extern.GetLanguage();
				
				if( m_Pet.m_State == PetState.FREE )
				{
					sprite.enabled = true;
				}
				else
				{
					sprite.enabled = false;
				}
			}
		}
	}

	void InitButton()
	{
		UIButton[] btns = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach( UIButton btn in btns )
		{
			if( btn.name.Equals("Exitbtn") )
			{
				EventDelegate click = new EventDelegate(ClickExit);
				EventDelegate.Add(btn.onClick, click);
			}
			if( btn.name.Equals("Okbtn") )
			{
				// Kept so UpdateFinishTime can swap its sprite to the harvest look.
				m_sprBtn = btn;
				
				EventDelegate click = new EventDelegate(ClickOk);
				EventDelegate.Add(btn.onClick, click);
				
				if( m_Pet.m_State == PetState.FREE )
				{
					btn.normalSprite = "pet_0";
				}
				else
				{
					btn.normalSprite = "pet_2";
				}
			}
		}
	}

	/// <summary>
	/// The motion follows the state: WAIT_0 for a FREE pet, HARVEST for any other.
	/// </summary>
	void ClickExit()
	{
		if( m_Pet.m_State == PetState.FREE )
		{
			m_Pet.SetPetMotion(PetMotion.WAIT_0);
		}
		else
		{
			m_Pet.SetPetMotion(PetMotion.HARVEST);
		}
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	void ClickOk()
	{
		if( m_Pet.m_State == PetState.FREE )
		{
			// The popup closes before the mini game starts. m_Pet is still readable afterwards,
			// because Destroy does not clear this field.
			ClickExit();
			WorldManager.GetPtr().GoMiniGame( MiniGameTypes.PET_TRAINNING, m_Pet.m_ID, m_Pet.m_Egg );
		}
		else
		{
			SendPetRewardPacket(m_Pet.m_ID);
		}
	}

	void InitLabel()
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach( UILabel label in labels )
		{
			if( label.name.Equals( "Ment" ) )
			{
				m_labelMent = label;
				
				if( m_Pet.m_State == PetState.FREE )
				{
					m_labelMent.text = Extern.GetMsg("PLAY_PET");
				}
				else
				{
					m_labelMent.text = Extern.GetMsg("HARVEST_PET");
				}
			}
			if( label.name.Equals( "FinishTime" ) )
			{
				m_labelTime = label;
				
				if( m_Pet.m_State == PetState.FREE )
				{
					m_labelTime.text = Extern.GetRemainderTimeFromString( m_Pet.m_FinishTime );
				}
				else
				{
					m_labelTime.text = string.Empty;
				}
			}
		}
	}

	void InsertBone()
	{
		GameObject board = GameObject.Find("PetBone");
		// The prefab path comes from the pet ID, Pet_<id>. The copy is placed under the scene's
		// PetBone object at a fixed local offset.
		GameObject boneObj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Pet/Pet_" + m_Pet.m_ID ) ) ;
		boneObj.transform.parent = board.transform;
		boneObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
		boneObj.transform.localPosition = new Vector3( 80f, -80f, 0f );
		
		// Only the root object's layer is set here.
		boneObj.layer = LayerMask.NameToLayer( "SMOOTH" );
		
		SmoothMoves.BoneAnimation bone = boneObj.GetComponent<SmoothMoves.BoneAnimation>();
		if( m_Pet.m_State == PetState.FREE )
		{
			bone.Play( "ready" );
		}
		else
		{
			bone.Play( "heart" );
		}
	}

	void UpdateFinishTime()
	{
		// Reads the state on every refresh rather than the value at opening, so a state change
		// shows within a second.
		if( m_Pet.m_State == PetState.FREE )
		{
			m_labelTime.text = Extern.GetRemainderTimeFromString( m_Pet.m_FinishTime );
		}
		else
		{
			// HARVEST TEXTURE CHANGE
			m_sprBtn.normalSprite = "pet_2";
			m_labelTime.text = string.Empty;
			m_labelMent.text = Extern.GetMsg("HARVEST_PET");
		}
	}

	void CreateEggEffect(int egg, JSONNode data )
	{
		GameObject eggEffectObj = new GameObject("EggEffect"); 
		EggEffect eggEffect = eggEffectObj.AddComponent( typeof(EggEffect) ) as EggEffect;
		
		eggEffect.InitEggEffect( egg, data );
	}

	void SendPetRewardPacket( int pet_id )
	{
		Request req = (Request)new GameObject("Request").AddComponent("Request");
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(pet_id, "pet_id");
		
		req.JsonAsk(Network.CMD.PET_REWARD, false );
		req.RecvFun = RecvPetRewardPacket;
	}

	void RecvPetRewardPacket( Request req )
	{
		// The popup closes before the result is checked, so it is gone whether the request
		// succeeded or failed.
		ClickExit();
		
		JSONNode jsonData = req.GetRecvBuf();
		
		int result = jsonData["result"].AsInt;
		
		switch(result)
		{
		case 0:			// ok
			JSONNode petJson = jsonData["output"]["pet"];
			int pet_id = jsonData["output"]["pet"]["pet_id"].AsInt;
			
			// Only the first pet with the returned ID is updated and gets the egg effect. If none
			// matches, the achievement, quest and analytics calls still run.
			for( int i = 0 ; i < PetManager.GetPtr().m_PetList.Count; i++ )
			{
				Pet pet =  PetManager.GetPtr().m_PetList[i];
				if( pet.m_ID == pet_id )
				{
					pet.UpdatePet(petJson);
					CreateEggEffect(pet.m_Egg, jsonData["output"]);
					break;
				}
			}
			AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.OPEN_PET_EGG, 1);
			QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.OPEN_PET_EGG, 11006, 1 );
			
			GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "펫", "펫보상확인", 1 );
			break;
		default:		// error
			Network.GetPtr().NetError(result);
			break;	
		}
	}
}
