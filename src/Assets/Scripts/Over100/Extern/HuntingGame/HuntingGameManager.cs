/*
 * Runs a throwing minigame in which the player drags a weapon away from a ready point and releases
 * it, slingshot style, at three animals spread across a scrolling background. Init builds the
 * scene and UI, then shows a tutorial or fades straight in; the camera pans to the far end and
 * back, a ready animation plays, and only then does Update read touches. Each throw puts the
 * manager in a throwing state where the camera tracks the weapon until StopThrowing is called, and
 * the public Nice and Miss entry points show feedback before StopNiceMiss spawns the next weapon
 * or ends the game. Game over plays a clear or gameover animation, then a success or fail popup,
 * and Continue refills the weapons for another round.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HuntingGameManager : MonoBehaviour {
	// Member
	private const int MAX_HUNTING_COUNT   = 3;

	/// <summary>
	/// Hunter animation states: SetHunterAction maps each one to a clip, and UpdateHunterAction
	/// moves Shoot back to Wait once the shot clip ends.
	/// </summary>
	private enum HUNTER_ACTION {
		Stop = 0,
		Wait,   
		Ready,  
		Shoot
	};

	// Value
	GameObject				m_objTutorialPrefab;
	
	GameObject				m_objReadyGoPrefab;	
	GameObject				m_objHuntingSpacePrefab;
	GameObject				m_objUIPrefab;
	GameObject				m_objNiceMissPrefab;

	SmoothMoves.BoneAnimation 	m_baReadyGo;
	SmoothMoves.BoneAnimation 	m_baNiceMiss;
	SmoothMoves.BoneAnimation 	m_baHunter;

	GameObject				m_FlyIcon;

	exSprite				m_spDirMark;
	exSprite				m_spWeaponRange;
	/// <summary>
	/// Filled from UI sprites named axe_N. StopNiceMiss hides the slot at the decremented remaining
	/// count, so slot 2 disappears first.
	/// </summary>
	UISprite[]				m_spAxe		= new UISprite[MAX_HUNTING_COUNT];
	/// <summary>
	/// Filled from textures named icon_N. Each starts dimmed and is set to full colour when its fly
	/// icon lands.
	/// </summary>
	UITexture[]				m_txSuccessIcon	= new UITexture[MAX_HUNTING_COUNT];

	public Vector3			m_BgMaxPos;

	bool					m_IsReady;
	bool					m_IsGameOver;
	bool					m_IsPause;
	bool					m_IsSuccess;
	/// <summary>
	/// Reset to 3 by Init and Continue. Only misses decrease it.
	/// </summary>
	int						m_RemainWeaponCount;

	float					m_Power;
	float					m_DirAngle;
	bool					m_IsMouseDown;
	bool					m_IsWeaponTouch;
	/// <summary>
	/// Last touch in world space with z forced to 0. While the background is being dragged, it is
	/// the anchor point the pan offset is measured from.
	/// </summary>
	Vector3					m_TouchPosition		= new Vector3();

	Camera					m_GameCamera;
	/// <summary>
	/// Rightmost x the camera may reach, 640 units left of the bg_max_pos marker. For example, a
	/// marker at x 2000 gives 1360. All pans and camera follows clamp x to 0..this value.
	/// </summary>
	float					m_CameraMaxPos;

	HuntingWeapon			m_CurWeapon;
	HUNTER_ACTION			m_HunterAction;

	/// <summary>
	/// Serves as the weapon's local rest position and as the centre of the drag circle.
	/// </summary>
	Vector3					m_WeaponReadyPos;
	public int				m_DinosaurKind;
	/// <summary>
	/// Holds only living animals. A killed animal is removed, so a Count of 0 means every target is
	/// down.
	/// </summary>
	List<GameObject>		m_DinosaurList		= new List<GameObject>();
	/// <summary>
	/// Every weapon spawned in the current round, including thrown ones left in the scene, until
	/// Release or Continue destroys them.
	/// </summary>
	List<GameObject>		m_WeaponList		= new List<GameObject>();

	/// <summary>
	/// Set by ThrowWeapon and cleared only by StopThrowing. While it is set, Update just follows
	/// the weapon with the camera and ClickPause is refused.
	/// </summary>
	bool					m_IsThrowingWeapon;

	/// <summary>
	/// Number of kills. It also serves as a 1-based index into m_txSuccessIcon for the fly icon.
	/// </summary>
	public int				m_HuntingSuccessCount;
	public int				m_ContinueCount;
	public float			m_HuntingAnimalPosY;

	// Popup
	ResultSuccessRewardTypePopup		m_SuccessPopup;
	ResultFailPopup			m_FailPopup;


	private static HuntingGameManager m_Ptr = null;
	/// <summary>
	/// Returns the cached instance, otherwise finds one in the scene, otherwise creates a new
	/// GameObject with this component. Unity's overloaded == makes a destroyed instance compare
	/// equal to null, so the lookup runs again after Release.
	/// </summary>
	public static HuntingGameManager GetPtr()
	{
		if( m_Ptr == null )
			m_Ptr = FindObjectOfType(typeof(HuntingGameManager)) as HuntingGameManager;
		if( m_Ptr == null )
			m_Ptr = new GameObject("HuntingGameManager").AddComponent(typeof(HuntingGameManager)) as HuntingGameManager;
		return m_Ptr;
	}

	/// <summary>
	/// Escape has one meaning per state, checked in order: close the result popup, leave the
	/// tutorial, resume from pause, or open the pause box. Touch input is read only when the game
	/// is ready, not over, not paused and no weapon is in flight.
	/// </summary>
	void Update()
	{
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			if( m_IsGameOver )
			{
				if ( m_SuccessPopup != null )
					m_SuccessPopup.ClickNormal();

				if ( m_FailPopup != null )
					m_FailPopup.ClickClose();
			}
			else
			{
				if ( m_objTutorialPrefab != null )
				{
					ClickTutorialExit();
				}
				else
				{
					if( m_IsPause )
					{
						// Escape while paused acts like the confirm box's cancel button, since
						// CancelExit is the same callback passed to ConfirmBox.
						Extern.DeletePopupList();
						CancelExit();
					}
					else
					{
						ClickPause();
					}
				}
			}
		}

		UpdateHunterAction();

		// While a weapon flies, the rest of Update is skipped, so presses and releases in this
		// period are never seen.
		if( m_IsThrowingWeapon )
		{
			CheckCameraFollowing();
			return;
		}

		if( m_IsGameOver )
			return;
		if( m_IsPause )
			return;
		if( !m_IsReady ) 
			return;

		// When press and release land in the same frame, the press is handled first so the release
		// sees m_IsMouseDown set.
		if ( Input.GetMouseButtonDown( 0 ) )
			CheckMouseDown();
		if ( Input.GetMouseButtonUp( 0 ) ) 
			CheckMouseUp();

		CheckMouseMove();
	}

	/// <summary>
	/// Stops the camera tween, destroys the spawned animals, weapons and prefab instances, then
	/// destroys this manager's own object.
	/// </summary>
	public void Release()
	{
		iTween.Stop( m_GameCamera.gameObject );

		for( int i=0; i<m_DinosaurList.Count; i++ )
		{
			Destroy(m_DinosaurList[i]);
		}
		m_DinosaurList.Clear();
		for( int i=0; i<m_WeaponList.Count; i++ )
		{
			Destroy(m_WeaponList[i] );
		}
		m_WeaponList.Clear();
		Destroy(m_objReadyGoPrefab);
		Destroy(m_objNiceMissPrefab);
		Destroy(m_objHuntingSpacePrefab);
		Destroy(m_objUIPrefab);
		Destroy(gameObject);
	}

	/// <summary>
	/// Resets all round state and builds the scene. Until StopReady sets m_IsReady, Update only
	/// handles Escape and the hunter animation.
	/// </summary>
	public void Init(int DinosaurKind)
	{
		m_IsReady					= false;
		m_IsGameOver				= false;
		m_IsPause					= false;
		m_IsSuccess					= false;
		m_IsThrowingWeapon			= false;

		m_DinosaurKind				= DinosaurKind;

		m_RemainWeaponCount			= 3;
		m_HuntingSuccessCount		= 0;
		m_ContinueCount				= 0;

		m_GameCamera				= GameObject.Find("Bg Camera").GetComponent<Camera>();

		m_WeaponList.Clear();
		m_DinosaurList.Clear();

		InitHunting();
		InitUI();

		// When the first tutorial flag is positive, the tutorial is shown and the fade waits for
		// ClickTutorialExit. Otherwise the fade starts now, with MoveCameraReady as its callback.
		if(Extern.m_Config.m_MiniGameTutorialExplain[0] > 0)
		{
			InitTutorial();
		}
		else
		{
			FadeInOut.StartAlphaFade(Color.black, true, 3.0f, 0, MoveCameraReady);
		}
	}

	void InitHunting()
	{
		m_objHuntingSpacePrefab		= Instantiate(Resources.Load("Over100/Prefabs/Hunting/HuntingSpace")) as GameObject;

		m_baHunter					= m_objHuntingSpacePrefab.GetComponentInChildren<SmoothMoves.BoneAnimation>();
		SetHunterAction( HUNTER_ACTION.Wait );

		m_WeaponReadyPos			= GameObject.Find("weapon_ready_pos").transform.position;
		m_BgMaxPos					= GameObject.Find("bg_max_pos").transform.position;

		m_CameraMaxPos				= m_BgMaxPos.x - 640.0f;

		// Marker sprites are found by name. Both dir_mark and weapon_range must exist in the
		// prefab, because their renderers are used right after this loop.
		exSprite[] spArray			= m_objHuntingSpacePrefab.GetComponentsInChildren<exSprite>();
		for(int i=0; i<spArray.Length; i++)
		{
			if(spArray[i].name.Equals("dir_mark"))
				m_spDirMark			= spArray[i];
			else if(spArray[i].name.Equals("weapon_range"))
				m_spWeaponRange		= spArray[i];
			else if(spArray[i].name.Equals("bg_layer_3_0"))
			{
				m_HuntingAnimalPosY	= spArray[i].transform.localPosition.y;
			}
		}

		m_spDirMark.renderer.enabled			= false;
		m_spWeaponRange.renderer.enabled		= false;

		// Spawns three copies of the dino_<kind> prefab. Each gets z equal to the ready z plus its
		// index, so with a ready z of 5 they sit at 5, 6 and 7.
		for(int i=0; i<MAX_HUNTING_COUNT; i++)
		{
			GameObject Dinosaur		= Instantiate(Resources.Load("Over100/Prefabs/Hunting/dino_"+m_DinosaurKind)) as GameObject;
			Dinosaur.transform.parent	= m_objHuntingSpacePrefab.transform;

			Vector3	pos				= Dinosaur.transform.position;
			pos.z					= m_WeaponReadyPos.z + i*1;
			Dinosaur.transform.position = pos;

			HuntingAnimal	Animal	= Dinosaur.GetComponentInChildren<HuntingAnimal>();
			Animal.Init(m_DinosaurKind, i);

			m_DinosaurList.Add(Dinosaur);
		}

		// The ReadyGo and NiceMiss instances are created stopped and hidden. They are reused for
		// the ready, clear and gameover banners and for the nice and miss popups.
		m_objReadyGoPrefab			= Instantiate(Resources.Load("Over100/Prefabs/Result/ReadyGo")) as GameObject;
		m_objReadyGoPrefab.transform.parent	= m_objHuntingSpacePrefab.transform;
		m_baReadyGo					= m_objReadyGoPrefab.GetComponent<SmoothMoves.BoneAnimation>();
		m_baReadyGo.Stop();
		m_baReadyGo.renderer.enabled	= false;


		m_objNiceMissPrefab			= Instantiate(Resources.Load("Over100/Prefabs/Hunting/NiceMiss")) as GameObject;
		m_objNiceMissPrefab.transform.parent	= m_objHuntingSpacePrefab.transform;
		m_baNiceMiss				= m_objNiceMissPrefab.GetComponent<SmoothMoves.BoneAnimation>();
		m_baNiceMiss.Stop();
		m_baNiceMiss.renderer.enabled	= false;
	}

	void InitUI()
	{
		m_objUIPrefab				= Instantiate(Resources.Load("Over100/Prefabs/Hunting/HuntingUI_Panel")) as GameObject;
		GameObject UI_Root			= GameObject.Find("UI Root");

		m_objUIPrefab.transform.parent			= UI_Root.transform;
		m_objUIPrefab.transform.localScale		= new Vector3( 1.0f, 1.0f, 1.0f );
		m_objUIPrefab.transform.localPosition	= new Vector3( 0.0f, 0.0f, 0.0f );

		UIButton btnPause			= m_objUIPrefab.GetComponentInChildren<UIButton>();
		EventDelegate ED			= new EventDelegate( ClickPause );
		EventDelegate.Add(btnPause.onClick, ED);

		UISprite[] spArray			= m_objUIPrefab.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in spArray )
		{
			if(sprite.name.Contains("axe_"))
			{
				// A sprite named axe_2 yields 2. Numbers of 3 or more are ignored, and a
				// non-numeric suffix makes Convert.ToInt32 throw.
				int num = Convert.ToInt32(sprite.name.Replace("axe_", string.Empty));
				if( num < MAX_HUNTING_COUNT )
					m_spAxe[num] = sprite;
			}
		}

		UITexture[] txArray			= m_objUIPrefab.GetComponentsInChildren<UITexture>();
		foreach( UITexture tx in txArray ) 
		{
			if(tx.name.Contains("icon_"))
			{
				int num = Convert.ToInt32(tx.name.Replace("icon_", string.Empty));

				m_txSuccessIcon[num]		= tx;
				m_txSuccessIcon[num].mainTexture = Resources.Load("Devil/Textures/ProductIcon/icon_" + m_DinosaurKind) as Texture;
				// Icons start grey and are set to white by EndFlyIcon when a kill's icon arrives.
				float gray						= 0.4901961f;
				m_txSuccessIcon[num].color		= new Color( gray, gray, gray );
			}
		}
	}

	void InitTutorial()
	{
		m_objTutorialPrefab			= Instantiate(Resources.Load("Over100/Prefabs/Hunting/Hunting_Tutorial")) as GameObject;
		GameObject UI_Root			= GameObject.Find("UI Root");

		m_objTutorialPrefab.transform.parent			= UI_Root.transform;
		m_objTutorialPrefab.transform.localScale		= new Vector3( 1.0f, 1.0f, 1.0f );
		m_objTutorialPrefab.transform.localPosition		= new Vector3( 0.0f, 0.0f, 0.0f );

		UILabel Msg					= m_objTutorialPrefab.GetComponentInChildren<UILabel>();
		Msg.text					= Extern.GetMsg("HUNTING_GAME_TIP");

		UIButton btnConfirm			= m_objTutorialPrefab.GetComponentInChildren<UIButton>();
		EventDelegate ED			= new EventDelegate( ClickTutorialExit );
		EventDelegate.Add(btnConfirm.onClick, ED);

		SmoothMoves.BoneAnimation Animation	= m_objTutorialPrefab.GetComponentInChildren<SmoothMoves.BoneAnimation>();
		Animation.Play("explain");
	}

	/// <summary>
	/// Clears the field after Destroy because Destroy is deferred, and Update checks this field to
	/// decide what Escape does.
	/// </summary>
	void ClickTutorialExit()
	{
		Extern.m_Config.SaveMiniGameTutorial( 0 );

		Destroy(m_objTutorialPrefab);
		m_objTutorialPrefab			= null;

		FadeInOut.StartAlphaFade(Color.black, true, 3.0f, 0, MoveCameraReady);
	}

	void SetHunterAction( HUNTER_ACTION Action )
	{
		m_HunterAction				= Action;
		
		switch( m_HunterAction )
		{
			case HUNTER_ACTION.Stop:
				m_baHunter.Stop();
				break;

			case HUNTER_ACTION.Ready:
				m_baHunter.Play("ready");
				break;
			
			case HUNTER_ACTION.Wait:
				m_baHunter.Play("wait");
				break;
			
			case HUNTER_ACTION.Shoot:
				m_baHunter.Play("shot");
				break;
		}
	}

	/// <summary>
	/// Only Shoot has a timed transition. Ready is left by ThrowWeapon, either on a throw or on a
	/// cancelled pull.
	/// </summary>
	void UpdateHunterAction()
	{
		switch( m_HunterAction )
		{
			case HUNTER_ACTION.Ready:
				break;

			case HUNTER_ACTION.Wait:
				break;

			case HUNTER_ACTION.Shoot:
				if(!m_baHunter.IsPlaying("shot"))
					SetHunterAction(HUNTER_ACTION.Wait);
				break;
		}
	}

	/// <summary>
	/// Pans the camera linearly to the far end and back over 2 seconds, then StartReady runs
	/// through iTween's oncomplete message on this object.
	/// </summary>
	void MoveCameraReady()
	{
		Vector3[] Path				= new Vector3[3];

		Path[0]						= m_GameCamera.transform.position;
		Path[1]						= new Vector3( m_CameraMaxPos, m_GameCamera.transform.position.y, m_GameCamera.transform.position.z );
		Path[2]						= m_GameCamera.transform.position;

		Hashtable args = new Hashtable();
		args.Add("path"		, Path);
		args.Add("time"		, 2);
		args.Add("delay"	, 0);
		args.Add("easetype"	, iTween.EaseType.linear);
		args.Add("oncomplete", "StartReady");
		args.Add("oncompletetarget", gameObject);

		iTween.MoveTo( m_GameCamera.gameObject, args );
	}

	void StartReady()
	{
		m_baReadyGo.renderer.enabled= true;
		m_baReadyGo.Play("ready");

		// Clip duration divided by playback speed. For example, a 2 second clip at speed 2 gives 1
		// second before StopReady.
		float DelayTime				= 1.0f / m_baReadyGo.animation["ready"].speed * m_baReadyGo.animation["ready"].length;
		Invoke("StopReady", DelayTime);

		Sound.Play(Sound.SND.READY);
	}

	/// <summary>
	/// Enables touch input and spawns the first weapon.
	/// </summary>
	void StopReady()
	{
		m_baReadyGo.renderer.enabled= false;
		m_IsReady					= true;

		SetCurWeapon();
	}

//------------------------------------------------------------------------------

	void CheckMouseUp()
	{
		// Ignores a release whose press was not seen while input was accepted.
		if( !m_IsMouseDown )
			return;

		m_IsMouseDown				= false;

		Vector3 MousePos			= m_GameCamera.ScreenToWorldPoint(Input.mousePosition);
		MousePos.z					= 0;
		m_TouchPosition				= MousePos;
		
		// Only a release that started on the weapon throws it. Its collider, disabled during the
		// drag, is turned back on first.
		if( m_IsWeaponTouch )
		{
			m_CurWeapon.m_CircleCollider2D.enabled	= true;
			ThrowWeapon();

			m_spDirMark.renderer.enabled			= false;
			m_spWeaponRange.renderer.enabled		= false;
		}
	}

	void CheckMouseDown()
	{
		m_IsMouseDown						= true;

		Vector3	MousePos					= m_GameCamera.ScreenToWorldPoint(Input.mousePosition);
		MousePos.z							= 0;
		m_TouchPosition						= MousePos;

		// A raycast with a zero direction returns the collider under the point. Only the current
		// weapon counts as a grab, and any other press becomes a background drag.
		RaycastHit2D hit					= Physics2D.Raycast( MousePos, Vector2.zero );

		if( hit.collider != null && hit.collider.gameObject == m_CurWeapon.gameObject )
		{
			m_IsWeaponTouch					= true;

			m_CurWeapon.m_CircleCollider2D.enabled	= false;

			m_spDirMark.renderer.enabled			= true;
			m_spWeaponRange.renderer.enabled		= true;

			SetHunterAction( HUNTER_ACTION.Ready );
			Sound.Play(Sound.SND.AXPULL);
		}
	}

	void CheckMouseMove()
	{
		if( !m_IsMouseDown ) 
			return;

		if( m_IsWeaponTouch )
		{
			Vector3 MousePos				= m_GameCamera.ScreenToWorldPoint(Input.mousePosition);
			MousePos.z						= 0;
			m_TouchPosition					= MousePos;

			float diffX						= m_TouchPosition.x - m_WeaponReadyPos.x;
			float diffY						= m_TouchPosition.y - m_WeaponReadyPos.y;
			// The factor converts radians to degrees, and negative results are wrapped so the
			// angle lies in [0, 360).
			float angle						= Mathf.Atan2( diffY, diffX ) * 57.29578f;

			if(angle < 0)
				angle						+= 360;

			float nArc						= angle;
			// The mark points opposite the pull, which is the direction the weapon will travel. A
			// pull down-left at 225 degrees shows the mark at 45 degrees.
			m_spDirMark.transform.rotation	= Quaternion.Euler( 0.0f, 0.0f, (nArc+180) % 360 );

			Vector3 Pos						= m_CurWeapon.transform.localPosition;
			float WeaponRadius				= m_spWeaponRange.width / 2;
			float TouchToMidDist			= Vector2.Distance(new Vector2(m_TouchPosition.x, m_TouchPosition.y), new Vector2(m_WeaponReadyPos.x, m_WeaponReadyPos.y));
			// Inside the range circle the weapon follows the touch. Outside it, the weapon is
			// projected onto the circle edge along the same angle, so with radius 100 at (0,0) a
			// touch at (300,0) puts it at (100,0).
			if(TouchToMidDist <= WeaponRadius)
			{
				Pos.x						= m_TouchPosition.x;
				Pos.y						= m_TouchPosition.y;
				m_CurWeapon.transform.localPosition		= Pos;
			}
			else
			{
				Pos.x						= m_WeaponReadyPos.x + Mathf.Cos( nArc * Mathf.Deg2Rad ) * WeaponRadius;
				Pos.y						= m_WeaponReadyPos.y + Mathf.Sin( nArc * Mathf.Deg2Rad ) * WeaponRadius;
				m_CurWeapon.transform.localPosition		= Pos;
			}
		}
		else
		{
			// Pans by the x distance from the press point. m_TouchPosition is not updated in this
			// branch, so every frame measures from that same point, and the result is clamped to
			// 0..m_CameraMaxPos.
			Vector3 MousePos				= m_GameCamera.ScreenToWorldPoint(Input.mousePosition);
			float DistX						= m_TouchPosition.x - MousePos.x;

			Vector3 Pos						= m_GameCamera.transform.position;
			Pos.x							+= DistX;

			if( Pos.x <= 0.0f )
				Pos.x						= 0.0f;

			if( Pos.x >= m_CameraMaxPos )
				Pos.x						= m_CameraMaxPos;

			m_GameCamera.transform.position	= Pos;
		}
	}

	/// <summary>
	/// Each shot gets a new weapon at the ready position. Its collider radius is doubled after Init
	/// to make it easier to grab, and the camera is snapped back to the start of the field.
	/// </summary>
	void SetCurWeapon()
	{
		GameObject GameObjWeapon		= Instantiate(Resources.Load("Over100/Prefabs/Hunting/HuntingWeapon")) as GameObject;
		m_WeaponList.Add(GameObjWeapon);

		m_CurWeapon						= GameObjWeapon.GetComponent<HuntingWeapon>();
		m_CurWeapon.transform.parent	= m_objHuntingSpacePrefab.transform;
		m_CurWeapon.transform.localPosition = m_WeaponReadyPos;

		m_CurWeapon.Init();
		m_CurWeapon.m_CircleCollider2D.radius	*= 2.0f;

		m_GameCamera.transform.position		= new Vector3(0.0f, 0.0f, -500.0f);
		m_GameCamera.orthographicSize		= 360.0f;
	}

	/// <summary>
	/// Ends the camera follow only. The next weapon comes from StopNiceMiss.
	/// </summary>
	public void StopThrowing()
	{
		m_IsThrowingWeapon				= false;
	}

	void RotateDir( float Angle )
	{
		// Keeps the direction angle within 1..90 degrees.
		if( Angle < 1.0f ) Angle		= 1.0f;
		if( Angle >= 90.0f ) Angle		= 90.0f;

		m_DirAngle						= Angle;
		m_spDirMark.transform.rotation	= Quaternion.Euler( 0.0f, 0.0f, m_DirAngle );
	}

	void ThrowWeapon()
	{
		Sound.Play(Sound.SND.AXTHROW);
		m_IsWeaponTouch					= false;

		float Radius						= Vector3.Distance( m_WeaponReadyPos, m_CurWeapon.transform.localPosition );
		// A pull shorter than a third of the range radius cancels the throw. For example, width
		// 300 gives radius 150 and a threshold of 50. The weapon snaps back, no weapon is used,
		// and its collider keeps the doubled grab radius.
		if( Radius < (m_spWeaponRange.width / 2) / 3 )
		{
			m_CurWeapon.transform.localPosition	= m_WeaponReadyPos;
			m_CurWeapon.m_TrailRenderer.enabled	= false;
			SetHunterAction( HUNTER_ACTION.Wait );
			return;
		}

		m_CurWeapon.m_CircleCollider2D.radius /= 2.0f;

		m_IsThrowingWeapon				= true;

		// Launch velocity is the vector back to the ready point times 0.042 times the pull
		// distance, so it grows with the square of the pull. A 100 unit pull to the left gives
		// (100,0) × 0.042 × 100 = (420,0).
		Vector3 diff					= m_WeaponReadyPos - m_CurWeapon.transform.localPosition;

		float fVectorSpeed				= 0.042f;
		m_CurWeapon.Throw(new Vector2(diff.x, diff.y) * fVectorSpeed * Radius);

		// Earlier weapons lose their trail and collider so they can no longer register hits.
		for(int i=0; i<m_WeaponList.Count; i++)
		{
			HuntingWeapon weapon		= m_WeaponList[i].GetComponent<HuntingWeapon>();
			if(weapon != m_CurWeapon)
			{
				weapon.m_TrailRenderer.enabled	= false;
				weapon.m_CircleCollider2D.enabled	= false;
			}
		}

		SetHunterAction( HUNTER_ACTION.Shoot );
	}

	void CheckCameraFollowing()
	{
		if( !m_IsThrowingWeapon )
			return;

		// The camera takes the weapon's local x, clamped to the field, with y fixed at 0 and its
		// own z kept.
		Vector3 Pos					= m_CurWeapon.transform.localPosition;
		
		if( Pos.x <= 0.0f )
			Pos.x					= 0.0f;
		if( Pos.x >= m_CameraMaxPos )
			Pos.x					= m_CameraMaxPos;
		Pos.y						= 0.0f;
		Pos.z						= m_GameCamera.transform.position.z;

		m_GameCamera.transform.position	= Pos;
	}

	/// <summary>
	/// Maps the hit position through the game camera's viewport into the UI camera's space, raises
	/// the icon by 100, then after 0.5 seconds tweens it over 0.5 seconds to the next success slot.
	/// The kill count must already be incremented, as Nice does.
	/// </summary>
	void StartFlyIcon( Vector3 Position )
	{
		GameObject UI_Root					= GameObject.Find("UI Root");

		GameObject Icon						= Instantiate(Resources.Load("Devil/Prefabs/Effect/RewardIcon")) as GameObject;
		Icon.transform.parent				= UI_Root.transform;
		Icon.transform.localScale			= new Vector3( 1.0f, 1.0f, 1.0f );

		Camera CamUI						= UI_Root.GetComponentInChildren<Camera>();
		Vector3 ViewPos						= m_GameCamera.WorldToViewportPoint( Position );
		Vector3 PrefabPos					= CamUI.ViewportToWorldPoint( ViewPos );
		Icon.transform.position				= new Vector3( PrefabPos.x, PrefabPos.y, 0.0f );

		Vector3 pos							= Icon.transform.localPosition;
		pos.y								+= 100;
		Icon.transform.localPosition		= pos;

		UITexture SuccessAnimal					= Icon.GetComponentInChildren<UITexture>();	
		Extern.ChangeUITextures( SuccessAnimal, "Devil/Textures/ProductIcon/icon_" + m_DinosaurKind, 1.0f );

		UILabel AnimalName						= Icon.GetComponentInChildren<UILabel>();	
		AnimalName.text							= string.Empty;

		TweenPosition FlyUp						= Icon.AddComponent<TweenPosition>();
		FlyUp.from								= Icon.transform.localPosition;
		FlyUp.to								= m_txSuccessIcon[m_HuntingSuccessCount-1].transform.localPosition;
		FlyUp.delay								= 0.5f;
		FlyUp.duration							= 0.5f;
		FlyUp.style								= UITweener.Style.Once;
		FlyUp.method							= UITweener.Method.Linear;
		FlyUp.eventReceiver						= gameObject;
		FlyUp.callWhenFinished					= "EndFlyIcon";
		m_FlyIcon								= Icon;
	}

	/// <summary>
	/// Uses the current kill count to pick the slot, so that count must not change between
	/// StartFlyIcon and this callback.
	/// </summary>
	void EndFlyIcon()
	{
		Destroy(m_FlyIcon);
		m_txSuccessIcon[m_HuntingSuccessCount-1].color		= new Color( 1.0f, 1.0f, 1.0f );
	}

	/// <summary>
	/// Any hit marks the shot as a success. Only an animal reporting m_IsDead is counted, flown to
	/// the UI and removed from m_DinosaurList, matched by its HuntingAnimal component.
	/// </summary>
	public void Nice( Vector3 Pos, HuntingAnimal Hitting_Dino )
	{
		m_IsSuccess					= true;
		
		if( Hitting_Dino.m_IsDead )
		{
			m_HuntingSuccessCount++;

			// 비행 아이템
			StartFlyIcon(Hitting_Dino.gameObject.transform.localPosition);

			for(int i=0; i<m_DinosaurList.Count; i++)
			{
				HuntingAnimal animal	= m_DinosaurList[i].GetComponent<HuntingAnimal>();
				if(animal == Hitting_Dino)
				{
					m_DinosaurList.RemoveAt(i);
				}
			}
		}

		m_baNiceMiss.renderer.enabled = true;
		// Placing the popup 1 unit lower in z puts it in front of the hit point.
		m_baNiceMiss.transform.position	= new Vector3(Pos.x, Pos.y, Pos.z - 1);
		m_baNiceMiss.Play("nice");

		float DelayTime					= 1.0f / m_baNiceMiss.animation["nice"].speed * m_baNiceMiss.animation["nice"].length;
		Invoke("StopNiceMiss", DelayTime);

		Sound.Play(Sound.SND.AXHIT);
	}

	public void Miss( Vector3 Pos )
	{
		m_IsSuccess					= false;

		m_baNiceMiss.renderer.enabled	= true;
		m_baNiceMiss.transform.parent	= m_objHuntingSpacePrefab.transform;
		m_baNiceMiss.transform.position	= new Vector3(Pos.x, Pos.y, Pos.z - 1);
		m_baNiceMiss.Play("miss");

		float DelayTime					= 1.0f / m_baNiceMiss.animation["miss"].speed * m_baNiceMiss.animation["miss"].length;
		Invoke("StopNiceMiss", DelayTime);

		Sound.Play(Sound.SND.AXMISS);
	}

	/// <summary>
	/// Runs after the nice or miss clip. A hit that clears every animal wins, and a hit that does
	/// not leads to the next weapon without using one up. A miss hides one axe, and on the last
	/// weapon ends the game, as a success if there was at least one kill.
	/// </summary>
	void StopNiceMiss()
	{
		m_baNiceMiss.Stop();
		m_baNiceMiss.renderer.enabled = false;

		if(m_IsSuccess == true)
		{
			if(m_DinosaurList.Count == 0)
			{
				InitGameResult(true);
				return;
			}
		}
		else
		{
			m_RemainWeaponCount--;
			m_spAxe[m_RemainWeaponCount].alpha	= 0.0f;
	
			if( m_RemainWeaponCount <= 0 )
			{
				if(m_HuntingSuccessCount > 0)
					InitGameResult(true);
				else
					InitGameResult(false);
				return;
			}
		}

		SetCurWeapon();
	}

	/// <summary>
	/// Returns true when any living animal is within 200 units on x of the given position.
	/// </summary>
	public bool IsAnimalAround( float MovePos )
	{
		for(int i=0; i<m_DinosaurList.Count; i++)
		{
			if(Mathf.Abs(MovePos - m_DinosaurList[i].transform.position.x) < 200.0f)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The clear banner plays only when all three animals are down. The popup, however, follows
	/// IsSuccess, so a partial result shows the gameover banner followed by the success popup. The
	/// banner is first moved to the camera's x.
	/// </summary>
	public void InitGameResult(bool IsSuccess)
	{
		m_IsGameOver				= true;

		m_baReadyGo.renderer.enabled= true;
		Vector3 Pos					= m_baReadyGo.transform.position;
		Pos.x						= m_GameCamera.transform.position.x;
		m_baReadyGo.transform.position = Pos;

		float DelayTime				= 0.0f;
		if(m_HuntingSuccessCount == MAX_HUNTING_COUNT)
		{
			Sound.Play(Sound.SND.GAMEWIN);
			m_baReadyGo.Play("clear");
			DelayTime				= 1.0f / m_baReadyGo.animation["clear"].speed * m_baReadyGo.animation["clear"].length;
		}
		else
		{
			Sound.Play(Sound.SND.GAMEFAIL);
			m_baReadyGo.Play("gameover");
			DelayTime				= 1.0f / m_baReadyGo.animation["gameover"].speed * m_baReadyGo.animation["gameover"].length;
		}

		if(IsSuccess == true)
		{
			Invoke("SuccessPopup", DelayTime);
			GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "사냥", "성공", 1);
		}
		else
		{
			Invoke("FailPopup", DelayTime);
			GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "사냥", "실패", 1);
		}
	}

	void SuccessPopup()
	{
		m_baReadyGo.renderer.enabled= false;

		GameObject UIManager		= new GameObject("ResultSuccessRewardTypePopup");
		m_SuccessPopup				= UIManager.AddComponent<ResultSuccessRewardTypePopup>();
		m_SuccessPopup.Init();
	}

	void FailPopup()
	{
		m_baReadyGo.renderer.enabled= false;

		GameObject UIManager		= new GameObject("ResultFailPopup");
		m_FailPopup					= UIManager.AddComponent<ResultFailPopup>();
		// The continue count is passed to the popup.
		m_FailPopup.Init(m_ContinueCount);
	}

	/// <summary>
	/// Pause is refused while a weapon is in flight. OkExit and CancelExit are the confirm box's
	/// two outcomes.
	/// </summary>
	public void ClickPause()
	{
		if( m_IsThrowingWeapon )
			return;

		m_IsPause					= true;

		Extern.ConfirmBox( Extern.GetMsg("MINIGAME_PAUSE"), OkExit, CancelExit );
	}

	/// <summary>
	/// Release only schedules destruction, so the rest of this method still runs. It resets the
	/// camera, which is a scene object found by name, then reports the result and ends the
	/// minigame.
	/// </summary>
	void OkExit()
	{
		Release();

		Vector3 Pos					= m_GameCamera.transform.position;
		Pos.x						= 0.0f;
		Pos.y						= 0.0f;
		m_GameCamera.transform.position	= Pos;

		WorldManager.GetPtr().SendBuildingGameResultPacket();
		WorldManager.GetPtr().EndMiniGame();
	}

	void CancelExit()
	{
		m_IsPause					= false;
	}

	/// <summary>
	/// Reopens play after a failure, keeping kills and surviving animals. Only the weapons, the axe
	/// icons and the weapon count are reset, and the continue count goes up.
	/// </summary>
	public void Continue()
	{
		m_IsGameOver				= false;
		m_ContinueCount ++;

		for( int i=0; i<m_WeaponList.Count; i++ )
		{
			Destroy(m_WeaponList[i] );
		}
		m_WeaponList.Clear();

		m_RemainWeaponCount			= 3;
		for( int i=0; i<m_RemainWeaponCount; i++ )
		{
			m_spAxe[i].alpha	= 1.0f;
		}
		SetCurWeapon();
	}
}
