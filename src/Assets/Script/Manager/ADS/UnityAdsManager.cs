/*
 * Plays one rewarded Unity Ads video and claims its reward; the component is single-use. Awake
 * initializes the ads service where supported, and Update shows the video once it is ready. A
 * finished view sends a CHIEF_ADS request for the configured gem count. The GameObject is
 * destroyed on skip, on failure, or after the server reply is handled.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsManager : MonoBehaviour
{
	bool m_IsShow;
	string m_AdsID = string.Empty;

    void Awake()
    {
        if (Advertisement.isSupported)
        {
            Advertisement.allowPrecache = true;
            m_AdsID = "YOUR_UNITY_ADS_GAME_ID";
            Advertisement.Initialize(m_AdsID, false);
        }
    }
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
		// m_IsShow keeps the video from being requested again on later frames.
		if( m_IsShow == false && Advertisement.isReady() )
		{
			m_IsShow = true;
			ShowOptions options = new ShowOptions();
            options.resultCallback = HandleShowResult;
            Advertisement.Show("rewardedVideoZone", options);
		}
    }
	
	void HandleShowResult( ShowResult result )
	{
		switch( result )
		{
		case ShowResult.Finished:
			SendChiefAdsPacket();
			break;
		case ShowResult.Skipped:
			Destroy(gameObject);
			break;
		case ShowResult.Failed:
			Destroy(gameObject);
			break;
		}
	}
	
	void SendChiefAdsPacket()
	{
		// Reward size comes from the "ads_gem" config value.
		int ads_gem = Extern.m_Parse.GetConfigAsInt("ads_gem");
		
		GameObject req_obj = new GameObject("Request");
		Request req = (Request)req_obj.AddComponent("Request");
		req.JsonInsertString( Network.GetPtr().GetSessionKey(), "session_key" );
		req.JsonInsertInt( 0, "item" ); //일단은 0(젬타입) 으로 고정
		req.JsonInsertInt( ads_gem, "count" );
		req.JsonAsk(Network.CMD.CHIEF_ADS, false);
		req.RecvFun = RecvChiefAdsPacket;
	}
	
	void RecvChiefAdsPacket(Request req)
	{
		SimpleJSON.JSONNode recv = req.GetRecvBuf();
		int result = recv["result"].AsInt;
		switch(result)
		{
		case 0:
			{
				// The gem total is read before the update so the gained amount can be shown: 100
				// before and 105 after reports 5.
				int cur_gem = WorldManager.GetPtr().m_Chief.m_Dia.INT;
				WorldManager.GetPtr().m_Chief.SetUpdateMoney( recv["output"] );
				
				int reward_gem = recv["output"]["chief"]["dia"].AsInt;
				string okmsg = string.Format( Extern.GetMsg("REWARD_MSG"), Extern.GetMsg("GEM"), (reward_gem-cur_gem) );
				Extern.OkBox(okmsg, null);
				
				GoogleAnalyticsManager.GetPtr().LogEvent("광고", "보상받음", string.Empty, 1);
			}
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
		// Runs for both success and error, so the component never outlives one reward attempt.
		Destroy(gameObject);
	}
}
