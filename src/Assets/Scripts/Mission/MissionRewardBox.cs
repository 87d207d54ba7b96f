/*
 * Runs the popup for claiming a finished mission's gem reward. InitMissionRewardBox loads the
 * prefab under UI Root, localizes its images, fills the gem amount and explanation, wires Cancel
 * and Accept, and adds the chief model. While it is open, Update refreshes the countdown to
 * MissionManager's reward date about once a second and closes the box when that date is reached.
 * Accept sends MISSION_REWARD, and the reply removes the box, reports the gems gained and marks
 * the mission rewarded.
 */
using UnityEngine;

public class MissionRewardBox : MonoBehaviour
{
    private GameObject m_BoxObj;
    private GameObject m_BoxBgObj;
	
	/// <summary>
	/// Set by InitLabel; it stays null if the prefab has no label named labelTime, and then
	/// UpdateTime does nothing.
	/// </summary>
	private UILabel m_LimitTime;
	private float m_Time;
   
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
		m_Time += Time.deltaTime;
		if(m_Time >= 1.0f)
		{
			UpdateTime();	
			m_Time = 0;
		}
	}
	
	void UpdateTime(){
		if(m_LimitTime == null){
			return;
		}
	
		m_LimitTime.text = Extern.GetRemainderTimeFromString(MissionManager.GetPtr().m_Reward_date);
		
		// Reaching the reward date closes the box through the same animated path as Cancel.
		if(Extern.GetRemainderTimeFromSecond(MissionManager.GetPtr().m_Reward_date) <= 0 ){
		
			MissionRewardClose();
		}
	}

    public void InitMissionRewardBox()
    {
        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj =  Instantiate(Resources.Load("Devil/Prefabs/Mission/MissionRewardBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        m_BoxBgObj = GameObject.Find("MissionRewardBoxBg");
		Extern.AppearBox(m_BoxBgObj);
		LocalizationImg();
		InitLabel();
        InitButton();
		
        InsertBone();
		Extern.AddPopupList(m_BoxObj);
    }
	
	void LocalizationImg(){
	
		UISprite[] Sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		
		foreach(UISprite Sprite in Sprites ){
		
			if(Sprite.name.Equals("BoxTitle")){
				// Sprite names get the language code appended, so each language needs its own
				// chief_title_ and chief_16_ sprites.
				Sprite.spriteName ="chief_title_"+Extern.GetLanguage();
			}
			if(Sprite.name.Equals("AcceptText")){
                Sprite.spriteName = "chief_16_" + Extern.GetLanguage();
			}
		}
	}
	
	void InitLabel()
    {
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		
		foreach (UILabel label in labels)
		{
			if (label.name.Equals("DiaCnt"))
			{
				label.text = "x" +MissionManager.GetPtr().GetRewardGemCnt();
			}
			if (label.name.Equals("labelTime"))
			{
				m_LimitTime = label;
			}
			if (label.name.Equals("labelExplain"))
			{
				label.text = Extern.GetMsg("MISSION_EXPLAIN");
			}
		}

    }

    void InitButton()
    {
        UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		
        foreach (UIButton button in buttons)
        {
            if (button.name.Equals("CancelBtn"))
            {
                EventDelegate e = new EventDelegate(MissionRewardClose);
                EventDelegate.Add(button.onClick, e);
            }
			if (button.name.Equals("AcceptBtn"))
			{
				// With no gems to give, the button is disabled, though its click handler is still
				// added.
				if(MissionManager.GetPtr().GetRewardGemCnt() <= 0){
					
					button.isEnabled = false;
				}
				EventDelegate e = new EventDelegate(MissionRewardAccept);
				EventDelegate.Add(button.onClick, e);
			}
        }
    }

    void DeleteMissionRewardBox()
    {
		Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    void MissionRewardClose()
    {
        if (m_BoxBgObj)
        {
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteMissionRewardBox");
        }
    }

	void MissionRewardAccept()
    {
		SendMissionRewardPacket();
    }

	void InsertBone(){

		GameObject rewardBone =  GameObject.Find("MissionRewardBone");
		
		GameObject BoneObj =  Instantiate(Resources.Load("Devil/Prefabs/Mission/Chief")) as GameObject;
		BoneObj.transform.parent = rewardBone.transform;
		BoneObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		BoneObj.transform.localPosition = new Vector3(-300f, -100f, 0f);
		// The layer is set on the model's root object only; its children keep their own layers.
		BoneObj.layer = LayerMask.NameToLayer("SMOOTH");
	}
	
	private void SendMissionRewardPacket(){
	
		Debug.Log("SendMissionRewardPacket");
		Request newRequest = new GameObject("Request").AddComponent<Request>();

		newRequest.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		newRequest.JsonAsk(Network.CMD.MISSION_REWARD);
		newRequest.RecvFun = RecvMissionRewardPacket;		
	}

	void RecvMissionRewardPacket(Request req)
	{
		// The box is removed first, whatever the result, so a failed claim closes it too.
		DeleteMissionRewardBox();
		
		SimpleJSON.JSONNode data = req.GetRecvBuf();

		int iNetResult = data["result"].AsInt;
		
		switch ((NETWORK_SUCCESS)iNetResult)
		{
			case NETWORK_SUCCESS.SUCCESS:
			{
				int before = WorldManager.GetPtr().m_Chief.m_Dia.INT;
				WorldManager.GetPtr().m_Chief.SetUpdateMoney(data["output"]);
				int cur = data["output"]["chief"]["dia"].AsInt;
				// Gems gained are the balance from the reply minus the balance read before
				// SetUpdateMoney: 120 before and 150 in the reply shows 30.
				int itemCnt = cur - before;
				
				string msg = string.Format(Extern.GetMsg("REWARD_MSG"), Extern.GetMsg("GEM"), itemCnt);

				Extern.OkBox(msg, null);
				// Once the mission is marked rewarded, later CheckShowMissionBtn calls after the
				// end date hide the button.
				MissionManager.GetPtr().SetRewardFlag(1);
				WorldManager.GetPtr().ShowChiefMissionBtn(false);
				
				// The analytics event carries the gained gem count in its label.
				GoogleAnalyticsManager.GetPtr().LogEvent("미션", "보상수령", "GEM:"+itemCnt, 1);	
			}
			break;

		default:
			{
				Network.GetPtr().NetError(iNetResult);
			}
			break;
		}
	}
}
