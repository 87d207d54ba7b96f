/*
 * Runs a two-lane timing minigame: markers spawn at the top of a left and a right lane, slide down
 * every frame, and the player taps the matching side when a marker sits on that lane's target
 * point. Init builds the scene and UI from prefabs, then either shows a tutorial or fades in to a
 * ready animation whose end sets m_IsReady, which unlocks spawning, movement and taps. A close tap
 * calls Nice, which fills a hit gauge and steps through three reward tiers. A poor tap, or a
 * marker that falls past the tree, calls Miss, which removes one of three hearts. A full gauge or
 * the last lost heart leads to InitGameResult, which plays a banner and then opens a success or
 * fail popup; Continue resumes after a fail, and ClickPause leads to OkExit or CancelExit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CuttingGameManager : MonoBehaviour
{
    /// <summary>
    /// Number of reward tiers; ChangeIcon sets m_CuttingSuccessCount to this when the gauge is
    /// full, and InitGameResult plays the clear banner only at this count.
    /// </summary>
    const int MAX_GET_CUTTING_COUNT = 3;
    /// <summary>
    /// Hearts per run; also the size of m_spHeart, so heart_ names in the UI prefab must use
    /// indices 0 to 2.
    /// </summary>
    const int MAX_CUTTING_LIFE = 3;
    /// <summary>
    /// Base gauge length in good taps: Init adds three per wood kind above TREE_COMMON and caps the
    /// sum at MAX_HIT_COUNT.
    /// </summary>
    const int DEFAULT_HIT_COUNT = 20;
    const int MAX_HIT_COUNT = 50;
    /// <summary>
    /// Gauge ratios at which ChangeIcon moves to tier 1, 2 and 3; reaching the last one, 1, also
    /// ends the round as a success.
    /// </summary>
    const float PER_COUNT_1 = 0.3f;
    const float PER_COUNT_2 = 0.6f;
    const float PER_COUNT_3 = 1f;

    /// <summary>
    /// Tutorial panel; while it exists Escape goes to ClickTutorialExit. Unity's null comparison
    /// treats a destroyed panel as null, so that branch stops firing after exit.
    /// </summary>
    GameObject m_objTutorialPrefab;
    GameObject m_objCuttingSpacePrefab = null;
    GameObject m_objUIPrefab = null;
    GameObject m_objReadyGoPrefab;

    /// <summary>
    /// Set by StopReady once the ready animation ends; until then LateUpdate does nothing and taps
    /// are ignored.
    /// </summary>
    bool m_IsReady = false;
    bool m_IsGameOver = false;
    bool m_IsPause = false;
    bool m_IsShakeTree = false;
    /// <summary>
    /// Time parameter of the current shake, advanced 0.1 per frame by UpdateShakeTree.
    /// </summary>
    float m_ShakeValue = 0.0f;

    public int m_TreeKind = 0;
    public int m_WoodKind = 0;

    /// <summary>
    /// Hearts left; Miss decrements it before hiding the heart at the new value, so it indexes
    /// m_spHeart directly.
    /// </summary>
    int m_RemainLife = 0;
    /// <summary>
    /// Number of continues taken; FailPopup hands it to the fail popup.
    /// </summary>
    public int m_ContinueCount = 0;

    /// <summary>
    /// Reward tier 0 to 3 derived from the gauge by ChangeIcon; read by SetIcon, Miss and
    /// InitGameResult.
    /// </summary>
    public int m_CuttingSuccessCount = 0;
    /// <summary>
    /// Good taps so far; divided by m_TotalHitCount to give the gauge value.
    /// </summary>
    int m_HitCount = 0;
    int m_TotalHitCount = 0;

    /// <summary>
    /// Distance each marker falls per LateUpdate in the lane's local units, applied per frame
    /// rather than scaled by frame time; zeroed at game over and restored by SetMoveSpeed.
    /// </summary>
    float m_MoveSpeed = 0;
    /// <summary>
    /// Seconds until the next marker spawns on the left [0] and right [1] lanes; counted down in
    /// UpdateInsertTime.
    /// </summary>
    float[] m_InsertTime = new float[2] {0,0,};
    float m_ClickLeftTime = 0;
    float m_ClickRightTime = 0;

    SmoothMoves.BoneAnimation m_baReadyGo;

    UIProgressBar m_pbHitGage;
    UISprite[] m_spHeart = new UISprite[MAX_CUTTING_LIFE];
    /// <summary>
    /// Six tier icons grouped as one, two and three by SetIcon; filled from the icon_0 to icon_5
    /// children of the UI prefab.
    /// </summary>
    UITexture[] m_txSuccessIcon = new UITexture[6];

    SmoothMoves.BoneAnimation m_baLeftChar;
    SmoothMoves.BoneAnimation m_baRightChar;

    SmoothMoves.BoneAnimation m_baLeftPoint;
    SmoothMoves.BoneAnimation m_baRightPoint;

    /// <summary>
    /// Live markers per lane in spawn order, so the first entry that qualifies in ClickLeft or
    /// ClickRight is the oldest one.
    /// </summary>
    List<GameObject> m_LeftAxeDirList = new List<GameObject>();
    List<GameObject> m_RightAxeDirList = new List<GameObject>();

    enum CharacterAction
    {
        Wait = 0,
        Cutting = 1,
    }
    /// <summary>
    /// Records the clip last started on each character, so UpdateCharacterAction can tell when a
    /// cutting swing has ended.
    /// </summary>
    CharacterAction m_LeftCharAction;
    CharacterAction m_RightCharAction;

    enum PointAction
    {
        Default = 0,
        Miss = 1,
        Good = 2,
    }
    PointAction m_LeftPointAction;
    PointAction m_RightPointAction;

    Camera m_GameCamera;

    exSprite m_spTree;
    /// <summary>
    /// Tree's rest position, captured in InitCutting; the shake moves away from it and restores it
    /// at the end.
    /// </summary>
    Vector3 m_TreePosition;

    enum AXE_DIR
    {
        Left,
        Right
    }
    /// <summary>
    /// Tolerances set from the width of the most recently spawned marker: a tap picks a marker
    /// within m_HitRange of the point and counts as good within m_NiceRange. For example, a width
    /// of 80 gives 80 and 40.
    /// </summary>
    float m_HitRange = 0f;
    float m_NiceRange = 0f;
    float m_Width = 0f;

    /// <summary>
    /// Result popups, kept so that Escape can close whichever one is showing.
    /// </summary>
    ResultSuccessRewardTypePopup m_SuccessPopup;
    ResultFailPopup m_FailPopup;

    //-------------------------------------------------------------------------
    public CuttingGameManager()
    {
    }
    //-------------------------------------------------------------------------
    static CuttingGameManager m_Ptr = null;
    /// <summary>
    /// Returns the cached instance. It searches the scene when the cache is null, which includes
    /// after a destroy because of Unity's null comparison, and creates a bare GameObject with the
    /// component when none exists. A created instance has no scene until Init runs.
    /// </summary>
    public static CuttingGameManager GetPtr()
    {
        if( m_Ptr == null )
        {
            m_Ptr = FindObjectOfType(typeof(CuttingGameManager)) as CuttingGameManager;
        }

        if( m_Ptr == null )
        {
            GameObject Obj = new GameObject("CuttingGameManager");
            m_Ptr = Obj.AddComponent(typeof(CuttingGameManager)) as CuttingGameManager;
        }

        return m_Ptr;
    }
    //-------------------------------------------------------------------------
    void Start()
    {
    }
    //-------------------------------------------------------------------------
    void Update()
    {
        // Escape is handled in priority order: result popup, then tutorial, then pause dialog,
        // else it opens the pause dialog; only one branch runs per press.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            //게임 재도전이냐?
            if (m_IsGameOver)
            {
                if (m_SuccessPopup != null)
                {
                    // Either popup may be set, and each one that exists is dismissed through its
                    // own button handler.
                    m_SuccessPopup.ClickNormal();
                }

                if (m_FailPopup != null)
                {
                    m_FailPopup.ClickClose();
                }
            }
            //튜토리얼이냐?
            else if (m_objTutorialPrefab != null)
            {
                ClickTutorialExit();
            }
            //setting popup 이냐
            else if (m_IsPause)
            {
                // Closing the pause dialog with Escape clears the popup list before resuming,
                // which the Cancel button path does not do here.
                Extern.DeletePopupList();
                CancelExit();
            }
            else
            {
                //미니게임 종료.
                ClickPause();
            }

        }

        // Animation bookkeeping runs every frame, even while paused or after game over, so swings
        // and point flashes still return to their idle clips.
        UpdateCharacterAction();
        UpdatePointAction();
        UpdateShakeTree();
    }
    //-------------------------------------------------------------------------
    void LateUpdate()
    {
        // Spawning and falling stop once the result is decided, before the ready animation ends,
        // and while the pause dialog is up; the spawn timers keep their values meanwhile.
        if (m_IsGameOver)
        {
            return;
        }

        if( m_IsReady == false )
        {
            return;
        }

        if( m_IsPause == true )
        {
            return;
        }

        // Timers run before the move, so a marker spawned this frame already falls one step in the
        // same frame.
        UpdateInsertTime();
        UpdateAxeDir();

    }
    //-------------------------------------------------------------------------
    public void Release()
    {
        // Markers go first, then the banner, scene, UI and this object. Unity defers Destroy to
        // the end of the frame, so code that follows Release in the same call, as in OkExit, still
        // runs.
        ResetAxeDir();
        Destroy(m_objReadyGoPrefab);
        Destroy(m_objCuttingSpacePrefab);
        Destroy(m_objUIPrefab);
        Destroy(gameObject);
        
    }
    //-------------------------------------------------------------------------
    public void Init(int TreeKind, int WoodKind)
    {
        m_IsReady = false;
        m_IsGameOver = false;
        m_IsPause = false;
        m_RemainLife = MAX_CUTTING_LIFE;
        m_IsShakeTree = false;

        m_TreeKind = TreeKind;
        m_WoodKind = WoodKind;

        // For example, a WoodKind three above TREE_COMMON gives 20 + 9 = 29 good taps for a full
        // gauge, and twelve above gives 56, which is capped to 50.
        m_TotalHitCount = DEFAULT_HIT_COUNT + 3 * (WoodKind - (int)ProductionList.TREE_COMMON );

        if (m_TotalHitCount >= MAX_HIT_COUNT)
        {
            m_TotalHitCount = MAX_HIT_COUNT;
        }

        m_GameCamera = GameObject.Find("Bg Camera").GetComponent<Camera>();

        m_ContinueCount = 0;

        // The parity of a random integer in 1000 to 1999 picks which lane fires first. Even puts
        // the left lane at 0 to 1 s and the right at 1.1 to 2 s; odd puts the left at 1 to 2 s and
        // the right at 0.1 to 1 s, so the two opening markers start apart.
        int nRand = Random.Range(1000, 2000);

        if (nRand % 2 == 0)
        {
            m_InsertTime[0] = Random.Range(0, 1f);
            m_InsertTime[1] = Random.Range(1.1f, 2f);
        }
        else
        { 
            m_InsertTime[0] = Random.Range(1f, 2f);
            m_InsertTime[1] = Random.Range(0.1f, 1f);
        }

        m_ClickLeftTime = 0;
        m_ClickRightTime = 0;
        m_LeftAxeDirList.Clear();
        m_RightAxeDirList.Clear();
        // InitCutting must come first because spawns and taps use its points and characters.
        // InitUI must come before the gauge reset and SetIcon, which colour the objects it
        // collects.
        InitCutting();
        InitUI();
        m_pbHitGage.value = 0f;
        m_CuttingSuccessCount = 0;
        SetIcon();
        SetMoveSpeed();

        // Index 3 is this minigame's tutorial flag, also written by ClickTutorialExit. While it is
        // positive the tutorial shows first and its exit starts the fade; otherwise the fade
        // starts at once and ends in StartReady.
        if (Extern.m_Config.m_MiniGameTutorialExplain[3] > 0)
        {
            InitTutorial();
        }
        else
        {
            FadeInOut.StartAlphaFade(Color.black, true, 3.0f, 0.0f, StartReady);
        }
    }
    //-------------------------------------------------------------------------
    //CUTTING
    //-------------------------------------------------------------------------
    void InitCutting()
    {

        // Everything the round draws in world space, including markers and effects, is parented
        // under this instance.
        m_objCuttingSpacePrefab = Instantiate(Resources.Load("Over100/Prefabs/Cutting/CuttingSpace")) as GameObject;
        

        //스켈레톤 애니메이션 컨트롤 오브젝트들 찾기
        SmoothMoves.BoneAnimation[] objAniBones = m_objCuttingSpacePrefab.GetComponentsInChildren<SmoothMoves.BoneAnimation>();

        // Children are matched by exact name, and each animation found is put straight into its
        // idle clip.
        foreach (SmoothMoves.BoneAnimation objAni in objAniBones)
        {
            //왼쪽 캐릭터 스켈레톤 애니메이션
            if (objAni.name.Equals("left_char"))
            {
                //변수에 왼쪽 케릭터 오브젝트를 저장한다.
                m_baLeftChar = objAni;
                SetLeftCharAction(CharacterAction.Wait);
            }
            //오른쪽 캐릭터 스켈레톤 애니메이션
            else if (objAni.name.Equals("right_char"))
            {
                //변수에 오른쪽 케릭터 오브젝트를 저장한다.
                m_baRightChar = objAni;
                SetRightCharAction(CharacterAction.Wait);
            }
            //왼쪽 포인트 스켈레톤 애니메이션
            else if (objAni.name.Equals("left_point"))
            {
                //변수에 왼쪽 포인트 오브젝트를 저장한다.
                m_baLeftPoint = objAni;
                SetLeftPointAction(PointAction.Default);
            }
            //오른쪽 포인트 스켈레톤 애니메이션
            else if (objAni.name.Equals("right_point"))
            {
                //변수에 오른쪽 포인트 오브젝트를 저장한다.
                m_baRightPoint = objAni;
                SetRightPointAction(PointAction.Default);
            }
        }


        //엑스스프라이트 찾기
        exSprite[] objSprites = m_objCuttingSpacePrefab.GetComponentsInChildren<exSprite>();
        foreach (exSprite objSprite in objSprites)
        {
            if (objSprite.name.Equals("tree"))
            {
                m_spTree = objSprite;
                // Stored as the rest point that UpdateShakeTree offsets from and returns to.
                m_TreePosition = m_spTree.transform.localPosition;
            }
        }

        //레디 고
        m_objReadyGoPrefab = Instantiate(Resources.Load("Over100/Prefabs/Result/ReadyGo")) as GameObject;
        // Parented under the cutting space, so destroying that space also takes the banner; it
        // stays stopped until StartReady plays it.
        m_objReadyGoPrefab.transform.parent = m_objCuttingSpacePrefab.transform;
        m_baReadyGo = m_objReadyGoPrefab.GetComponent<SmoothMoves.BoneAnimation>();
        m_baReadyGo.Stop();
    }
    //-------------------------------------------------------------------------
    //UI
    //-------------------------------------------------------------------------
    void InitUI()
    {
        // The panel is attached under the scene's "UI Root" with unit scale and zero offset, so it
        // lays out in that root's coordinates.
        m_objUIPrefab = Instantiate(Resources.Load("Over100/Prefabs/Cutting/CuttingUI_Panel")) as GameObject;

        GameObject objUIRoot = GameObject.Find("UI Root");
        //barn에 자식으로 붙여 버릴시 .. 
        m_objUIPrefab.transform.parent = objUIRoot.transform;
        m_objUIPrefab.transform.localScale = new Vector3(1, 1, 1);
        m_objUIPrefab.transform.localPosition = new Vector3(0, 0, 0);

        //HIT GAGE 찾기
        m_pbHitGage = m_objUIPrefab.GetComponentInChildren<UIProgressBar>();
        m_pbHitGage.value = 0;
        
        //텍스쳐 찾기
        UITexture[] objTextures = m_objUIPrefab.GetComponentsInChildren<UITexture>();
        foreach (UITexture objTexture in objTextures)
        {
            if (objTexture.name.Contains("icon_"))
            {
                // The number after "icon_" is the array slot, so names must parse as integers 0 to
                // 5. Every icon shows the product icon for m_TreeKind, dimmed until SetIcon lights
                // a tier.
                int nNameIndex = System.Convert.ToInt32(objTexture.name.Replace("icon_", string.Empty));
                m_txSuccessIcon[nNameIndex] = objTexture;
                m_txSuccessIcon[nNameIndex].mainTexture = Resources.Load("Devil/Textures/ProductIcon/icon_" + m_TreeKind) as Texture;
                m_txSuccessIcon[nNameIndex].color = new Color(0.4901961f, 0.4901961f, 0.4901961f);
            }
        }

        //스프라이트 찾기
        UISprite[] objSprites = m_objUIPrefab.GetComponentsInChildren<UISprite>();
        foreach (UISprite objSprite in objSprites)
        {
            if (objSprite.name.Contains("heart_"))
            {
                // Hearts follow the same naming scheme, heart_0 to heart_2.
                int nNameIndex = System.Convert.ToInt32(objSprite.name.Replace("heart_", string.Empty));
                m_spHeart[nNameIndex] = objSprite;
            }
        }

        //버튼들 찾기
        UIButton[] buttons = m_objUIPrefab.GetComponentsInChildren<UIButton>();
        foreach (UIButton button in buttons)
        {
            switch(button.name)
            {
                case "btn_exit":
                    {
                        EventDelegate Event = new EventDelegate(ClickPause);
                        EventDelegate.Add(button.onClick, Event);
                    }break;
                case "btn_left":
                    {
                        // The lanes listen to press rather than click, so a tap counts on
                        // touch-down, which is when its timing is judged.
                        EventDelegate.Add(button.GetComponent<UIEventTrigger>().onPress, ClickLeft);
                    }break;
                case "btn_right":
                    {
                        EventDelegate.Add(button.GetComponent<UIEventTrigger>().onPress, ClickRight);
                    }break;
            }
        }

        
    }
    //-------------------------------------------------------------------------
    void InitTutorial()
    {

        // The tutorial shows the tip text and an explain animation and is registered in the popup
        // list; its button and Escape both lead to ClickTutorialExit.
        m_objTutorialPrefab = Instantiate(Resources.Load("Over100/Prefabs/Cutting/Cutting_Tutorial")) as GameObject;

        GameObject objUIRoot = GameObject.Find("UI Root");
        //barn에 자식으로 붙여 버릴시 .. 
        m_objTutorialPrefab.transform.parent = objUIRoot.transform;
        m_objTutorialPrefab.transform.localScale = new Vector3(1, 1, 1);
        m_objTutorialPrefab.transform.localPosition = new Vector3(0, 0, 0);

        UILabel objLabel;
        objLabel = m_objTutorialPrefab.GetComponentInChildren<UILabel>();
        objLabel.text = Extern.GetMsg("WOODCUTTING_GAME_TIP");

        UIButton objButton;
        objButton = m_objTutorialPrefab.GetComponentInChildren<UIButton>();
        EventDelegate Event = new EventDelegate(ClickTutorialExit);
        EventDelegate.Add(objButton.onClick, Event);

        //BoneAnimation 클래스 찾기
        SmoothMoves.BoneAnimation ExplainAni = m_objTutorialPrefab.GetComponentInChildren<SmoothMoves.BoneAnimation>();
        ExplainAni.Play("explain");

        Extern.AddPopupList(m_objTutorialPrefab);
        
    }
    //-------------------------------------------------------------------------

    void ClickTutorialExit()
    {
        // Order: unregister, mark the tutorial as seen so later Init calls skip it, destroy it,
        // then start the fade that ends in StartReady.
        Extern.RemovePopupList(m_objTutorialPrefab);
        Extern.m_Config.SaveMiniGameTutorial(3);
        Destroy(m_objTutorialPrefab);

        FadeInOut.StartAlphaFade(Color.black, true, 3.0f, 0.0f, StartReady);
    }
    //-------------------------------------------------------------------------
    void SetMoveSpeed()
    {
        // nFirstIndex ends as the int value of the last key enumerated in the common tree's
        // Reward, and it serves as the base kind for the speed.
        ResourceRecipe product = Extern.m_Parse.GetProduction(ProductionList.TREE_COMMON);
        int nFirstIndex = 0;
        foreach (KeyValuePair<ResourceItems, int> checked_resource in product.Reward)
        {
            
            nFirstIndex = (int)checked_resource.Key;
        }

        // For example, an m_TreeKind three above that base gives 4 + 1.5 = 5.5 units per frame,
        // and twelve or more above reaches the cap of 10.
        m_MoveSpeed = 4.0f + (m_TreeKind - nFirstIndex) * 0.5f;

        if (m_MoveSpeed > 10.0f)
        {
            m_MoveSpeed = 10.0f;
        }
    }
    //-------------------------------------------------------------------------
    //READY GO
    //-------------------------------------------------------------------------
    void StartReady()
    {
        m_baReadyGo.Play("ready");
        // Dividing the clip length by its playback speed gives real seconds; for example, a 3 s
        // clip at speed 2 lasts 1.5 s. StopReady is scheduled for that moment.
        float fAnimLength = (1.0f / m_baReadyGo.animation["ready"].speed) * m_baReadyGo.animation["ready"].length;
        Invoke("StopReady", fAnimLength);
        Sound.Play(Sound.SND.READY);
    }
    //-------------------------------------------------------------------------
    void StopReady()
    {
        // The banner is hidden but kept for the result clips, and play opens.
        m_baReadyGo.renderer.enabled = false;
        m_IsReady = true;
    }
    //-------------------------------------------------------------------------
    //AXE(시간에 따라 도끼생성)
    //-------------------------------------------------------------------------
    void UpdateInsertTime()
    {
        //왼쪽 오른쪽 타이머 각각
        for (int i = 0; i < 2; i++)
        {
            // Each lane counts down on its own timer. Reaching zero spawns one marker and draws a
            // new 0.5 to 2 s wait, so each lane spawns at most one marker per frame.
            m_InsertTime[i] -= Time.deltaTime;
            if (m_InsertTime[i] <= 0f)
            {
                if(i==0)
                {
                    NewAxeDir(AXE_DIR.Left);
                }
                else
                {
                    NewAxeDir(AXE_DIR.Right);
                }

                float fMinTime = 0.5f;
                float fMaxTime = 2.0f;
                float fIntervalTime = Random.Range(fMinTime, fMaxTime);
                m_InsertTime[i] = fIntervalTime;
            }
        }
    }
    //-------------------------------------------------------------------------
    //AXE(엑스 스프라이트 도끼 생성)
    //-------------------------------------------------------------------------
    void NewAxeDir(AXE_DIR Dir)
    {
        if (Dir == AXE_DIR.Left) //왼쪽.
        {
            GameObject objAxeDir = Instantiate(Resources.Load("Over100/Prefabs/Cutting/left_dir")) as GameObject;
            objAxeDir.transform.parent = m_objCuttingSpacePrefab.transform;

            // The marker takes the lane point's x, starts at local y 460 at the top of the lane,
            // and is shifted one unit down in z from the point.
            Vector3 vPos = m_baLeftPoint.transform.localPosition;
            vPos.y = 460.0f;
            vPos.z += -1;

            objAxeDir.transform.localPosition = vPos;

            m_LeftAxeDirList.Add(objAxeDir);

            // The width comes from whichever lane spawned last, and both lanes share the
            // tolerances set from it.
            m_Width = objAxeDir.GetComponent<exSprite>().width;

        }
        else
        {
            GameObject objAxeDir = Instantiate(Resources.Load("Over100/Prefabs/Cutting/right_dir")) as GameObject;
            objAxeDir.transform.parent = m_objCuttingSpacePrefab.transform;

            Vector3 vPos = m_baRightPoint.transform.localPosition;
            vPos.y = 460.0f;
            vPos.z += -1;

            objAxeDir.transform.localPosition = vPos;

            m_RightAxeDirList.Add(objAxeDir);

            m_Width = objAxeDir.GetComponent<exSprite>().width;
        }
        m_HitRange = m_Width;
        m_NiceRange = m_Width / 2f;    // a tap later or earlier than half the mark misses
    }
    //-------------------------------------------------------------------------
    //AXE(엑스 스프라이트 도끼의 이동업데이트)
    //-------------------------------------------------------------------------
    void UpdateAxeDir()
    {
        Vector3 vPos;


        //각도끼마다 이동시키고 / 포인트를 지나쳤다면 미스를 띄우고 도끼 삭제 
        for (int i = 0; i < m_LeftAxeDirList.Count; i++)
        {
            
            vPos = m_LeftAxeDirList[i].transform.localPosition;
            vPos.y -= m_MoveSpeed;
            m_LeftAxeDirList[i].transform.localPosition = vPos;

            //트리를 지나쳤다면 미스와 함께 삭제시킨다
            if (vPos.y < -360f - (m_Width / 2f))
            {
                // A marker is dropped once its centre is more than half a width below -360, so a
                // width of 80 removes it below y -400; the miss effect is placed at -360. Once
                // Miss ends the round, later calls in this loop return early.
                Miss();
                vPos.y = -360f;
                CreateMissEffect(vPos);
                Destroy(m_LeftAxeDirList[i]);
                m_LeftAxeDirList.RemoveAt(i);
                // Stepping i back after RemoveAt keeps the next marker, which has shifted into
                // slot i, from being skipped.
                i--;
            }
        }
        
        for (int i = 0; i < m_RightAxeDirList.Count; i++)
        {

            vPos = m_RightAxeDirList[i].transform.localPosition;
            vPos.y -= m_MoveSpeed;
            m_RightAxeDirList[i].transform.localPosition = vPos;

            //트리를 지나쳤다면 미스와 함께 삭제시킨다
            if (vPos.y < -360f - (m_Width / 2f))
            {
                Miss();
                vPos.y = -360f;
                CreateMissEffect(vPos);
                Destroy(m_RightAxeDirList[i]);
                m_RightAxeDirList.RemoveAt(i);
                i--;
            }
        }
    }
    //-------------------------------------------------------------------------
    //캐릭터 애니메이션을 wait으로 돌리기 
    //-------------------------------------------------------------------------
    void UpdateCharacterAction()
    {
        // Only the Cutting state needs polling: when the swing clip stops, the character returns
        // to wait, and the next tap starts a fresh swing.
        switch (m_LeftCharAction)
        {
            //컷팅중이 아니다.
            case CharacterAction.Wait:
                {
                    //wait동작
                }
                break;
            //컷팅중이다
            case CharacterAction.Cutting:
                {
                    if (!m_baLeftChar.IsPlaying("cutting"))
                    {
                        SetLeftCharAction(CharacterAction.Wait);
                    }
                }
                break;
        }

        switch (m_RightCharAction)
        {
            //컷팅중이 아니다.
            case CharacterAction.Wait:
                {
                    //wait동작
                }
                break;
            //컷팅중이다
            case CharacterAction.Cutting:
                {
                    if (!m_baRightChar.IsPlaying("cutting"))
                    {
                        SetRightCharAction(CharacterAction.Wait);
                    }
                }
                break;
        }
    }
    //-------------------------------------------------------------------------
    //포인트 애니메이션이 끝났으면 default로 돌려놓는다
    //-------------------------------------------------------------------------
    void UpdatePointAction()
    {
        // Good and Miss flashes revert to default once their clip stops; Default needs nothing.
        switch (m_LeftPointAction)
        {

            //컷팅중이 아니다.
            case PointAction.Default:
                {
                    //do nothing.
                }
                break;
            //good
            case PointAction.Good:
                {
                    if (!m_baLeftPoint.IsPlaying("good"))
                    {
                        SetLeftPointAction(PointAction.Default);
                    }
                }
                break;
            //miss
            case PointAction.Miss:
                {
                    if (!m_baLeftPoint.IsPlaying("miss"))
                    {
                        SetLeftPointAction(PointAction.Default);
                    }
                }
                break;
        }
        switch (m_RightPointAction)
        {

            //컷팅중이 아니다.
            case PointAction.Default:
                {
                    //do nothing.
                }
                break;
            //good
            case PointAction.Good:
                {
                    if (!m_baRightPoint.IsPlaying("good"))
                    {
                        SetRightPointAction(PointAction.Default);
                    }
                }
                break;
            //miss
            case PointAction.Miss:
                {
                    if (!m_baRightPoint.IsPlaying("miss"))
                    {
                        SetRightPointAction(PointAction.Default);
                    }
                }
                break;
        }
    }
    //-------------------------------------------------------------------------
    //캐릭터 동작
    //-------------------------------------------------------------------------
    void SetLeftCharAction(CharacterAction Act)
    {
        // The state is stored before the clip plays, so UpdateCharacterAction polls the clip that
        // was just started.
        m_LeftCharAction = Act;
        switch (m_LeftCharAction)
        {

            //wait
            case CharacterAction.Wait:
                {
                    m_baLeftChar.Play("wait");
                }
                break;
            //cutting
            case CharacterAction.Cutting:
                {
                    m_baLeftChar.Play("cutting");
                }
                break;
        }
    }
    //-------------------------------------------------------------------------
    void SetRightCharAction(CharacterAction Act)
    {
        m_RightCharAction = Act;
        switch (m_RightCharAction)
        {

            //wait
            case CharacterAction.Wait:
                {
                    m_baRightChar.Play("wait");
                }
                break;
            //cutting
            case CharacterAction.Cutting:
                {
                    m_baRightChar.Play("cutting");
                }
                break;
        }
    }
    //-------------------------------------------------------------------------
    //포인트 동작
    //-------------------------------------------------------------------------
    void SetLeftPointAction(PointAction Act)
    {
        // The state is stored before playing, as with the characters, so UpdatePointAction checks
        // the right clip.
        m_LeftPointAction = Act;
        switch (m_LeftPointAction)
        {
            //normal
            case PointAction.Default:
                {
                    m_baLeftPoint.Play("default");
                }
                break;
            //good
            case PointAction.Good:
                {
                    m_baLeftPoint.Play("good");
                }
                break;
            //miss
            case PointAction.Miss:
                {
                    m_baLeftPoint.Play("miss");
                }
                break;
        }
    }
    //-------------------------------------------------------------------------
    void SetRightPointAction(PointAction Act)
    {
        m_RightPointAction = Act;
        switch (m_RightPointAction)
        {
            //normal
            case PointAction.Default:
                {
                    m_baRightPoint.Play("default");
                }
                break;
            //good
            case PointAction.Good:
                {
                    m_baRightPoint.Play("good");
                }
                break;
            //miss
            case PointAction.Miss:
                {
                    m_baRightPoint.Play("miss");
                }
                break;
        }
    }

    //-------------------------------------------------------------------------
    //프로그레스 바 나누기
    //-------------------------------------------------------------------------
    void ChangeIcon()
    {
        // Maps the gauge to a tier and redraws icons only when the tier changes. For example, with
        // 20 hits needed, 7 good taps give 0.35 and tier 1, 13 give 0.65 and tier 2, and 20 give
        // 1.0, tier 3 and a successful result.
        float value = m_pbHitGage.value;

        //nice 처리
        if (value < PER_COUNT_1)
        {
            if (m_CuttingSuccessCount != 0)
            {
                m_CuttingSuccessCount = 0;
                SetIcon();
            }
        }
        else if ((value >= PER_COUNT_1) && (value < PER_COUNT_2))
        {
            if (m_CuttingSuccessCount != 1)
            {
                m_CuttingSuccessCount = 1;
                SetIcon();
            }
        }
        else if( value >= PER_COUNT_2 && value < PER_COUNT_3 )
        {
            if (m_CuttingSuccessCount != 2)
            {
                m_CuttingSuccessCount = 2;
                SetIcon();
            }
        }
        else if (value >= PER_COUNT_3)        // 100 % success!
        {
            // There is no change check here: a full gauge always ends the round, and later Nice
            // calls are ignored because m_IsGameOver is then set.
            m_CuttingSuccessCount = MAX_GET_CUTTING_COUNT;
            SetIcon();
            InitGameResult(true);
        }

        
    }
    //-------------------------------------------------------------------------
    void SetIcon()
    {
        // All six icons reset to gray, then only the current tier's group is lit: tier 1 lights
        // slot 0, tier 2 slots 1 and 2, tier 3 slots 3 to 5, and tier 0 leaves all gray.
        for (int i = 0; i < 6; i++)
        {
            m_txSuccessIcon[i].color = Color.gray;
        }

        if (m_CuttingSuccessCount == 1)
        {
            m_txSuccessIcon[0].color = Color.white;
        }
        else if (m_CuttingSuccessCount == 2)
        {
            m_txSuccessIcon[1].color = Color.white;
            m_txSuccessIcon[2].color = Color.white;
        }
        else if (m_CuttingSuccessCount == 3)
        {
            m_txSuccessIcon[3].color = Color.white;
            m_txSuccessIcon[4].color = Color.white;
            m_txSuccessIcon[5].color = Color.white;
        }
    }
    //-------------------------------------------------------------------------
    //따닥!
    //-------------------------------------------------------------------------
    void ShakeTree()
    {
        // The time is set back to zero, so rapid taps restart the shake rather than stacking.
        m_IsShakeTree = true;
        m_ShakeValue = 0f;
    }
    //-------------------------------------------------------------------------
    void UpdateShakeTree()
    {
        if (m_IsShakeTree == false)
        {
            return;
        }

        Vector3 vPos = m_TreePosition;
        // A decaying sine: at t = 0.1 the offset is sin(1)·0.5^0.1·20 ≈ 15.7, and by t = 5 the
        // envelope has shrunk to 20·0.5^5 = 0.625. x is set outright while y and z keep their rest
        // values.
        vPos.x = Mathf.Sin(m_ShakeValue * 10f)  * Mathf.Pow(0.5f, m_ShakeValue) * 20f;
        m_spTree.transform.localPosition = vPos;

        m_ShakeValue += 0.1f;

        // Fifty steps of 0.1 make the shake last 50 frames, after which the exact rest position is
        // restored.
        if (m_ShakeValue >= 5f)
        {
            m_IsShakeTree = false;
            m_spTree.transform.localPosition = m_TreePosition;
        }
    }
    //-------------------------------------------------------------------------
    //NICE
    //-------------------------------------------------------------------------
    public void Nice()
    {
        // Taps after the result are ignored, so the gauge and tier stay fixed.
        if (m_IsGameOver)
        {
            return;
        }

        Sound.Play(Sound.SND.WOODHIT);
        m_HitCount++;
        
        // The ratio can pass 1 when hits exceed the total, and it is clamped before the final
        // gauge assignment.
        float value = (float)m_HitCount / (float)m_TotalHitCount;

        m_pbHitGage.value = value;

        if (value >= 1.0f)
        {
            value = 1.0f;
        }

        m_pbHitGage.value = value;

        ChangeIcon();
        
    }
    //-------------------------------------------------------------------------
    //MISS
    //-------------------------------------------------------------------------
    public void Miss()
    {
        if (m_IsGameOver)
        {
            return;
        }

        // For example, starting from 3 lives the first miss hides heart_2, and the third hides
        // heart_0 and ends the round.
        m_RemainLife--;

        //m_RemainLifeCount 에 따른 하트 숨기기
        m_spHeart[m_RemainLife].alpha = 0.0f;


        Sound.Play(Sound.SND.MINEMISS);

        if (m_RemainLife <= 0)
        {

            // Losing the last heart still counts as a success once tier 1 or higher is reached,
            // though InitGameResult plays the gameover banner for any tier below 3.
            if (m_CuttingSuccessCount >= 1)
            {
                InitGameResult(true);
            }
            else
            {
                InitGameResult(false);
            }
        }
    }
    //-------------------------------------------------------------------------
    //NICE EFFECT
    //-------------------------------------------------------------------------
    void CreateNiceEffect(Vector3 Pos)
    {
        // Nice and miss effects share one prefab, the clip name chooses the look, and the object
        // is destroyed after that clip's length.
        GameObject objEffect = Instantiate(Resources.Load("Over100/Prefabs/Effect/nice_miss")) as GameObject;
        objEffect.transform.parent = m_objCuttingSpacePrefab.transform;
        objEffect.transform.localPosition = Pos;

        SmoothMoves.BoneAnimation baEffect;
        baEffect = objEffect.GetComponent<SmoothMoves.BoneAnimation>();
        baEffect.Play("nice");
        Destroy(objEffect, baEffect["nice"].length);
    }
    //-------------------------------------------------------------------------
    //MISS EFFECT
    //-------------------------------------------------------------------------
    void CreateMissEffect(Vector3 Pos)
    {
        GameObject objEffect = Instantiate(Resources.Load("Over100/Prefabs/Effect/nice_miss")) as GameObject;
        objEffect.transform.parent = m_objCuttingSpacePrefab.transform;
        objEffect.transform.localPosition = Pos;

        SmoothMoves.BoneAnimation baEffect;
        baEffect = objEffect.GetComponent<SmoothMoves.BoneAnimation>();
        baEffect.Play("miss");
        Destroy(objEffect, baEffect["miss"].length);
    }
    //-------------------------------------------------------------------------
    //INPUT
    //-------------------------------------------------------------------------
    void ClickLeft()
    {
        if (m_IsReady == false)
        {
            return;
        }
        if (m_IsGameOver)
        {
            return;
        }

        // The tap time is stored, and the swing and tree shake play on every accepted tap, even
        // when no marker is near.
        m_ClickLeftTime = Time.time;

        //캐릭터 동작
        SetLeftCharAction(CharacterAction.Cutting);
        //흔들흔들.
        ShakeTree();

        Vector3 vPos;
        float fDist = 0f;
        GameObject objTarget = null;

        // Searches oldest first for a marker at or above the point and within m_HitRange of it.
        // Markers already below the point are skipped and later fall out through UpdateAxeDir.
        for (int i = 0; i < m_LeftAxeDirList.Count; i++)
        {
            vPos = m_LeftAxeDirList[i].transform.localPosition;
            //타겟 포인트 보다 내려가면 넘어감
            if (vPos.y < m_baLeftPoint.transform.localPosition.y)
            {
                continue;
            }

            //방향키와 포인트 사이 거리를 구한다.
            fDist = Mathf.Abs(m_baLeftPoint.transform.localPosition.y - vPos.y);
            //방향키의 두께보다 크면 넘어감
            if (fDist > m_HitRange)
            {
                continue;
            }

            objTarget = m_LeftAxeDirList[i];
            break;
        }

        //트리거된 게 없다.
        if (objTarget == null)
        {
            // A tap with no marker in range costs nothing.
            return;
        }

        //도끼D일가능성이 있다.
        vPos = objTarget.transform.localPosition;
        // For example, with a width of 80 a marker 30 above the point is good. One 60 above is
        // within hit range but outside nice range, so it is a miss and is destroyed. One 100 above
        // is ignored.
        fDist = Mathf.Abs(m_baLeftPoint.transform.localPosition.y - vPos.y);

        //물체와 타겟포인트와의 거리가 NiceRange 이내일 때,
        if (fDist <= m_NiceRange)
        {
            // A good marker is snapped onto the point and popped to scale 2.5, then shrunk below.
            vPos.y = m_baLeftPoint.transform.localPosition.y;
            objTarget.transform.localPosition = vPos;
            //정답일 가능성이 크기 때문에 일단 스케일업을 시킨다...00-
            objTarget.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);

            //정답처리 도끼디랑 스케일 업~
            Hashtable hash = new Hashtable();
            
            // iTween scales it to 0.5 over 0.3 s, then calls StopScaleAxeDir on this manager's
            // object with the marker, which destroys it.
            hash.Add("x", 0.5f);
            hash.Add("y", 0.5f);
            hash.Add("time", 0.3f);
            hash.Add("easetype", iTween.EaseType.easeOutCubic);
            hash.Add("oncomplete", "StopScaleAxeDir");
            hash.Add("oncompleteparams", objTarget);
            hash.Add("oncompletetarget", gameObject);

            iTween.ScaleTo(objTarget, hash);

            //NICE
            Nice();

            //정답이펙트.
            vPos = m_baLeftChar.gameObject.transform.localPosition;
            vPos.y += 250.0f;
            CreateNiceEffect(vPos);

            // Removing it from the list stops it falling and being matched again while its tween
            // finishes.
            m_LeftAxeDirList.Remove(objTarget);
        }
        //정답이 아님 - miss 시킴
        else
        {
            // A bad tap costs a heart, flashes the lane point, and destroys the marker at once.
            Miss();

            vPos = m_baLeftChar.gameObject.transform.localPosition;
            vPos.y += 250.0f;
            CreateMissEffect(vPos);

            SetLeftPointAction(PointAction.Miss);
            m_LeftAxeDirList.Remove(objTarget);
            Destroy(objTarget);
        }
    }
    //-------------------------------------------------------------------------
    void ClickRight()
    {
        if (m_IsReady == false)
        {
            return;
        }

        if (m_IsGameOver)
        {
            return;
        }

        // Mirrors ClickLeft for the right lane, using the right point and right character.
        m_ClickRightTime = Time.time;

        //캐릭터 동작
        SetRightCharAction(CharacterAction.Cutting);
        //흔들흔들.
        ShakeTree();

        Vector3 vPos;
        float fDist = 0f;
        GameObject objTarget = null;

        for (int i = 0; i < m_RightAxeDirList.Count; i++)
        {
            vPos = m_RightAxeDirList[i].transform.localPosition;
            //타겟 포인트 보다 내려가면 넘어감
            if (vPos.y < m_baRightPoint.transform.localPosition.y)
            {
                continue;
            }

            //방향키와 포인트 사이 거리를 구한다.
            fDist = Mathf.Abs(m_baRightPoint.transform.localPosition.y - vPos.y);
            //방향키의 두께보다 크면 넘어감
            if (fDist > m_HitRange)
            {
                continue;
            }

            objTarget = m_RightAxeDirList[i];
            break;
        }

        //트리거된 게 없다.
        if (objTarget == null)
        {
            return;
        }

        //도끼D일가능성이 있다.
        vPos = objTarget.transform.localPosition;
        fDist = Mathf.Abs(m_baRightPoint.transform.localPosition.y - vPos.y);

        //물체와 타겟포인트와의 거리가 NiceRange 이내일 때,
        if (fDist <= m_NiceRange)
        {
            vPos.y = m_baRightPoint.transform.localPosition.y;
            objTarget.transform.localPosition = vPos;
            //정답일 가능성이 크기 때문에 일단 스케일업을 시킨다...00-
            objTarget.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);

            //정답처리 도끼디랑 스케일 업~
            Hashtable hash = new Hashtable();
            
            hash.Add("x", 0.5f);
            hash.Add("y", 0.5f);
            hash.Add("time", 0.3f);
            hash.Add("easetype", iTween.EaseType.easeOutCubic);
            hash.Add("oncomplete", "StopScaleAxeDir");
            hash.Add("oncompleteparams", objTarget);
            hash.Add("oncompletetarget", gameObject);

            iTween.ScaleTo(objTarget, hash);

            // Nice may end the round here; the marker is still removed from the list afterwards.
            Nice();

            //정답이펙트.
            vPos = m_baRightChar.gameObject.transform.localPosition;
            vPos.y += 250.0f;
            CreateNiceEffect(vPos);
            m_RightAxeDirList.Remove(objTarget);
        }
        //정답이 아님 - miss 시킴
        else
        {
            Miss();

            vPos = m_baRightChar.gameObject.transform.localPosition;
            vPos.y += 250.0f;
            CreateMissEffect(vPos);

            SetRightPointAction(PointAction.Miss);
            m_RightAxeDirList.Remove(objTarget);
            Destroy(objTarget);
        }
    }
    //-------------------------------------------------------------------------
    //ANIMATION
    //-------------------------------------------------------------------------
    void StopScaleAxeDir(GameObject AxeDirObj)
    {
        // Called by iTween through the oncomplete entries of the hash, with the scaled marker as
        // its parameter.
        Destroy(AxeDirObj);
    }
    //-------------------------------------------------------------------------
    //GAME RESULT
    //-------------------------------------------------------------------------
    void InitGameResult(bool IsSuccess)
    {
        // Setting the flag stops LateUpdate and taps, and zero speed keeps any listed markers
        // still.
        m_IsGameOver = true;
        m_MoveSpeed = 0;

        m_baReadyGo.renderer.enabled = true;
        float fAnimLength = 0f;

        // The banner depends on the tier and the popup depends on IsSuccess, so a partial success
        // reached through Miss plays gameover but opens the success popup.
        if (m_CuttingSuccessCount == MAX_GET_CUTTING_COUNT)
        {
            Sound.Play(Sound.SND.GAMEWIN);
            m_baReadyGo.Play("clear");
            fAnimLength = (1.0f / m_baReadyGo.animation["clear"].speed) * m_baReadyGo.animation["clear"].length;
        }
        else
        {
            Sound.Play(Sound.SND.GAMEFAIL);
            m_baReadyGo.Play("gameover");
            fAnimLength = (1.0f / m_baReadyGo.animation["gameover"].speed) * m_baReadyGo.animation["gameover"].length;
        }

        //success
        if (IsSuccess)
        {
            
            // The popup opens once the banner's real length, speed included, has passed; the
            // outcome is logged as an analytics event.
            Invoke("SuccessPopup", fAnimLength);
            GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "벌목", "성공", 1);
        }
        else
        {
            Invoke("FailPopup", fAnimLength);
            GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "벌목", "실패", 1);
        }
    }
    //-------------------------------------------------------------------------
    void SuccessPopup()
    {
        m_baReadyGo.renderer.enabled = false;
        GameObject objSuccess = new GameObject("ResultSuccessRewardTypePopup");
        // The popup is built on a new object by adding its component by type name, then
        // initialised.
        m_SuccessPopup = (ResultSuccessRewardTypePopup)objSuccess.AddComponent("ResultSuccessRewardTypePopup");
        m_SuccessPopup.Init();
    }
    //-------------------------------------------------------------------------
    void FailPopup()
    {
        m_baReadyGo.renderer.enabled = false;
        GameObject objFail = new GameObject("ResultFailPopup");
        // The fail popup receives the number of continues already taken.
        m_FailPopup = (ResultFailPopup)objFail.AddComponent("ResultFailPopup");
        m_FailPopup.Init(m_ContinueCount);
    }
    //-------------------------------------------------------------------------
    void ClickPause()
    {
        // Pausing halts LateUpdate but not Update, so animations still finish. OK leads to OkExit
        // and Cancel to CancelExit.
        m_IsPause = true;
        Extern.ConfirmBox(Extern.GetMsg("MINIGAME_PAUSE"),new MsgBoxFunc (OkExit), new MsgBoxFunc(CancelExit));

        
    }
    //-------------------------------------------------------------------------
    void OkExit()
    {
        // Round objects are destroyed before the world manager is told to send the result and end
        // the minigame.
        Release();
        WorldManager.GetPtr().SendBuildingGameResultPacket();
        WorldManager.GetPtr().EndMiniGame();
    }
    //-------------------------------------------------------------------------
    void CancelExit()
    {
        // Only the flag is cleared; LateUpdate then resumes spawning from the timers it left
        // untouched.
        m_IsPause = false;
    }
    //-------------------------------------------------------------------------
    public void Continue()
    {
        // Resumes after a fail: all hearts are refilled and shown, icons are redrawn for the kept
        // tier, speed returns after InitGameResult zeroed it, and both lanes are emptied. The
        // gauge and hit count carry over, and m_IsReady is still true, so play restarts on the
        // next LateUpdate.
        m_IsGameOver = false;
        m_RemainLife = MAX_CUTTING_LIFE;

        for( int i = 0; i < m_RemainLife; ++i )
        {
            m_spHeart[i].alpha = 1.0f;
        }

        SetIcon();
        SetMoveSpeed();
        ResetAxeDir();

        // This count is passed to later fail popups.
        ++m_ContinueCount;
    }
    //-------------------------------------------------------------------------
    void ResetAxeDir()
    {
        // Each marker is destroyed before its list is cleared, so no loop later touches a
        // destroyed object.
        for (int i = 0; i < m_LeftAxeDirList.Count; i++)
        {
            Destroy(m_LeftAxeDirList[i]);
        }
        m_LeftAxeDirList.Clear();

        for (int i = 0; i < m_RightAxeDirList.Count; i++)
        {
            Destroy(m_RightAxeDirList[i]);
        }
        m_RightAxeDirList.Clear();
    }
}
