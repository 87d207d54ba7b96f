using UnityEngine;
using System;

// The game server's side of the game: commands, result codes, the session key and the shared error popup.
// The server's address is the setting GAME_SERVER_URL (an environment variable), read at each send.
public class Network
{
	public enum CMD
	{
		ACCOUNT_ADD_ADVTIME, ACCOUNT_NEW_USER, ACCOUNT_SESSION,
		ACHIEVEMENT_REWARD,
		BOARD_TASKBOARD, BOARD_TASKBOARD_COMPLETE, BOARD_TASKBOARD_COOLDOWN, BOARD_TASKBOARD_DISCARD,
		BUILDING, BUILDING_COLLECT, BUILDING_COMPLETE, BUILDING_GAME_CONFIRM, BUILDING_GAME_RESULT, BUILDING_GAME_RESULTPRE,
		BUILDING_GOLD_MINE, BUILDING_GOLD_MINE_COLLECT, BUILDING_REPAIR, BUILDING_STORAGE, BUILDING_UPGRADE,
		CART, CART_BUY, CART_COLLECT, CART_DESTORY, CART_NEST, CART_NEST_FIND, CART_NEST_RESET, CART_PROMOTION, CART_SELL, CART_VIEW,
		CHIEF, CHIEF_ADS, CHIEF_BUFF, CHIEF_CHARGE, CHIEF_DAILY, CHIEF_DAILYINFO, CHIEF_LEVEL_UP, CHIEF_OAK, CHIEF_SPECAIL,
		INSTITUTE, INSTITUTE_END, INSTITUTE_START,
		MART, MART_ARRIVAL, MART_COLLECT, MART_COMPLETE, MART_GAME_COMFIRM, MART_GAME_RESULT, MART_GAME_RESULTPRE, MART_GIVE,
		MERCHANT, MERCHANT_COMPLETE, MERCHANT_HINT, MERCHANT_REWARD,
		MISSION, MISSION_PERFORM, MISSION_RECENT, MISSION_REWARD,
		PET, PET_BUY, PET_PLAY, PET_REWARD,
		POST, POST_REWARD,
		QUEST_DAILY, QUEST_DAILY_COMPLETE, QUEST_DAILY_REWARD, QUEST_SCENRIO, QUEST_SCENRIO_COMPLETE, QUEST_SCENRIO_REWARD,
		SHOP_BUY, SHOP_EXCHANGE, SHOP_FREE_BUY, SHOP_INFO, SHOP_UFO_BUY, SHOP_UFO_STORE,
		WORKER, WORKER_ADD, WORKER_COLLECT, WORKER_COMPLETE, WORKER_RESOURCE, WORKER_TOOL,
	}

	public enum PLATFORM { ANDROID = 0 }
	public enum RESULT { NONE = 0 }
	public enum CMD_RESULT { SUCCESS = 0, MART_SHIP = 3303 }
	public enum NET_RESULT_CODE { SUCCESS = 0 }
	public enum ERROR { None = 0 }

	public static int VERSION = 10100;		// ver 1.01.00
	public static bool USE_ADMOB = true;	// AdMob's interstitial on the logo and title; rewarded ads are TTAdHolder's
	public static bool EMULATOR = false;	// a phone build: touches scroll and pinch the map
	public static bool CHINA_FGT = true;	// the China build (ShopBox needAD): gems by ad (SHOP_FREE_BUY) instead of the store (SHOP_INFO, IAP)

	private const int SESSION_ERROR = 1000;	// the server does not know the session
	private const int RESOURCE_FULL = 1006;	// the resource warehouse has no room for what the command brings
	private const int TOOL_FULL = 1007;		// the tool warehouse has no room

	private string m_SessionKey = string.Empty;

	public static Network GetPtr()
	{
		if (Extern.m_Network == null)
		{
			Extern.m_Network = new Network();
		}
		return Extern.m_Network;
	}

	public static string GetServerUrl()
	{
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? string.Empty;
		return url.EndsWith("/") ? url : url + "/";
	}

	public string GetSessionKey()
	{
		return m_SessionKey;
	}

	public void SetSessionKey(string key)
	{
		m_SessionKey = key;
	}

	// the error popup for a result its handler does not expect; a lost session goes back to the title to log in again
	public void NetError(int result)
	{
		Debug.LogError("NetError " + result);
		if (result == SESSION_ERROR)
		{
			Extern.OkBox("Network error " + result, Restart);
		}
		else if (result == RESOURCE_FULL || result == TOOL_FULL)
		{
			WorldManager.GetPtr().CreateFullInvenBox(result == RESOURCE_FULL ? BuildingNames.RESOURCE_WAREHOUSE : BuildingNames.TOOL_WAREHOUSE);
		}
		else
		{
			Extern.OkBox("Network error " + result, null);
		}
	}

	private void Restart()
	{
		Extern.DeleteVariable();
		Application.LoadLevel("Title");
	}

	// the game's Android activity, whose static methods (SetLocalPush) the game calls
	public AndroidJavaClass GetActivity()
	{
		return new AndroidJavaClass("com.unity3d.player.UnityPlayerActivity");
	}
}
