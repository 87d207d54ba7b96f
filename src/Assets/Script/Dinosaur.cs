/*
 * Drives one dinosaur on the hunting map: it spawns the prefab on a free tile, wanders by random
 * pathfinding while idle, and handles taps that open a hunt request or a hunt-completion box. Once
 * the server accepts a hunt, SuccessAskHunting claims a fight slot from DinosaurManager, runs the
 * dinosaur there and sends the assigned Worker alongside, after which StartHunting and FightMotion
 * start the fight loop. Update ticks once per second to refresh the countdown alert and to call
 * DoneHunting when the worker's finish time passes. DoneHunting sends the worker home with meat,
 * frees the slot, and the dinosaur is removed after its death animation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Dinosaur : MonoBehaviour
{
    public int m_ID;
    public string m_szName;
    int m_OpenLv;
    /// <summary>
    /// Base work time copied from the recipe in SetInfo.
    /// </summary>
    public int m_WorkTime;
    int m_Exp;
    /// <summary>
    /// Each entry is a tool and the count of it the hunt needs.
    /// </summary>
    public List<KeyValuePair<ToolItems, int>> m_Tool;
    public Dictionary<ResourceItems, int> m_Reward;
    public List<TreasureItems> m_Treasure;
    /// <summary>
    /// Slot index returned by DinosaurManager.GetFightPos, kept so DoneHunting can release the same
    /// slot.
    /// </summary>
    int m_FightIndex;

    /// <summary>
    /// Filled by CheckRequireTool with each missing tool and how many more are needed.
    /// </summary>
    public List<KeyValuePair<ToolItems, int>> m_NotEnoughToolList;

    public GameObject m_Focus;
    public GameObject m_Obj;
    SmoothMoves.BoneAnimation m_Bone;
    public DINO_MOTION m_CurMotion;
    /// <summary>
    /// Bounds of random tile picks; Random.Range excludes the upper int bound, so by default x is
    /// drawn from 3 to 14 and y from 16 to 25.
    /// </summary>
    public Vector2 m_StartTile = new Vector2(3, 16);
    public Vector2 m_EndTile = new Vector2(15, 26);

    public Vector2 m_CurTile = Vector2.zero;
    Vector2 m_TargetTile = Vector2.zero;
    List<TILE> m_Path;
    /// <summary>
    /// True means the current path step is finished and Move may start the next one or settle into
    /// waiting.
    /// </summary>
    bool m_bDoneMove = true;
    /// <summary>
    /// Seconds per straight tile step; diagonal steps take about 1.414 times this.
    /// </summary>
    float m_MoveSpeed;

    public Worker m_Worker;
    /// <summary>
    /// True once the dinosaur is bound to a worker and a fight slot; such a dinosaur no longer
    /// wanders.
    /// </summary>
    public bool m_Target;

    /// <summary>
    /// Object under the pointer at press time; a click counts only if the release hits the same
    /// object.
    /// </summary>
    GameObject m_ClickDino;

    GameObject m_Alert;
    UILabel m_AlertTime;
    UIProgressBar m_AlertBar;
    UITexture m_AlertIcon;
    /// <summary>
    /// Accumulates frame time so the alert and finish check run about once per second instead of
    /// every frame.
    /// </summary>
    float m_UpdateTime;

    void Start()
    {

    }

    void Update()
    {
        MoveControl();
        Move();

        // Reset to zero rather than subtracting one second, so any leftover time is dropped.
        m_UpdateTime += Time.deltaTime;
        if (m_UpdateTime >= 1.0f)
        {
            m_UpdateTime = 0f;
            CheckFinishTime();
            if (m_Worker != null)
                if (m_Worker.m_CurMotion == WorkerMotion.HUNTING)
                    UpdateAlert(m_Worker.GetRewardItem(), m_Worker.m_FinishTime, m_Worker.m_MakeTime);
        }

        // Taps that land on NGUI widgets are ignored so UI clicks do not select the dinosaur
        // behind them.
        if (UICamera.hoveredObject != null)
            return;

        if(Input.GetMouseButtonDown(0) && Camera.main != null)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 1000.0f))
            {
                if (hit.collider.gameObject == m_Obj)
                    m_ClickDino = m_Obj;
            }
        }	
        // 마우스버튼 치웠을
        if(Input.GetMouseButtonUp(0))
        {
            if (Camera.main != null)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1000.0f))
                {
                    if (hit.collider.gameObject == m_ClickDino)
                        ChoiceDino();
                }
            }
            // Cleared on every release, hit or not, so a later release cannot use an old press.
            m_ClickDino = null;
        }
    }

    public void CreateAlert()
    {
        // Places the alert prefab 120 units above the dinosaur and 10 lower on z, then caches the
        // first texture, label and progress bar found among its children.
        m_Alert = Instantiate(Resources.Load("Devil/Prefabs/Popup/BuildingAlert")) as GameObject;

        Vector3 pos = m_Obj.transform.position;
        pos.y += 120f;
        pos.z -= 10f;

        m_Alert.transform.position = pos;
        m_AlertIcon = m_Alert.GetComponentInChildren<UITexture>();
        m_AlertTime = m_Alert.GetComponentInChildren<UILabel>();
        m_AlertBar  = m_Alert.GetComponentInChildren<UIProgressBar>();
    }

    public void DeleteAlert()
    {
        Destroy(m_Alert);
    }

    /// <summary>
    /// Creates the alert on first use, then shows the icon, remaining time and progress; with total
    /// 600 seconds and 150 remaining, the bar reads 1 - 150/600 = 0.75.
    /// </summary>
    public void UpdateAlert(int icon, DateTime time,  int total)
    {
        if (m_Alert == null)
            CreateAlert();

        Extern.ChangeUITextures(m_AlertIcon, "Devil/Textures/ProductIcon/icon_" + icon, 0.4f);

        m_AlertTime.text = Extern.GetRemainderTimeFromString(time);
        float remainer = Extern.GetRemainderTimeFromSecond(time);
        m_AlertBar.value = 1f - (remainer / total);

    }

    /// <summary>
    /// Order matters: m_Target must be set before CreateDinosaur because SetPosition reads it, and
    /// CreateWorker runs last because it uses m_CurTile and m_Obj.
    /// </summary>
    public void InitDinosaur(GameObject parent, int id, Worker worker)
    {
        m_NotEnoughToolList = new System.Collections.Generic.List<KeyValuePair<ToolItems, int>>();
        m_ID = id;
        SetInfo((ProductionList)m_ID);
        // Uses Unity's object truth test, so a destroyed worker counts as none.
        if(worker)
            m_Target = true;
        else
            m_Target = false;
        CreateDinosaur(parent);
        CreateWorker(worker);

    }
    /// <summary>
    /// Spawns the tutorial focus marker 50 units above the dinosaur; while it exists the dinosaur
    /// stays put and ChoiceDino skips the hunting ground checks.
    /// </summary>
    public void SetFocus()
    {
        Vector3 pos = m_Obj.transform.position;
        pos.y += 50f;
        pos.z -= 10f;
        m_Focus = Instantiate(Resources.Load("Devil/Prefabs/Popup/Map_Focus")) as GameObject;
        m_Focus.transform.position = pos;
    }

    void DeleteFocus()
    {
        Destroy(m_Focus);
    }

    void SetInfo(ProductionList key)
    {
        ResourceRecipe parse = Extern.m_Parse.GetProduction(key);
        m_szName = parse.Name;
        m_OpenLv = parse.OpenLv;

        m_Tool = parse.m_Tool;
        m_Reward = parse.Reward;
        m_WorkTime = parse.WorkTime;
        m_Exp = parse.Exp;
        // Only the treasure keys are kept; the values in the recipe's treasure table are dropped.
        m_Treasure = parse.Treasure.Keys.ToList();
    }

    void CreateDinosaur(GameObject parent)
    {
        m_MoveSpeed = 0.7f;
        m_bDoneMove = true;

        m_Obj = Instantiate(Resources.Load("Devil/Prefabs/Dinosaur/Dinosaur_" + m_ID)) as GameObject;
        m_Obj.transform.position = SetPosition();
        m_Obj.transform.parent = parent.transform;

        m_Bone = m_Obj.GetComponent<SmoothMoves.BoneAnimation>();
        SetMotion(DINO_MOTION.WAIT_1);
    }

    void DeleteDinosaur()
    {                         
        // Tells DinosaurManager about the removal and asks it to regenerate before this instance
        // leaves its field and tutorial lists.
        DinosaurManager.GetPtr().ChangeValue(m_ID, 10);
        DinosaurManager.GetPtr().RegenDinosaur();
        DinosaurManager.GetPtr().m_FieldDino.Remove(this);
        DinosaurManager.GetPtr().m_TutorialDino.Remove(this);

        Destroy(m_Obj);
        Destroy(gameObject);
    }

    /// <summary>
    /// Binds an already-hunting worker at spawn time: places it 3 tiles right for the two larger
    /// IDs and 2 otherwise, matching the offset SuccessAskHunting uses, and starts the fight pose.
    /// </summary>
    void CreateWorker(Worker worker)
    {
        if (worker == null)
            return;

        m_Worker = worker;
        switch ((ProductionList)m_ID)
        {
            case ProductionList.DINO_GANGSTER_RAPTOR:
            case ProductionList.MUTATION_503:
                m_Worker.m_CurTile = new Vector2(m_CurTile.x + 3, m_CurTile.y);
                break;
            default:
                m_Worker.m_CurTile = new Vector2(m_CurTile.x + 2, m_CurTile.y);
                break;
        }
        m_Worker.m_State = WorkerState.EMPLOY;
        m_Worker.SetMotion(WorkerMotion.HUNTING, HarvestType.NONE);
        
        ResourceRecipe parse = Extern.m_Parse.GetProduction((ProductionList)m_ID);
        // Make time comes from WorldManager with the recipe work time as input, so it can differ
        // from m_WorkTime.
        m_Worker.m_MakeTime = WorldManager.GetPtr().GetMakeTime(parse.ID, ITEM_TYPE.RESOURCE, parse.WorkTime);

        // Value handed to MapTile.GetPosFromWork; for an ID of 503 it is 50 + 3 = 53.
        int dino_lv = (m_ID / 10) + (m_ID % 100);
        Vector3 pos = MapTile.GetPosFromWork(m_Worker.m_CurTile, dino_lv);
        // Lowers the worker's z by one after placement.
        pos.z--;
        m_Worker.m_Obj.transform.position = pos;
        // A zero y component of the rotation means the model is unturned, so it is turned 180
        // degrees, the same facing Move uses when heading toward larger x.
        if (m_Obj.transform.localRotation.y == 0)
            m_Obj.transform.localRotation = Quaternion.Euler( 0, 180, 0);

        SetMotion(DINO_MOTION.FIGHT);
    }

    /// <summary>
    /// Outside the tutorial, a tap is ignored while the hunting ground is not clickable or still at
    /// level 0; during the tutorial, the tap removes the focus and advances the tutorial page.
    /// </summary>
    void ChoiceDino()
    {
        Sound.Play(Sound.SND.DINO);

        if (WorldManager.GetPtr().m_BuildingDic != null)
        {
            if (m_Focus == null)
            {
                if (WorldManager.GetPtr().m_BuildingDic[BuildingNames.HUNTING_GROUND].m_NotClick)
                    return;

                else if (WorldManager.GetPtr().m_BuildingDic[BuildingNames.HUNTING_GROUND].m_Lv == 0)
                    return;
            }
            else
            {
                DeleteFocus();
                WorldManager.GetPtr().m_TutorialManager.NextPage();
            }
        }

        if (m_CurMotion == DINO_MOTION.DIE)
            return;

        // A dinosaur already tied to a worker opens the completion box only while fighting; taps
        // during its run to the slot or its death do nothing.
        if (m_Target)
        {
            if (m_CurMotion == DINO_MOTION.FIGHT)
                CreateCompleteHuntingBox();
            return;
        }

        // Clearing the path stops further steps; a step already in progress still finishes through
        // DoneMove.
        if (m_Path != null && m_Path.Count > 0)
            m_Path.Clear();

        CreateAskHuntingBox();
    }

    void CreateAskHuntingBox()
    {
        GameObject obj = new GameObject("AskHuntingBox");
        AskHuntingBox box = obj.AddComponent(typeof(AskHuntingBox)) as AskHuntingBox;
        box.InitAskHuntingBox(this);
    }

    void CreateCompleteHuntingBox()
    {
        GameObject obj = new GameObject("CompleteHuntingBox");
        CompleteHuntingBox box = obj.AddComponent(typeof(CompleteHuntingBox)) as CompleteHuntingBox;
        box.InitCompleteHuntingBox(this);
    }


    /// <summary>
    /// Worker arrival callback; if the dinosaur is still running to its slot, the fight start is
    /// delayed.
    /// </summary>
    void StartHunting(Worker worker)
    {
        if(m_CurMotion == DINO_MOTION.RUN)
            Invoke ("FightMotion", 0.5f);

        else
            FightMotion();
    }

    /// <summary>
    /// Reschedules itself every 0.5 seconds until the dinosaur leaves RUN, which happens when Move
    /// reaches the path end and switches to WAIT_2.
    /// </summary>
    void FightMotion()
    {
        
        if (m_CurMotion == DINO_MOTION.RUN)
        {
            Invoke("FightMotion", 0.5f);
            return;
        }

        m_Worker.SetMotion(WorkerMotion.HUNTING ,HarvestType.NONE);

        if (m_Obj.transform.localRotation.y == 0)
            m_Obj.transform.localRotation = Quaternion.Euler(0, 180, 0);

        Vector3 pos = m_Worker.m_Obj.transform.position;
        // Lowers the arrived worker's z by one.
        pos.z -= 1;
        m_Worker.m_Obj.transform.position = pos;

        ResourceRecipe parse = Extern.m_Parse.GetProduction((ProductionList)m_ID);
        // Recomputed here because this path starts the hunt from a live request rather than from
        // CreateWorker.
        m_Worker.m_MakeTime = WorldManager.GetPtr().GetMakeTime(parse.ID, ITEM_TYPE.RESOURCE, parse.WorkTime);
        
        SetMotion(DINO_MOTION.FIGHT);
        
    }

    /// <summary>
    /// A fighting dinosaur plays DIE and MoveControl deletes it when that animation ends; in any
    /// other motion it is deleted at once.
    /// </summary>
    void DoneHunting()
    {
        if (m_CurMotion == DINO_MOTION.FIGHT)
            SetMotion(DINO_MOTION.DIE);

        else
            DeleteDinosaur();

        // Sends the worker back to its start position carrying meat; HarvestMotion runs on
        // arrival.
        m_Worker.SetTarget(m_Worker.m_StartPos, new WorkerCallBackFunc(HarvestMotion), 0.2f);
        m_Worker.SetMotion(WorkerMotion.HARVEST_MOVE, HarvestType.MEAT);
        m_Worker.m_Building = BuildingNames.BONEFIRE;
        // Clearing the reference stops CheckFinishTime and the alert update from running again for
        // this hunt.
        m_Worker = null;
        DinosaurManager.GetPtr().SetEmptyFightPos(m_FightIndex);

        DeleteAlert();
    }

    void HarvestMotion(Worker worker)
    {
        worker.m_State = WorkerState.HARVEST;
        worker.SetMotion(WorkerMotion.HARVEST_WAIT, HarvestType.MEAT);
    }

    /// <summary>
    /// Hunting dinosaurs take a fight slot tile; others keep drawing random tiles until
    /// CheckMovePath accepts one.
    /// </summary>
    Vector3 SetPosition()
    {
        if (m_Target == true)
        {                                   
            m_FightIndex = DinosaurManager.GetPtr().GetFightPos();
            m_CurTile = DinosaurManager.GetPtr().m_FightPos[m_FightIndex];
        }
        else
        {

            while (true)
            {
                m_CurTile.x = UnityEngine.Random.Range((int)m_StartTile.x, (int)m_EndTile.x);
                m_CurTile.y = UnityEngine.Random.Range((int)m_StartTile.y, (int)m_EndTile.y);

                if (CheckMovePath(m_CurTile))
                    break;
            }
        }

        // Same level formula as CreateWorker and DoneMove.
        int dino_lv = (m_ID / 10) + (m_ID % 100);
        return MapTile.GetPosFromWork(m_CurTile, dino_lv);
    }

    /// <summary>
    /// Draws random tiles in the wander bounds until one is walkable and not occupied by another
    /// dinosaur.
    /// </summary>
    Vector2 SetMovePos()
    {
        Vector2 pos = Vector2.zero;

        while (true)
        {
            pos.x = UnityEngine.Random.Range((int)m_StartTile.x, (int)m_EndTile.x);
            pos.y = UnityEngine.Random.Range((int)m_StartTile.y, (int)m_EndTile.y);

            if (CheckMovePath(pos))
                break;
        }
        return pos;
    }

    bool CheckMovePath(Vector2 pos)
    {
        // Tile lookup key joins the coordinates with an underscore, for example tile (5, 20) gives
        // "5_20".
        string key = pos.x + "_" + pos.y;
        // A tile value of 0 counts as blocked.
        if (Extern.m_TileInfo[key].AsInt == 0 || IsDinosaurTile(pos) == true)
            return false;

        else
            return true;
    }

    /// <summary>
    /// Compares exact coordinates against every dinosaur in the manager's field list, including
    /// this one.
    /// </summary>
    bool IsDinosaurTile(Vector2 pos)
    {
        for (int i = 0; i < DinosaurManager.GetPtr().m_FieldDino.Count; ++i)
        {
            Dinosaur dino = DinosaurManager.GetPtr().m_FieldDino[i];
            if (dino.m_CurTile.x == pos.x && dino.m_CurTile.y == pos.y)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Records the motion and plays the matching bone animation; MoveControl reads m_CurMotion when
    /// the clip ends.
    /// </summary>
    void SetMotion(DINO_MOTION motion)
    {
        m_CurMotion = motion;
        switch (m_CurMotion)
        {
            case DINO_MOTION.WAIT_1:
                m_Bone.Play("wait_1");
                break;
            case DINO_MOTION.WAIT_2:
                m_Bone.Play("wait_2");
                break;
            case DINO_MOTION.FIGHT:
                m_Bone.Play("fight");
                break;
            case DINO_MOTION.RUN:
                m_Bone.Play("run");
                break;
            case DINO_MOTION.DIE:
                m_Bone.Play("die");
                break;
        }
    }

    /// <summary>
    /// Steps through m_Path one tile at a time: each step faces the dinosaur toward the next tile,
    /// tweens it there, and waits for DoneMove before the next step.
    /// </summary>
    public void Move()
    {
        if (m_Path == null)
            return;

        if (m_bDoneMove)
        {
            // 목적지 도착하면
            if (m_Path.Count > 0)
            {
                if (m_CurTile.x < m_Path[0].Pos.x)
                    m_Obj.transform.localRotation = Quaternion.Euler(0, 180, 0);

                else
                {
                    if (m_CurTile.x > m_Path[0].Pos.x)
                        m_Obj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                }
            
                Vector3 target = MapTile.GetPos(m_Path[0].Pos);
                m_bDoneMove = false;
                
                float dist = Vector2.Distance(m_CurTile, m_Path[0].Pos);

                Hashtable param = new Hashtable();
                param.Add("x", target.x);
                param.Add("y", target.y);
                param.Add("z", target.z);

               
                // A diagonal step has length about 1.414, so it gets proportionally more time; at
                // speed 0.7 that is about 0.99 seconds.
                if (dist > 1.4f)
                    param.Add("time", m_MoveSpeed * 1.414f);
                else
                    param.Add("time", m_MoveSpeed);
                
                param.Add("easetype", iTween.EaseType.linear);
                // iTween calls DoneMove on this component's object with the reached tile as its
                // argument.
                param.Add("oncomplete", "DoneMove");
                param.Add("oncompletetarget", gameObject);
                param.Add("oncompleteparams", m_Path[0].Pos);
                iTween.MoveTo(m_Obj, param);
                // The step is removed as soon as its tween starts, so m_Path holds only steps not
                // yet begun.
                m_Path.RemoveAt(0);
            }

            else
            {
                // Setting the flag to false keeps Move idle until SetTarget arms it again.
                m_bDoneMove = false;
                SetMotion(DINO_MOTION.WAIT_2);
            }
        }
    }

    void DoneMove(Vector2 pos)
    {
        m_bDoneMove  = true;
        m_CurTile = pos;

        int dino_lv = (m_ID / 10) + (m_ID % 100);
        // Snaps the final position through GetPosFromWork with the level offset, replacing the
        // tween's end point.
        m_Obj.transform.position = MapTile.GetPosFromWork(m_CurTile, dino_lv);
    }

    /// <summary>
    /// Picks the next motion only when the current clip stops playing, so each wait or fight clip
    /// plays out before a new choice.
    /// </summary>
    void MoveControl()
    {
        if (m_Bone == null)
            return;

        // 애니메이션이 끝나면
        if (!m_Bone.isPlaying)
        {
            switch (m_CurMotion)
            {
                // 대기상태면
                case DINO_MOTION.WAIT_1:
                case DINO_MOTION.WAIT_2:
                    // Values 0 to 39 try to run, 40 to 74 pick WAIT_2 and 75 to 99 pick WAIT_1.
                    int rand = UnityEngine.Random.Range(0, 100);
                    // 40프로 확률로 뛴다
                    if (rand < 40)
                    {
                        // Bound or focused dinosaurs stay in place and just wait instead of
                        // running.
                        if (m_Target || m_Focus != null)
                            SetMotion(DINO_MOTION.WAIT_2);
                        
                        else
                        {
                            SetTarget(SetMovePos());
                            SetMotion(DINO_MOTION.RUN);
                        }
                    }
                        // 35%확률로 2번째 대기
                    else if (rand >= 40 && rand < 75)
                        SetMotion(DINO_MOTION.WAIT_2);
                    // 25%확률로 1번쨰 대기
                    else
                        SetMotion(DINO_MOTION.WAIT_1);
                    break;

                // 배틀 상태
                case DINO_MOTION.FIGHT:
                    // Replays the fight clip so fighting loops until DoneHunting changes the
                    // motion.
                    SetMotion(DINO_MOTION.FIGHT);
                    break;
                // 죽은 상태
                case DINO_MOTION.DIE:
                    DeleteDinosaur();
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing if the target is the current tile; otherwise builds a new path and arms Move to
    /// start it.
    /// </summary>
    public void SetTarget(Vector2 pos)
    {
        if (pos == m_CurTile)
            return;
 
        m_TargetTile = pos;
        m_bDoneMove  = true;
  
        FindPath findpath = new FindPath();

        m_Path = findpath.Find(m_CurTile, m_TargetTile);
        findpath = null;
    }

    /// <summary>
    /// A finish time with zero ticks is the unset default, so no hunt is timed yet.
    /// </summary>
    void CheckFinishTime()
    {
        if (m_Worker == null)
            return;

        if (m_Worker.m_FinishTime.Ticks <= 0)
            return;

        if ((m_Worker.m_FinishTime - Extern.GetCurTime()).TotalSeconds <= 0)
        {
            DoneHunting();
        }
    }

    /// <summary>
    /// Checks every required tool against the chief's stock; needing 3 of a tool while holding 1
    /// adds that tool with 2 to m_NotEnoughToolList and returns false.
    /// </summary>
    public bool CheckRequireTool()
    {
        bool possible = true;
        m_NotEnoughToolList.Clear();

        for (int i = 0; i < m_Tool.Count; ++i)
        {
            int curtool = WorldManager.GetPtr().m_Chief.GetToolItemCount(m_Tool[i].Key); 
            int require_cnt = m_Tool[i].Value;

            if (curtool < require_cnt)
            {
                possible = false;
                m_NotEnoughToolList.Add(new KeyValuePair<ToolItems, int>(m_Tool[i].Key, require_cnt - curtool));
            }
        }
        return possible;
    }

    /// <summary>
    /// Checks only tool entries whose ID equals product_id; returns true when no entry matches.
    /// </summary>
    public bool CheckInven(int product_id)
    {
        bool possible = true;
        for (int i = 0; i < m_Tool.Count; ++i)
        {
            if (product_id == (int)m_Tool[i].Key)
            {
                int curtool = WorldManager.GetPtr().m_Chief.GetToolItemCount(m_Tool[i].Key); 
                int require_cnt = m_Tool[i].Value;

                if (curtool < require_cnt)
                    possible = false;
            }
        }

        return possible;
    }

    /// <summary>
    /// Handles the server reply to a hunt request; nothing happens unless the reply's worker ID
    /// matches the worker already held in m_Worker.
    /// </summary>
    public void SuccessAskHunting(SimpleJSON.JSONNode json)
    {
        // chief.update
        WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);

        SimpleJSON.JSONNode worker = json["output"]["worker"];
        int worker_id = worker["worker_id"].AsInt;

        if (m_Worker.m_ID == worker_id)
        {
            m_Target = true;

            m_FightIndex = DinosaurManager.GetPtr().GetFightPos();
            // Runs to the fight slot faster than the 0.7 wander speed.
            m_MoveSpeed = 0.3f;
            SetTarget(DinosaurManager.GetPtr().m_FightPos[m_FightIndex]);
            SetMotion(DINO_MOTION.RUN);

            m_Worker.m_Building     = (BuildingNames)worker["building"].AsInt;
            m_Worker.m_Resource    = worker["product"].AsInt;
            Extern.SetServerTime(worker["datetime"].Value);
            // Finish time must be exactly in the given form; ParseExact throws otherwise.
            m_Worker.m_FinishTime = System.DateTime.ParseExact(worker["finish_time"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            Vector2 pos = DinosaurManager.GetPtr().m_FightPos[m_FightIndex];
            switch ((ProductionList)m_ID)
            {
                case ProductionList.DINO_GANGSTER_RAPTOR:
                case ProductionList.MUTATION_503:
                // Offsets the worker from the slot so it stands beside the dinosaur; the two
                // larger IDs get one tile more.
                pos.x += 3;
                break;
                default:
                pos.x += 2;
                break;
            }
            m_Worker.m_State = WorkerState.EMPLOY;
            m_Worker.SetTarget(pos, new WorkerCallBackFunc(StartHunting), 0.2f);

            // The seven mutation IDs count toward the special dinosaur main quest and are logged
            // as rare; all others are logged as normal.
            switch((ProductionList)m_ID)
            {
                case ProductionList.MUTATION_501:
                case ProductionList.MUTATION_502:
                case ProductionList.MUTATION_503:
                case ProductionList.MUTATION_504:
                case ProductionList.MUTATION_505:
                case ProductionList.MUTATION_506:
                case ProductionList.MUTATION_507:
                QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.SPECIAL_DINO, 11012, 1);
                GoogleAnalyticsManager.GetPtr().LogEvent(
                    "공룡사냥",
                    "희귀공룡",
                    "ID:" + m_ID,
                    1);
                break;
                default:
                GoogleAnalyticsManager.GetPtr().LogEvent(
                    "공룡사냥",
                    "일반공룡",
                    "ID:" + m_ID,
                    1);
                break;
            }
        }
        
    }
}
