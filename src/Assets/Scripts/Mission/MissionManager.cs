/*
 * Holds the current chief mission and the recent chief list for the mission popups. InitMission
 * sends the MISSION request, and its reply fills the fields through SetInfo, which then decides
 * whether the world's mission button shows. Popups read counts, percentages and reward amounts
 * through the getters, and ShowChiefPopup picks a popup from the start, end and reward dates.
 * Update hides the button once the reward date passes, and GetPtr gives one shared instance.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One row of the chief list, read from a JSON object with lv, count, name and fb_id keys; fb_id is
/// later used to load the row's photo.
/// </summary>
public class MissionChief
{
	public int m_Lv;
	public int m_Count;
	public string m_szName;
	public string m_szFb_ID;
	
	public MissionChief(SimpleJSON.JSONNode data){

		m_Lv = data["lv"].AsInt;
		m_Count = data["count"].AsInt;
		m_szName = data["name"].Value;
		m_szFb_ID = data["fb_id"].Value;
	
	}
	
};


public class MissionManager : MonoBehaviour
{

	private int m_Rewarded;
	private int m_Mission_id;
	public	int m_Item;
	private int m_Type;
	private int m_Total_count;
	private int m_Personal_count;
	private int m_Reward_id;
	
	public System.DateTime m_Start_date;
	public System.DateTime m_End_date;
	public System.DateTime m_Reward_date;

	public System.DateTime m_SendChiefListTime = new System.DateTime();
	private int m_Cur_count;
	private int m_My_count;
	
	public List<MissionChief> m_ChiefList = new List<MissionChief>();

	private static MissionManager m_Ptr = null;
	private float m_Time;
  	// Use this for initialization
	private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {   
		// Frame time builds up until a full second has passed; resetting to 0 drops the leftover
		// fraction, so checks fall slightly later than exact seconds.
		m_Time += Time.deltaTime;
		if(m_Time >= 1.0f)
		{
			UpdateTime();	
			m_Time = 0;
		}
	}
	
	void UpdateTime(){
	
		if(Extern.GetRemainderTimeFromSecond(m_Reward_date) <= 0 ){
			WorldManager.GetPtr().ShowChiefMissionBtn(false);
		}
	}

    #region public
	/// <summary>
	/// Returns the cached instance, else the first MissionManager found in the scene, else one
	/// added to a new GameObject, so a caller always receives an instance.
	/// </summary>
	public static MissionManager GetPtr()
    {
        if (m_Ptr == null)
        {
            m_Ptr = FindObjectOfType(typeof(MissionManager)) as MissionManager;
        }

        if (m_Ptr == null)
        {          
            m_Ptr = (new GameObject("MissionManager")).AddComponent(typeof(MissionManager)) as MissionManager;
        }

        return m_Ptr;
    }
	
	public void InitMission()
    {	
        SendMissionPacket();
    }

	void SetInfo(SimpleJSON.JSONNode data)
    {
		m_Rewarded = data["rewarded"].AsInt;
		m_Mission_id = data["mission_id"].AsInt;
		m_Item = data["item"].AsInt;
		m_Type = data["type"].AsInt;
		m_Total_count = data["total_count"].AsInt;
		m_Personal_count = data["personal_count"].AsInt;
		m_Reward_id = data["reward_id"].AsInt;
		// DateTime.Parse throws on a malformed string, which stops SetInfo before the counts below
		// and the button check.
		m_Start_date = System.DateTime.Parse(data["start_date"].Value);
		m_End_date = System.DateTime.Parse(data["end_date"].Value);
		m_Reward_date = System.DateTime.Parse(data["reward_date"].Value);
		m_Cur_count = data["cur_count"].AsInt;
		m_My_count = data["my_count"].AsInt;
		
		CheckShowMissionBtn();
    }
	
	public void SetRewardFlag(int flag){
	
		m_Rewarded = flag;
	}
	
	public int GetRewardGemCnt(){
	
		// Both percentages are truncated to whole numbers before lookup: 3 of 4 personal gives
		// 0.75, so 75, and 30 of 40 total also gives 75; the result is gem count times multiplier
		// for those values under m_Reward_id.
		int myPercent = (int) (GetMePercent() * 100f); 
		int needGemCnt = Extern.m_Parse.GetMissionRewardGem(m_Reward_id,myPercent);
		
		int allPercent = (int) (GetAllPercent() * 100f); 
		int needMultiCnt = Extern.m_Parse.GetMissionRewardMulti(m_Reward_id,allPercent);
		
		return needGemCnt * needMultiCnt;
	}
	
	public int GetLimitCnt(){
	
		return 10;
	}
	
	public int GetAllRewardCnt(int idx){
		
		// idx picks a tier: idx 0 to 4 map to 20, 40, 60, 80 and 100 percent, as in GetMeRewardCnt
		// and both IsPass checks.
		int percent = (idx + 1) * 20;
		
		int needMultiCnt = Extern.m_Parse.GetMissionRewardMulti(m_Reward_id,percent);
		
		return needMultiCnt;
	}
	
	
	public int GetMeRewardCnt(int idx){
		
		int percent = (idx + 1) * 20;
		
		int needGemCnt = Extern.m_Parse.GetMissionRewardGem(m_Reward_id,percent);
		
		return needGemCnt;
	}

	
	public string GetMissionText(){
	
		return Extern.m_Parse.GetMissionText(m_Mission_id);
	}
	
	public string GetAllApply(){
	
		return m_Cur_count +"/"+m_Total_count;
	
	}
	
	public int GetHaveItem(){
	
		int haveCnt = 0;
	
		switch((ITEM_TYPE)m_Type){
			case ITEM_TYPE.RESOURCE:
				haveCnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)m_Item);
				break;
			case ITEM_TYPE.TOOL:
				haveCnt = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)m_Item);
				break;
		}
		
		
		return  haveCnt;
	}
	
	public string GetMeApply(){
	
		return m_My_count+"/"+m_Personal_count;
	}
	
	public float GetAllPercent(){
	
		float cur = m_Cur_count;
		float total = m_Total_count;
		
		float percent = cur/total;
		
		// Capped at 1 so progress past the goal still reads as 100 percent.
		if(percent >= 1f){
			percent = 1f;
		}
		
		return percent;
	}
	
	public bool IsPassAllPercent(int idx){
	
		int percent = (idx + 1) * 20;
		
		// With GetAllPercent at 0.75, the value 75 passes idx 2 (60) but not idx 3 (80).
		if(GetAllPercent() * 100f >= percent){
			return true;
		}
		
		return false;
	}
	
	public bool IsPassMePercent(int idx){
	
		int percent = (idx + 1) * 20;
		if(GetMePercent() * 100f >= percent){
			return true;
		}
		
		return false;
	}
	
	public float GetMePercent(){
	
		float cur = m_My_count;
		float total = m_Personal_count;
		
		float percent = cur/total;
		
		if(percent >= 1f){
			percent = 1f;
		}
		
		return percent;
	}
	
	public void CheckShowMissionBtn(){
	
		// Zero ticks means the start date still has its default value, so SetInfo has not run and
		// the button is left as it is.
		if(m_Start_date.Ticks == 0){
			return;
		}
		
		// The button is hidden before the start, shown while the mission runs, and after the end
		// shown only until m_Rewarded is set to 1 through SetRewardFlag.
		if(m_Start_date <= Extern.GetCurTime()){
		
			int	Time = Extern.GetRemainderTimeFromSecond(m_End_date);
			if (Time > 0)
			{
				WorldManager.GetPtr().ShowChiefMissionBtn(true);
			}else{
				if(m_Rewarded == 0){
					WorldManager.GetPtr().ShowChiefMissionBtn(true);		
				}else{
					WorldManager.GetPtr().ShowChiefMissionBtn(false);
				}
			}
		}else{
		
			WorldManager.GetPtr().ShowChiefMissionBtn(false);
		}
	}

	public void UpdateInfo(SimpleJSON.JSONNode data)
    {
		// Only the two progress counts change; dates and button state are not rechecked.
		m_Cur_count = data["cur_count"].AsInt;
		m_My_count = data["my_count"].AsInt;
		
    }
	
	public void RecentList(SimpleJSON.JSONNode data){
	
		// The whole list is replaced by one MissionChief per element of the JSON array, in array
		// order.
		m_ChiefList.Clear();
		
		for(int i=0;i<data.Count;++i){
			MissionChief tempChief = new MissionChief(data[i]);
			m_ChiefList.Add(tempChief);
		}	
	}
 	
	public void ShowChiefPopup(){
	
		// The mission box opens before the end date, the reward box between the end and reward
		// dates, and otherwise the button is hidden.
		if(m_Start_date <= Extern.GetCurTime()){
	
			int	Time = Extern.GetRemainderTimeFromSecond(m_End_date);
			if (Time > 0)
			{
				CreateMissionOnBox();
			}else{
				Time = Extern.GetRemainderTimeFromSecond(m_Reward_date);
				if(Time > 0){
					CreateMissionRewardBox();
				}else{
					WorldManager.GetPtr().ShowChiefMissionBtn(false);
				}
			}

		}else{
			WorldManager.GetPtr().ShowChiefMissionBtn(false);
		}
		
	}
	#endregion
    #region private
	
	void CreateMissionOnBox(){
	
		GameObject tempObj = new GameObject("MissionOnBox");
        MissionOnBox temp = (MissionOnBox)tempObj.AddComponent("MissionOnBox");
        temp.InitMissionOnBox();
	}
	
	void CreateMissionRewardBox(){
	
		GameObject tempObj = new GameObject("MissionRewardBox");
        MissionRewardBox temp = (MissionRewardBox)tempObj.AddComponent("MissionRewardBox");
        temp.InitMissionRewardBox();
	}

	void SendMissionPacket(){

		// Each request gets its own GameObject, and its reply reaches RecvMissionPacket through
		// RecvFun.
		Request newRequest = new GameObject("Request").AddComponent<Request>();

		newRequest.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		newRequest.JsonAsk(Network.CMD.MISSION);
		newRequest.RecvFun = RecvMissionPacket;
	}

	void RecvMissionPacket(Request req)
	{
		SimpleJSON.JSONNode data = req.GetRecvBuf();
		Debug.Log(data.ToString());

		int iNetResult = data["result"].AsInt;
		
		switch ((NETWORK_SUCCESS)iNetResult)
		{
			case NETWORK_SUCCESS.SUCCESS:
			{

				SimpleJSON.JSONNode mission =data["output"]["mission"];
				// An empty mission node leaves the earlier fields as they were and skips the
				// button check.
				if(mission.Count > 0){
					SetInfo(mission);
				}
				
			}
			break;

		default:
			{
				Network.GetPtr().NetError(iNetResult);
			}
			break;
		}
	}
	#endregion
}
