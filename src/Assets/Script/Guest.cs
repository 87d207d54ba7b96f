/*
 * Drives one shop visitor on the map: it reads the server's JSON record, chooses a skin and the
 * item it wants, walks it tile by tile along found paths with iTween, and plays idle animations
 * with speech balloons. InitGuest must run first, then CreateGuest or CreateGuestFromShip, because
 * positioning and prefab loading use the step, ID, parent and wish set there. Update re-triggers
 * finished idle animations, advances the walk, refreshes the counter timer and turns a
 * press-and-release on the guest into the dialog for its current step. Motion changes rebuild the
 * visible object, and a path's end callback picks the next motion. Finishing the mini game sends a
 * completion request and applies the server's reply.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using SmoothMoves;

public delegate void GuestCallBackFunc(Guest guest);
public class Guest : MonoBehaviour
{
    /// <summary>
    /// Modulus applied to the ID-derived value, so ordinary guests get skins 0 to 2.
    /// </summary>
    private const int MAX_SKIN = 3;
    /// <summary>
    /// Skin given to every guest whose guest type is non-zero.
    /// </summary>
    private const int SPECIAL_SKIN = 10;
    
	public string			m_ID;									// 손님아이디
	public GUEST_STEP		m_Step;									// 손님스텝
	public DateTime			m_FinishTime;							// 완료시간
	public KeyValuePair<int, int> m_Wish;							// 원하는아이템
	/// <summary>
	/// With Random.Range's exclusive integer upper bound, random shop tiles fall in x 40 to 51 and
	/// y 17 to 22.
	/// </summary>
	public Vector2			m_StartTile = new Vector2(40f, 17f);	// 시작지점
	public Vector2			m_EndTile = new Vector2(52f, 23f);		// 목적지점
	public Vector2			m_CurTile = Vector2.zero;				// 현재위치
	public int				m_Skin = 0;								// 보여지는 손님스킨
	public bool				m_Buy = false;                          // 구매여부
    public int				m_GuestType = 0;
    public int				m_RewardGold;
    public ITEM_TYPE        m_Type = ITEM_TYPE.NONE;

	public GameObject		m_Obj = null;
	private Vector2			m_TargetTile = Vector2.zero;			// 목표지점
	/// <summary>
	/// Gate for Move: true lets it start the next step or fire the end callback, and it is false
	/// while an iTween step is running.
	/// </summary>
	private bool			m_bDoneMove = true;						// 이동이 완료되었는
	private SmoothMoves.BoneAnimation m_Bone = null;				// 뼈
	private GUEST_MOTION	m_CurMotion = GUEST_MOTION.HIDE;		// 현재모션
	private List<TILE>		m_Path = null;							// 경로
	private GameObject		m_Parent = null;						// 손님부모
	private float			m_MoveSpeed = 0.0f;						// 이동속도
	
	/// <summary>
	/// Called once when the path runs out; StopRun and CounterWait use it to choose the motion
	/// after the walk.
	/// </summary>
	private GuestCallBackFunc	m_GuestFunc = null;
    
    public GameObject m_Balloon = null;
    public  bool m_IsPlayMiniGame;          //是否正在玩小游戏
    private UILabel m_labelTime;
    private float m_UpdateTime;
    private GameObject m_ClickGuest = null;
    
	//////////////////////////////////////////////////////////////////////////////
	// Initialize
	void Start () 
	{

	}

	// Update is called once per frame
	void Update () 
	{
		// 대기모션
		CheckWaitMotion();
		
		// 이동
		Move();
        
        // Throttles the countdown label to one refresh per second, and only while the guest waits
        // at the counter with a balloon shown.
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1f) {
            m_UpdateTime = 0f;
            if (m_Step == GUEST_STEP.COUNTER) {
                if (m_Balloon != null) {
                    m_labelTime.text = Extern.GetRemainderTimeFromString(m_FinishTime);
                }
            }
        }
		
		// Clicks over an NGUI widget are ignored so they don't reach the guest behind it.
		if (UICamera.hoveredObject != null)return;
		if (Input.GetMouseButtonDown (0)) {
				if (Camera.main != null) {           
					Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
					RaycastHit hit;
					if (Physics.Raycast (ray, out hit, 1000)) {
						// Remembers the guest body or balloon under the press; the click only
						// counts if the release lands on the same object.
						if (hit.collider.gameObject == m_Obj || hit.collider.gameObject == m_Balloon) {
							m_ClickGuest = hit.collider.gameObject;
						}
					}
				}
		}
		if (Input.GetMouseButtonUp (0)) {
			if (Camera.main != null) {
				Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				RaycastHit hit;
				if (Physics.Raycast (ray, out hit, 1000)) {
					if (hit.collider.gameObject == m_ClickGuest) {
						ClickGuest ();
					}
				}
			}
			// Cleared on every release, so a press that moves off the guest never carries over to
			// a later release.
			m_ClickGuest = null;
		}
	}
    
    /// <summary>
    /// The dialog depends on the step: shopping opens the give dialog, counter opens the complete
    /// dialog, and ship wait only shows a chat line.
    /// </summary>
    private void ClickGuest() {
        Sound.Play(Sound.SND.CUSTOMER);
        switch (m_Step) {
        case GUEST_STEP.SHOPPING:
            CreateServiceGiveBox();
            break;
        case GUEST_STEP.COUNTER:
            CreateServiceCompleteBox();
            break;
        case GUEST_STEP.SHIP_WAIT:
            CreateTouchBalloon();
            break;
        }
    }
    
    private void CreateTouchBalloon() {
        
        m_Balloon = Instantiate(Resources.Load("Devil/Prefabs/Harvest/TalkBalloon")) as GameObject;
        
        Vector3 pos = m_Obj.transform.position;
        m_Balloon.transform.parent = m_Obj.transform;
        pos.x += 20f;
        pos.y += 80f;
        // z becomes 2z − 0.1; for z = −5 that is −10.1, and depth = −(100 + (int)−10.1) = −(100 −
        // 10) = −90.
        pos.z += pos.z - 0.1f;
        m_Balloon.transform.position = pos;
        
        int depth = -(100 + (int)pos.z);
        UIPanel panel = m_Balloon.GetComponent<UIPanel>();
        panel.depth = depth;
        
        string key = null;
        UILabel label = m_Balloon.GetComponentInChildren<UILabel>();

        key = UnityEngine.Random.Range(0, Extern.m_ShipWaitMsg.Count).ToString();
        label.text = Extern.m_ShipWaitMsg[key][Extern.GetLanguage()].Value;

        // The balloon removes itself after two seconds; m_Balloon keeps pointing at it until it is
        // replaced.
        Destroy(m_Balloon, 2f);
    }
    
    private void CreateServiceGiveBox() {
        GameObject box = new GameObject("ServiceGiveBox");
        ServiceGiveBox giveBox = box.AddComponent(typeof(ServiceGiveBox)) as ServiceGiveBox;
        // The dialog gets this guest so it can read the wish and reward.
        giveBox.InitServiceGiveBox(this);
    }
    
    private void CreateServiceCompleteBox() {
        GameObject box = new GameObject("ServiceCompleteBox");
        ServiceCompleteBox completeBox = box.AddComponent(typeof(ServiceCompleteBox)) as ServiceCompleteBox;
        completeBox.InitServiceCompleteBox(this);
    }

	//////////////////////////////////////////////////////////////////////////////
	// Function

	public void DeleteGuest()
	{
		Destroy(m_Obj);
		Destroy(gameObject);
	}

	// 손님 정보를 초기화한다.
	public void InitGuest ( GameObject parent, JSONNode data )  
	{
		m_MoveSpeed = 0.3f;
		m_Parent = parent;
		m_ID = data["guest_id"].Value;

		// Every step except SHOPPING counts as already bought.
		m_Step = (GUEST_STEP)data["step"].AsInt;
        m_GuestType = data["guest_type"].AsInt;
		if (m_Step == GUEST_STEP.SHOPPING)
			m_Buy = false;
		else
			m_Buy = true;
  
        JSONNode resource = data["wish"]["resource"];
        // Each wish entry overwrites m_Type and m_Wish, so the last entry read (tool, then
        // treasure, then resource) decides them, while m_RewardGold adds up all entries. Each
        // entry pays 80% of the item's gold, rounded up, times the count: gold 15 and count 3 give
        // ceil(12.0) × 3 = 36.
        for (int i = 0; i < resource.Count; ++i) {
            m_Type = ITEM_TYPE.RESOURCE;
            m_Wish = new KeyValuePair<int,int>(resource[i]["item"].AsInt, resource[i]["count"].AsInt);
            
            ItemStruct item = Extern.m_Parse.GetResource((ResourceItems)resource[i]["item"].AsInt);
            m_RewardGold += (int)Math.Ceiling(item.Gold * 0.8) * resource[i]["count"].AsInt;
        }
        JSONNode treasure = data["wish"]["treasure"];
        for (int i = 0; i < treasure.Count; ++i) {
            m_Type = ITEM_TYPE.TREASURE;
			m_Wish = new KeyValuePair<int,int>(treasure[i]["item"].AsInt, treasure[i]["count"].AsInt);
            
            ItemStruct item = Extern.m_Parse.GetTreasure((TreasureItems)treasure[i]["item"].AsInt);
            m_RewardGold += (int)Math.Ceiling(item.Gold * 0.8) * treasure[i]["count"].AsInt;
        }
        JSONNode tool = data["wish"]["tool"];
        for (int i = 0; i < tool.Count; ++i) {
            m_Type = ITEM_TYPE.TOOL;
			m_Wish = new KeyValuePair<int,int>(tool[i]["item"].AsInt, tool[i]["count"].AsInt);
            ItemStruct item = Extern.m_Parse.GetTool((ToolItems)tool[i]["item"].AsInt);
            m_RewardGold += (int)Math.Ceiling(item.Gold * 0.8) * tool[i]["count"].AsInt;
        }
        
        string time = data["finish"].Value;
		if (time.Length > 0)
		{
			m_FinishTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			// A finish time already in the past means the mini game ended while offline, so
			// completion is reported now and the guest moves straight to waiting for the ship.
			if (Extern.GetRemainderTimeFromSecond(m_FinishTime) < 0)
			{
				m_FinishTime = new DateTime();
				SendMartCompletePacket();

				m_Step = GUEST_STEP.SHIP_WAIT;
			}
		}

		if (m_GuestType == 0) {
			// The skin comes from the ID's last character code. The hex format and parse return
			// the same number, so an ID ending in '7' (code 55) gives 55 % 3 = 1.
			char[] words = m_ID.ToCharArray ();
			
			int value = System.Convert.ToInt32 (words [words.Length - 1]);
			m_Skin = System.Convert.ToInt32 (String.Format ("{0:X}", value), 16) % MAX_SKIN;
		} else {
            m_Skin = SPECIAL_SKIN;
        }
	}

	// 손님 완료시간을 셋팅한다.
	public void SetFinishTime (string time) 
	{
		// An empty string resets the finish time to DateTime's default value.
		if (time.Length > 0)
			m_FinishTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		else
			m_FinishTime = new DateTime();
	}

	// 손님을 생성한다.
	public void CreateGuest()
	{

		m_bDoneMove = true;
		// The position must be set before the motion, because SetGuestMotion loads the prefab at
		// m_CurTile.
		SetPosition();
		switch (m_Step)
		{
		case GUEST_STEP.SHOPPING:
			SetGuestMotion(GUEST_MOTION.WAIT);
			break;
		case GUEST_STEP.COUNTER:
			SetGuestMotion(GUEST_MOTION.COUNTER_WAIT);
			break;
		case GUEST_STEP.SHIP_WAIT:
			SetGuestMotion(GUEST_MOTION.HARVEST_WAIT);
			break;
		}
	}

	// 배에서 손님을 생성한다.
	public void CreateGuestFromShip ()
	{
		m_bDoneMove = true;
		// Starts at the harbor's worker point and runs to a random tile with x 43 to 50 and y 18
		// to 20; StopRun then switches it to idle waiting.
		m_CurTile = WorldManager.GetPtr().m_BuildingDic[BuildingNames.HARBOR].m_WorkerPoint;

		Vector2 movePos = new Vector2();
		movePos.x = UnityEngine.Random.Range(43, 51);
		movePos.y = UnityEngine.Random.Range(18,21);

		SetTarget (movePos, GUEST_MOTION.RUN, StopRun);
	}
	// Load Prefabs
	public void LoadPrefabs()
	{
		GameObject obj = null;
        GameObject balloon = null;
		// The current motion picks the prefab. Only WAIT also loads a wish balloon, and both run
		// motions share one prefab.
		switch (m_CurMotion)
		{
		case GUEST_MOTION.HIDE:
			obj = Resources.Load("Devil/Prefabs/Mart/Guest_None") as GameObject;
			break;
		case GUEST_MOTION.WAIT:
			obj = Resources.Load("Devil/Prefabs/Mart/Guest_Wait") as GameObject;
            balloon = Resources.Load("Devil/Prefabs/Harvest/CharBalloon") as GameObject;
			break;
		case GUEST_MOTION.RUN:
			obj = Resources.Load("Devil/Prefabs/Mart/Guest_Run") as GameObject;
			break;
		case GUEST_MOTION.HARVEST_WAIT:
			obj = Resources.Load("Devil/Prefabs/Mart/Guest_Harvest_Wait") as GameObject;
			break;
		case GUEST_MOTION.COUNTER_WAIT:
			obj = Resources.Load("Devil/Prefabs/Mart/Guest_Counter_Wait") as GameObject;
			break;
		case GUEST_MOTION.HARVEST_RUN:
		case GUEST_MOTION.COUNTER_RUN:
			obj = Resources.Load("Devil/Prefabs/Mart/Guest_Harvest_Run") as GameObject;
			break;
		}
        
		m_Obj = Instantiate(obj) as GameObject;
		m_Obj.transform.parent = m_Parent.transform;
		m_Bone = m_Obj.GetComponent<SmoothMoves.BoneAnimation>();
		m_Obj.name = "Guest_" + m_ID;
        
        if (balloon) 
        {
            // The wish balloon shows the wanted item's icon only while the chief lacks enough of
            // it; CheckWishBalloon covers the case where he has enough.
            if (!IsWishItem())
            {
				m_Balloon = Instantiate(balloon) as GameObject;
				m_Balloon.name = "Balloon_" + m_ID;
				m_Balloon.transform.parent = m_Obj.transform;
				Vector3 pos = m_Obj.transform.position;
				pos.y += 100f;
				pos.z += pos.z - 0.1f;
				m_Balloon.transform.position = pos;
				
				int depth = -(100 + (int)pos.z);
				UIPanel panel = m_Balloon.GetComponent<UIPanel>();
				panel.depth = depth;
				
				UITexture texture = m_Balloon.GetComponentInChildren<UITexture>();
				Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + m_Wish.Key, 0.6f);

				Destroy(m_Balloon, 2f);
            }
        }

		// Skin and position are applied after each rebuild, because SetGuestMotion destroys the
		// old object when the motion changes.
		Extern.ChangeGuestTexture(m_Bone, m_Skin);
		m_Obj.transform.position = MapTile.GetPosFromWork(m_CurTile);
	}
    
    private void CreateTimeBalloon(){
        // Only one balloon at a time; an existing one, of any kind, blocks the timer balloon.
        if (m_Balloon != null)
        {
            return;
        }
		m_Balloon = Instantiate(Resources.Load("Devil/Prefabs/Harvest/TimeBalloon")) as GameObject;

        Vector3 pos = m_Obj.transform.position;
        m_Balloon.transform.parent = m_Obj.transform;
        pos.x -= 20f;
        pos.y += 100f;
        pos.z += pos.z - 0.1f;
        m_Balloon.transform.position = pos;
        
        int depth = -(100 + (int)pos.z);
        UIPanel panel = m_Balloon.GetComponent<UIPanel>();
        panel.depth = depth;
        
        // Kept so Update can refresh the countdown text every second.
        m_labelTime = m_Balloon.GetComponentInChildren<UILabel>();
        m_labelTime.text = Extern.GetRemainderTimeFromString(m_FinishTime);
    }
    
    private bool IsWishItem()
    {
        int itemCnt = 0;
        // With m_Type NONE the count stays 0, so the method returns true only when the wanted
        // count is 0 or less.
        switch (m_Type)
        {
            case ITEM_TYPE.RESOURCE:
                itemCnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)m_Wish.Key);
                break;
            case ITEM_TYPE.TOOL:
                itemCnt = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)m_Wish.Key);
                break;
            case ITEM_TYPE.TREASURE:
                itemCnt = WorldManager.GetPtr().m_Chief.GetTreasureItemCount((TreasureItems)m_Wish.Key);
                break;
        }
        // 아이템 충분
        if (itemCnt >= m_Wish.Value) {
            return true;
        }

        return false;
    }
    
	private bool CheckWishBalloon () 
	{
        // Shown only to shopping guests whose wish the chief can fill; returning true stops
        // CreateTalkBalloon from adding a chat balloon.
        if (IsWishItem() && m_Step == GUEST_STEP.SHOPPING)
        {
			m_Balloon = Instantiate(Resources.Load("Devil/Prefabs/Harvest/GuestBalloon")) as GameObject;

			Vector3 pos = m_Obj.transform.position;
			m_Balloon.transform.parent = m_Obj.transform;
			pos.y += 100f;
			pos.z += pos.z - 0.1f;
			m_Balloon.transform.position = pos;
			
			int depth = -(100 + (int)pos.z);
			UIPanel panel = m_Balloon.GetComponent<UIPanel>();
			panel.depth = depth;

			Destroy(m_Balloon, 2f);
			return true;
        }
        return false;
	}

	private void CreateTalkBalloon () 
	{
		// over lap
		if (CheckWishBalloon())
			return;

		// 말풍선을 띄울 확률 5/100
		int random = UnityEngine.Random.Range(0, 100);
		// Range(0, 100) gives 0 to 99, so values 0 to 4 pass, a 5% chance, and only when no
		// balloon is present.
		if (random >= 5 || m_Balloon != null)
			return;

		m_Balloon = Instantiate(Resources.Load("Devil/Prefabs/Harvest/TalkBalloon")) as GameObject;

		Vector3 pos = m_Obj.transform.position;
		m_Balloon.transform.parent = m_Obj.transform;
		pos.x += 20f;
		pos.y += 80f;
		pos.z += pos.z - 0.1f;
		m_Balloon.transform.position = pos;
        
		int depth = -(100 + (int)pos.z);
		UIPanel panel = m_Balloon.GetComponent<UIPanel>();
		panel.depth = depth;

		string key = null;
		UILabel label = m_Balloon.GetComponentInChildren<UILabel>();

		// Guests waiting for the ship draw from the ship message table, and everyone else from the
		// shop table; keys are indices written as strings.
		if (m_CurMotion == GUEST_MOTION.HARVEST_WAIT)
		{
			key = UnityEngine.Random.Range(0, Extern.m_ShipWaitMsg.Count).ToString();
			label.text = Extern.m_ShipWaitMsg[key][Extern.GetLanguage()].Value;
		}
		else
		{
			key = UnityEngine.Random.Range(0, Extern.m_ShopWaitMsg.Count).ToString();
			label.text = Extern.m_ShopWaitMsg[key][Extern.GetLanguage()].Value;			
		}

		Destroy(m_Balloon, 2f);
	}

	// 대기 모션을 체크한다.
	private void CheckWaitMotion()
	{
		if (m_Bone == null)return;
		// Idle animations play once, so when one ends the same motion is set again to roll a fresh
		// idle choice without reloading the prefab.
		if (m_CurMotion == GUEST_MOTION.WAIT ||
		    m_CurMotion == GUEST_MOTION.COUNTER_WAIT||
		    m_CurMotion == GUEST_MOTION.HARVEST_WAIT)
		{
			if (!m_Bone.isPlaying)
			{
				SetGuestMotion(m_CurMotion);
			}
		}
	}

	// 손님 모션을 지정
	public void SetGuestMotion(GUEST_MOTION motion)
	{
		// The object is rebuilt only when the motion really changes; setting the same motion only
		// replays the animation choice below.
		if (m_CurMotion != motion)
		{
			m_CurMotion = motion;
			Destroy(m_Obj);
			Destroy(m_Bone);
			LoadPrefabs();
		}

		switch (m_CurMotion)
		{
		case GUEST_MOTION.HIDE:
			break;
		case GUEST_MOTION.WAIT:
			// 0 to 39 plays wait_0, 40 to 89 plays one of wait_1 to wait_4, and 90 to 99 walks to
			// another shop tile.
			int value = UnityEngine.Random.Range(0, 100);	// 0~100
			int anim = -1;
			if (value < 40)			// 40%
				anim = 0;
			else if (value >= 40 && value < 90)  // 50%
				anim = UnityEngine.Random.Range(1, 5);
			else
				SetTarget(SetMovePos(), GUEST_MOTION.RUN, StopRun);

			if (anim != -1)
			{
				m_Bone.Play("wait_" + anim);
				CreateTalkBalloon();
			}
			break;
		case GUEST_MOTION.RUN:
			m_Bone.Play("run_0");
			break;
		case GUEST_MOTION.COUNTER_WAIT:
			// A 5% roll walks to a new tile and returns to counter waiting; otherwise the timer
			// balloon is ensured and wait_0, wait_1 or wait_2 plays.
			int value2 = UnityEngine.Random.Range(0, 100);	// 0~100
			if (value2 < 5)			// 5%
				SetTarget(SetMovePos(), GUEST_MOTION.COUNTER_RUN, CounterWait);
			else
			{
                CreateTimeBalloon();
				value2 = UnityEngine.Random.Range(0, 3);	// 0~3
                m_Bone.Play("wait_" + value2);
            }
			break;
		case GUEST_MOTION.COUNTER_RUN:
			m_Bone.Play("run_1");
			break;
		case GUEST_MOTION.HARVEST_WAIT:
			m_Bone.Play("wait_5");
			CreateTalkBalloon();
			break;
		case GUEST_MOTION.HARVEST_RUN:
			m_Bone.Play("run_1");
			break;
		}		
	}

	// 카운터를 기다린다.
	void CounterWait (Guest guest) 
	{
		// Path-end callback that puts the guest back into counter waiting.
		guest.SetGuestMotion(GUEST_MOTION.COUNTER_WAIT);
	}

	// 이동을 멈춘다.
	void StopRun (Guest guest) 
	{
		// Path-end callback that puts the guest back into shop idle waiting.
		guest.SetGuestMotion(GUEST_MOTION.WAIT);
	}

	// 카운터 러닝
	public void CounterRun (Guest guest) 
	{
		// Starts a counter walk to a random free shop tile, ending in counter waiting.
		guest.SetTarget(SetMovePos(), GUEST_MOTION.COUNTER_RUN, CounterWait);
	}
    
	// 목표지점을 세팅한다.
	public void SetTarget (Vector2 pos, GUEST_MOTION motion, GuestCallBackFunc func)
	{
        // A target equal to the current tile is ignored entirely, so no motion change or callback
        // happens.
        if (pos == m_CurTile) return;
        
        m_TargetTile = pos;
        // Setting this true lets Move take the first step of the new path on its next run.
        m_bDoneMove = true;
        FindPath find = new FindPath();
        m_Path = find.Find(m_CurTile, m_TargetTile);
        find = null;
		
		SetGuestMotion(motion);
		// The callback is stored after SetGuestMotion, which can itself call SetTarget, so the
		// motion set last keeps its own callback.
		m_GuestFunc = func;
	}
	// 이동할 도시락가게 안의 좌표를 셋팅
	private Vector2 SetMovePos ()
	{
		Vector2 pos = new Vector2();
		// Keeps drawing random tiles in the shop bounds until CheckMovePath accepts one.
		while(true)
		{
			pos.x = UnityEngine.Random.Range((int)m_StartTile.x, (int)m_EndTile.x);
			pos.y = UnityEngine.Random.Range((int)m_StartTile.y, (int)m_EndTile.y);
			if (CheckMovePath(pos))
				break;
		}

		return pos;
	}

	// 위치를 셋팅한다.
	private Vector3 SetPosition ()
	{
		if (m_Step == GUEST_STEP.SHIP_WAIT)
		{
			// Ship-waiting guests take the spot MartManager hands out; the others get a random
			// free shop tile.
			m_CurTile = MartManager.GetPtr().GetWaitPos();
		}
		else
		{
			while(true)
			{
				m_CurTile.x = UnityEngine.Random.Range((int)m_StartTile.x, (int)m_EndTile.x);
				m_CurTile.y = UnityEngine.Random.Range((int)m_StartTile.y, (int)m_EndTile.y);
				if (CheckMovePath(m_CurTile))
					break;
			}
		}

		return MapTile.GetPosFromWork(m_CurTile);
	}

	// 이동경로 체크
	private bool CheckMovePath (Vector2 pos) 
	{
		// Tile info is keyed "x_y", e.g. (45, 20) gives "45_20"; an info value of 0, or any guest
		// already standing on that tile, rejects it.
		string key = pos.x + "_" + pos.y;
		if (Extern.m_TileInfo[key].AsInt == 0 || IsGuestTile(pos))
		{
			return false;
		}
		return true;				
	}

	// 다른 손님의 타일에 있는지 체크
	private bool IsGuestTile (Vector2 pos)
	{
		// All guests in MartManager's list are checked, this one included, so its own current tile
		// also counts as occupied.
		for (int i = 0; i < MartManager.GetPtr().m_Guest.Count; i++)
		{
			Guest guest = MartManager.GetPtr().m_Guest[i];
			if (guest.m_CurTile.x == pos.x && guest.m_CurTile.y == pos.y)
			{
				return true;
			}
		}
		return false;
	}

	// 이동
	public void Move () 
	{
		if (m_Path == null)return;
		if (m_bDoneMove)
		{
			if (m_Path.Count > 0) 
			{
				// Direction
				if (m_CurTile.x < m_Path[0].Pos.x)
					m_Obj.transform.localRotation = Quaternion.Euler(0, 180, 0);
				else if (m_CurTile.x > m_Path[0].Pos.x)
					m_Obj.transform.localRotation = Quaternion.Euler(0, 0, 0);
				
				Vector3 pos = MapTile.GetPos(m_Path[0].Pos);	
				m_bDoneMove = false;

				// A distance above 1.4 means a diagonal step, so its time is scaled by about √2 to
				// keep the speed the same as straight steps.
				float dis = Vector2.Distance(m_CurTile, m_Path[0].Pos);
				if (dis > 1.4f)
				{								
					iTween.MoveTo(m_Obj, iTween.Hash(
						"x", pos.x, 
						"y", pos.y,
						"z", pos.z,
						"time", m_MoveSpeed * 1.414f, 
						"easetype", "linear",
						"oncomplete", "DoneMove",
						"oncompletetarget", this.gameObject, 
						"oncompleteparams",  m_Path[0].Pos));
				}
				else
				{					
					iTween.MoveTo(m_Obj, iTween.Hash(
						"x", pos.x, 
						"y", pos.y,
						"z", pos.z,
						"time", m_MoveSpeed, 
						"easetype", "linear",
						"oncomplete", "DoneMove",
						"oncompletetarget", this.gameObject, 
						"oncompleteparams",  m_Path[0].Pos));
				}

				// The step is removed right away; DoneMove gets the tile through oncompleteparams.
				m_Path.RemoveAt(0);				
			}
			else
			{
				// Clearing the flag makes the callback fire once per path, until SetTarget sets a
				// new one.
				m_bDoneMove = false;
				
				if (m_GuestFunc != null)
				{
					m_GuestFunc(this);
				}
			}
		}
	}
	
	// 이동이 완료되었다.
	private void DoneMove (Vector2 pos)
	{
		m_bDoneMove = true;
		m_CurTile = pos;

		// Snaps to the exact tile position when the step ends.
		m_Obj.transform.position = MapTile.GetPosFromWork(m_CurTile);
	}

	// 미니게임 완료 패킷을 보내다.
	public void SendMartCompletePacket()
	{
        UnityEngine.Debug.LogError("收银完成：" + Extern.isAdv_cashier);
        Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");  
		req.JsonInsertString(m_ID, "guest_id");  
        // Sends the ad flag so the server can apply the ad bonus; a successful reply resets it to
        // 0.
        req.JsonInsertInt(Extern.isAdv_cashier, "is_adv");
		req.JsonAsk(Network.CMD.MART_COMPLETE, true);
		// The reply is routed to RecvMartCompletePacket.
		req.RecvFun = RecvMartCompletePacket;
	}

	// 미니게임 완료 패킷 응답이 왔다.
	private void RecvMartCompletePacket (Request req)
	{
		JSONNode recv = req.GetRecvBuf();
		int result = recv["result"].AsInt;
		
		switch (result)
		{
		// Result 0 means success: money, this guest's new finish time and the mart's gold and exp
		// come from the reply's output. Any other code goes to the network error handler.
		case 0:
			Sound.Play(Sound.SND.GET);
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv["output"]);

			string id = recv["output"]["guest"]["guest_id"].Value;
			string finish = recv["output"]["guest"]["finish"].Value;
			MartManager.GetPtr().SetGuestFinishTime(id, finish);
			
			MartManager.GetPtr().m_Gold = recv["output"]["storage"]["gold"].AsInt;
			MartManager.GetPtr().m_Exp = recv["output"]["storage"]["exp"].AsInt;
                                   Extern.isAdv_cashier = 0;
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}

	public override string ToString ()
	{
		// Builds a JSON summary of ID, step, wished item and count, finish time and skin.
		JSONClass json = new JSONClass();
		json.Add ("m_ID", m_ID);
		json.Add ("m_Step", m_Step.ToString());
		json.Add ("m_Wish", m_Wish.Key.ToString());
		json.Add ("Count", m_Wish.Value.ToString());
		json.Add ("m_FinishTime", m_FinishTime.ToString("yyyy-MM-dd HH:mm:ss"));
		json.Add ("m_Skin", m_Skin.ToString());

		return json.ToString ();
	}
}
