/*
 * Runs one building on the world map: it loads the building's recipe and prefab, registers itself
 * in WorldManager's building dictionary, and plays SmoothMoves bone animations chosen by a state
 * value. Server JSON goes to UpdateBuildingInfo, which sets the level, the repair finish time and
 * the state; the state then decides whether a repair balloon is shown. UpdateRepairTime sends the
 * completion request once the finish time has passed, and the response handler raises the level
 * and notifies the manager that matches the building ID. InitBuilding has to run first, because it
 * creates the harvest lists, m_Obj and m_Bone that the other members use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class Building : MonoBehaviour {
    /// <summary>
    /// Starts at NONE so that the first SetMotion(POSITION) call in CreateBuilding differs from it
    /// and really plays the animation, since SetMotion ignores a request for the current state.
    /// </summary>
    public BuildingState m_State = BuildingState.NONE;
    
    /// <summary>
    /// When true, ClickBuilding drops presses, so no click can begin on this building; it is not
    /// checked on release.
    /// </summary>
    public bool m_NotClick;
    public int m_Lv;
    public BuildingNames m_ID;
    /// <summary>
    /// default(DateTime), whose Ticks are 0, means no repair is running; UpdateRepairTime relies on
    /// that value.
    /// </summary>
    public System.DateTime m_FinishTime;
    public string m_szName;
    public int m_OpenLv;
    public int m_OpenGold;
    /// <summary>
    /// Also the denominator of the repair gauge fraction in UpdateTimeGage.
    /// </summary>
    public int m_OpenTime;
    /// <summary>
    /// Resource and count pairs that IsEnableRepair compares against the chief's inventory.
    /// </summary>
    public List<KeyValuePair<ResourceItems, int>> m_OpenResList;
    public List<int> m_ProductItem;
    /// <summary>
    /// Read from the building info "point" entry; GetProductPos passes it to MapTile.GetPosFromWork
    /// to get a z depth.
    /// </summary>
    public Vector2 m_WorkerPoint;

    public GameObject m_Obj;
    protected SmoothMoves.BoneAnimation m_Bone;
    public GameObject m_Focus;
    private GameObject m_NewOpenMark;
    private GameObject m_TimeGauge;

    private UILabel m_RepairTime;
    private UIProgressBar m_RepairTimeBar;

    /// <summary>
    /// Pending harvest shown by the m_Storage balloon; SuccessBuildingCollect destroys the balloon
    /// and zeroes these values.
    /// </summary>
    protected GameObject m_Storage;
    protected int m_HarvestGold;
    protected int m_HarvestExp;
    protected List<KeyValuePair<ResourceItems, int>> m_HarvestResource;
    protected List<KeyValuePair<TreasureItems, int>> m_HarvestTreasure;

    /// <summary>
    /// Press tracking for ClickBuilding: the object hit on press and the screen positions of press
    /// and release.
    /// </summary>
    private GameObject m_ClickBuilding;
    private Vector3 m_StartPos;
    private Vector3 m_EndPos;

    /// <summary>
    /// Alert widgets are built lazily by UpdateAlert and cached, so they are not looked up every
    /// frame.
    /// </summary>
    private GameObject m_Alert;
    private UILabel m_AlertTime;
    private UIProgressBar m_AlertBar;
    private UITexture m_AlertIcon;

    private GameObject m_FullMark;
    private GameObject m_RepairMark;

    /// <summary>
    /// The balloon is offset from the building per ID: a farm at y 300 gets y 435, the harbor moves
    /// 120 left and 10 down, and other IDs get +120. z is lowered by 10. The first UITexture,
    /// UILabel and UIProgressBar among the prefab's children are cached for UpdateAlert.
    /// </summary>
    public void CreateAlert(int icon) {
        m_Alert = Instantiate(Resources.Load("Devil/Prefabs/Popup/BuildingAlert")) as GameObject;
        Vector3 pos = m_Obj.transform.position;
        switch (m_ID) {
            case BuildingNames.FARM_2 :
            case BuildingNames.FARM_3 :
            case BuildingNames.FARM_4 :
            case BuildingNames.FARM_1 :
                pos.y += 135;
                break;
            case BuildingNames.HARBOR :
                pos.y -= 10;
                pos.x -= 120;
                break;
            case BuildingNames.MERCHANT :
                pos.y -= 10;
                break;
            case BuildingNames.NEST_OF_PTEROSAURS :
                pos.y += 180;
                break;
            default :
                pos.y += 120;
                break;
        }
        pos.z -= 10;

        m_Alert.transform.position = pos;
        m_AlertIcon = m_Alert.GetComponentInChildren<UITexture>();
        m_AlertTime = m_Alert.GetComponentInChildren<UILabel>();
        m_AlertBar = m_Alert.GetComponentInChildren<UIProgressBar>();
        Extern.ChangeUITextures(m_AlertIcon, "Devil/Textures/ProductIcon/icon_"+icon, 0.4f);
    }

    /// <summary>
    /// After Unity destroys the object, m_Alert compares equal to null, so the next UpdateAlert
    /// builds a new one.
    /// </summary>
    public void DeleteAlert() {
        Destroy(m_Alert);
    }

    /// <summary>
    /// Creates the alert if none exists and reloads the icon only when the texture name changes.
    /// The bar fills as time runs out: with total 600 and a remainder of 150, the value is 1 - 0.25
    /// = 0.75.
    /// </summary>
    public void UpdateAlert(int icon, System.DateTime time, int total) {
        if (m_Alert == null) {
            CreateAlert(icon);
        }

        if (!m_AlertIcon.mainTexture.name.Equals("icon_"+icon)) {
            Extern.ChangeUITextures(m_AlertIcon, "Devil/Textures/ProductIcon/icon_"+icon, 0.4f);
        }

        m_AlertTime.text = Extern.GetRemainderTimeFromString(time);
        float remainder = Extern.GetRemainderTimeFromSecond(time);
        m_AlertBar.value = (1 - (remainder / total));
    }

    /// <summary>
    /// The order matters. The lists must exist before storage calls, SetInfo and CreateBuilding
    /// both need m_ID, and registration comes last. Dictionary.Add throws if this ID is already
    /// registered.
    /// </summary>
    public void InitBuilding(int id) {
        m_HarvestResource = new List<KeyValuePair<ResourceItems, int>>();
        m_HarvestTreasure = new List<KeyValuePair<TreasureItems, int>>();

        m_NotClick = false;
        m_Lv = 0;
        m_ID = (BuildingNames)id;

        SetInfo();
        CreateBuilding();
        WorldManager.GetPtr().m_BuildingDic.Add(m_ID, this);
    }

    /// <summary>
    /// "finish" must be in the form yyyy-MM-dd HH:mm:ss, and an empty string means no repair. A
    /// finish time that has not yet passed switches the building to REPAIR and creates the gauge.
    /// </summary>
    public void UpdateBuildingInfo(SimpleJSON.JSONNode data) {
        m_Lv = data["level"].AsInt;
        string finishTime = data["finish"].Value;
        if (finishTime.Length > 0) {
            m_FinishTime = System.DateTime.ParseExact(finishTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (Extern.GetRemainderTimeFromSecond(m_FinishTime) >= 0) {
                SetMotion(BuildingState.REPAIR);
                CreateTimeGage();
            }
        } else {
            m_FinishTime = default(System.DateTime);
        }

        // At level 1 or higher the resting state depends on ID. The nest charges, the merchant
        // waits if its visit time has passed (and spawns its dino), and other buildings show
        // complete. A building in PRODUCT is left alone.
        if (m_Lv >= 1) {
            if (m_State != BuildingState.PRODUCT) {
                if (m_ID == BuildingNames.NEST_OF_PTEROSAURS) {
                    SetMotion(BuildingState.CHARGE);
                } else if (m_ID == BuildingNames.MERCHANT) {
                    if (Extern.GetRemainderTimeFromSecond(MerchantManager.GetPtr().m_VisitTime) <= 0) {
                        MerchantManager.GetPtr().CreateMerchantDino();
                        SetMotion(BuildingState.WAITING);
                    } else {
                       SetMotion(BuildingState.COMPLETE);
                    }
                } else {
                    SetMotion(BuildingState.COMPLETE);
                }
            }
        } else if (m_State == BuildingState.POSITION && m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT) {
            SetMotion(BuildingState.BROKEN);
        }
        
        // Safe to call in every case, because CreateRepairMark returns early unless the state is
        // BROKEN.
        CreateRepairMark();
	}

    /// <summary>
    /// The hunting ground gets no mark. The repair balloon is removed because the building is now
    /// open.
    /// </summary>
    public void CreateNewOpenMark() {
        if (m_ID == BuildingNames.HUNTING_GROUND) {
            return;
        }
        
        Vector3 pos = m_Obj.transform.position;
        pos.y += 100;
        pos.z -= 10;

        m_NewOpenMark = Instantiate(Resources.Load("Devil/Prefabs/Effect/NewOpen")) as GameObject;
        m_NewOpenMark.transform.position = pos;

        DeleteRepairMark();
    }

    private void DeleteNewOpenMark() {
        Destroy(m_NewOpenMark);
    }

    /// <summary>
    /// Type 0 uses the tutorial focus prefab and schedules NextTutorialPage after 1.5 s. Invoke
    /// looks the method up by its string name, so renaming that method silently stops the tutorial
    /// step. The building object is returned, not the focus.
    /// </summary>
    public GameObject SetFocus(int type) {
        Vector3 pos = m_Obj.transform.position;
        if (m_ID == BuildingNames.HUNTING_GROUND) {
            pos.y += 20;
        } else {
            pos.y += 50;
        }
        pos.z -= 10;

        if (type == 0) {
            m_Focus = Instantiate(Resources.Load("Devil/Prefabs/Popup/Map_Focus_2")) as GameObject;
            Invoke("NextTutorialPage", 1.5f);
        } else {
            m_Focus = Instantiate(Resources.Load("Devil/Prefabs/Popup/Map_Focus")) as GameObject;
        }
        m_Focus.transform.position = pos;
        
        return m_Obj;
    }

    private void DeleteFocus() {
        Destroy(m_Focus);
    }

    private void NextTutorialPage() {
        DeleteFocus();
        WorldManager.GetPtr().m_TutorialManager.NextPage();
    }

    /// <summary>
    /// Copies the open recipe for m_ID into the fields that the repair checks, the gauge and the
    /// menus read.
    /// </summary>
    private void SetInfo() {
        BuildingRecipe recipe = Extern.m_Parse.GetBuildingOpen(m_ID);

        m_szName = recipe.Name;
        m_OpenLv = recipe.OpenLv;
        m_OpenGold = recipe.OpenGold;
        m_OpenTime = recipe.OpenTime;
        m_ProductItem = recipe.ProductItem;
        m_OpenResList = recipe.OpenRes;
    }

    /// <summary>
    /// Needs calling every frame. A press whose ray hits m_Obj remembers the start position, and a
    /// release over the same object counts as a click if the pointer moved less than 10 pixels. For
    /// example, press at (100,100) and release at (106,108) gives a distance of 10, which is not a
    /// click. Every release clears the remembered object.
    /// </summary>
    protected bool ClickBuilding() {
        if (Input.GetMouseButtonDown(0)) {
            if (m_NotClick) {
                return false;
            }
            if (Camera.main != null) {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                // The hit collider's own GameObject must be m_Obj, so a collider on a child object
                // does not register. The ray length is 1000.
                if (Physics.Raycast(ray, out hit, 1000) && hit.collider.gameObject == m_Obj) {
                    m_ClickBuilding = m_Obj;
                    m_StartPos = Input.mousePosition;
                }
            }
        }

        if (Input.GetMouseButtonUp(0)) {
            if (Camera.main != null) {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                // If the press missed, m_ClickBuilding is null and never equals a hit object, so
                // the release cannot count.
                if (Physics.Raycast(ray, out hit, 1000) && hit.collider.gameObject == m_ClickBuilding) {
                    m_EndPos = Input.mousePosition;
                    int distance = (int)Vector3.Distance(m_StartPos, m_EndPos);
                    
                    if (distance < 10) {
                        m_ClickBuilding = null;
                        
                        DeleteFocus();
                        DeleteNewOpenMark();

                        return true;
                    }
                }
            }
            m_ClickBuilding = null;
        }

        return false;
    }

    /// <summary>
    /// The prefab path, object name and Extern.m_BuildingInfo key all come from the numeric ID. For
    /// example, ID 5 loads Building_5 and reads entry "5".
    /// </summary>
    private void CreateBuilding() {
        int nid = (int)m_ID;
        string id = nid.ToString();
        m_Obj = Instantiate(Resources.Load("Devil/Prefabs/Building/Building_" + nid)) as GameObject;
        m_Obj.name = "Building_" + nid;
        m_Obj.transform.position = GetBuildingPos(id);
        m_WorkerPoint = new Vector2(Extern.m_BuildingInfo[id]["point"]["x"].AsFloat, Extern.m_BuildingInfo[id]["point"]["y"].AsFloat);

        m_Bone = m_Obj.GetComponent<SmoothMoves.BoneAnimation>();

        SetMotion(BuildingState.POSITION);
    }

    /// <summary>
    /// Farms and the hunting ground sit at a fixed z of -1. Other buildings use the negated "z"
    /// entry, so a value of 5 places them at z -5.
    /// </summary>
    private Vector3 GetBuildingPos(string key) {
        Vector3 pos = Vector3.zero;

        switch (m_ID) {
            case BuildingNames.HUNTING_GROUND:
            case BuildingNames.FARM_1:
            case BuildingNames.FARM_2:
            case BuildingNames.FARM_3:
            case BuildingNames.FARM_4:
                pos = new Vector3(Extern.m_BuildingInfo[key]["pos"]["x"].AsFloat, Extern.m_BuildingInfo[key]["pos"]["y"].AsFloat, -1);
                break;
            default :
                int z = -Extern.m_BuildingInfo[key]["pos"]["z"].AsInt;
                pos = new Vector3(Extern.m_BuildingInfo[key]["pos"]["x"].AsFloat, Extern.m_BuildingInfo[key]["pos"]["y"].AsFloat, z);
                break;
        }

        return pos;
    }

    /// <summary>
    /// Resets all pending harvest after a collection, so the next SetStorage call starts from
    /// empty.
    /// </summary>
    protected void SuccessBuildingCollect() {
        Destroy(m_Storage);
        m_HarvestExp = 0;
        m_HarvestGold = 0;
        m_HarvestResource.Clear();
        m_HarvestTreasure.Clear();
    }

    /// <summary>
    /// m_Obj is a separate root object rather than a child of this component's object, so each has
    /// to be destroyed.
    /// </summary>
    private void DestroyBuilding() {
        Destroy(m_Obj);
        Destroy(gameObject);
    }

    /// <summary>
    /// Does nothing when the state is unchanged, so calling it every frame does not restart the
    /// animation. Entering OPEN for the harbor, READY for the nest or WAITING for the merchant also
    /// removes that building's alert. States without a case, such as NONE, only change m_State.
    /// </summary>
    public void SetMotion(BuildingState state) {
        if (m_State != state) {
            m_State = state;
            switch (m_State) {
                case BuildingState.POSITION : 
                    m_Bone.Play("position");
                    break;
                case BuildingState.BROKEN :
                    m_Bone.Play("broken");
                    break;
                case BuildingState.COMPLETE :
                    m_Bone.Play("complete");
                    break;
                case BuildingState.PRODUCT :
                    m_Bone.Play("product");
                    break;
                case BuildingState.REPAIR:
                    m_Bone.Play("repair");
                    break;
                case BuildingState.OPEN:
                    if (m_ID == BuildingNames.HARBOR) {
                        DeleteAlert();
                    }
                    m_Bone.Play("open");
                    break;
                case BuildingState.CLOSE:
                    m_Bone.Play("close");
                    break;
                case BuildingState.SUCCESS_1:
                    m_Bone.Play("sucess_1");
                    break;
                case BuildingState.SUCCESS_2:
                    m_Bone.Play("sucess_2");
                    break;
                case BuildingState.SUCCESS_3:
                    m_Bone.Play("sucess_3");
                    break;
                case BuildingState.SUCCESS_4:
                    m_Bone.Play("sucess_4");
                    break;
                case BuildingState.READY:
                    if (m_ID == BuildingNames.NEST_OF_PTEROSAURS) {
                        DeleteAlert();
                    }
                    m_Bone.Play("ready");
                    break;
                case BuildingState.CHARGE:
                    m_Bone.Play("charge");
                    break;
                case BuildingState.WAITING:
                    if (m_ID == BuildingNames.MERCHANT) {
                        DeleteAlert();
                    }
                    m_Bone.Play("waiting");
                    break;
                case BuildingState.PERCENT_70:
                    m_Bone.Play("70%");
                    break;
                case BuildingState.PERCENT_100:
                    m_Bone.Play("100%");
                    break;
                case BuildingState.GOLD_MINE_START :
                    m_Bone.Play("step_start");
                    break;
                case BuildingState.GOLD_MINE_0 :
                    m_Bone.Play("step_0%");
                    break;
                case BuildingState.GOLD_MINE_30 :
                    m_Bone.Play("step_30%");
                    break;
                case BuildingState.GOLD_MINE_60 :
                    m_Bone.Play("step_60%");
                    break;
                case BuildingState.GOLD_MINE_90 :
                    m_Bone.Play("step_90%");
                    break;
                case BuildingState.GOLD_MINE_100 :
                    m_Bone.Play("step_100%");
                    break;
            }
        }
    }

    /// <summary>
    /// Keeps the given x and y, and takes z from the work tile at m_WorkerPoint so the product
    /// sorts at the worker's depth.
    /// </summary>
    protected Vector3 GetProductPos(Vector2 pos) {
        Vector3 workPos = MapTile.GetPosFromWork(m_WorkerPoint, 0);

        return new Vector3(pos.x, pos.y, workPos.z);
    }

    /// <summary>
    /// The repair question, locked-building info and repair-complete popups below each create a new
    /// GameObject, add the box component and hand it this building.
    /// </summary>
    protected void AskRepair() {
        GameObject obj = new GameObject("AskRepairBox");
        AskRepairBox box = (AskRepairBox)obj.AddComponent(typeof(AskRepairBox));
        
        box.InitAskRepairBox(this);
    }

    protected void RockInfo() {
        GameObject obj = new GameObject("RockBuildingBox");
        RockBuildingBox box = (RockBuildingBox)obj.AddComponent(typeof(RockBuildingBox));

        box.InitRockBuildingBox(this);
    }

    protected void Repairing() {
        GameObject obj = new GameObject("CompleteRepairBox");
        CompleteRepairBox box = (CompleteRepairBox)obj.AddComponent(typeof(CompleteRepairBox));

        box.InitCompleteRepairBox(this);
    }

    /// <summary>
    /// Does nothing once the current level's volume is at or above the upgrade maximum. Otherwise
    /// it divides stored items by the volume: with a volume of 50, a count of 40 gives 0.8, so the
    /// 70 mark and PERCENT_70; a count of 45 gives 0.9, so the 90 mark and PERCENT_100; a count
    /// below 35 removes the mark and shows COMPLETE.
    /// </summary>
    protected void CheckFullMark() {
        int upgradeMaxVolume = Extern.m_Parse.GetBuildingUpgradeMaxVolume(m_ID);
        int upgradeCurVolume = Extern.m_Parse.GetUpgradeVolumes(m_ID, m_Lv);

        if (upgradeMaxVolume <= upgradeCurVolume) {
            return;
        }

        int count = 0;
        // The resource warehouse counts resources and every other building counts tools.
        if (m_ID == BuildingNames.RESOURCE_WAREHOUSE) {
            count = WorldManager.GetPtr().m_Chief.GetResourceCount();
        } else {
            count = WorldManager.GetPtr().m_Chief.GetToolCount();
        }

        float per = (float)count / upgradeCurVolume;
        if (per < 0.7f) {
            DeleteFullMark();
            SetMotion(BuildingState.COMPLETE);
        } else if (per >= 0.7f && per < 0.9f) {
            CreateFullMark(70);
            SetMotion(BuildingState.PERCENT_70);
        } else {
            CreateFullMark(90);
            SetMotion(BuildingState.PERCENT_100);
        }
    }

    /// <summary>
    /// The balloon is created once and reused, and only its sprite changes. Any percent other than
    /// 70 shows the fuller icon.
    /// </summary>
    private void CreateFullMark(int percent) {
        if (m_FullMark == null) {
            m_FullMark = Instantiate(Resources.Load("Devil/Prefabs/Harvest/FullBalloon")) as GameObject;
            Vector3 pos = m_Obj.transform.position;
            if (m_ID == BuildingNames.RESOURCE_WAREHOUSE) {
                pos.y += 10;
            } else {
                pos.y += 40;
                pos.x += 60;
            }
            m_FullMark.transform.position = pos;
        }

        UISprite sprite = m_FullMark.GetComponentInChildren<UISprite>();
        if (percent == 70) {
            sprite.spriteName = "icon_full_0";
        } else {
            sprite.spriteName = "icon_full_1";
        }
    }

    private void DeleteFullMark() {
        if (m_FullMark) {
            Destroy(m_FullMark);
        }
    }

    /// <summary>
    /// Shown only for a BROKEN building that the chief's level has unlocked. The sprite reflects
    /// affordability only when this method runs, so it needs calling again after gold or resources
    /// change.
    /// </summary>
    public void CreateRepairMark() {
        if (m_ID == BuildingNames.HUNTING_GROUND) {
            return;
        }
        
        if (m_State != BuildingState.BROKEN || m_OpenLv > WorldManager.GetPtr().m_Chief.m_Lv.INT) {
            return;
        }
        
        if (m_RepairMark == null) {
            m_RepairMark = Instantiate(Resources.Load("Devil/Prefabs/Harvest/RepairBalloon")) as GameObject;
            Vector3 pos = m_Obj.transform.position;
            pos.y += 40;
            m_RepairMark.transform.position = pos;
        }

        UISprite sprite = m_RepairMark.GetComponentInChildren<UISprite>();
        if (IsEnableRepair()) {
            sprite.spriteName = "icon_repair_1";
        } else {
            sprite.spriteName = "icon_repair_0";
        }
    }

    /// <summary>
    /// Gold is checked only when the recipe costs gold. Every listed resource must be held in at
    /// least the required count.
    /// </summary>
    private bool IsEnableRepair() {
        if (m_OpenGold > 0 && WorldManager.GetPtr().m_Chief.m_Gold.INT < m_OpenGold) {
            return false;
        }

        for (int i = 0; i < m_OpenResList.Count; i++) {
            int chiefInvenCount = WorldManager.GetPtr().m_Chief.GetResourceItemCount(m_OpenResList[i].Key);
            if (chiefInvenCount < m_OpenResList[i].Value) {
                return false;
            }
        }
        
        return true;
    }

    public void DeleteRepairMark() {
        if (m_RepairMark) {
            Destroy(m_RepairMark);
        }
    }

    /// <summary>
    /// Places the gauge at the building's position and caches its label and bar for UpdateTimeGage.
    /// </summary>
    public void CreateTimeGage() {
        m_TimeGauge = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/TimeGage")) as GameObject;
        m_TimeGauge.transform.position = m_Obj.transform.position;

        m_RepairTime = m_TimeGauge.GetComponentInChildren<UILabel>();
        m_RepairTimeBar = m_TimeGauge.GetComponentInChildren<UIProgressBar>();
    }

    /// <summary>
    /// Returns early when there is no gauge, including after it has been destroyed. With m_OpenTime
    /// 3600 and 900 s left, the bar reads 0.75. The gauge is destroyed once the remainder goes
    /// negative.
    /// </summary>
    protected void UpdateTimeGage() {
        if (m_TimeGauge == null) {
            return;
        }

        int remainder = Extern.GetRemainderTimeFromSecond(m_FinishTime);
        m_RepairTime.text = Extern.GetRemainderTimeFromString(m_FinishTime);
        m_RepairTimeBar.value = 1 - ((float)remainder / m_OpenTime);

        if (remainder < 0) {
            DestoryTimeGage();
        }
    }

    public void DestoryTimeGage() {
        Destroy(m_TimeGauge);
    }

    /// <summary>
    /// The amounts are stored even when gold is zero or less, but only a positive amount creates,
    /// moves and relabels the balloon. The cashier's balloon sits 150 up, and others sit 180 up and
    /// 20 right.
    /// </summary>
    public void SetStorageGold(int gold, int exp) {
        m_HarvestGold = gold;
        m_HarvestExp = exp;

        if (m_HarvestGold <= 0) {
            return;
        }

        if (m_Storage == null) {
            m_Storage = Instantiate(Resources.Load("Devil/Prefabs/Harvest/BuildingStorage")) as GameObject;
        }
        Vector3 pos = m_Obj.transform.position;
        if (m_ID == BuildingNames.JURASSIC_MART_CASHIER) {
            pos.y += 150;
        } else {
            pos.y += 180;
            pos.x += 20;
        }
        pos.z -= 1;

        m_Storage.transform.position = pos;

        UILabel count_label = m_Storage.GetComponentInChildren<UILabel>();
        count_label.text = "x" + m_HarvestGold;
    }

    /// <summary>
    /// Replaces the pending resources and treasure with the lists in data and sets the experience.
    /// The balloon shows the first resource's icon and count, or the first treasure's when there
    /// are no resources.
    /// </summary>
    public void SetStorageItem(SimpleJSON.JSONNode data) {
        m_HarvestResource.Clear();
        m_HarvestTreasure.Clear();

        m_HarvestExp = data["exp"].AsInt;

        SimpleJSON.JSONNode resource = data["resource"];
        for (int i = 0; i < resource.Count; i++) {
            m_HarvestResource.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)resource[i]["item"].AsInt, resource[i]["count"].AsInt));
        }

        SimpleJSON.JSONNode treasure = data["treasure"];
        for (int i = 0; i < treasure.Count; i++) {
            m_HarvestTreasure.Add(new KeyValuePair<TreasureItems, int>((TreasureItems)treasure[i]["item"].AsInt, treasure[i]["count"].AsInt));
        }

        if (m_Storage == null) {
            m_Storage = Instantiate(Resources.Load("Devil/Prefabs/Harvest/BuildingStorage")) as GameObject;
        }
        Vector3 pos = m_Obj.transform.position;
        
        pos.y += 150;
        pos.z -= 1;

        m_Storage.transform.position = pos;

        KeyValuePair<int, int> shown = m_HarvestResource.Count > 0 ? new KeyValuePair<int, int>((int)m_HarvestResource[0].Key, m_HarvestResource[0].Value)
            : new KeyValuePair<int, int>((int)m_HarvestTreasure[0].Key, m_HarvestTreasure[0].Value);    // a storage of treasure only
        UITexture tex = m_Storage.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(tex, "Devil/Textures/ProductIcon/icon_" + shown.Key, 0.7f);
        UILabel count_label = m_Storage.GetComponentInChildren<UILabel>();
        count_label.text = "x" + shown.Value;
    }

    /// <summary>
    /// The inventory and mini-game boxes use the same pattern: a new GameObject whose component is
    /// added by name and given this building.
    /// </summary>
    protected void CreateInven() {
        GameObject box_obj = new GameObject("InvenBox");
        InvenBox box = (InvenBox)box_obj.AddComponent("InvenBox");

        box.InitInvenBox(this);
    }

    protected void CreateMiniGame() {
        GameObject box_obj = new GameObject("MiniGameBox");
        MiniGameBox box = (MiniGameBox)box_obj.AddComponent("MiniGameBox");
        
        box.InitMiniGameBox(this);
    }

    /// <summary>
    /// Does nothing while no repair is running. When the finish time has passed it requests
    /// completion without diamonds and clears the time at once, so the request goes out only once.
    /// </summary>
    protected void UpdateRepairTime() {
        if (m_FinishTime.Ticks == 0) {
            return;
        }

        if (Extern.GetRemainderTimeFromSecond(m_FinishTime) < 0) {
            SendBuildingCompletePacket(0);
            m_FinishTime = default(System.DateTime);
        }
    }

    /// <summary>
    /// Maps the world position through the main camera's viewport into the UI camera's space and
    /// parents the icon under UI Root. The curve's middle point lies below the start by half the
    /// vertical gap: a start y of 100 and an end y of 300 give a middle y of 0. The amount is
    /// credited one second later.
    /// </summary>
    protected void BuildingDropEffect(Vector3 obj_pos, Vector2 end, int cnt, string img) {
        Camera invenCam = GameObject.Find("UI Root").GetComponentInChildren<Camera>();

        Vector3 vecPos = Camera.main.WorldToViewportPoint(obj_pos);
        Vector3 tarPos = invenCam.ViewportToWorldPoint(vecPos);

        GameObject canvas = GameObject.Find("UI Root");
        GameObject rwd = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/Effect/RewardIcon"));
        
        UITexture reIcon = rwd.GetComponentInChildren<UITexture>();
        Extern.ChangeUITextures(reIcon, "Devil/Textures/ProductIcon/" + img, 1f);

        rwd.transform.parent = canvas.transform;
        rwd.transform.localScale = new Vector3(1f, 1f, 1f);
        rwd.transform.position = new Vector3(tarPos.x, tarPos.y, 0);
        UILabel iconTxt = rwd.GetComponentInChildren<UILabel>();
        iconTxt.text = "x" + cnt;

        Vector3 initPos = rwd.transform.localPosition;
        Bezier bez = (Bezier)(new GameObject("Bezier")).AddComponent("Bezier");

        Vector2 start = new Vector2(initPos.x, initPos.y);
        Vector2 mid = new Vector2(initPos.x, initPos.y - (System.Math.Abs(start.y - end.y)) / 2);

        bez.InitBezier(rwd, start, mid, end, 0.02f);

        StartCoroutine(CompleteDropEffect(cnt, img));
    }

    /// <summary>
    /// Only the image name "icon_xp" adds experience; any other image adds gold. Both add to the
    /// chief's current value at the time of the credit.
    /// </summary>
    private IEnumerator CompleteDropEffect(int add, string img) {
        yield return new WaitForSeconds(1f);

        if (img.Equals("icon_xp")) {
            int exp = WorldManager.GetPtr().m_Chief.m_Exp.INT + add;
            WorldManager.GetPtr().m_Chief.SetUpdateExp(exp);
        } else {
            int gold = WorldManager.GetPtr().m_Chief.m_Gold.INT + add;
            WorldManager.GetPtr().m_Chief.SetUpdateGold(gold);
        }
    }

    /// <summary>
    /// The dia argument is sent as require_dia, and the reply is handled by
    /// RecvBuildingCompletePacket.
    /// </summary>
    public void SendBuildingCompletePacket(int dia) {
        Request packet = new GameObject("Request").AddComponent("Request") as Request;

        packet.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        packet.JsonInsertInt((int)m_ID, "building_id");
        packet.JsonInsertInt(dia, "require_dia");

        packet.JsonAsk(Network.CMD.BUILDING_COMPLETE, false);
        packet.RecvFun = RecvBuildingCompletePacket;
    }

    /// <summary>
    /// Result 0 is success and any other value goes to NetError. On success the money, state and
    /// level are updated, the repair time is cleared, the manager for this ID is notified, and the
    /// new-open mark replaces the repair balloon.
    /// </summary>
    private void RecvBuildingCompletePacket(Request req) {
        SimpleJSON.JSONNode recvBuf = req.GetRecvBuf();
        int result = recvBuf["result"].AsInt;

        switch (result) {
            case 0 :
                WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvBuf["output"]);
                if (m_ID == BuildingNames.NEST_OF_PTEROSAURS) {
                    SetMotion(BuildingState.CHARGE);
                } else {
                    SetMotion(BuildingState.COMPLETE);
                }

                SimpleJSON.JSONNode buildingInfo = recvBuf["output"]["building"];
                m_Lv = buildingInfo["level"].AsInt;
                m_FinishTime = default(System.DateTime);

                switch (m_ID) {
                    case BuildingNames.JURASSIC_MART_HALL :
                    case BuildingNames.JURASSIC_MART_CASHIER :
                    case BuildingNames.HARBOR :
                        // The mart request goes out only when WorldManager's open-mark check
                        // passes.
                        if (WorldManager.GetPtr().CheckOpenMarkCondition()) {
                            MartManager.GetPtr().SendMartPacket();
                        }
                        break;
                    case BuildingNames.TASK_BOARD :
                        WorldManager.GetPtr().SendQuestTaskBoardPacket();
                        break;
                    case BuildingNames.NEST_OF_PTEROSAURS :
                        WorldManager.GetPtr().m_PterosaurBuilding.SendCartNestPacket();
                        break;
                    case BuildingNames.MERCHANT :
                        MerchantManager.GetPtr().SendMerchantPacketAndCreateDino(0);
                        break;
                    case BuildingNames.HUNTING_GROUND :
                        if (WorldManager.GetPtr().m_StopCloudEffect) {
                            WorldManager.GetPtr().CheckLevelTutorial();
                        }
                        break;
                    case BuildingNames.GOLD_MINE :
                        // The gold mine is told to check its request, then starts its first step
                        // animation.
                        WorldManager.GetPtr().m_GoldMine.CheckSendPacket();
                        WorldManager.GetPtr().m_GoldMine.SetMotion(BuildingState.GOLD_MINE_START);
                        break;
                }

                CreateNewOpenMark();

                break;
            default :
                Network.GetPtr().NetError(result);
                break;
        }
    }
}
