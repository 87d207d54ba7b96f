/*
 * Runs one pet on the tile map: it spawns the pet prefab, idles through random wait clips,
 * sometimes wanders to a random walkable tile, and opens a PetStateBox when clicked. SetTarget
 * gets a tile path from FindPath. Move then tweens the object one tile at a time, and DoneMove,
 * called by iTween, re-arms the next step through m_bDoneMove. Move fires the stored
 * PetCallBackFunc once the path is empty. The server's next_time sets m_FinishTime, and a time
 * already passed puts the pet in REWARD, which shows the harvest clip and an egg balloon.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class Pet : MonoBehaviour 
{
	/// <summary>
	/// Seconds per straight tile step; diagonal steps take this times 1.414.
	/// </summary>
	private const float MOVE_SPEED = 0.6f;

	private PetCallBackFunc m_PetFunc;

	public PetState m_State;
	public int m_ID;
	public int m_Egg;
	public int m_TotalEggTime;
	public DateTime m_FinishTime;

	private PetMotion m_CurMotion;

	public Vector2 m_CurTile = Vector2.zero;
	private Vector2 m_TargetTile = Vector2.zero;
	/// <summary>
	/// True when Move may start the next step. It is cleared while a tween runs and after the
	/// arrival callback fires, so the callback runs once per path.
	/// </summary>
	private bool m_bDoneMove = true;

	public GameObject m_Obj;
	private SmoothMoves.BoneAnimation m_Bone;

	/// <summary>
	/// Remaining tiles to visit; Move consumes them from index 0.
	/// </summary>
	private List<TILE> m_Path;

	public GameObject m_Balloon;
	
	GameObject m_ClickPet;

	void Start() 
	{
	
	}

	void Update() 
	{
		// Animation and movement update before the UI check, so the pet keeps moving while the
		// pointer is over a widget.
		CheckPetMotion();
		Move();

		// 클릭 감지하기.
		
		if( UICamera.hoveredObject != null )
			return;
		
		if( Input.GetMouseButtonDown(0) && Camera.main != null  )
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if( Physics.Raycast(ray, out hitInfo, 1000) )
			{
				if( hitInfo.collider.gameObject == m_Obj || hitInfo.collider.gameObject == m_Balloon )
				{
					m_ClickPet = hitInfo.collider.gameObject;
				}
			}
		}
		
		// The release must hit the same object that was pressed, either the pet body or its
		// balloon. m_ClickPet resets on every release.
		if( Input.GetMouseButtonUp(0) )
		{
			if( Camera.main != null)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hitInfo;
				if( Physics.Raycast(ray, out hitInfo, 1000) )
				{
					if( hitInfo.collider.gameObject == m_ClickPet )
					{
						ClickPet();
					}
				}
			}
			m_ClickPet = null;
		}
	}
	
	public void ClickPet()
	{
		if( m_Path != null )
		{
			// Clearing the path stops further steps. A tween still running will, on arrival, fire
			// the stored callback; StopRun only replaces RUN, so the LOVE motion set next
			// survives.
			m_Path.Clear();
		}

		SetPetMotion( PetMotion.LOVE );
		
		GameObject popup = new GameObject("PetStateBox");
		PetStateBox state = popup.AddComponent(typeof(PetStateBox)) as PetStateBox;
		state.InitPetStateBox( this );
	}

	void CheckPetMotion()
	{
		if( m_Bone == null )
			return;
		
		// Only idle motions roll a new action, and only after the current clip ends; RUN, LOVE and
		// HARVEST stay until other code changes them.
		if( ( m_CurMotion == PetMotion.WAIT_0 ) || ( m_CurMotion == PetMotion.WAIT_1 ) || ( m_CurMotion == PetMotion.WAIT_2 ) )
		{
			if( !m_Bone.isPlaying )
			{
				// Rolls 0-24, 25-49 and 50-74 pick a wait clip, and 75-99, a quarter of rolls,
				// walks the pet to a random walkable tile.
				int rand = UnityEngine.Random.Range(0, 100);
				if( rand >= 0 && rand < 25 )
				{
					SetPetMotion(PetMotion.WAIT_0);
				}
				else if( rand >= 25 && rand < 50 )
				{
					SetPetMotion(PetMotion.WAIT_1);
				}
				else if( rand >= 50 && rand < 75)
				{
					SetPetMotion(PetMotion.WAIT_2);
				}
				else
				{
					SetTarget( SetMovePos() , new PetCallBackFunc(StopRun) );
				}
			}
		}
	}

	public void InitPet( GameObject parent , SimpleJSON.JSONNode data )
	{
		// PLAY is set first so that SetFinishTime can change it to REWARD; the branch below
		// depends on that order.
		m_State = PetState.PLAY;
		m_ID = data["pet_id"].AsInt;
		SetFinishTime( data["next_time"].Value );
		CreatePet( parent  , SetPosition() );
		if( m_State == PetState.PLAY )
		{
			SetPetMotion( PetMotion.WAIT_0 );
		}
		else
		{
			SetPetMotion( PetMotion.HARVEST );
		}
	}

	public void UpdatePet( SimpleJSON.JSONNode data )
	{
		m_State = PetState.PLAY;
		m_ID = data["pet_id"].AsInt;
		SetFinishTime( data["next_time"].Value );
		
		if( m_State == PetState.PLAY )
		{
			// Going back to PLAY removes any balloon shown for REWARD.
			Destroy(m_Balloon);
			SetPetMotion( PetMotion.WAIT_0 );
		}
		else
		{
			SetPetMotion( PetMotion.HARVEST );
		}
	}

	public void SetTarget( Vector2 pos , PetCallBackFunc func )
	{
		// Targeting the current tile does nothing and keeps the previous path and callback.
		if( pos == m_CurTile )
		{
			return;
		}

		m_TargetTile = pos;
		// Setting this flag lets the next Move call start the new path.
		m_bDoneMove = true;
		FindPath path = new FindPath();
		m_Path = path.Find( m_CurTile , m_TargetTile );
		path = null;
		SetPetMotion( PetMotion.RUN );
		m_PetFunc = func;
	}

	// 공방에서 펫을 새롭게구입해서 생성.
	public void InitPetFromBuy( GameObject parent , SimpleJSON.JSONNode data , Vector2 pet_pos )
	{
		m_State = PetState.PLAY;
		m_ID = data["pet_id"].AsInt;
		SetFinishTime( data["next_time"].Value );
		// The pet appears at the dragon pet's worker point, but its tile is set to pet_pos. It
		// then walks to tile (30,9) and switches to WAIT_0 on arrival via ReadyWorker.
		CreatePet( parent , MapTile.GetPosFromWork( WorldManager.GetPtr().m_DragonPet.m_WorkerPoint , 0 ) );
		m_CurTile = pet_pos;
		Vector2 pos = new Vector2( 30,9 );
		SetTarget( pos , new PetCallBackFunc(ReadyWorker) );
	}

	void ReadyWorker( Pet pet )
	{
		SetPetMotion( PetMotion.WAIT_0 );
	}

	public void SetFinishTime( string time )
	{
		Pets pet =  Extern.m_Parse.GetPet(m_ID);
		m_Egg = pet.GiftType;
		m_TotalEggTime = pet.Gifttime;
		// The string must match this pattern exactly or ParseExact throws. A finish time at or
		// before Extern.GetCurTime() switches the pet to REWARD.
		m_FinishTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		TimeSpan gab = m_FinishTime - Extern.GetCurTime();
		if( gab.TotalSeconds <= 0 )
		{
			m_State = PetState.REWARD;
		}
	}

	void CreatePet( GameObject parent , Vector3 pos )
	{
		m_bDoneMove = true;
		// The prefab path comes from the pet id, so id 5 loads Pet_5. m_Bone must be set here
		// before any SetPetMotion call.
		m_Obj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Pet/Pet_"+m_ID) );
		m_Obj.transform.position = pos;
		m_Obj.transform.parent = parent.transform;
		
		m_Bone = m_Obj.GetComponent<SmoothMoves.BoneAnimation>();
	}

	public void SetPetMotion( PetMotion motion )
	{
		m_CurMotion = motion;
		
		switch( m_CurMotion )
		{
			case PetMotion.WAIT_0:
				m_Bone.Play("wait_1");
				break;
			case PetMotion.WAIT_1:
				m_Bone.Play("wait_2");
				break;
			case PetMotion.WAIT_2:
				m_Bone.Play("wait_3");
				break;
			case PetMotion.RUN:
				m_Bone.Play("run");
				break;
			case PetMotion.LOVE:
				m_Bone.Play("heart");
				break;
			case PetMotion.HARVEST:
				m_Bone.Play("ready");

				if( m_Balloon == null )
				{
					// The balloon is built once and parented to the pet, so later HARVEST calls
					// only replay the clip.
					m_Balloon = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Harvest/CharBalloon") );
					m_Balloon.name = "PetBalloon_"+m_ID;
					m_Balloon.transform.parent = m_Obj.transform;
					Vector3 pos = m_Obj.transform.position;
					pos.y = pos.y + 100.0f;
					// z becomes 2z - 0.1, so -10 gives -20.1. The depth below is -(100 + (int)z),
					// here -(100 - 20) = -80.
					pos.z = pos.z + (pos.z-0.1f);
					m_Balloon.transform.position = pos;

					int depth = -(100+(int)pos.z);
					UIPanel panel = m_Balloon.GetComponent<UIPanel>();
					panel.depth = depth;
					
					UITexture icon = m_Balloon.GetComponentInChildren<UITexture>();
					Extern.ChangeUITextures( icon , "Devil/Textures/PetIcon/egg_"+m_Egg , 0.4f );
				}
				break;
		}
	}

	Vector2 SetMovePos()
	{
		Vector2 targetpos = Vector2.zero;
		// Draws tiles with x in 3-51 and y in 5-24 and returns only once one passes CheckMovePath.
		while(true)
		{
			targetpos.x = UnityEngine.Random.Range(3, 52);
			targetpos.y = UnityEngine.Random.Range(5, 25);
			if( CheckMovePath(targetpos) )
				break;
		}
		return targetpos;
	}

	void StopRun( Pet pet )
	{
		if( m_CurMotion == PetMotion.RUN )
		{
			pet.SetPetMotion(PetMotion.WAIT_0);
		}
	}

	Vector3 SetPosition()
	{
		while(true)
		{
			// Draws a start tile with x and y in 10-39 until one is walkable.
			m_CurTile.x= UnityEngine.Random.Range(10, 40);
			m_CurTile.y = UnityEngine.Random.Range(10, 40);
			if( CheckMovePath(m_CurTile) )
				break;
		}
		// 펫 번호로 계산해서 고유한 위치 값을 잡는다.
		int param = m_ID/10 + m_ID%100;
		return MapTile.GetPosFromWork(m_CurTile, param);
	}

	bool CheckMovePath( Vector2 pos )
	{
		// Keys are "x_y" built from the float coordinates, so (12,7) gives "12_7". A tile value of
		// 0 means the pet can't stand there.
		string key = pos.x + "_" + pos.y;
		if( Extern.m_TileInfo[key].AsInt == 0 )
		{
			return false;
		}
		return true;
	}

#region MOVE_METHOD
const float LIMIT_TILE = 1.4f;
	public void Move()
	{
		if( m_Path == null )
		{
			return;
		}

		if( m_bDoneMove )
		{
			if( m_Path.Count > 0 )
			{
				m_bDoneMove = false;
				// Rotates 180 degrees about y when the next tile has the same or larger x, and
				// back to 0 when it is smaller.
				if( m_CurTile.x <= m_Path[0].Pos.x )
				{
					m_Obj.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);		// z
				}
				else if( m_CurTile.x > m_Path[0].Pos.x )
				{
					m_Obj.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);		// z
				}
				Vector3 pos = MapTile.GetPos(m_Path[0].Pos);
				float distance = Vector2.Distance(m_CurTile , m_Path[0].Pos );
				// A diagonal step of about 1.414 tiles exceeds LIMIT_TILE and takes 1.414 times as
				// long, keeping speed even. A straight step of 1 takes MOVE_SPEED.
				if(  distance > LIMIT_TILE )
				{
					// The tile goes to DoneMove as oncompleteparams because it is removed from
					// m_Path right after.
					iTween.MoveTo( m_Obj , iTween.Hash("x" , pos.x , "y" , pos.y , "z" , pos.z ,"time" , MOVE_SPEED*1.414f , "easetype" , "linear" , "oncomplete" , "DoneMove" , "oncompletetarget" , gameObject , "oncompleteparams" , m_Path[0].Pos));	
				}else
				{
					iTween.MoveTo( m_Obj , iTween.Hash("x" , pos.x , "y" , pos.y , "z" , pos.z ,"time" , MOVE_SPEED , "easetype" , "linear" , "oncomplete" , "DoneMove" , "oncompletetarget" , gameObject , "oncompleteparams" , m_Path[0].Pos));	
				}
				m_Path.RemoveAt(0);
			}
			else
			{
				// Cleared so that the callback fires only once until SetTarget sets the flag
				// again.
				m_bDoneMove = false;
				if( m_PetFunc != null )
				{
					m_PetFunc( this );
				}
			}
		}
	}

	private void DoneMove( Vector2 pos )
	{
		m_bDoneMove = true;
		m_CurTile = pos;
		// Snaps to the tile position with offset 0 after the tween.
		m_Obj.transform.position = MapTile.GetPosFromWork(m_CurTile, 0);
	}
#endregion
}
