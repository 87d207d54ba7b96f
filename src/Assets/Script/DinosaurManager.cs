/*
 * Spawns and tracks field dinosaurs, choosing species by a weighted random draw over per-species
 * weights taken from the DINO production recipes. CreateDinosaur rebuilds the weight table and
 * fight slots through Load, then spawns one dinosaur per hunting-ground worker. It tops the field
 * up to a level-based cap with random spawns and then asks the server for special dinosaurs. The
 * server reply spawns those and may schedule a wanted box two seconds later. m_EmptyFightPos and
 * m_DinoList exist only after Load has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One species entry in the draw table: recipe ID, its generation rate used as the draw weight, and
/// the chief level at which it becomes eligible.
/// </summary>
public class DinoValue
{
    public int id;
    public int value;
    public int lv;

    public DinoValue(ResourceRecipe recipe)
    {
        this.id = recipe.ID;
        this.value = recipe.GenerationRate;
        this.lv = recipe.OpenLv;
    }
}
public class DinosaurManager : MonoBehaviour
{
    const int MAX_FIGHT_POS = 5;
    /// <summary>
    /// Slot table where true means free; GetFightPos claims slots and SetEmptyFightPos releases
    /// them.
    /// </summary>
    bool[] m_EmptyFightPos;

    public List<Dinosaur> m_TutorialDino;
    public List<Dinosaur> m_FieldDino;
    List<DinoValue> m_DinoList;
    public List<int> m_RemoveDinoList;

    public Vector2[] m_FightPos = new Vector2[]
    {
        new Vector2(17, 18),
        new Vector2(14, 15),
        new Vector2(17, 21),
        new Vector2(16, 23),
        new Vector2(14, 25)
    };

    int m_WantedDinoID;

    static DinosaurManager m_Ptr = null;
	/// <summary>
	/// Reuses a scene instance if one exists; Init runs only when a new object has to be created
	/// here.
	/// </summary>
	public static DinosaurManager GetPtr()
    {
        if (m_Ptr == null)
            m_Ptr = FindObjectOfType(typeof(DinosaurManager)) as DinosaurManager;

        if (m_Ptr == null)
        {
            m_Ptr = new GameObject("DinosaurManager").AddComponent(typeof(DinosaurManager)) as DinosaurManager;
            m_Ptr.Init();
        }

        return m_Ptr;
    }

    public void Init()
    {
        m_RemoveDinoList = new List<int>();
    }

    void Start()
    {

    }

    void Update()
    {

    }

    void Load(int lv)
    {

        // Every slot starts free each time the field is rebuilt.
        m_EmptyFightPos = new bool[MAX_FIGHT_POS];
        for (int i = 0; i < MAX_FIGHT_POS; ++i)
            m_EmptyFightPos[i] = true;

        m_DinoList = new List<DinoValue>();
        m_TutorialDino = new List<Dinosaur>(); 
        m_FieldDino = new List<Dinosaur>();


        Dictionary<ProductionList, ResourceRecipe> product = Extern.m_Parse.GetProduction(ProductTypes.DINO);

        foreach (KeyValuePair<ProductionList, ResourceRecipe> item in product)
        {
            DinoValue value = new DinoValue(item.Value);
            m_DinoList.Add(value);
        }
        
    }

    /// <summary>
    /// Adjusts the draw weight of the first entry with a matching id; an unknown id changes
    /// nothing.
    /// </summary>
    public void ChangeValue(int id, int value)
    {
        for (int i = 0; i < m_DinoList.Count; ++i)
        {
            if (m_DinoList[i].id == id)
            {
                m_DinoList[i].value += value;
                break;
            }
        }
    }
    public void CreateDinosaur()
    {
        Load(WorldManager.GetPtr().m_Chief.m_Lv.INT);

        int totalCnt = 0;
        for (int i = 0; i < Extern.m_WorkerList.Count; ++i)
        {
            if (Extern.m_WorkerList[i].m_Building == BuildingNames.HUNTING_GROUND)
            {
                GameObject obj = new GameObject("Dinosaur");
                Dinosaur dino = obj.AddComponent(typeof(Dinosaur)) as Dinosaur;

                int dinonum = Extern.m_WorkerList[i].m_Resource;

                dino.InitDinosaur(obj, dinonum, Extern.m_WorkerList[i]);
                m_FieldDino.Add(dino);

                // Each spawn lowers that species' weight by 10, so later random draws pick it less
                // often.
                ChangeValue(dinonum, -10);
                totalCnt++;
            }
        }

        // Only the shortfall is filled; at level 12 the cap is 7, so 2 hunter dinosaurs leave 5
        // random spawns.
        for (int i = totalCnt; i < GetMaxDino(); ++i)
            RegenDinosaur();

        SendSpecialDinoPacket();
    }

    /// <summary>
    /// Levels below 6 give 5, 6 to 9 give 6, 10 to 14 give 7, and 15 or more give 8.
    /// </summary>
    int GetMaxDino()
    {
        int lv = WorldManager.GetPtr().m_Chief.m_Lv.INT;

        if (lv <  6)
            return 5;
        if (lv >= 6 && lv < 10)
            return 6;
        if (lv >= 10 && lv < 15)
            return 7;
        else
            return 8;
    }

    public void RegenDinosaur()
    {
        GameObject obj = new GameObject("Dinosaur");
        Dinosaur dino = obj.AddComponent(typeof(Dinosaur)) as Dinosaur;
        int dinoIndex = GetDinoIndex(WorldManager.GetPtr().m_Chief.m_Lv.INT);

        dino.InitDinosaur(obj, dinoIndex, null);
        ChangeValue(dinoIndex, -10);

        // Only these random spawns go into m_TutorialDino, so SetFocusDino can find them but not
        // hunter or special dinosaurs.
        m_TutorialDino.Add(dino);
        m_FieldDino.Add(dino);
    }

    /// <summary>
    /// Returns -1 without spawning when the id is in m_RemoveDinoList, otherwise spawns it and
    /// returns the id.
    /// </summary>
    public int SpecialDinosaur(int id)
    {
        if (m_RemoveDinoList.Contains(id))
            return -1;

        GameObject obj    = new GameObject("Dinosaur");
        Dinosaur dino     = obj.AddComponent(typeof(Dinosaur)) as Dinosaur;

        dino.InitDinosaur(obj, id, null);
        m_FieldDino.Add(dino);

        return id;
    }

    /// <summary>
    /// Sums the weights of species unlocked at this level, draws an int in [0, total) and walks the
    /// same entries in cumulative ranges. With A (weight 30) and B (weight 20), a draw of 35 misses
    /// A's range 0 to 29 and lands in B's range 30 to 49, so B is returned.
    /// </summary>
    public int GetDinoIndex(int lv)
    {
        int totalvalue = 0;
        for (int i = 0; i < m_DinoList.Count; ++i)
        {
            if (m_DinoList[i].lv <= lv)
                totalvalue += m_DinoList[i].value;
        }

        int selected = UnityEngine.Random.Range(0, totalvalue);

        int leftvalue = 0;
        for (int i = 0; i < m_DinoList.Count; ++i)
        {
            if (m_DinoList[i].lv > lv)
                continue;
            if (selected >= leftvalue && selected < leftvalue + m_DinoList[i].value)
                return m_DinoList[i].id;

            leftvalue += m_DinoList[i].value;
        }
        
        // Reached when no range holds the draw, for example when every eligible weight is zero.
        return 0;
    }

    /// <summary>
    /// Claims the lowest free slot and returns its index, or -1 when all five are taken.
    /// </summary>
    public int GetFightPos()
    {
        for (int i = 0; i < MAX_FIGHT_POS; ++i)
        {
            if (m_EmptyFightPos[i])
            {
                m_EmptyFightPos[i] = false;
                return i;
            }
        }

        return -1;
    }

    public bool IsFightPos()
    {
        for (int i = 0; i < MAX_FIGHT_POS; ++i)
        {
            if (m_EmptyFightPos[i])
                return true;
        }

        return false;
    }

    public void SetEmptyFightPos(int idx)
    {
        m_EmptyFightPos[idx] = true;
    }
    
    public GameObject SetFocusDino(int id)
    {
        for (int i = 0; i < m_TutorialDino.Count; ++i)
        {
            // Dinosaurs in the RUN motion are skipped.
            if (m_TutorialDino[i].m_ID == id && m_TutorialDino[i].m_CurMotion != DINO_MOTION.RUN)
            {
                m_TutorialDino[i].SetFocus();
                return m_TutorialDino[i].m_Obj;
            }
        }
        return null;
    }

    public void CreateWantedBox(int id)
    {
        m_WantedDinoID = id;
        // ShowWantedBox is called by name after two seconds.
        Invoke("ShowWantedBox", 2.0f);
    }

    private void ShowWantedBox()
    {
        // These checks run when the delayed call fires, so a popup that opened during the delay
        // suppresses the box.
        if (WorldManager.GetPtr().m_LoginRewardPopup)
            return;

        if (WorldManager.GetPtr().m_LevelUpBox)
            return;

        GameObject obj = new GameObject("WantedBox");
        WantedBox box = obj.AddComponent("WantedBox") as WantedBox;
        box.InitWantedBox(m_WantedDinoID);
    }

    void SendSpecialDinoPacket()
    {
        Request request = new GameObject("Request").AddComponent("Request") as Request;
        request.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        request.JsonAsk(Network.CMD.CHIEF_SPECAIL, false);
        request.RecvFun = RecvSpecialDinoPacket;
    }

    void RecvSpecialDinoPacket(Request req)
    {
        SimpleJSON.JSONNode RecvJson = req.GetRecvBuf();

        int result = RecvJson["result"].AsInt;
        switch (result)
        {
            case 0:
                // Keeps only the result for the last entry in the list, so the wanted box depends
                // on that id alone; an empty list shows no box.
                int notcomplete = -1;
                SimpleJSON.JSONNode dino_list = RecvJson["output"]["special_dino"];

                for (int i = 0; i < dino_list.Count; ++i )
                {
                    notcomplete = SpecialDinosaur(dino_list[i].AsInt);
                }

                // The removal list is cleared after each reply, so a listed id is skipped in that
                // one reply only.
                m_RemoveDinoList.Clear();
                if (notcomplete != -1)
                    CreateWantedBox(notcomplete);
                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }
}
