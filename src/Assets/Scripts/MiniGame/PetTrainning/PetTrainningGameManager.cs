/*
 * Runs a pet-feeding mini-game. Init creates the pet, its heart gauge and the UI panel; after
 * that, each frame spawns food on a random timer, moves the pet back and forth, turns it on a tap,
 * and refreshes the egg countdown once a second. Food objects call EatFood, which adds points to a
 * counter. Each time the counter reaches 600, the excess is carried over and a heart icon flies to
 * the time gauge; the 600 is sent through PetManager only when the icon lands. Both exiting and
 * the end of the countdown call Release and then WorldManager.EndMiniGame.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

public class PetTrainningGameManager : MonoBehaviour {



	/// <summary>
	/// Points that fill the heart gauge. Reaching this value starts the fly icon, and this amount
	/// is sent when the icon lands.
	/// </summary>
	private const int		MAX_EAT_VALUE	= 600;
	
	public				Camera					m_GameCamera;

	private GameObject						m_objAdmob;
	private AdmobManager					m_AdmobManager;

	private GameObject						m_objAdmobFull;
	private AdmobManager					m_AdmobManagerFull;

	private GameObject						m_objPetSpacePrefab;	
	private GameObject						m_objUIPrefab;
	private GameObject						m_objPet;
	private GameObject						m_objGage;
	private GameObject						m_objFlyIcon;
	
	private UIProgressBar					m_pbHeartGage;
	private UIProgressBar					m_pbTimeGage;
	private UITexture						m_txEggIcon;
	private UILabel							m_lbRemainTime;
	private UILabel							m_lbEggEatValue;
	private UILabel							m_lbCurEatValue;

	private TweenAlpha						m_CurEatEffectTweenAlpha;
	private TweenPosition					m_CurEatEffectTweenPosition;
	
	private List<GameObject>				m_FoodList = new List<GameObject>();

	private BoneAnimation					m_baPet;
	private Pet								m_CurPet;	
	private int								m_EatFood;
	private float							m_CheckTime;
	
	/// <summary>
	/// Points by size, indexed Small, Middle, Big. A big heart gives 15, so 40 big hearts fill the
	/// gauge.
	/// </summary>
	private int[]							HEART_FOOD_VALUE = {3, 5, 15};
	/// <summary>
	/// The Middle entry is never used in play, because InsertNewFood only gives stars Small or Big
	/// sizes.
	/// </summary>
	private int[]							STAR_FOOD_VALUE = {20, 20, 40};
	
	/// <summary>
	/// Seconds until the next spawn. It starts at 0, so the first update spawns food at once.
	/// </summary>
	private float							m_InsertTime;
	/// <summary>
	/// Seconds since the pet last ate. UpdatePetMove goes back to the run animation after 0.5
	/// seconds.
	/// </summary>
	private float							m_EatTime;
	
	private PET_DIR							m_PetDir;
	private float							m_PetMoveSpeed;

	/// <summary>
	/// Seconds left of the double-spawn period set by StartAdmobFever.
	/// </summary>
	private float							m_AdmobFeverTime;
	private bool							m_IsAdmobFever;
	
	public enum	FOOD_KIND
	{
		Heart = 0,
		Star,
		
		Max,
	};
	
	public enum	FOOD_SIZE
	{
		Small = 0,
		Middle,
		Big,
		
		Max,
	};

	private enum PET_DIR
	{
		Left = 0,
		Right,
		
		Max,
	};



	private static PetTrainningGameManager m_Ptr = null;
	
	/// <summary>
	/// Returns the cached instance if there is one. Otherwise it finds one in the scene, and
	/// failing that it creates a new GameObject carrying this component.
	/// </summary>
	public static PetTrainningGameManager GetPtr()
	{
		if(m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(PetTrainningGameManager)) as PetTrainningGameManager;
		}
		
		if( m_Ptr == null )
		{
			GameObject go = new GameObject("PetTrainningGameManager");
			m_Ptr = go.AddComponent(typeof( PetTrainningGameManager )) as PetTrainningGameManager;
		}
		
		return m_Ptr;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// The back key takes the same path as the cancel button, so any partial points are sent
		// before the game ends.
		if( Input.GetKeyDown( KeyCode.Escape ))
		{
			ClickExit();
		}

		// All four steps use objects created by Init, so Init must run before the first frame's
		// update.
		UpdateInsertTime();
		UpdatePetTime();
		UpdateInput();
		UpdatePetMove();
	}

	/// <summary>
	/// Stops the banner and destroys every object this manager spawned, then its own GameObject.
	/// Callers end the mini-game right after this.
	/// </summary>
	public void Release()
	{
		m_AdmobManager.BannerStop();

		Object.Destroy( m_objAdmob );

		// The icon exists only between StartFlyIcon and EndFlyIcon, which sets the field back to
		// null.
		if( m_objFlyIcon != null )
		{
			iTween.Stop( m_objFlyIcon.gameObject );	
			Object.Destroy( m_objFlyIcon );
		}
			
		for( int i = 0; i < m_FoodList.Count; ++i )
			Object.Destroy( m_FoodList[i] );
		
		m_FoodList.Clear();
		
		Object.Destroy( m_objGage );
		Object.Destroy( m_objPet );
		Object.Destroy( m_objPetSpacePrefab );		
		Object.Destroy( m_objUIPrefab );	
		Object.Destroy( gameObject );
	}

	/// <summary>
	/// Resets the points, the one-second check timer and the fever state. It then builds the pet
	/// and UI, which read the pet's ID, egg and finish time.
	/// </summary>
	public void Init( Pet CurPet )
	{
		m_objFlyIcon = null;
		
		m_CurPet = CurPet;
		
		m_EatFood = 0;
		m_CheckTime = 0f;
		m_IsAdmobFever = false;
		m_AdmobFeverTime = 0f;
		
		// StartFlyIcon uses this camera to map the gauge position into UI space.
		m_GameCamera = GameObject.Find("Bg Camera").GetComponent<Camera>();

		InitPet();
		InitUI();

		// Two AdmobManager instances are made: the one initialised with true is the banner stopped
		// in Release, and the one with false shows the full-screen ad.
		m_objAdmob = new GameObject("Admob");
		m_AdmobManager = m_objAdmob.AddComponent( typeof( AdmobManager )) as AdmobManager;
		m_AdmobManager.Init( true );
		
		m_objAdmobFull = new GameObject("Admob");
		m_AdmobManagerFull = m_objAdmobFull.AddComponent( typeof( AdmobManager )) as AdmobManager;
		m_AdmobManagerFull.Init( false );
		ShowFullBanner();
		
		m_AdmobManagerFull.SetPetGame( true );
		
		GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "펫", "플레이", 1 );
	}

	private void ShowFullBanner()
	{
		// Retries once a second through Invoke until the full-screen ad reports success. The
		// retries also stop once StartAdmobFever destroys the manager's object.
		if( m_AdmobManagerFull != null && m_AdmobManagerFull.ShowFullBanner() == false )
			Invoke( "ShowFullBanner", 1f );
	}

	/// <summary>
	/// Removes the full-screen ad object and starts a 30-second period in which each spawn creates
	/// two foods instead of one.
	/// </summary>
	public void StartAdmobFever()
	{
		Object.Destroy( m_objAdmobFull );
		m_AdmobFeverTime = 30.0f;	
		m_IsAdmobFever = true;
	}

	private void InitPet()
	{
		m_objPetSpacePrefab = Instantiate( Resources.Load( "Over100/Prefabs/Pet/PetSpace") ) as GameObject;
		// The prefab name comes from the pet ID, so ID 3 loads Pet_3.
		m_objPet = Instantiate( Resources.Load( "Devil/Prefabs/Pet/Pet_" + m_CurPet.m_ID ) ) as GameObject;

		m_objPet.transform.parent = m_objPetSpacePrefab.transform;
		// The pet starts at x 0 and patrols between -640 and 640.
		m_objPet.transform.localPosition = new Vector3( 0.0f, -260.0f, 210.0f );
		float scaleFactor = 3.0f;
		Vector3 temp = m_objPet.transform.localScale;
		m_objPet.transform.localScale = temp * scaleFactor;
		m_objPet.layer = LayerMask.NameToLayer( "BG" );
		
		m_baPet = m_objPet.GetComponent<BoneAnimation>();
		m_baPet.Play("run");
		
		m_PetMoveSpeed = 4.5f;
		if( Random.Range( 0, 100 ) < 50 )
			ChangePetDir( PET_DIR.Left );
		else
			ChangePetDir( PET_DIR.Right );

		m_objGage = Instantiate( Resources.Load( "Over100/Prefabs/Pet/PetGage") ) as GameObject;
		m_objGage.transform.parent = m_objPetSpacePrefab.transform;
		
		// The gauge prefab's first progress bar and first label are used as the heart gauge and
		// the floating "+points" text.
		m_pbHeartGage = m_objGage.GetComponentInChildren<UIProgressBar>();
		m_pbHeartGage.value = 0f;

		m_lbCurEatValue = m_objGage.GetComponentInChildren<UILabel>();
		m_CurEatEffectTweenAlpha = m_lbCurEatValue.GetComponent<TweenAlpha>();
		m_CurEatEffectTweenPosition = m_lbCurEatValue.GetComponent<TweenPosition>();
		
		
		SetGagePos();
	}

	private void SetGagePos()
	{
		Vector3 temp = m_objPet.transform.localPosition;
		// Keeps the gauge 200 units above the pet. UpdatePetMove calls this every frame so the
		// gauge follows the pet.
		temp.y += 200.0f;
		m_objGage.transform.localPosition = temp;
	}

	private void InitUI()
	{
		m_objUIPrefab = Instantiate( Resources.Load( "Over100/Prefabs/Pet/PetUI_Panel") ) as GameObject;
		GameObject uiRoot = GameObject.Find("UI Root");
		m_objUIPrefab.transform.parent = uiRoot.transform;
		m_objUIPrefab.transform.localScale = new Vector3( 1f, 1f, 1f );
		m_objUIPrefab.transform.localPosition = new Vector3( 0f, 0f, 0f );

		m_pbTimeGage = m_objUIPrefab.GetComponentInChildren<UIProgressBar>();

		m_txEggIcon = m_objUIPrefab.GetComponentInChildren<UITexture>();
		m_txEggIcon.mainTexture = (Texture)Resources.Load( "Devil/Textures/PetIcon/egg_"+ m_CurPet.m_Egg );

		// The labels are matched by name. If either one is missing, the text assignments below
		// throw.
		UILabel[] allLabel = m_objUIPrefab.GetComponentsInChildren<UILabel>();
		
		foreach( UILabel label in allLabel )
		{
			if( label.name.Equals( "egg_eat" ) )
			{
				m_lbEggEatValue = label;
			}
			else if( label.name.Equals( "remain_time" ) )
			{
				m_lbRemainTime = label;
			}
		}
		
		m_lbEggEatValue.text = string.Empty;
		SetTextRemainTime();
		
		UIButton btnCancel = m_objUIPrefab.GetComponentInChildren<UIButton>();
		EventDelegate evtCancel = new EventDelegate( ClickExit );
		EventDelegate.Add( btnCancel.onClick, evtCancel );
	}

	private void SetTextRemainTime()
	{
		m_lbRemainTime.text = Extern.GetRemainderTimeFromString( m_CurPet.m_FinishTime );
		
		float remainTime = Extern.GetRemainderTimeFromSecond( m_CurPet.m_FinishTime );
		
		// Fraction of the egg time that has passed. For example, with a total of 3600 s and 900 s
		// remaining, the bar shows 0.75.
		m_pbTimeGage.value = 1f -  ( remainTime / m_CurPet.m_TotalEggTime );
	}

	private void UpdatePetTime()
	{
		m_CheckTime += Time.deltaTime;
		
		// Limits the checks to once a second. The timer is reset only on the continue path,
		// because the other path ends the game.
		if( m_CheckTime < 1f ) return;
		
		if( Extern.GetRemainderTimeFromSecond( m_CurPet.m_FinishTime )  <= 0 )
		{
			Release();
			WorldManager.GetPtr().EndMiniGame();
		}
		else
		{
			m_CheckTime = 0f;
			SetTextRemainTime();
		}
	}

	private void UpdateInput()
	{
		// Any press of the primary button turns the pet around.
		if(Input.GetMouseButtonDown(0) )
		{
			if( m_PetDir == PET_DIR.Left )
				ChangePetDir( PET_DIR.Right );
			else
				ChangePetDir( PET_DIR.Left );
		}
	}

	private void UpdatePetMove()
	{
		Vector3 temp = m_objPet.transform.localPosition;
		
		// Moves 4.5 units per frame, so the speed depends on the frame rate. Starting from 0, the
		// 143rd step reaches 643.5, which is past the bound, and the pet then reverses.
		if( m_PetDir == PET_DIR.Left )
		{
			temp.x -= m_PetMoveSpeed;
			if( temp.x <= -640.0f )
				ChangePetDir( PET_DIR.Right );
		}
		else
		{
			temp.x += m_PetMoveSpeed;
			if( temp.x >= 640.0f )
				ChangePetDir( PET_DIR.Left );
		}
		
		m_objPet.transform.localPosition = temp;
		SetGagePos();
		
		m_EatTime += Time.deltaTime;
		// Goes back to the run animation 0.5 seconds after EatFood played "heart".
		if( m_EatTime >= 0.5f )
		{
			m_baPet.Play("run");
		}
	}

	private void UpdateInsertTime()
	{
		// The fever countdown runs before the spawn check, so a spawn on the frame it expires is
		// single.
		if( m_IsAdmobFever == true )
		{
			m_AdmobFeverTime -= Time.deltaTime;
			if( m_AdmobFeverTime <= 0f )
				m_IsAdmobFever = false;
		}
		
		m_InsertTime -= Time.deltaTime;
		if( m_InsertTime > 0 ) return;
		
		if( m_IsAdmobFever == true )
		{
			for( int i = 0; i < 2; ++i)
				InsertNewFood();
		}
		else
		{
			InsertNewFood();
		}
		
		// Next spawn comes after 0.5 to 1.5 seconds.
		m_InsertTime = Random.Range( 0.5f, 1.5f );
	}

	private void ChangePetDir( PET_DIR CurDir )
	{
		m_PetDir = CurDir;
		if( m_PetDir == PET_DIR.Left )
			m_baPet.transform.rotation = Quaternion.Euler(0, 0f, 0f );
		else
			m_baPet.transform.rotation = Quaternion.Euler(0, 180f, 0f );
	}

	private void InsertNewFood()
	{
		FOOD_KIND kind;
		FOOD_SIZE size;
		
		// 하트의 비율 90 %
		int result = Random.Range( 0, 100 );
		if( result < 90 )
		{
			kind = FOOD_KIND.Heart;		
		}
		else
		{
			kind = FOOD_KIND.Star;
		}
		
		
		// 사이즈의 비율
		if( kind == FOOD_KIND.Heart )
		{
			// The integer range 0 to 89 gives Small 50/90, Middle 35/90 and Big 5/90 of hearts. A
			// roll of 87, for example, gives Big.
			int size_Ratio = Random.Range( 0, 90 );
			if( size_Ratio < 50 )
				size = FOOD_SIZE.Small;
			else if( size_Ratio >= 50 && size_Ratio < 85 )
				size = FOOD_SIZE.Middle;
			else
				size = FOOD_SIZE.Big;
		}
		else
		{
			// Stars split evenly between Small and Big and are never Middle.
			int size_Ratio = Random.Range( 0, 10 );
			if( size_Ratio < 5 )
				size = FOOD_SIZE.Small;
			else
				size = FOOD_SIZE.Big;	
		}
		
		GameObject temp;
		
		if( kind == FOOD_KIND.Heart )
			temp = Instantiate( Resources.Load("Over100/Prefabs/Pet/pet_food_heart" ) ) as GameObject;
		else
			temp = Instantiate( Resources.Load("Over100/Prefabs/Pet/pet_food_star" ) ) as GameObject;
		
		temp.transform.parent = m_objPetSpacePrefab.transform;
		
		if( size == FOOD_SIZE.Small )
			temp.transform.localScale = new Vector3( 0.6f, 0.6f, 0.6f );
		else if( size == FOOD_SIZE.Middle )
			temp.transform.localScale = new Vector3( 1f, 1f, 1f );
		else
			temp.transform.localScale = new Vector3( 1.4f, 1.4f, 1.4f );
		
		PetFood food = temp.GetComponent<PetFood>();
		// The food receives its kind and size as integers, together with the pet's name, and later
		// reports them back through EatFood.
		food.Init( (int)kind, (int)size, "Pet_" + m_CurPet.m_ID );
		
		// Tracked so that Release can destroy leftover food. Each food removes itself through
		// RemovePetFood.
		m_FoodList.Add( temp );

	}

	/// <summary>
	/// Any size other than Small or Middle is scored as Big, and any kind other than Heart is
	/// scored as a Star.
	/// </summary>
	public void EatFood( int Kind, int Size )
	{
		int addValue = 0;
		if( Kind == (int)FOOD_KIND.Heart )
		{
			if( Size == (int)FOOD_SIZE.Small )
				addValue = HEART_FOOD_VALUE[0];
			else if( Size == (int)FOOD_SIZE.Middle )
				addValue = HEART_FOOD_VALUE[1];
			else
				addValue = HEART_FOOD_VALUE[2];
		}
		else
		{
			if( Size == (int)FOOD_SIZE.Small )
				addValue = STAR_FOOD_VALUE[0];
			else if( Size == (int)FOOD_SIZE.Middle )
				addValue = STAR_FOOD_VALUE[1];
			else
				addValue = STAR_FOOD_VALUE[2];
		}
		
		m_EatFood += addValue;
		
		m_lbCurEatValue.text = "+" + addValue;
		m_CurEatEffectTweenAlpha.ResetToBeginning();
		m_CurEatEffectTweenAlpha.PlayForward();
		m_CurEatEffectTweenPosition.ResetToBeginning();
		m_CurEatEffectTweenPosition.PlayForward();
		
		// Carries the overflow: at 590, a big star adds 40, giving 630, which leaves 30 and a
		// gauge of 0.05. One subtraction is enough because no food gives more than 40.
		if( m_EatFood >= MAX_EAT_VALUE )
		{
			m_EatFood -= MAX_EAT_VALUE;
			Vector3 heartGagePos = m_pbHeartGage.transform.localPosition;
			
			//하트 이펙트
			StartFlyIcon( heartGagePos );
		}
		
		m_pbHeartGage.value = (float)m_EatFood / (float)(MAX_EAT_VALUE);
		
		m_baPet.Play("heart");
		m_EatTime = 0f;

		Sound.Play( Sound.SND.PETHEART );
	}

	private void StartFlyIcon( Vector3 Position )
	{

		GameObject uiRoot = GameObject.Find("UI Root");
		GameObject flyIcon = Instantiate( Resources.Load( "Devil/Prefabs/Effect/RewardIcon" ) ) as GameObject;
		flyIcon.transform.parent = uiRoot.transform;
		flyIcon.transform.localScale = new Vector3( 1f, 1f, 1f );
		
		Camera tempCamera = uiRoot.GetComponentInChildren<Camera>();
		// Converts the point from the background camera's viewport into the UI camera's world
		// space, so the icon appears over the gauge.
		Vector3 newPos = m_GameCamera.WorldToViewportPoint( Position );			
		Vector3 newPosInUIRoot =  tempCamera.ViewportToWorldPoint( newPos );

		flyIcon.transform.position = new Vector3( newPosInUIRoot.x, newPosInUIRoot.y, 0f );

		UITexture flyUITexture = flyIcon.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures( flyUITexture, "Over100/Textures/HeartIcon", 1f );
		
		UILabel flyLabel =  flyIcon.GetComponentInChildren<UILabel>();
		flyLabel.text = string.Empty;
		
		// When the tween finishes, it calls EndFlyIcon on this object by name.
		TweenPosition tweenPos = flyIcon.AddComponent<TweenPosition>();
		tweenPos.from = flyIcon.transform.localPosition;
		tweenPos.to = m_pbTimeGage.transform.localPosition;
		tweenPos.delay = 0.2f;
		tweenPos.duration = 1f;
		tweenPos.style = UITweener.Style.Once;
		tweenPos.method = UITweener.Method.Linear;
		tweenPos.eventReceiver = gameObject;
		tweenPos.callWhenFinished = "EndFlyIcon";
		
		m_objFlyIcon = flyIcon;

		Sound.Play( Sound.SND.PETTIME );
	}

	private void EndFlyIcon()
	{
		Destroy( m_objFlyIcon );
		m_objFlyIcon = null;
		
		
		// The full 600 is sent only here. Points carried into m_EatFood are sent separately by
		// ClickExit.
		PetManager.GetPtr().SendPetPlayPacket( m_CurPet.m_ID, MAX_EAT_VALUE );
		
		
		//시간 감소!
		TweenScale scaleEffect = m_txEggIcon.GetComponent<TweenScale>();
		scaleEffect.ResetToBeginning();
		scaleEffect.PlayForward();
		

		m_lbEggEatValue.text = "-10m";
		
		TweenAlpha alphaEffect = m_lbEggEatValue.GetComponent<TweenAlpha>();
		alphaEffect.ResetToBeginning();
		alphaEffect.PlayForward();
	}

	/// <summary>
	/// Called from outside this class, presumably by the food objects, so that Release does not
	/// destroy objects that are already gone.
	/// </summary>
	public void RemovePetFood( GameObject Obj )
	{
		m_FoodList.Remove( Obj );
	}

	private void ClickExit()
	{
		// Sends only the points not yet sent by EndFlyIcon, and only when there are some.
		if( m_EatFood > 0 )
			PetManager.GetPtr().SendPetPlayPacket( m_CurPet.m_ID, m_EatFood );

		Release();
		WorldManager.GetPtr().EndMiniGame();
	}
}
