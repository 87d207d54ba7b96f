/*
 * Runs a Unity tap-to-mine minigame, turning timed mineral spawns and player clicks into a
 * progress gauge, lives and a result popup. Init builds the scene, then either the tutorial or a
 * fade leads to StartReady, and StopReady sets m_IsReady so Update and LateUpdate begin work.
 * Update counts down the spawn timer and LateUpdate checks clicks. Hits go to Nice, which fills
 * the gauge and awards up to three minerals. Bombs go to Miss, which removes lives. Both can end
 * in InitGameResult, which shows a popup after the clear or game-over animation. Escape, pause and
 * Continue share the m_IsGameOver and m_IsPause flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MineGameManager : MonoBehaviour
{
    private static MineGameManager m_Ptr = null;
    /// <summary>
    /// Returns the cached instance, or finds one in the scene, or creates a GameObject carrying a
    /// new manager, so callers always get a component.
    /// </summary>
    public static MineGameManager GetPtr()
    {
        if (m_Ptr == null)
            m_Ptr = FindObjectOfType(typeof(MineGameManager)) as MineGameManager;

        if (m_Ptr == null)
            m_Ptr = new GameObject("MineGameManager").AddComponent(typeof(MineGameManager)) as MineGameManager;

        return m_Ptr;
    }

    /// <summary>
    /// Three lives and three minerals to collect. The hit target starts at 20 and is capped at 50.
    /// The three gauge fractions at which minerals one, two and three are awarded are also reused
    /// as the 0.3 second gap between spawns in one batch.
    /// </summary>
    const int MAX_MINING_LIFE = 3;
    const int MAX_GET_MINERAL_COUNT = 3;
    const int DEFAULT_HIT_COUNT = 20;
    const int MAX_HIT_COUNT = 50;
    const float PER_COUNT_1 = 0.3f;
    const float PER_COUNT_2 = 0.6f;
    const float PER_COUNT_3 = 1.0f;

    /// <summary>
    /// Difficulty tiers follow the fraction of the hit target reached, and they set both the spawn
    /// interval and the batch size.
    /// </summary>
    public enum DIFFICULTY
    {
        C = 0,
        B,
        A,
        S
    }

    /// <summary>
    /// Filled in InitUI from child sprites named heart_N. Index N must be 0 to 2.
    /// </summary>
    UISprite[] m_spHeart = new UISprite[MAX_MINING_LIFE];
    GameObject m_objTutorialPrefab = null;
    GameObject m_objReadyGoPrefab = null;
    GameObject m_objMineSpacePrefab = null;
    GameObject m_objUIPrefab = null;
    GameObject m_FlyIcon = null;

    /// <summary>
    /// Every live mineral, in spawn order. Click checks scan it from the end, and RemoveMineMineral
    /// and Release empty it.
    /// </summary>
    List<GameObject> m_MineMineralList = new List<GameObject>();
    
    int m_RemainLife = MAX_MINING_LIFE;
    bool m_IsReady = false;
    bool m_IsGameOver = false;
    bool m_IsPause = false;

    public int m_MinenalKind = 0;
    /// <summary>
    /// Seconds until the next spawn batch. Starting at 0 makes the first batch spawn on the first
    /// active frame.
    /// </summary>
    float m_InsertTime = 0;
    DIFFICULTY m_Difficulty = DIFFICULTY.C;

    SmoothMoves.BoneAnimation m_baReadyGo;

    int m_HitCount = 0;
    /// <summary>
    /// Counts how many times Continue has run, and is passed to the fail popup.
    /// </summary>
    public int m_CountinueCount = 0;
    int m_InsertCount = 0;
    public int m_MineralSuccessCount = 0;

    UIProgressBar m_pbHitGage;
    /// <summary>
    /// Six greyed icons, lit in groups of one, two and three as the first, second and third
    /// minerals are earned.
    /// </summary>
    UITexture[] m_txSuccessIcon = new UITexture[6];

    /// <summary>
    /// Number of minerals the running InsertMineral coroutine still has to spawn.
    /// </summary>
    int m_AddCount = 0;
    int m_TotalHitCount = DEFAULT_HIT_COUNT;

    /// <summary>
    /// Set after a bomb spawns so that the next spawn is always a non-bomb.
    /// </summary>
    bool m_IsAddBomb = false;

    Camera m_GameCamera;

    ResultSuccessRewardTypePopup m_SuccessPopup;
    ResultFailPopup m_FailPopup;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Escape is handled in priority order: close a result popup when the game is over, else
        // leave the open tutorial, else resume from pause, else pause.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (m_IsGameOver == true)
            {
                if (m_SuccessPopup != null)
                    m_SuccessPopup.ClickNormal();
                if (m_FailPopup != null)
                    m_FailPopup.ClickClose();
            }
            else if (m_objTutorialPrefab != null)
                ClickTutorialExit();
            else if (m_IsPause == true)
            {
                // Clears the open confirm box before resuming, because closing it with Escape does
                // not go through its cancel callback.
                Extern.DeletePopupList();
                CancelExit();            
            }
            else
                ClickPause();
        }

        // Spawning stops when the game is over, before the ready animation ends, and while paused.
        if (m_IsGameOver == true)
            return;

        if (m_IsReady == false)
            return;

        if (m_IsPause == true)
            return;

        UpdateInsertTime();
    }

    /// <summary>
    /// Clicks are read in LateUpdate, after all Update calls, so mineral positions are current for
    /// this frame. The same three guards as in Update apply.
    /// </summary>
    void LateUpdate()
    {
        if (m_IsGameOver == true)
            return;

        if (m_IsReady == false)
            return;

        if (m_IsPause == true)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            CheckMouseDown();
        }
    }

    /// <summary>
    /// Destroys every spawned mineral, the ready animation, the play space, the UI panel and
    /// finally the manager itself. After this call the instance must not be used.
    /// </summary>
    public void Release()
    {
        for (int i = 0; i < m_MineMineralList.Count; i++)
        {
            Destroy(m_MineMineralList[i]);
        }
        m_MineMineralList.Clear();
        Destroy(m_objReadyGoPrefab);
        Destroy(m_objMineSpacePrefab);
        Destroy(m_objUIPrefab);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Resets all per-round state before building the scene, so the manager can be initialised
    /// again.
    /// </summary>
    public void Init(int MinenalKind)
    {
        m_IsReady = false;
        m_IsGameOver = false;
        m_IsPause = false;
        m_RemainLife = MAX_MINING_LIFE;
        m_MinenalKind = MinenalKind;
        m_Difficulty = DIFFICULTY.C;
        m_InsertTime = 0.0f;
        m_HitCount = 0;
        m_CountinueCount = 0;
        m_MineralSuccessCount = 0;
        m_MineMineralList.Clear();

        // The hit target grows by 3 for each step of MinenalKind past ROCK_COMMON. For example, 4
        // steps give 20 + 12 = 32, and 10 or more steps reach the cap of 50.
        m_TotalHitCount = DEFAULT_HIT_COUNT + (3 * (MinenalKind - (int)ProductionList.ROCK_COMMON));
        if (m_TotalHitCount >= MAX_HIT_COUNT)
            m_TotalHitCount = MAX_HIT_COUNT;

        // The world camera is needed by StartFlyIcon to map a mineral's position onto the UI
        // camera.
        m_GameCamera = GameObject.Find("Bg Camera").GetComponent<Camera>();

        InitMine();
        InitUI();
        // A positive flag in config slot 2 shows the tutorial, and its exit button starts the
        // fade. Otherwise the fade is started here, with StartReady as its callback.
        if (Extern.m_Config.m_MiniGameTutorialExplain[2] > 0) // NEW TAG
            InitTutorial();
        else
            FadeInOut.StartAlphaFade(Color.black, true, 3.0f, 0.0f, StartReady);


    }

    void InitMine()
    {
        // Minerals, effects and the ready animation are all parented under this space, so
        // destroying it also removes them.
        m_objMineSpacePrefab = Instantiate(Resources.Load("Over100/Prefabs/Mine/MineSpace")) as GameObject;

        m_objReadyGoPrefab = Instantiate(Resources.Load("Over100/Prefabs/Result/ReadyGo")) as GameObject;
        m_objReadyGoPrefab.transform.parent = m_objMineSpacePrefab.transform;

        m_baReadyGo = m_objReadyGoPrefab.GetComponent<SmoothMoves.BoneAnimation>();
        // Stopped until StartReady plays "ready". The same animation is reused later for "clear"
        // and "gameover".
        m_baReadyGo.Stop();
    }

    void InitUI()
    {
        m_objUIPrefab = Instantiate(Resources.Load("Over100/Prefabs/Mine/MineUI_Panel")) as GameObject;

        GameObject go = GameObject.Find("UI Root");
        m_objUIPrefab.transform.parent = go.transform;
        m_objUIPrefab.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_objUIPrefab.transform.localPosition = new Vector3(0, 0, 0);

        UISprite [] spList = m_objUIPrefab.GetComponentsInChildren<UISprite>();
        foreach (UISprite sp in spList)
        {
            // The number after heart_ or icon_ is used as the array index, so prefab child names
            // must be heart_0 to heart_2 and icon_0 to icon_5.
            if (sp.name.Contains("heart_") == true)
            {
                int nIndex = System.Convert.ToInt32(sp.name.Replace("heart_", string.Empty));
                m_spHeart[nIndex] = sp;
            }
        }

        m_pbHitGage = m_objUIPrefab.GetComponentInChildren<UIProgressBar>();
        m_pbHitGage.value = 0.0f;

        UITexture[] txList = m_objUIPrefab.GetComponentsInChildren<UITexture>();
        foreach (UITexture tx in txList)
        {
            if (tx.name.Contains("icon_") == true)
            {
                int nIndex = System.Convert.ToInt32(tx.name.Replace("icon_", string.Empty));
                m_txSuccessIcon[nIndex] = tx;
                m_txSuccessIcon[nIndex].mainTexture = Resources.Load("Devil/Textures/ProductIcon/icon_" + m_MinenalKind) as Texture;
                // Grey tint, 125/255 on each channel, marks an icon as not yet earned. EndFlyIcon
                // sets it back to white.
                m_txSuccessIcon[nIndex].color = new Color(125.0f / 255.0f, 125.0f / 255.0f, 125.0f / 255.0f);
            }           
        }

        UIButton btn = m_objUIPrefab.GetComponentInChildren<UIButton>();

        // The panel's button opens the pause confirm box.
        EventDelegate ed = new EventDelegate(ClickPause);
        EventDelegate.Add(btn.onClick, ed);
    }

    void InitTutorial()
    {
        m_objTutorialPrefab = Instantiate(Resources.Load("Over100/Prefabs/Mine/Mine_Tutorial")) as GameObject;

        GameObject go = GameObject.Find("UI Root");
        m_objTutorialPrefab.transform.parent = go.transform;
        m_objTutorialPrefab.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_objTutorialPrefab.transform.localPosition = new Vector3(0, 0, 0);

        UILabel lb = m_objTutorialPrefab.GetComponentInChildren<UILabel>();
        lb.text = Extern.GetMsg("MINING_GAME_TIP");

        UIButton btn = m_objTutorialPrefab.GetComponentInChildren<UIButton>();
        
        EventDelegate ed = new EventDelegate(ClickTutorialExit);
        EventDelegate.Add(btn.onClick, ed);

        SmoothMoves.BoneAnimation ba = m_objTutorialPrefab.GetComponentInChildren<SmoothMoves.BoneAnimation>();
        ba.Play("explain");

        // Registered so the popup list knows about it. ClickTutorialExit removes it again before
        // destroying it.
        Extern.AddPopupList(m_objTutorialPrefab);
    }

    void ClickTutorialExit()
    {
        Extern.RemovePopupList(m_objTutorialPrefab);

        // Saves progress on tutorial slot 2, the same slot Init checks, and then starts the fade
        // that leads into StartReady.
        Extern.m_Config.SaveMiniGameTutorial(2); // NEW TAG
        Destroy(m_objTutorialPrefab);
        FadeInOut.StartAlphaFade(Color.black, true, 3.0f, 0.0f, StartReady);
    }

    void ChangeDifficulty()
    {        
        // Maps the fraction of the hit target reached to a tier: below 0.2 is C, below 0.5 is B,
        // below 0.8 is A, and the rest is S. For example, 7 of 32 hits gives 0.22, which is B.
        float fPer = (float)m_HitCount / (float)m_TotalHitCount;
        if (fPer >= 0.0f && fPer < 0.2f)
        {
            m_Difficulty = DIFFICULTY.C;            
        }
        else if (fPer >= 0.2f && fPer < 0.5f)
        {
            m_Difficulty = DIFFICULTY.B;            
        }
        else if (fPer >= 0.5f && fPer < 0.8f)
        {
            m_Difficulty = DIFFICULTY.A;            
        }
        else
        {
            m_Difficulty = DIFFICULTY.S;            
        }
    }

    void StartReady()
    {
        m_baReadyGo.Play("ready");
        // Real play time is length divided by speed. For example, a 2 second clip at speed 2 lasts
        // 1 second, and that is when StopReady runs.
        float fPlayTime = (1.0f / m_baReadyGo.animation["ready"].speed) * m_baReadyGo.animation["ready"].length;
        Invoke("StopReady", fPlayTime);
        Sound.Play(Sound.SND.READY);
    }

    void StopReady()
    {
        // Hides the ready graphic and opens the game loop gated by m_IsReady.
        m_baReadyGo.renderer.enabled = false;

        m_IsReady = true;
    }

    void UpdateInsertTime()
    {
        // Counts down by frame time and does nothing until the timer reaches zero.
        m_InsertTime -= Time.deltaTime;
        if (m_InsertTime > 0.0f)
            return;

        float fTime = 0.0f;
        // C and B spawn one mineral, with B waiting 0.6 to 1.0 seconds. A and S spawn two minerals
        // every 1.0 to 1.2 seconds.
        switch (m_Difficulty)
        {
            case DIFFICULTY.C:
                fTime = Random.Range(0.8f, 1.2f);
                m_AddCount = 1;
                break;
            case DIFFICULTY.B:
                fTime = Random.Range(0.6f, 1.0f);
                m_AddCount = 1;
                break;
            case DIFFICULTY.A:
                fTime = Random.Range(1.0f, 1.2f);
                m_AddCount = 2;
                break;
            case DIFFICULTY.S:
                fTime = Random.Range(1.0f, 1.2f);
                m_AddCount = 2;
                break;
        }

        m_InsertTime = fTime;
        // The coroutine is started by name and spawns m_AddCount minerals, one every 0.3 seconds.
        StartCoroutine("InsertMineral");
    }

    IEnumerator InsertMineral()
    {
        while (m_AddCount > 0)
        {
            NewMineral();
            m_AddCount--;

            yield return new WaitForSeconds(PER_COUNT_1);
        }
    }

    void NewMineral()
    {
        // The running spawn count is passed to Throw together with the current tier.
        m_InsertCount++;
        MineMineral.MineralKind Kind;
        int nPer = Random.Range(0, 100);
        // A roll of 90 to 99 gives a bomb, about a 10 percent chance. A spawn right after a bomb
        // takes the first branch whatever the roll, which clears the flag, so two bombs never come
        // in a row.
        if (nPer < 90 || m_IsAddBomb == true)
        {
            // The integer Random.Range excludes its upper bound, so this picks kind 0, 1 or 2.
            Kind = (MineMineral.MineralKind)Random.Range(0, 3);
            m_IsAddBomb = false;
        }
        else
        {
            Kind = MineMineral.MineralKind.Bomb;
            m_IsAddBomb = true;
        }

        // The prefab is chosen by the numeric value of Kind through the mineral_N resource name.
        GameObject objMineralPrefab = Instantiate(Resources.Load("Over100/Prefabs/Mine/mineral_" + (int)Kind)) as GameObject;
        objMineralPrefab.transform.parent = m_objMineSpacePrefab.transform;

        MineMineral MineralPrefab = objMineralPrefab.GetComponent<MineMineral>();

        MineralPrefab.Init(Kind);

        MineralPrefab.Throw(m_InsertCount, m_Difficulty);

        m_MineMineralList.Add(objMineralPrefab);
    }

    /// <summary>
    /// Takes the object out of the tracked list before destroying it, so later click scans never
    /// reach it.
    /// </summary>
    public void RemoveMineMineral(GameObject RemoveObject)
    {
        m_MineMineralList.Remove(RemoveObject);
        Destroy(RemoveObject);
    }

    void CheckMouseDown()
    {
        bool bIsDown = false;

        // Scans from the newest mineral backwards and stops at the first one under the pointer, so
        // one click hits at most one mineral.
        for (int i = m_MineMineralList.Count - 1; i >= 0; i--)
        {
            MineMineral MineralPrefab = m_MineMineralList[i].GetComponent<MineMineral>();
            bIsDown = MineralPrefab.CheckMouseDown();
            if (bIsDown == true)
            {
                MineralPrefab.Hit();                
                if (MineralPrefab.m_Kind == MineMineral.MineralKind.Bomb)
                {
                    Miss();
                }
                else
                {
                    CreateNiceEffect(MineralPrefab.transform.localPosition);
                    Nice(MineralPrefab.transform.position);
                }
                break;
            }
        }
    }

    void StartFlyIcon(Vector3 Position)
    {
        GameObject go = GameObject.Find("UI Root");
        
        GameObject goRewardIcon = Instantiate(Resources.Load("Devil/Prefabs/Effect/RewardIcon")) as GameObject;
        goRewardIcon.transform.parent = go.transform;
        goRewardIcon.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // Converts the world position to a viewport point with the game camera, then back to world
        // space with the UI camera. It drops z, then raises the icon 100 local units.
        Camera cam = go.GetComponentInChildren<Camera>();
        Vector3 vecScreenPos = m_GameCamera.WorldToViewportPoint(Position);
        Vector3 vecWorldPos = cam.ViewportToWorldPoint(vecScreenPos);
        goRewardIcon.transform.position = new Vector3(vecWorldPos.x, vecWorldPos.y, 0.0f);
        Vector3 vecLocalPos = goRewardIcon.transform.localPosition;
        vecLocalPos.y += 100.0f;
        goRewardIcon.transform.localPosition = vecLocalPos;

        UITexture txReward = goRewardIcon.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(txReward, "Devil/Textures/ProductIcon/icon_" + m_MinenalKind, 1.0f);
        UILabel lbReward = goRewardIcon.GetComponentInChildren<UILabel>();
        lbReward.text = string.Empty;

        TweenPosition tp = goRewardIcon.AddComponent<TweenPosition>();
        tp.from = goRewardIcon.transform.localPosition;
        // Tweens the icon to the gauge in 0.5 seconds after a 0.1 second delay, then calls
        // EndFlyIcon on this object.
        tp.to = m_pbHitGage.transform.localPosition;
        tp.delay = 0.1f;
        tp.duration = 0.5f;
        tp.style = UITweener.Style.Once;
        tp.method = UITweener.Method.Linear;
        tp.eventReceiver = this.gameObject;
        tp.callWhenFinished = "EndFlyIcon";

        // Only the latest icon is kept, and it is what EndFlyIcon destroys.
        m_FlyIcon = goRewardIcon;
    }

    void EndFlyIcon()
    {
        Destroy(m_FlyIcon);

        // Lights the icons for the mineral just earned: slot 0 for the first, slots 1 and 2 for
        // the second, and slots 3 to 5 for the third.
        if (m_MineralSuccessCount == 1)
        {
            m_txSuccessIcon[0].color = Color.white;
        }
        else if (m_MineralSuccessCount == 2)
        {
            m_txSuccessIcon[1].color = Color.white;
            m_txSuccessIcon[2].color = Color.white;
        }
        else if (m_MineralSuccessCount == 3)
        {
            m_txSuccessIcon[3].color = Color.white;
            m_txSuccessIcon[4].color = Color.white;
            m_txSuccessIcon[5].color = Color.white;
        }
    }


    public void Nice(Vector3 MineralPos)
    {
        if (m_IsGameOver == true)
            return;

        // Each hit adds 1/m_TotalHitCount to the gauge. With a target of 20, hits 6, 12 and 20
        // reach 0.3, 0.6 and 1.0 and award minerals one, two and three.
        m_HitCount++;

        ChangeDifficulty();
        float fPer = (float)m_HitCount / (float)m_TotalHitCount;

        m_pbHitGage.value = fPer;

        // The else-if chain moves up at most one award stage per hit.
        if (m_MineralSuccessCount == 0)
        {
            if (fPer >= PER_COUNT_1)
            {
                m_MineralSuccessCount = 1;
                StartFlyIcon(MineralPos);                
            }
                
        }
        else if (m_MineralSuccessCount == 1)
        {
            if (fPer >= PER_COUNT_2)
            {
                m_MineralSuccessCount = 2;                
                StartFlyIcon(MineralPos);                
            }                
        }
        else if (m_MineralSuccessCount == 2)
        {
            if (fPer >= PER_COUNT_3)
            {
                m_MineralSuccessCount = 3;                
                StartFlyIcon(MineralPos);

                // On the third mineral every remaining mineral is hit as well, clearing the field
                // before the result.
                for (int i = 0; i < m_MineMineralList.Count; i++)
                {
                    MineMineral Mineral = m_MineMineralList[i].GetComponent<MineMineral>();
                    Mineral.Hit();
                }
            }                
        }
        Sound.Play(Sound.SND.MINEHIT);
        if (m_MineralSuccessCount == MAX_GET_MINERAL_COUNT)
        {
            InitGameResult(true);
        }
    }

    public void Miss()
    {
        if (m_IsGameOver == true)
            return;

        // Lives start at 3, so the first miss hides heart_2 and the third hides heart_0 and ends
        // the round.
        m_RemainLife--;
        m_spHeart[m_RemainLife].alpha = 0.0f;

        Sound.Play(Sound.SND.MINEMISS);

        if (m_RemainLife <= 0)
        {
            // Running out of lives still counts as success when at least one mineral was earned.
            // InitGameResult then plays the game-over animation but opens the success popup.
            if (m_MineralSuccessCount >= 1)
            {
                InitGameResult(true);
            }
            else
            {
                InitGameResult(false);
            }
        }
    }

    public void CreateNiceEffect(Vector3 Pos)
    {
        GameObject objNice = Instantiate(Resources.Load("Over100/Prefabs/Effect/nice_miss")) as GameObject;
        objNice.transform.parent = m_objMineSpacePrefab.transform;
        objNice.transform.localPosition = Pos;

        SmoothMoves.BoneAnimation ba = objNice.GetComponent<SmoothMoves.BoneAnimation>();
        ba.Play("nice");

        // The effect object is destroyed when its "nice" clip ends.
        Destroy(objNice, ba["nice"].length);
    }

    public void CreateMissEffect(Vector3 Pos)
    {
        GameObject objMiss = Instantiate(Resources.Load("Over100/Prefabs/Effect/nice_miss")) as GameObject;
        objMiss.transform.parent = m_objMineSpacePrefab.transform;
        objMiss.transform.localPosition = Pos;

        SmoothMoves.BoneAnimation ba = objMiss.GetComponent<SmoothMoves.BoneAnimation>();
        ba.Play("miss");

        Destroy(objMiss, ba["miss"].length);
    }

    void InitGameResult(bool IsSuccess)
    {
        // Setting this first blocks further Nice and Miss calls and stops spawning and click
        // checks.
        m_IsGameOver = true;

        m_baReadyGo.renderer.enabled = true;
        
        float fPlayTime = 0.0f;

        // The animation depends only on whether all three minerals were earned. IsSuccess picks
        // the popup and analytics outcome, which opens after the animation's play time.
        if (m_MineralSuccessCount == MAX_GET_MINERAL_COUNT)
        {
            Sound.Play(Sound.SND.GAMEWIN);
            m_baReadyGo.Play("clear");
            fPlayTime = (1.0f / m_baReadyGo.animation["clear"].speed) * m_baReadyGo.animation["clear"].length;
        }
        else
        {
            Sound.Play(Sound.SND.GAMEFAIL);
            m_baReadyGo.Play("gameover");
            fPlayTime = (1.0f / m_baReadyGo.animation["gameover"].speed) * m_baReadyGo.animation["gameover"].length;
        }

        if (IsSuccess == true)
        {
            Invoke("SuccessPopup", fPlayTime);
            GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "채광", "성공", 1L);
        }
        else
        {
            Invoke("FailPopup", fPlayTime);
            GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "채광", "실패", 1L);
        }
    }
    
    void SuccessPopup()
    {
        m_baReadyGo.renderer.enabled = false;

        GameObject goResultPopup = new GameObject("ResultSuccessRewardTypePopup");
        m_SuccessPopup = goResultPopup.AddComponent("ResultSuccessRewardTypePopup") as ResultSuccessRewardTypePopup;
        m_SuccessPopup.Init();
    }

    void FailPopup()
    {
        m_baReadyGo.renderer.enabled = false;

        GameObject goResultPopup = new GameObject("ResultFailPopup");
        m_FailPopup = goResultPopup.AddComponent("ResultFailPopup") as ResultFailPopup;
        // The fail popup receives the number of continues used so far.
        m_FailPopup.Init(m_CountinueCount);
    }

    void ClickPause()
    {
        // Pausing freezes spawning and click checks until OkExit or CancelExit runs.
        m_IsPause = true;
        Extern.ConfirmBox(Extern.GetMsg("MINIGAME_PAUSE"), OkExit, CancelExit);
    }

    void OkExit()
    {
        // Release destroys this manager's objects, then the world manager is told to send the
        // result and end the minigame.
        Release();                                
        WorldManager.GetPtr().SendBuildingGameResultPacket();
        WorldManager.GetPtr().EndMiniGame();
    }

    void CancelExit()
    {
        m_IsPause = false;
    }    

    public void Continue()
    {
        // Clears game over, restores all three lives and hearts, and waits 2 seconds before the
        // next spawn batch. The mineral count and gauge are kept.
        m_IsGameOver = false;
        m_RemainLife = MAX_MINING_LIFE;
        for (int i = 0; i < m_RemainLife; i++)
        {
            m_spHeart[i].alpha = 1.0f;
        }
        m_InsertTime = 2.0f;
        m_CountinueCount++;
    }
}
