/*
 * Runs a timed visiting UFO event: it fetches the store list and visit schedule from the server,
 * counts down to the open time with an alert icon, then spawns a UFO that flies in and lands.
 * While landed, a tap opens a box. When the close time passes, the UFO departs and is destroyed,
 * and the schedule is requested again. Update drives both the movement every frame and a
 * once-per-second check of the open or close time. Movement is a small state machine: an iTween
 * straight flight whose DoneMove callback chooses landing, deletion, or a circle before the next
 * target.
 */
using UnityEngine;
using SmoothMoves;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One store entry as sent by the server, filled field by field from a JSON product node.
/// </summary>
public class UfoStore
{
    public int no;
    public int gem;
    public int item_type;
    public int item_no;
    public int item_count;

    public void InitUfoStore(SimpleJSON.JSONNode data)
    {
        no = data["no"].AsInt;
        gem = data["gem"].AsInt;
        item_type = data["item_type"].AsInt;
        item_no = data["item_no"].AsInt;
        item_count = data["item_count"].AsInt;
    }
}

/// <summary>
/// Only one instance is expected; GetPtr finds it or creates it.
/// </summary>
public class UfoManager : MonoBehaviour 
{
    public List<UfoStore> m_StoreList = new List<UfoStore>();

    /// <summary>
    /// The spawned UFO instance; whether it is null selects which once-per-second check runs in
    /// Update.
    /// </summary>
    GameObject m_Obj;
    BoneAnimation m_UfoBone;
    UFO_MOTION m_CurMotion;
    UFO_MOVE_TYPE m_CurMoveType;
    float m_Angle;
    int m_Radius = 50;
    /// <summary>
    /// The UFO spawns here and flies back here to leave; arriving at this exact point triggers
    /// DeleteUfo.
    /// </summary>
    Vector2 m_StartPoint = new Vector2(230f,-1000f); 
    Vector2 m_TargetPoint;
    Vector2 m_RotationPoint;
    /// <summary>
    /// Flight legs taken so far this visit; SetNextTarget uses it to decide when to land.
    /// </summary>
    int m_FlyCnt;

    // 착륙 좌표 
    Vector2 m_LandingPoint = new Vector2(240f, -85f); 

    GameObject m_Alert;
    UILabel m_AlertTime;
    UIProgressBar m_AlertBar;

    DateTime m_OpenTime;
    public DateTime m_CloseTime;
    /// <summary>
    /// Seconds between visits from the server, used as the denominator of the alert progress bar.
    /// </summary>
    int m_Interval;

    /// <summary>
    /// Guards so CreateUfo runs once per visit and the departure starts once; DeleteUfo clears
    /// both.
    /// </summary>
    bool m_CallUfo;
    bool m_GetOutUfo;

    float m_UpdateTime;

    GameObject m_ClickUfo;

    private static UfoManager m_Ptr = null;

    /// <summary>
    /// Looks for an existing UfoManager in the scene first and only creates a new GameObject if
    /// none is found.
    /// </summary>
    public static UfoManager GetPtr()
    {
        if (m_Ptr == null)
        {
            m_Ptr = FindObjectOfType(typeof(UfoManager)) as UfoManager;
        }

        if (m_Ptr == null)
        {
            m_Ptr = new GameObject("UfoManager").AddComponent(typeof(UfoManager)) as UfoManager;
        }

        return m_Ptr;
    }

    void Start()
    {

    }

	void Update () 
    {
        if (m_Obj)
        {
            Move();

            // When a one-shot animation ends, a finished landing moves to the wait loop; any other
            // finished motion sends the UFO back to its start point.
            if (m_UfoBone.isPlaying == false)
            {
                if (m_CurMotion == UFO_MOTION.LANDING)
                    SetUfoMotion(UFO_MOTION.WAIT);
                else
                    GetOutUfo();
            }

            //터치
            if (UICamera.hoveredObject != null)
                return;

            if (Input.GetMouseButtonDown(0) && Camera.main != null)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1000) && hit.collider.gameObject == m_Obj)
                {
                    m_ClickUfo = hit.collider.gameObject;
                }
            }

            // A click counts only when press and release both hit the UFO; the stored object is
            // cleared on every release.
            if (Input.GetMouseButtonUp(0))
            {
                if (Camera.main != null)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, 1000) && hit.collider.gameObject == m_ClickUfo)
                    {
                        ClickUfo();
                    }
                }
                m_ClickUfo = null;
            }
        }

        m_UpdateTime += Time.deltaTime;

        // The time checks run about once per second, not every frame.
        if (m_UpdateTime >= 1f)
        {
            m_UpdateTime = 0f;

            if (m_Obj)
                CheckUfoCloseTime();
            else
            {
                CheckUfoOpenTime();
                UpdateVisitTime();
            }
        }
	}

    void CheckUfoOpenTime()
    {
        if (m_CallUfo == true)
            return;

        // 값이 디폴트면 리턴 
        if (m_OpenTime.Ticks == 0)
            return;
            
        // 시간이 되었으면.. 
        if (Extern.GetRemainderTimeFromSecond(m_OpenTime) < 0)
        {
            // 스토어 정보가 없으면 불러온다. 
            if (m_StoreList.Count <= 0)
            {
                SendShopUfoStorePacket();
            }
            else
            {
                // 다음번 방문 기록 초기화 
                m_OpenTime = new DateTime();

                CreateUfo();

                Destroy(m_Alert);
            }
        }
    }

    void CheckUfoCloseTime()
    {
        if (m_GetOutUfo == true)
            return;

        // 값이 디폴트면 리턴 
        if (m_CloseTime.Ticks == 0)
            return;

        if (Extern.GetRemainderTimeFromSecond(m_CloseTime) < 0)
        {
            SuccessUfoMission();
        }
    }

    // 임무 종료. 우주선은 퇴근합니다. 
    public void SuccessUfoMission()
    {
        // Clearing the close time and setting the flag keep this from running twice; the UFO
        // leaves once the depart animation ends.
        m_CloseTime = new DateTime();
        m_GetOutUfo = true;

        SetUfoMotion(UFO_MOTION.DEPART);
    }

    void ClickUfo()
    {
        // The box can only be opened while the UFO is landed and waiting.
        if (m_CurMotion == UFO_MOTION.WAIT)
        {
            GameObject obj = new GameObject("UfoBox");
            UfoBox ufoBox = obj.AddComponent("UfoBox") as UfoBox;
            ufoBox.InitUfoBox();
        }
    }

    public void CreateUfo()
    {
        m_CallUfo = true;

        // 프리팹
        m_Obj = Instantiate(Resources.Load("Devil/Prefabs/Event/Ufo")) as GameObject;
        m_UfoBone = m_Obj.GetComponent<BoneAnimation>();

        m_Obj.transform.position = new Vector3(m_StartPoint.x, m_StartPoint.y, -200f);
        m_CurMotion = UFO_MOTION.MOVE;

        SetNextTarget();
        SetUfoMotion(m_CurMotion);
    } 

    void DeleteUfo()
    {
        m_CallUfo = false;
        m_GetOutUfo = false;
        m_FlyCnt = 0;

        Destroy(m_Obj);

        SendShopUfoStorePacket();
        CreateOpenTimeSymbol();
    }

    void SetNextTarget()
    {
        m_CurMoveType = UFO_MOVE_TYPE.STRAIGHT;

        // The first call (count becomes 1) picks a random map tile; Random.Range on ints excludes
        // the maximum, so x is 10 to 39 and y 27 to 34. The second call (count becomes 2) targets
        // the landing point, so each visit has one random stop before landing.
        if ((++m_FlyCnt) < 2)
        {
            m_TargetPoint.x = UnityEngine.Random.Range(10, 40);
            m_TargetPoint.y = UnityEngine.Random.Range(27, 35);

            m_TargetPoint = MapTile.GetPos(m_TargetPoint);
        }
        else
        {
            m_TargetPoint = m_LandingPoint;
        }
    }

    void GetOutUfo()
    {
        m_CurMoveType = UFO_MOVE_TYPE.STRAIGHT;
        m_TargetPoint = m_StartPoint;
    }

    void SetUfoMotion(UFO_MOTION motion)
    {
        m_CurMotion = motion;

        switch (m_CurMotion)
        {
            case UFO_MOTION.MOVE:
                m_UfoBone.Play("move");
                break;
            case UFO_MOTION.DEPART:
                Sound.Play(Sound.SND.UFO);
                m_UfoBone.Play("depart");
                break;
            case UFO_MOTION.LANDING:
                Sound.Play(Sound.SND.UFO);
                m_UfoBone.Play("landing");
                break;
            case UFO_MOTION.WAIT:
                m_UfoBone.Play("wait");
                break;
        }
    }

    void Move()
    {
        if (m_CurMoveType == UFO_MOVE_TYPE.ROTATION)
        {
            // Orbits m_RotationPoint at radius 50, 2.5 degrees per frame, so one full loop takes
            // 144 frames before the next target is set.
            float arg = m_Angle * Mathf.Deg2Rad;
            float x = m_Radius * Mathf.Cos(arg);
            float y = m_Radius * Mathf.Sin(arg);
            m_Obj.transform.position = new Vector3(m_RotationPoint.x + x, m_RotationPoint.y + y, -200f);

            m_Angle += 2.5f;

            if (360f <= m_Angle)
            {
                m_Angle = 0f;
                SetNextTarget();
            }         
        }
        else if (m_CurMoveType == UFO_MOVE_TYPE.STRAIGHT)
        {
            // The state changes at once so the tween starts only once; DoneMove sets the next
            // state when the tween finishes.
            m_CurMoveType = UFO_MOVE_TYPE.GO_TARGET;

            Vector2 ufoPos = new Vector2(m_Obj.transform.position.x, m_Obj.transform.position.y);
            float distance = Vector2.Distance(m_TargetPoint, ufoPos);
            // Constant speed of 200 units per second, for example a 1000-unit distance takes 5
            // seconds.
            float time = distance / 200f;
            
            iTween.MoveTo(m_Obj, iTween.Hash("x", m_TargetPoint.x, "y", m_TargetPoint.y, "time", time, "easetype", "linear", "oncomplete", "DoneMove", "oncompletetarget", this.gameObject));
        }
    }
    
    void DoneMove()
    {
        // Exact float compares pick the case; the tween ends on the target coordinates, and any
        // other stop starts a circle.
        if( ( (m_LandingPoint.x == m_Obj.transform.position.x)
            && (m_LandingPoint.y == m_Obj.transform.position.y) ) )
        {
            m_CurMoveType = UFO_MOVE_TYPE.STOP;
            SetUfoMotion(UFO_MOTION.LANDING);
        }
        else if( ( ( m_StartPoint.x == m_Obj.transform.position.x)
            && ( m_StartPoint.y == m_Obj.transform.position.y) ) )
        {
            DeleteUfo();
        }
        else
        {
            m_CurMoveType = UFO_MOVE_TYPE.ROTATION;

            // Cos of 360 degrees is 1 and sin is about 0, so the center is 50 units left of the
            // UFO, and the orbit starting at angle 0 begins right where the UFO stands.
            float arg = (360f * Mathf.Deg2Rad);
            float x = m_Radius * Mathf.Cos(arg);
            float y = m_Radius * Mathf.Sin(arg);
            m_RotationPoint = new Vector2(m_Obj.transform.position.x - x, m_Obj.transform.position.y - y);
        }
    }

    public void SetOpenTime( string time )
    {
        // ParseExact throws a FormatException if the server string doesn't match this exact
        // format.
        m_OpenTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) ;
    }

    public void CreateOpenTimeSymbol()
    {
        // No alert is shown unless the open time is still in the future.
        if (Extern.GetRemainderTimeFromSecond(m_OpenTime) <= 0)
            return;

        m_Alert = Instantiate(Resources.Load("Devil/Prefabs/Popup/BuildingAlert")) as GameObject;
        m_Alert.transform.position = new Vector3(260f, -192f, -10f);

        // 아이콘 바꿔 준다
        UITexture texture = m_Alert.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_ufo", 1f);

        m_AlertTime = m_Alert.GetComponentInChildren<UILabel>();
        m_AlertBar = m_Alert.GetComponentInChildren<UIProgressBar>();
    }

    void UpdateVisitTime()
    {
        if (m_Alert == null)
            return;

        m_AlertTime.text = Extern.GetRemainderTimeFromString( m_OpenTime );

        float remainderTime = Extern.GetRemainderTimeFromSecond( m_OpenTime );

        // Fills as the visit nears, for example interval 3600 with 900 seconds left gives 0.75.
        m_AlertBar.value = 1f - (remainderTime / (float)m_Interval);
    }

    public void SetCloseTime(string time)
    {
        m_CloseTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) ;
    }

  
    public void SendShopUfoStorePacket()
    {
        GameObject go = new GameObject("Request");
        Request request = go.AddComponent("Request") as Request;

        request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
       request.JsonAsk(Network.CMD.SHOP_UFO_STORE, false);
       // The reply comes back later through RecvShopUfoStorePacket.
       request.RecvFun = RecvShopUfoStorePacket;
    }

    void RecvShopUfoStorePacket(Request req)
    {
        SimpleJSON.JSONNode recv = req.GetRecvBuf();

        int result = recv["result"].AsInt;

        switch (result)
        {
            // Result 0 is success; any other code goes to the shared network error handler.
            case 0:
                // The list is rebuilt from scratch so repeated fetches don't duplicate entries.
                m_StoreList.Clear();
                Extern.SetServerTime(recv["output"]["datetime"].Value);

                // 다음번 방문 시간과 종료 시간 파싱 
                m_Interval = recv["output"]["interval"].AsInt;
                SetOpenTime(recv["output"]["open"].Value);
                SetCloseTime(recv["output"]["close"].Value);

                SimpleJSON.JSONNode products = recv["output"]["products"];
                for( int i = 0; i < products.Count; i++ )
                {
                    UfoStore store = new UfoStore();
                    store.InitUfoStore(products[i]);
                    m_StoreList.Add(store);
                }

                if (m_Alert == null)	// the countdown from the open time just received
                    CreateOpenTimeSymbol();

                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }

}
