/*
 * Runs one on-map worker character: it is set up from a server JSON node, shows a motion through a
 * reloaded prefab and bone animation, walks tile paths, and answers taps. InitWorker or
 * InitWorkerFromBuy fills the id, timers and home tile, then SetMotion picks a motion; SetMotion
 * calls LoadPrefabs to rebuild m_Obj and m_Bone whenever the motion changes. Walking is split into
 * steps: SetTarget stores a FindPath result in m_Path, each Move call starts at most one iTween
 * step, and iTween calls DoneMove, which sets m_bDoneMove and lets the next step begin. A tap on a
 * worker that is waiting with a harvest sends a collect request, and RecvCollectPacket replays the
 * harvest motion to credit quests before returning the worker to WAIT.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using SmoothMoves;
using SimpleJSON;

public class Worker : MonoBehaviour
{
	/// <summary>
	/// Set to HARVEST when the finish time has passed, to IDLE when there is no finish time or
	/// after a collect; InitWorker leaves it untouched while work is still running.
	/// </summary>
	public WorkerState m_State;

	private string	m_szName;

	public int		m_ID;				//캐릭터 ID
	public BuildingNames m_Building;	//건설되어있는 건물
	public int		m_Tool;				//만들고 있는 도구
	public int		m_Resource;			//생산하고있는 자원
	private int		m_Hp;				//개인 피로 수치
	private int		m_MaxHp;			//개인 최대 피로 수치
	public DateTime	m_FinishTime;		//제작완료 시간
	public int		m_MakeTime;			//만드는시간
	private KeyValuePair<TreasureItems, int> m_WishItem;	//원하는 보물
	/// <summary>
	/// Seconds per straight one-tile tween; SetTarget overwrites it on every call, and a diagonal
	/// step takes 1.414 times this.
	/// </summary>
	private float	MOVE_SPEED = 0.3f;

	public GameObject m_Obj;					//일꾼 오브젝트
	public GameObject m_Balloon;				//말풍선 오브젝트
	public UILabel	m_BalloonLabel;				//대화 보여지는 시간
	/// <summary>
	/// Move treats index 0 as the next tile and removes it once that step starts; null means Move
	/// does nothing.
	/// </summary>
	private List<TILE> m_Path;					//최단거리 경로
	private BoneAnimation m_Bone;				//뼈대 애니메이션
	/// <summary>
	/// Called once with this worker when m_Path runs out, and replaced on each SetTarget.
	/// </summary>
	private WorkerCallBackFunc m_WorkerFunc;	//이동시 이벤트
	public  TimeSpan m_RemainingTime;
	/// <summary>
	/// Random.Range on ints excludes the upper bound, so wander targets fall in x 25..37 and y
	/// 9..18.
	/// </summary>
	public Vector2	m_StartTile = new Vector2(25, 9);	//일꾼 돌아다닐수 있는 시작타일 모서리
	public Vector2	m_EndTile = new Vector2(38, 19);	//일꾼 돌아다닐수 있는 끝타일 모서리
	public Vector2	m_StartPos = new Vector2(0.0f, 0.0f);		//일꾼 시작 위치
	/// <summary>
	/// Changes only when a step's tween finishes (DoneMove), so during a step it still holds the
	/// tile being left; IsWorkerTile checks other workers against this value.
	/// </summary>
	public Vector2	m_CurTile = new Vector2(0.0f, 0.0f);		//현재 타일
	private Vector2	m_TargetTile = new Vector2(0.0f, 0.0f);	//목표 타일
	/// <summary>
	/// True means Move may start the next step; Move sets it false at each step and at arrival, so
	/// the arrival callback fires once.
	/// </summary>
	private bool	m_bDoneMove = true;			//다음타일 이동 처리
	public WorkerMotion m_CurMotion = WorkerMotion.NONE;	//현재 모션 상태
	/// <summary>
	/// Used as the animation name for the farm motions, so 0 plays the clip "0".
	/// </summary>
	private int		m_SubMotion = 0;			//최근 상태
	
	public GameObject  m_Focus;					// 포커스 이펙트

	private GameObject m_Parent;				//아바타 부모
	private GameObject m_ClickWorker;			//클릭으로 선택된 오브젝트
	private HarvestType m_Harvest;				// the waiting harvest's kind (it counts toward the quests as it is collected)

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Runs before the UI check so that idle and hunting animations keep cycling while the
		// pointer is over UI.
		CheckWorkerMotion();

		if(UICamera.hoveredObject != null)		//버튼 등 UI를 클릭했을 경우엔 밑으로 진행되지않음
			return;

		//캐릭터 터치
		if(Input.GetMouseButtonDown(0))
		{
			// Press and release must both raycast onto the same worker or balloon collider to
			// count as a tap, so a press that ends elsewhere does nothing.
			if(Camera.main != null)
			{
				Ray myRay = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if(Physics.Raycast(myRay, out hit, 1000.0f))
				{
					if((hit.collider).gameObject == m_Obj || (hit.collider).gameObject == m_Balloon)
						m_ClickWorker = (hit.collider).gameObject;
				}
			}
		}
		if(Input.GetMouseButtonUp(0))
		{
			if(Camera.main != null)
			{
				Ray myRay = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if(Physics.Raycast(myRay, out hit, 1000.0f))
				{
					if((hit.collider).gameObject == m_ClickWorker)
						ClickWorker();
				}
			}
			// Cleared on every release, hit or miss, so a tap always needs a fresh press.
			m_ClickWorker = null;
		}
	}

	//포커싱
	public GameObject SetFocus()
	{
		// The focus effect is placed 20 up and 10 nearer in z than the character; the method
		// returns the worker object, not the effect.
		Vector3 f_Pos = m_Obj.transform.position;
		f_Pos.y += 20;	f_Pos.z -= 10;

		m_Focus = Instantiate(Resources.Load("Devil/Prefabs/Popup/Map_Focus")) as GameObject;
		m_Focus.transform.position = f_Pos;

		return m_Obj;
	}

	//포커싱 삭제
	private void DeleteFocus()
	{
		Destroy(m_Focus);
	}

	//일꾼 데이터 세팅
	public void InitWorker(GameObject parent, JSONNode data)
	{
		// Reset so that farm motions start from clip "0" on every init.
		m_SubMotion = 0;

		//일꾼 id, 피로도, 설치된 건물, 완료시간, 만들고있는 도구, 획득한 자원
		m_ID = data["worker_id"].AsInt;
		m_Hp = data["hp"].AsInt;
		m_Building = (BuildingNames)data["building"].AsInt;
		m_Resource = data["product"].AsInt;
		m_Tool = data["tool"].AsInt;
		m_RemainingTime = new TimeSpan();
		HarvestType harvest_type = HarvestType.NONE;
		// An empty finish_time means the worker is idle; a time still in the future leaves m_State
		// unchanged; a time already past turns the worker into a waiting harvest.
		string finish = data["finish_time"].Value;
		if(finish.Length > 0)
		{
			m_FinishTime = DateTime.ParseExact(finish, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			m_RemainingTime = m_FinishTime - Extern.GetCurTime();
			// Example: finish 10:00 and current time 10:05 give -5 minutes, so the harvest type is
			// worked out and the state becomes HARVEST.
			if(m_RemainingTime.TotalSeconds <= 0)
			{
				//보상 종류는 무엇인지 판단
				if(data["product"].AsInt > 0)
				{
					// A product outranks a tool; the product's recipe type picks the harvest icon
					// and animation.
					ResourceRecipe recipe = Extern.m_Parse.GetProduction((ProductionList)data["product"].AsInt);
					switch (recipe.Type)
					{
					case ProductTypes.ROCK :
						harvest_type = HarvestType.MINERAL;
						break;
					case ProductTypes.TREE :
						harvest_type = HarvestType.WOOD;
						break;
					case ProductTypes.DINO :
					case ProductTypes.MUTATION :
						harvest_type = HarvestType.MEAT;
						if(recipe.Type == ProductTypes.MUTATION)
						{
							// Mutation products also go onto the dinosaur manager's removal list.
							DinosaurManager.GetPtr().m_RemoveDinoList.Add(data["product"].AsInt);
						}
						break;
					case ProductTypes.CROP :
						harvest_type = HarvestType.FARM;
						break;
					}
				}
				else if(data["tool"].AsInt > 0)
				{
					harvest_type = HarvestType.TOOLKIT;
				}

				// A worker with a finished job is treated as back at the bonfire, whatever
				// building the server sent.
				m_Building = BuildingNames.BONEFIRE;
				m_State = WorkerState.HARVEST;
			}
		}
		else
		{
			m_State = WorkerState.IDLE;
		}

		// Make time is looked up for any worker with a product or tool, whatever the state.
		if(data["product"].AsInt > 0)
		{
			ResourceRecipe recipe = Extern.m_Parse.GetProduction((ProductionList)data["product"].AsInt);
			m_MakeTime = WorldManager.GetPtr().GetMakeTime(recipe.ID, ITEM_TYPE.RESOURCE, recipe.WorkTime);
		}
		else if(data["tool"].AsInt > 0)
		{
			ToolRecipe recipe = Extern.m_Parse.GetToolRecipe((ToolItems)data["tool"].AsInt);
			m_MakeTime = WorldManager.GetPtr().GetMakeTime(recipe.ID, ITEM_TYPE.TOOL, recipe.MakeTime);
		}

		//시작 위치, 종료위치
		string worker_id = m_ID.ToString();
		// Home tile from the start table, keyed by the worker id as a string.
		Vector2 worker_pos = new Vector2((float)Extern.m_WorkerStart[worker_id]["x"].AsInt, (float)Extern.m_WorkerStart[worker_id]["y"].AsInt);

		m_Parent = parent;
		m_bDoneMove = true;
		m_StartPos = m_CurTile = worker_pos;

		// Only bonfire workers get a motion here; others are left with no prefab until a caller
		// sets one.
		if(m_Building == BuildingNames.BONEFIRE)
		{
			//수행할 모션, 수확물 타입
			if(m_State == WorkerState.HARVEST)
				SetMotion(WorkerMotion.HARVEST_WAIT, harvest_type);
			else
				SetMotion(WorkerMotion.WAIT, HarvestType.NONE);
		}
	}
	
	//건물 완성되었을 때 이미 일꾼이 있으면 일만 갱신
	public void UpdateWorker(JSONNode data)
	{
		// Only the finish time is refreshed; an empty value keeps the previous one.
		string finish = data["finish_time"].Value;
		if(finish.Length > 0)
		{
			m_FinishTime = DateTime.ParseExact(finish, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}

	//일꾼을 획득
	public void InitWorkerFromBuy(GameObject parent, JSONNode data, Vector2 worker_pos)
	{
		// A newly gained worker appears at worker_pos, has no product or tool, and runs to its
		// home tile; ReadyWorker switches it to WAIT when it arrives.
		m_ID = data["worker_id"].AsInt;
		m_Hp = data["hp"].AsInt;
		m_Building = (BuildingNames)data["building"].AsInt;
		m_Resource = 0;
		m_Tool = 0;
		m_RemainingTime = new TimeSpan();

		m_Parent = parent;
		m_bDoneMove = true;
		m_CurTile = worker_pos;

		//일꾼 돌아다닐수 있는 시작타일 모서리 좌표
		string worker_id = m_ID.ToString();
		m_StartPos = new Vector2((float)Extern.m_WorkerStart[worker_id]["x"].AsInt, (float)Extern.m_WorkerStart[worker_id]["y"].AsInt);
		SetTarget(m_StartPos, ReadyWorker, 0.2f);
	}

	//준비 완료
	private void ReadyWorker(Worker worker)
	{
		SetMotion(WorkerMotion.WAIT, HarvestType.NONE);
	}

	//목표 타일 설정
	public void	SetTarget(Vector2 pos, WorkerCallBackFunc func, float speed = 0.2f)
	{
		// Asking for the current tile changes nothing: motion, speed and callback stay as they
		// were.
		if(pos == m_CurTile)
			return;

		MOVE_SPEED = speed;
		m_TargetTile = pos;
		// Set true so that the next Move call starts the first step right away.
		m_bDoneMove = true;

		//다음 타일 설정. 포인터를 넘겨줘서 안에서 바꾸도록
		FindPath path = new FindPath();
		m_Path = path.Find(m_CurTile, m_TargetTile);
		path = null;

		//맵 이동으로 교체
		SetMotion(WorkerMotion.RUN, HarvestType.NONE);

		m_WorkerFunc = func;
	}

	//맵 이동
	public void Move()
	{
		// Each call does at most one thing: start one tile tween, or, once the path is empty, fire
		// the arrival callback.
		if(m_Path == null)
			return;

		if(m_bDoneMove == true)	//이동이 끝났거나 처음 시작
		{
			if(m_Path.Count > 0)
			{
				//다음타일로 목표 설정
				m_bDoneMove = false;

				//좌우 방향좌표 지정
				if(m_CurTile.x <= m_Path[0].Pos.x)
				{
					m_Obj.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
					if(m_BalloonLabel != null)
						m_BalloonLabel.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
				}
				else if(m_CurTile.x > m_Path[0].Pos.x)
				{
					m_Obj.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
					if(m_BalloonLabel != null)
						m_BalloonLabel.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
				}

				Vector3 pos = MapTile.GetPos(m_Path[0].Pos);

				//대각선 이동인 경우엔 시간차가 발생(1.414배 느림)
				float distance = Vector2.Distance(m_CurTile, m_Path[0].Pos);
				// A straight step has distance 1 and a diagonal √2 ≈ 1.414, so more than 1.4 means
				// diagonal; at speed 0.2 a diagonal takes 0.2828 seconds.
				if(distance > 1.4f)
				{
					// When the tween ends, iTween calls DoneMove on this component's object and
					// passes the destination tile.
					iTween.MoveTo(m_Obj, iTween.Hash("x", pos.x, "y", pos.y, "z", pos.z, "time", MOVE_SPEED * 1.414f, "easetype", "linear", "oncomplete", "DoneMove", "oncompletetarget", this.gameObject, "oncompleteparams", m_Path[0].Pos));
				}
				else
				{
					iTween.MoveTo(m_Obj, iTween.Hash("x", pos.x, "y", pos.y, "z", pos.z, "time", MOVE_SPEED, "easetype", "linear", "oncomplete", "DoneMove", "oncompletetarget", this.gameObject, "oncompleteparams", m_Path[0].Pos));
				}

				// Removed as soon as the step is scheduled, so the list holds only the tiles still
				// to come.
				m_Path.RemoveAt(0);
			}
			else
			{
				//이동 끝
				m_bDoneMove = false;
				if(m_WorkerFunc != null)
					m_WorkerFunc(this);
			}
		}
	}

	//현재 타일 좌표 입력
	private void DoneMove(Vector2 pos)
	{
		// Snaps the object to the tile's position from GetPosFromWork and lets the next Move call
		// go on.
		m_bDoneMove = true;
		m_CurTile = pos;
		m_Obj.transform.position = MapTile.GetPosFromWork(m_CurTile);
	}

	//캐릭터 프리팹 로드
	public void LoadPrefabs()
	{
		GameObject obj_prefabs = null;
		GameObject balloon_prefabs = null;
		switch(m_CurMotion)
		{
		case WorkerMotion.HIDE :		//숨음
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/None") as GameObject;
			break;
		case WorkerMotion.WAIT :		//본부쉬기
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Wait") as GameObject;
			break;
		case WorkerMotion.RUN :			//본부 뛰기
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Run") as GameObject;
			break;
		case WorkerMotion.WORKSHOP :	//본부 일하기
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/WorkShop") as GameObject;
			break;
		case WorkerMotion.SMITHY :		//도구만들기
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Forge") as GameObject;
			break;
		case WorkerMotion.WOODFACTORY : //목재공장 일하기
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Carpenter") as GameObject;
			break;
		case WorkerMotion.FARM_0 : obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Farming_0") as GameObject; break;
		case WorkerMotion.FARM_1 : obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Farming_1") as GameObject; break;
		case WorkerMotion.FARM_2 : obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Farming_2") as GameObject; break;
		case WorkerMotion.FARM_3 : obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Farming_3") as GameObject; break;
		case WorkerMotion.FARM_4 : obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Farming_4") as GameObject; break;
		case WorkerMotion.FARM_TOOL :		//도구 상자에 나타나는 픽셀용 애니메이션
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/FarmTool") as GameObject;
			break;
		case WorkerMotion.MINING_0 : obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Mining_0") as GameObject; break;
		case WorkerMotion.MINING_1 : obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Mining_1") as GameObject; break;
		case WorkerMotion.WOODCUTTING :
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/WoodCutting") as GameObject; break;
		case WorkerMotion.HARVEST_MOVE :
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/HarvestMove") as GameObject; break;
		case WorkerMotion.HARVEST_WAIT :
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/HarvestWait") as GameObject;
			balloon_prefabs = Resources.Load("Devil/Prefabs/Harvest/CharBalloon") as GameObject;
			break;
		case WorkerMotion.HUNTING :		//사냥
			obj_prefabs = Resources.Load("Devil/Prefabs/Worker/Hunting") as GameObject;
			break;

		}

		// The new object is parented under m_Parent, so an init method must have set the parent
		// before any SetMotion.
		m_Obj = Instantiate(obj_prefabs) as GameObject;		//캐릭터 프리팹 설정
		m_Obj.transform.parent = m_Parent.transform;

		m_Bone = m_Obj.GetComponent<BoneAnimation>();

		m_Obj.name = "Worker_" + m_ID;

		// For motion NONE the prefab keeps its own default position.
		if(m_CurMotion != WorkerMotion.NONE)
			m_Obj.transform.position = MapTile.GetPosFromWork(m_CurTile);

		//수확 버튼 등록
		if(balloon_prefabs)
		{
			Vector3 f_bal = m_Obj.transform.position;
			m_Balloon = Instantiate(balloon_prefabs) as GameObject;
			m_Balloon.name = "Balloon_" + m_ID;
			m_Balloon.transform.parent = m_Obj.transform;
			// z becomes 2z - 0.1; example: z = 5 gives 9.9, and the panel depth becomes -(100 + 9)
			// = -109.
			f_bal.y += 100; f_bal.z += f_bal.z - 1.0f/10.0f;
			m_Balloon.transform.position = f_bal;

			int depth = -(100 + (int)f_bal.z);
			UIPanel temp = m_Balloon.GetComponent<UIPanel>();
			temp.depth = depth;

			UITexture texture = m_Balloon.GetComponentInChildren<UITexture>();
			// The icon is the tool id, or the first reward key of the resource recipe (see
			// GetRewardItem).
			Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + GetRewardItem(), 0.6f);
		}
		
		//머리 바디 변경(팔레트 이미지 전환)
		Extern.ChangeWorkerTexture(m_Bone, m_ID);
	}

	//일꾼 대사 생성 // flag = true 이면 확률 적용, false면 확정 생성
	private void CreateTalkBalloon(bool flag)
	{
		// With flag true, WAIT and HUNTING show a balloon only on a 4% roll (0–3 out of 0–99) and
		// only while no balloon exists; other motions, and flag false, always create one.
		if(flag)
		{
			if(m_CurMotion == WorkerMotion.WAIT || m_CurMotion == WorkerMotion.HUNTING)
			{
				int rand = UnityEngine.Random.Range(0, 100);
				if(rand >= 4 || m_Balloon != null)
					return;
			}
		}

		// Parented to m_Obj below, so it is destroyed along with the character when the prefab is
		// rebuilt.
		m_Balloon = Instantiate(Resources.Load("Devil/Prefabs/Harvest/TalkBalloon")) as GameObject;
		m_BalloonLabel = m_Balloon.GetComponentInChildren<UILabel>();

		Vector3 pos_balloon = m_Obj.transform.position;
		m_Balloon.transform.parent = m_Obj.transform;
		pos_balloon.x += 20;
		pos_balloon.y += 80; pos_balloon.z += pos_balloon.z - 1.0f/10.0f;
		m_Balloon.transform.position = pos_balloon;

		int depth = -(100 + (int)pos_balloon.z);
		UIPanel temp = m_Balloon.GetComponent<UIPanel>();
		temp.depth = depth;

		string str_id = null;
		UILabel label = m_Balloon.GetComponentInChildren<UILabel>();
		switch(m_CurMotion)
		{
		case WorkerMotion.WAIT:
			// Message tables are keyed by the stringified index; Range excludes Count, so keys run
			// from "0" to Count-1.
			int id2 = UnityEngine.Random.Range(0, Extern.m_TalkMsg.Count);
			str_id = id2.ToString();
			label.text = Extern.m_TalkMsg[str_id][Extern.GetLanguage()].Value;
			// WAIT and HUNTING balloons disappear after 2 seconds; the work balloon in the default
			// branch stays until the character object is destroyed.
			Destroy(m_Balloon, 2);
			break;
		case WorkerMotion.HUNTING :
			int id3 = UnityEngine.Random.Range(0, Extern.m_HuntingMsg.Count);
			str_id = id3.ToString();
			label.text = Extern.m_HuntingMsg[str_id][Extern.GetLanguage()].Value;
			Destroy(m_Balloon, 2);
			break;
		default:
			int id1 = UnityEngine.Random.Range(0, Extern.m_WorkMsg.Count);
			str_id = id1.ToString();
			label.text = Extern.m_WorkMsg[str_id][Extern.GetLanguage()].Value;
			break;
		}
	}

	//모션 변경
	public void SetMotion(WorkerMotion motion, HarvestType type)
	{
		// The previous motion is kept for the first-entry checks in HARVEST_WAIT; calling with the
		// same motion skips the prefab rebuild and only replays the animation logic.
		WorkerMotion last = m_CurMotion;
		if(m_CurMotion != motion)	//자원수확에서 일꾼 tap에서는 프리팹 재로딩 하지 않음
		{
			m_CurMotion = motion;
			Destroy(m_Obj);
			Destroy(m_Bone);
			LoadPrefabs();
		}

		//수행할 애니마션 이름 설정
		string anim_harvest = null;
		// HarvestType.NONE leaves the clip name null.
		switch (type)
		{
		case HarvestType.MEAT :
			anim_harvest = "harvest_meat";
			break;
		case HarvestType.MINERAL :
			anim_harvest = "harvest_mineral";
			break;
		case HarvestType.TOOLKIT :
			anim_harvest = "harvest_toolkit";
			break;
		case HarvestType.WOOD :
			anim_harvest = "harvest_wood";
			break;
		case HarvestType.FARM :
			anim_harvest = "harvest_farm";
			break;
		}
		
		switch(m_CurMotion)
		{
			case WorkerMotion.HIDE :		//숨음
				break;
			case WorkerMotion.WAIT :		//본부쉬기
			{
				// Roll 0–39 (40%) plays wait_0; 40–89 (50%) plays one of wait_1..wait_5; 90–99
				// (10%) wanders to a random free tile through SetTarget, which switches to RUN,
				// and StopRun brings the worker back to WAIT on arrival.
				int rand = UnityEngine.Random.Range(0, 100);
				int rand2 = -1;
				if(rand < 40)
					rand2 = 0;
				else if(rand >= 40 && rand < 90)
					rand2 = UnityEngine.Random.Range(1, 6);
				else
					SetTarget(SetMovePos(), StopRun, 0.3f);
				
				if(rand2 != -1)
				{
					m_Bone.Play("wait_" + rand2);
					CreateTalkBalloon(true);
				}
				break;
			}
			case WorkerMotion.RUN :			//본부 뛰기
				m_Bone.Play("run_nomal");
				break;
			case WorkerMotion.WORKSHOP :	//본부 일하기
				m_Bone.Play("workshop");
				break;
			case WorkerMotion.HARVEST_MOVE :
				m_Bone.Play(anim_harvest);
				break;
			case WorkerMotion.HARVEST_WAIT :
				// The level tutorial check runs only on entering HARVEST_WAIT from another motion,
				// at chief level 1, with the cloud flag set.
				if(last != motion && WorldManager.GetPtr().m_Chief.m_Lv.INT == 1 && WorldManager.GetPtr().m_StopCloudEffect)
				{
					WorldManager.GetPtr().CheckLevelTutorial();
				}
				m_Bone.Play(anim_harvest);
				// Kept so that RecvCollectPacket can replay this motion with the same type.
				m_Harvest = type;

				//일꾼 수확 완료 대기시 미션에 체크 (once, as it is collected: RecvCollectPacket sets this motion again; not as it arrives or at login)
				switch (last == motion ? type : HarvestType.NONE)
				{
				case HarvestType.MEAT :		//사냥
					{
						QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.HUNTING, m_Resource, 1);
						break;
					}
				case HarvestType.MINERAL :	//채광
					{
						QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.MINING, m_Resource, 1);
						break;
					}
				case HarvestType.TOOLKIT :  //도구 만들기
					{
						QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.MAKE_TOOL, m_Tool, 1);
						break;
					}
				case HarvestType.WOOD :		//벌목
					{
						QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.WOODCUTTING, m_Resource, 1);
						break;
					}
				case HarvestType.FARM :		//농사
					{
						QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.FARMING, m_Resource, 1);
						break;
					}
				}

				break;
			case WorkerMotion.HUNTING : 
				// A dinosaur and its mutation share a clip; any other resource plays hunting_5.
				switch((ProductionList)m_Resource)
				{
					case ProductionList.DINO_MANMAN_SAWOORUSEU :
					case ProductionList.MUTATION_501:
						m_Bone.Play("hunting_0");
						break;
					case ProductionList.DINO_MAMMOTH :
					case ProductionList.MUTATION_502:
						m_Bone.Play("hunting_1");
						break;
					case ProductionList.DINO_GANGSTER_RAPTOR :
					case ProductionList.MUTATION_503:
						m_Bone.Play("hunting_2");
						break;
					case ProductionList.DINO_GIANT_BEURAKI_FIVE :
					case ProductionList.MUTATION_504:
						m_Bone.Play("hunting_3");
						break;
					case ProductionList.DINO_DINOSAUR_KING_T :
					case ProductionList.MUTATION_505:
						m_Bone.Play("hunting_4");
						break;
					default:
						m_Bone.Play("hunting_5");
						break;
				}
				CreateTalkBalloon(true);
				break;
			case WorkerMotion.WOODFACTORY :	//목재공장 일하기
			case WorkerMotion.WOODCUTTING :	//벌목
				m_Bone.Play("workshop");
				break;
			case WorkerMotion.FARM_0 :
			case WorkerMotion.FARM_1 :
			case WorkerMotion.FARM_2 :
			case WorkerMotion.FARM_3 :
			case WorkerMotion.FARM_4 :		//농사짓기
				m_Bone.Play(m_SubMotion.ToString());
				break;
			case WorkerMotion.MINING_0 :
				m_Bone.Play("mine_0");
				break;
			case WorkerMotion.MINING_1 :	//광산 캐기
				m_Bone.Play("mine_1");
				break;
		}
	}

	//이동할 갈 수 있는 타일 좌표 리턴
	private Vector2	SetMovePos()
	{
		// Keeps drawing random tiles until one passes CheckMovePath, with no limit on attempts;
		// occupied tiles include this worker's own, so the result is never the current tile.
		Vector2 temp = new Vector2(0, 0);
		while(true)
		{
			temp.x = UnityEngine.Random.Range((int)m_StartTile.x, (int)m_EndTile.x);
			temp.y = UnityEngine.Random.Range((int)m_StartTile.y, (int)m_EndTile.y);
			if(CheckMovePath(temp))
				break;
		}
		return temp;
	}

	//랜덤으로 이동하기 전에 체크 타일과 다른 워커가 이동해 있는지 체크.
	private bool CheckMovePath(Vector2 pos)
	{
		// Same "x_y" key format as TILE.Key, e.g. "30_12".
		string key = pos.x + "_" + pos.y;
		if(Extern.m_TileInfo[key].AsInt == 0 || IsWorkerTile(pos))
			return false;

		return true;
	}

	private bool IsWorkerTile(Vector2 pos)
	{
		// Includes this worker itself.
		for(int k = 0 ; k < Extern.m_WorkerList.Count ; k++)
		{
			Worker work = Extern.m_WorkerList[k];
			if(work.m_CurTile.x == pos.x && work.m_CurTile.y == pos.y)
				return true;
		}

		return false;
	}

	//런 끝나면 다시 일꾼 대기 상태로 설정
	private void StopRun(Worker worker)
	{
		worker.SetMotion(WorkerMotion.WAIT, HarvestType.NONE);
	}

	//일꾼 모션 체크 시간에 따른.
	private void CheckWorkerMotion()
	{
		// Null until the first prefab load, so nothing cycles before a motion is set.
		if(m_Bone == null)
			return ;

		// When the clip ends, calling SetMotion again with the same motion rolls a new wait clip
		// or wander, or a new hunting clip and balloon chance, without rebuilding the prefab.
		if(m_CurMotion == WorkerMotion.WAIT || m_CurMotion == WorkerMotion.HUNTING)
		{
			if(m_Bone.isPlaying == false)
				SetMotion(m_CurMotion, HarvestType.NONE);
		}
	}

	//일꾼 터치시
	private void ClickWorker()
	{
		// A tap while waiting with a harvest first removes any tutorial focus and turns the
		// tutorial page, then collects; a tap while idle forces a talk balloon; other motions only
		// play the sound.
		Sound.Play(Sound.SND.MANTOUCH);
		switch(m_CurMotion)
		{
		case WorkerMotion.HARVEST_WAIT :
			if(m_Focus)
			{
				DeleteFocus();
				WorldManager.GetPtr().m_TutorialManager.NextPage();
			}
			SendCollectPacket();
			break;
		case WorkerMotion.WAIT :
			CreateTalkBalloon(false);
			break;
		}
	}
	
	//일꾼이 가지고 있는 보상이 무엇인지 조회. 도구인지 자원인지만 체크
	public int GetProduct()
	{
		// A tool outranks a resource.
		if(m_Tool > 0)		//도구
			return m_Tool;
		else
			return m_Resource;
	}

	//수확물 얻을때 보여지는 아이템 검색
	public int GetRewardItem()
	{
		if(m_Tool > 0)		//도구
			return m_Tool;
		
		// Uses the first key the recipe's reward dictionary lists.
		ResourceRecipe recipe = Extern.m_Parse.GetProduction((ProductionList)m_Resource);
		List<ResourceItems> key = recipe.Reward.Keys.ToList();
		return (int)key[0];
	}


	//수확물 받아서 저장하기(시간이 지남 = 수확)
	private void SendCollectPacket()
	{
		// The request lives on its own new GameObject, and its reply is passed to
		// RecvCollectPacket through RecvFun.
		GameObject assetObj = new GameObject("Request");
		Request req = assetObj.AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(m_ID, "worker_id");
		req.JsonAsk(Network.CMD.WORKER_COLLECT);
		req.RecvFun = RecvCollectPacket;
	}

	//수확물 받아서 저장 패킷 리턴
	private void RecvCollectPacket(Request req)
	{
		JSONNode data = req.GetRecvBuf();
		int nResult = data["result"].AsInt;
		switch(nResult)
		{
		case (int)Network.ERROR.None :	//패킷 에러 없음
			{
				Sound.Play(Sound.SND.GET);

				JSONNode output = data["output"]["worker"];
				int nWorkerID = output["worker_id"].AsInt;

				//유저 경험치, 레벨
				WorldManager.GetPtr().m_Chief.SetUpdateMoney(data["output"]);
				if(m_ID == nWorkerID)	//해당 일꾼 갱신
				{
					m_Building = (BuildingNames)output["building"].AsInt;
					m_State = WorkerState.IDLE;
					// Order matters: replaying HARVEST_WAIT credits the quest with m_Resource or
					// m_Tool, so those are cleared only afterwards; the WAIT call then rebuilds
					// the idle prefab.
					SetMotion(WorkerMotion.HARVEST_WAIT, m_Harvest);	// the harvest counts toward the quests
					SetMotion(WorkerMotion.WAIT, HarvestType.NONE);
					m_Tool = 0;
					m_Resource = 0;
					m_FinishTime = new DateTime();

					//수확물 획득 이벤트 호출
					CreateHarvestEffect(data["output"]);

					JSONNode res_pack;
					res_pack = data["output"]["resource"];
					
					// Only the first entry of the resource and treasure arrays counts toward
					// quests.
					if (res_pack.Count > 0)
					{
						int nID	= res_pack[0]["item"].AsInt;
						int nCnt = res_pack[0]["add"].AsInt;
						
						// 퀘스트 정보 업데이트
						QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.COLLECT_RESOURCE, nID, nCnt);
					}
					
					JSONNode treasure_pack;
					treasure_pack = data["output"]["treasure"];
					if (treasure_pack.Count > 0)
					{
						int nID	= treasure_pack[0]["item"].AsInt;
						int nCnt = treasure_pack[0]["add"].AsInt;
						
						// 퀘스트 정보 업데이트
						QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.COLLECT_TREASURE, nID, nCnt);
						
						AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.COLLECT_TREASURE, 1);
					}
				}

				// Every special dinosaur id is processed, but only the last returned id gets a
				// wanted box; an empty array leaves -1 and creates none.
				int dino_id = -1;
				JSONNode dino_data = data["output"]["special_dino"];
				for(int i = 0 ; i < dino_data.Count ; i++)
				{
					dino_id = DinosaurManager.GetPtr().SpecialDinosaur(dino_data[i].AsInt);
				}

				if(dino_id != -1)
					DinosaurManager.GetPtr().CreateWantedBox(dino_id);

			}
			break;
		default:
			{
				Network.GetPtr().NetError(nResult);
				break;
			}
		}
	}

	//수확시 보너스 출력
	private void CreateHarvestEffect(JSONNode data)
	{
		// The effect gets its own new GameObject, initialized with the whole output node.
		HarvestEffect eff = new GameObject("HarvestEffect").AddComponent ("HarvestEffect") as HarvestEffect;
		eff.InitHarvestEffect(data);
	}
}
