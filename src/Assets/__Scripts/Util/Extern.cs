/*
 * Static helpers shared across the game: startup data loading, localized text, server-synchronized
 * time, popup and message-box creation, worker lookup, texture swapping, duration formatting,
 * diamond pricing and local push scheduling. InitVariable must run first, since it loads the
 * config and the encrypted map and message JSON that GetMsg and the rest read. InitParse then
 * reads server config through the parser and may show blocking dialogs. SetServerTime stores a
 * clock offset that GetCurTime applies, and every remaining-time and price helper measures against
 * that adjusted clock. DeleteVariable tears the shared collections down so initialization can run
 * again.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using System.Globalization;
using System.Runtime.InteropServices;

public class Extern
{
	public static GameObject m_objAdmob = null;
	public static string m_MiniGameID;
	public static string m_GuestID;
	public static int MAX_TICKET = 10;
	public static string SAVE_KEY = "SAVE_KEY_PLACEHOLDER";
	public static string SAVE_IV  = "SAVE_IV_PLACEHOLDER";
	public static string m_CurBgmObj = "";
	/// <summary>
	/// Server time as last parsed by SetServerTime; the offset derived from it lives in m_GapTime.
	/// </summary>
	private static DateTime m_ServerTime;
	/// <summary>
	/// Server time minus local time at sync, in whole local seconds; GetCurTime adds it to the
	/// local clock so all countdowns follow the server.
	/// </summary>
	private static TimeSpan m_GapTime;
	public static DateTime m_LoadingTime;
	public static Network m_Network;
	public static Config m_Config;
	public static bool m_Restart = false;
	
	public static JSONNode m_TileInfo;
	public static JSONNode m_BuildingInfo;
	public static JSONNode m_WorkerStart;
	/// <summary>
	/// Open popups in the order they were added; DeletePopupList destroys them and IsPopupList
	/// tests for any.
	/// </summary>
	public static List<GameObject> m_PopupList;
	public static List<Task> m_Task;
	public static List<Worker> m_WorkerList;
	public static Dictionary<int, Worker> m_WorkerDic;
	
	/// <summary>
	/// Parsed general messages, keyed by message key and then by language code; read only through
	/// GetMsg.
	/// </summary>
	private static JSONNode m_Msg;
	public static JSONNode m_TalkMsg;
	public static JSONNode m_WorkMsg;
	public static JSONNode m_ShipWaitMsg;
	public static JSONNode m_ShopWaitMsg;
	public static JSONNode m_HuntingMsg;
	
	public static JsonParse m_Parse;
	public static bool m_BoothAlert = false;
	public static bool m_PostAlert = false;
	
	public static int isAdv_cashier = 0;
	/// <summary>
	/// Seconds covered by one diamond in GetDiaFromTime.
	/// </summary>
	private const int DIA_TIME = 300;
	/// <summary>
	/// Gold covered by one diamond in GetDiaFromGold; GetAdjustToolTime also uses it as its
	/// threshold.
	/// </summary>
	private const int DIA_GOLD = 20;

	public static int m_getDiamondsFreeTimes = 0;
	/// <summary>
	/// Unix timestamp, in GetCurTimeStamp's units, at which a hunting speed-up ends; GetAdjustTime
	/// compares it with now.
	/// </summary>
	public static int m_huntSpeedUpFinishTime = 0;
	public static int m_dragon_times = 0;
	public static int m_tool_times = 0;
	[DllImport("__Internal")]
	extern static void I_LocalPush( string msg, string title, int sec, int type );

	/// <summary>
	/// Config is loaded before anything else, and LoadMsg must finish before any GetMsg call,
	/// including the one InitParse makes.
	/// </summary>
	public static void InitVariable()
	{
		m_Config = new Config();
		m_Config.LoadConfig();
		m_PopupList = new List<GameObject>();

		m_WorkerList = new List<Worker>();
		m_WorkerDic = new Dictionary<int, Worker>();

		LoadMapInfo();
		LoadMsg();
	}
	
	/// <summary>
	/// Runs after InitVariable, since GetMsg needs the loaded message table; each dialog shown here
	/// is a separate OkBox, so a version prompt and a restart notice can both appear.
	/// </summary>
	public static void InitParse()
	{
		m_Parse = JsonParse.GetInstance();
		if (m_Parse == null)
		{
			Debug.LogError("InitParse--------  m_Parse == null");
		}
		else
		{
			System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(m_Parse);
		}
		
		TitleManager.GetPtr().LoadDoneParser(GetMsg("PLAY_GAME"));
		
		int appVersion = 0;
		appVersion = m_Parse.GetConfigAsInt("android_version");
		// A server-side android_version higher than the built-in Network.VERSION forces the update
		// prompt, whose OK button opens the store URL and quits.
		if (appVersion > Network.VERSION)
		{
			OkBox(GetMsg("NEW_VERSION"), UpdateApp);
		}
		
		int server_state = m_Parse.GetConfigAsInt("server_state");
		switch(server_state)
		{
		case (int)SERVER_STATE.NORMAL:
			break;
		case (int)SERVER_STATE.RESTART:
			string finishTime = m_Parse.GetConfigAsString("finish_time");
			// finish_time must match "yyyy-MM-dd HH:mm:ss" exactly or ParseExact throws; it is
			// compared with UtcNow, not with the server-adjusted clock of GetCurTime.
			DateTime endTime = DateTime.ParseExact(finishTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			
			TimeSpan diffTime = endTime - DateTime.UtcNow;
			// A finish time already passed shows no dialog and lets the game continue.
			if (diffTime.TotalSeconds > 0)
			{
				OkBox(string.Format(GetMsg("SERVER_RESTART"), GetStringTime((int)diffTime.TotalSeconds)), ExitApp);
			}
			break;
		}
		
		//광고를 로딩한다.
		BannerManager.GetPtr().InitBanner();
	}
	
	/// <summary>
	/// Reads the store URL from server config at click time, opens it, then quits the app.
	/// </summary>
	private static void UpdateApp()
	{
		string url = "";
		url = m_Parse.GetConfigAsString("android_url");
		Application.OpenURL(url);
		Application.Quit();
	}
	
	private static void ExitApp()
	{
		Application.Quit();
	}
	
	/// <summary>
	/// Sets m_Restart and empties the shared collections; the popup and worker helpers then
	/// dereference null until InitVariable runs again.
	/// </summary>
	public static void DeleteVariable()
	{
		m_Restart = true;
		if (m_Parse != null)
		{
			m_Parse.Clear();
			m_Parse = null;
		}
		
		if (m_PopupList != null)
		{
			m_PopupList.Clear();
			m_PopupList = null;
		}
		
		if (m_Task != null)
		{
			m_Task.Clear();
			m_Task = null;
		}
		
		if (m_WorkerList != null)
		{
			m_WorkerList.Clear();
			m_WorkerList = null;
		}
		
		if (m_WorkerDic != null)
		{
			m_WorkerDic.Clear();
			m_WorkerDic = null;
		}
	}
	
	public static int GetVersion()
	{
		return Network.VERSION;
	}
	
	public static string GetVersionFromString()
	{
		int ver = Network.VERSION;
		// Decodes a packed integer version; for example 10203 gives 1, 2 and 3, formatted as "ver
		// 1.02.03".
		int version = ver/10000;
		int subver = (ver%10000)/100;
		int subver2 = ver%100;
		return String.Format("ver {0}.{1:00}.{2:00}", version, subver, subver2);
	}
	
	/// <summary>
	/// flag is a bit mask, so one call can raise both alerts; only the post alert also refreshes
	/// the world's new-post mark.
	/// </summary>
	public static void SetSymbol(int flag)
	{
		if ((flag&(int)EVENT_FLAG.CART_SELL) == (int)EVENT_FLAG.CART_SELL)
		{
			m_BoothAlert = true;
		}
		
		if ((flag&(int)EVENT_FLAG.POST) == (int)EVENT_FLAG.POST)
		{
			m_PostAlert = true;
			WorldManager.GetPtr().ShowNewPostMark(m_PostAlert);
		}
	}
	
	/// <summary>
	/// Compares by equality, not by bit, so a combined flag value clears neither alert.
	/// </summary>
	public static void DeleteSymbol(EVENT_FLAG flag)
	{
		if (flag == EVENT_FLAG.CART_SELL)
		{
			m_BoothAlert = false;
		}
		
		if (flag == EVENT_FLAG.POST)
		{
			m_PostAlert = false;
		}
	}

	public static void AddPopupList(GameObject obj)
	{
		m_PopupList.Add(obj);
	}
	
	public static bool IsPopupList()
	{
		if (m_PopupList.Count > 0)
		{
			return true;		
		}
		return false;
	}
	
	public static void RemovePopupList(GameObject obj)
	{
		GC.Collect();
		m_PopupList.Remove(obj);
	}
	
	/// <summary>
	/// Returns whether any popup existed before the list was destroyed and emptied, so callers can
	/// tell if a back action closed something.
	/// </summary>
	public static bool DeletePopupList()
	{
		bool isAddObj = false;
		if (m_PopupList.Count > 0)
		{
			isAddObj = true;		
		}
		for(int i = 0; i < m_PopupList.Count; i++)
		{
			GameObject.Destroy(m_PopupList[i]);
		}
		m_PopupList.Clear();
		return isAddObj;
	}

	//현재 서버의 시간을 동기화 시키는 함수
	public static void SetServerTime(string time)
	{
		// Local time is cut to whole seconds the same way as in GetCurTime, so the offset has no
		// sub-second drift between the two.
		TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks);
		
		//현재 로컬의 시간을 저장 (현재로 부터의 초단위)
		DateTime CurTime;
		CurTime = new DateTime(); //현재 DateTime이 0으로 셋팅 된다.
		CurTime = CurTime.AddSeconds(Math.Floor(timeSpan.TotalSeconds)); //초단위 셋팅!
		
		// The server string must be exactly "yyyy-MM-dd HH:mm:ss", otherwise ParseExact throws and
		// the previous offset stays.
		m_ServerTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		
		// For example, a server 90 seconds ahead of the local clock gives a gap of +90 s, and
		// GetCurTime then returns local time plus 90 s.
		m_GapTime = m_ServerTime-CurTime;
	}
	
	//현재 변경된 서버의 시간을 반환해 주는 함수
	public static DateTime GetCurTime()
	{
		// Before any SetServerTime call the gap is zero, so this returns plain local time
		// truncated to the second.
		TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks);
		
		//현재 로컬의 시간을 저장 (현재로 부터의 초단위)
		DateTime CurTime;
		CurTime = new DateTime(); //현재 DateTime이 0으로 셋팅 된다.
		CurTime = CurTime.AddSeconds(Math.Floor(timeSpan.TotalSeconds)); //초단위 셋팅!
		
		return CurTime.AddSeconds((int)m_GapTime.TotalSeconds);
	}

	//현재 시간의 UNIX 타임 스탬프
	public static int GetCurTimeStamp()
	{
		// Seconds since the Unix epoch, measured from local now to the epoch converted to local
		// time; Convert.ToInt64 rounds the double to the nearest whole second before the int cast.
		TimeSpan gapTime = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
		return (int)System.Convert.ToInt64(gapTime.TotalSeconds);
	}

	private static void LoadMsg()
	{
		// Each resource is AES-style decrypted with the shared key and IV and then parsed as JSON;
		// a missing resource makes Resources.Load return null and ToString throw.
		TextAsset txt = (TextAsset)Resources.Load("Devil/Crypt/ochef_msg");
		string decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_Msg = JSONNode.Parse(decript);

		txt = (TextAsset)Resources.Load("Devil/Crypt/talk_text");
		decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_TalkMsg = JSONNode.Parse(decript);

		txt = (TextAsset)Resources.Load("Devil/Crypt/work_text");
		decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_WorkMsg = JSONNode.Parse(decript);

		txt = (TextAsset)Resources.Load("Devil/Crypt/shipwait_text");
		decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_ShipWaitMsg = JSONNode.Parse(decript);

		txt = (TextAsset)Resources.Load("Devil/Crypt/shopwait_text");
		decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_ShopWaitMsg = JSONNode.Parse(decript);
		
		txt = (TextAsset)Resources.Load("Devil/Crypt/hunting_text");
		decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_HuntingMsg = JSONNode.Parse(decript);
	}

	public static string GetMsg(string key)
	{
		// Looks up by key first, then by the two-letter code from GetLanguage, so every message
		// entry needs an "en" fallback for unlisted system languages.
		return m_Msg[key][GetLanguage()];
	}

	public static string GetLanguage()
	{
		string ret = string.Empty;
		// Any system language other than Korean, Japanese or Chinese falls through to "en".
		switch (Application.systemLanguage)
		{
		case SystemLanguage.Korean :
			ret = "ko";
			break;
		case SystemLanguage.Japanese :
			ret = "ja";
			break;
		case SystemLanguage.Chinese :
			ret = "zh";
			break;
		case SystemLanguage.English :
		default:
			ret = "en";
			break;
		}
		return ret;
	}

	public static MARKET GetMarket()
	{
		// Returns GLOBAL_ANDROID whatever the platform.
		MARKET market = MARKET.GLOBAL_ANDROID;
		return market;
	}

	//World가 시작 할때 모든 Map 정보를 Load
	public static void LoadMapInfo()
	{
		// Uses the same key, IV and decrypt-then-parse steps as LoadMsg; call it before anything
		// reads the tile, building or worker-start data.
		TextAsset txt = (TextAsset)Resources.Load("Devil/Crypt/maptile");

		string decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_TileInfo = JSONNode.Parse(decript);

		txt = (TextAsset)Resources.Load("Devil/Crypt/building_pos");
		decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_BuildingInfo = JSONNode.Parse(decript);

		txt = (TextAsset)Resources.Load("Devil/Crypt/worker_pos");
		decript = Crypt.DecryptRJ256FromKey(txt.ToString(), SAVE_KEY, SAVE_IV);
		m_WorkerStart = JSONNode.Parse(decript);
	}

	public static string GetFilePath(string filename)
	{
		string filePath = null;
		
		// On Android and iOS files go to the writable persistent data folder; elsewhere, such as
		// in the editor, they resolve under the project's Resources folder.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			filePath = Application.persistentDataPath + "/" + filename;
		}
		else
		{
			filePath = Application.dataPath + "/Resources/" + filename;
		}
		return filePath;
	}

	/// <summary>
	/// Resolves paths exactly as GetFilePath does.
	/// </summary>
	public static string GetBsonDataFilePath(string filename)
	{
		string filePath = null;

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			filePath = Application.persistentDataPath + "/" + filename;
		}
		else
		{
			filePath = Application.dataPath + "/Resources/" + filename;
		}
		return filePath;
	}

	public static string LoadFile(string filePath)
	{
		string text = null;
		// Reads the whole file as text; a missing file makes OpenText throw.
		FileInfo fileInfo = new FileInfo(filePath);
		
		StreamReader strmReader = fileInfo.OpenText();
		text = strmReader.ReadToEnd();
		strmReader.Close();
		
		return text;
	}

	/// <summary>
	/// File.CreateText also truncates and overwrites an existing file, so data replaces the old
	/// contents entirely.
	/// </summary>
	public static void SaveFile(string filePath, string data)
	{		
		//파일이 존재 하지 않으면 파일 생성
		StreamWriter writer = File.CreateText(filePath);
		writer.Write(data);
		writer.Close();
	}

	public static void ConfirmBox(string str, MsgBoxFunc yes, MsgBoxFunc no)
	{
		GameObject obj;
		MsgBox msg;
		
		// Each call creates a new box object; nothing here stops two boxes from being open at
		// once.
		obj = new GameObject("MsgBox");
		msg = (MsgBox)obj.AddComponent("MsgBox");
		msg.SetConfirmBox(str);
		msg.YesFunc = yes;
		msg.NoFunc = no;
	}

	public static void OkBox(string str, MsgBoxFunc ok = null)
	{
		GameObject obj;
		MsgBox msg;

		// ok may be null, which leaves the box with no callback on confirm.
		obj = new GameObject("MsgBox");
		msg = (MsgBox)obj.AddComponent("MsgBox");
		msg.SetOkBox(str);
		msg.YesFunc = ok;
	}

	public static void RewardTypeBox(RewardGoldTypeBoxFunc yes, RewardGoldTypeBoxFunc no)
	{
		GameObject obj;
		RewardGoldTypeBox msg;
		
		obj = new GameObject("RewardGoldTypeBox");
		// yes becomes the double-reward callback and no the normal-reward callback.
		msg = (RewardGoldTypeBox)obj.AddComponent("RewardGoldTypeBox");
		msg.InitRewardGoldTypeBox();
		msg.Doublefunc = yes;
		msg.Normalfunc = no;
	}
	
	/// <summary>
	/// Returns the first IDLE worker in list order, or null when none is idle or the list is empty.
	/// </summary>
	public static Worker GetIdleWorker()
	{
		for (int i = 0; i < m_WorkerList.Count; i++)
		{
			if (m_WorkerList[i].m_State == WorkerState.IDLE)
			{
				return m_WorkerList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetIdleWorker but for HARVEST workers.
	/// </summary>
	public static Worker GetHavestWorker()
	{
		for (int i = 0; i < m_WorkerList.Count; i++)
		{
			if (m_WorkerList[i].m_State == WorkerState.HARVEST)
			{
				return m_WorkerList[i];
			}
		}
		return null;
	}
	
	public static void AppearBox(GameObject box)
	{
		// Curve keys map tween progress to a scale factor: 0.5 at the start, 1.2 halfway, then
		// 1.0, so the box overshoots before settling. Every call adds another TweenScale
		// component.
		AnimationCurve animCurve = new AnimationCurve(new Keyframe(0, 0.5f, 0.5f, 0f), new Keyframe(0.5f, 1.2f, 1.2f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		
		TweenScale scale = box.AddComponent<TweenScale>();
		scale.from = new Vector3(0.0f, 0.0f, 0.0f);
		scale.to = new Vector3(1.0f, 1.0f, 1.0f);
		scale.duration = 0.3f;
		scale.animationCurve = animCurve;
	}
	
	public static void DisAppearBox(GameObject box, GameObject target, string func)
	{
		TweenScale scale = box.AddComponent<TweenScale>();
		scale.from = new Vector3(1.0f, 1.0f, 1.0f);
		scale.to = new Vector3(0.0f, 0.0f, 0.0f);
		scale.duration = 0.1f;
		scale.method = UITweener.Method.EaseInOut;
		// When the 0.1 s shrink ends, the tween sends the method named func to target, which is
		// where the caller destroys or hides the box.
		scale.callWhenFinished = func;
		scale.eventReceiver = target;	
	}
	
	//초 단위로 변경해서 남은 시간을 구함
	public static int GetRemainderTimeFromSecond(DateTime time)
	{
		// A default DateTime (zero ticks) means no timer and returns -1; a past time returns a
		// negative count.
		if (time.Ticks <= 0)
		{
			return -1;
		}
		return (int)(time - GetCurTime()).TotalSeconds;
	}
	
	//문자열에서 남은 시간을 구함
	public static string GetRemainderTimeFromString(DateTime time)
	{
		// Zero ticks gives "0"; otherwise formatting goes through GetStringTime, which also gives
		// "0" for time already passed.
		if (time.Ticks <= 0)
		{
			return "0";
		}
		return GetStringTime((int)(time - GetCurTime()).TotalSeconds);
	}
	
	//문자열에서 남은 일(Day) 알아냄
	public static string GetRemainderDay(DateTime time)
	{
		if (time.Ticks <= 0)
		{
			return "0";
		}
		
		TimeSpan diff = time - GetCurTime();
		
		int sec = (int)diff.TotalSeconds;
		int min, hour, day;
		string strDay = "0";
		
		
		// Counts only whole days, so 172799 seconds left shows "1" and anything under a day or
		// already past shows "0".
		if (sec > 0)
		{
			min = sec/60;
			hour = min/60;
			day = hour/24;
			if (day > 0)
			{
				strDay = String.Empty + day;
			}
			else
			{
				strDay = "0";
			}
		}
		return strDay;
	}
	
	/// <summary>
	/// Shows at most two units, with the smaller ones dropped: 90000 gives "1d1h", 3725 gives
	/// "1h2m" (5 s lost), 125 gives "2m5s". Zero or negative input gives "0".
	/// </summary>
	public static string GetStringTime(int sec)
	{
		string strTime = "0";
		int day = 0;
		
		if (sec > 0)
		{			
			int s,m,h;
			s = sec%60;
			m = (sec/60)%60;
			h = sec/60/60;
			day = h/24;
			
			if (day > 0)
			{
				if (h%24 > 0)
				{
					strTime = day + "d" + h%24 + "h";
				}
				else
				{
					strTime = day + "d";
				}
			}
			else if(h > 0)
			{
				if (m%60 > 0)
				{
					strTime = h + "h" + m%60 + "m";
				}
				else
				{
					strTime = h + "h";
				}
			}
			else
			{
				if (m%60 > 0)
				{
					if (s > 0)
					{
						strTime = m%60 + "m" + s + "s";
					}
					else
					{
						strTime = m%60 + "m";
					}
				}
				else
				{
					strTime = s + "s";
				}
			}
		}
		return strTime;
	}
	
	//남은시간을 받아서 Dia 가격을 Return
	public static int GetDiaFromTime(DateTime time)
	{
		// Zero ticks means no timer and costs nothing.
		if (time.Ticks == 0)
		{
			return 0;
		}
		
		TimeSpan diff = time - GetCurTime();
		int sec = (int)diff.TotalSeconds;
		// One diamond per started 300 seconds: 601 s gives ceil(2.003) = 3. A time under 300 s in
		// the past rounds to 0, but an older one gives a negative price.
		return (int)Math.Ceiling(sec/(float)DIA_TIME);
	}
	
	//Gold에 해당하는 Dia 가격을 Return
	public static int GetDiaFromGold(int gold)
	{
		// Rounds up per 20 gold: 41 gold gives ceil(2.05) = 3 diamonds, and 0 gold gives 0.
		return (int)Math.Ceiling(gold/(float)DIA_GOLD);
	}
	
	//Bone을 변경하자
	public static void ChangeWorkerTexture(SmoothMoves.BoneAnimation bone, int id)
	{
        // All six bones are restored first, so a swap always starts from the default texture and
        // is not stacked on an earlier one.
        bone.RestoreBoneTexture("head");
        bone.RestoreBoneTexture("body");
        bone.RestoreBoneTexture("r_leg");
        bone.RestoreBoneTexture("l_leg");
        bone.RestoreBoneTexture("r_hand");
        bone.RestoreBoneTexture("l_hand");

        // Swaps each part from its index-0 sprite to the one for id in the same atlas; for id 3
        // the head becomes "char_head_3".
        bone.SwapBoneTexture("head", "a_char_0", "char_head_0", "a_char_0", "char_head_" + id);
        bone.SwapBoneTexture("body", "a_char_0", "char_body_0", "a_char_0", "char_body_" + id);
        bone.SwapBoneTexture("r_leg", "a_char_0", "char_rleg_0", "a_char_0", "char_rleg_" + id);
        bone.SwapBoneTexture("l_leg", "a_char_0", "char_lleg_0", "a_char_0", "char_lleg_" + id);
        bone.SwapBoneTexture("r_hand", "a_char_0", "char_rhand_0", "a_char_0", "char_rhand_" + id);
        bone.SwapBoneTexture("l_hand", "a_char_0", "char_lhand_0", "a_char_0", "char_lhand_" + id);
	}

	public static void ChangeGuestTexture(SmoothMoves.BoneAnimation bone, int id)
	{
        bone.RestoreBoneTexture("head");
        bone.RestoreBoneTexture("body");
        bone.RestoreBoneTexture("r_leg");
        bone.RestoreBoneTexture("l_leg");
        bone.RestoreBoneTexture("r_hand");
        bone.RestoreBoneTexture("l_hand");
        // The guest rig has an extra "Bone 2", which is restored and then given the same guest
        // head sprite as "head".
        bone.RestoreBoneTexture("Bone 2");

        bone.SwapBoneTexture("head", "a_char_0", "guest_head_0", "a_char_0", "guest_head_" + id);
        bone.SwapBoneTexture("body", "a_char_0", "guest_body_0", "a_char_0", "guest_body_" + id);
        bone.SwapBoneTexture("r_leg", "a_char_0", "guest_rleg_0", "a_char_0", "guest_rleg_" + id);
        bone.SwapBoneTexture("l_leg", "a_char_0", "guest_lleg_0", "a_char_0", "guest_lleg_" + id);
        bone.SwapBoneTexture("r_hand", "a_char_0", "guest_rhand_0", "a_char_0", "guest_rhand_" + id);
        bone.SwapBoneTexture("l_hand", "a_char_0", "guest_lhand_0", "a_char_0", "guest_lhand_" + id);
        bone.SwapBoneTexture("Bone 2", "a_char_0", "guest_head_0", "a_char_0", "guest_head_" + id);
	}
	
	public static void ChangeUITextures(UITexture texture, string path, float percent = 1f)
	{
		texture.mainTexture = (Texture)Resources.Load(path);
		// Sizes the widget to the loaded texture scaled by percent and truncated; for example
		// 128x64 at 0.8 gives 102x51.
		texture.width = (int)(texture.mainTexture.width * percent);
		texture.height = (int)(texture.mainTexture.height * percent);
	}
	
	public static GameObject SetScrollCell(int id, string text, UIGrid grid, string icon_img, bool check = false, float cell_size = 1.0f, float size = 0.8f)
	{
		// Parents the new cell under the grid without repositioning it; layout is up to the
		// caller.
		GameObject obj = GameObject.Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/IconCell")) as GameObject;
		obj.name = "cell_" + id;
		obj.transform.parent = grid.gameObject.transform;
		obj.transform.localScale = new Vector3(cell_size, cell_size, 1.0f);
		
		UILabel label = obj.GetComponentInChildren<UILabel>();
		
		label.text = text;
		
		// Children are matched by object name: "Icon" gets the product texture scaled by size, and
		// "Check" is shown or hidden by check.
		UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
		foreach(UITexture texture in textures)
		{
			if (texture.name.Equals("Icon"))
			{
				ChangeUITextures(texture, "Devil/Textures/ProductIcon/" + icon_img, size);
			}
			
			if (texture.name.Equals("Check"))
			{
				texture.enabled = check;	

			}
		}
		return obj;
	}
	
	public static int GetDropPlace(ItemStruct item)
	{
		int id = 0;
		string str = null;
		StringBuilder strBuilder = new StringBuilder();
		//건물 타입
		if (item.GetType == 0)
		{
			// Type 0 lists the buildings that produce the item; any other type lists the
			// productions that drop it.
			str = GetMsg("PRODUCT_PLACE");
			for(int i = 0; i < item.GetIndex.Count; i++)
			{
	 			BuildingRecipe building = m_Parse.GetBuildingOpen((BuildingNames)item.GetIndex[i]);
				strBuilder.Append(building.Name).Append(",");
				id = building.ID;
			}
		}
		else
		{
			str = GetMsg("DROP_PLACE");
			for(int i = 0; i < item.GetIndex.Count; i++)
			{
				ResourceRecipe production = m_Parse.GetProduction((ProductionList)item.GetIndex[i]);
	            strBuilder.Append(production.Name).Append(",");
				id = production.ID;
			}
		}
		
		// Names are joined with commas and the trailing comma trimmed, so buildings A and B fill
		// the template's placeholder with "A,B".
		str = string.Format(str, strBuilder.ToString().TrimEnd(','));
		
		GameObject obj = null;
		ExplainBox box = null;
		// A single ExplainBox is reused by scene name: it is updated if present and created
		// otherwise.
		obj = GameObject.Find ("ExplainBox");

		if (obj == null)
		{
			obj = new GameObject("ExplainBox");
			box = (ExplainBox)obj.AddComponent(typeof(ExplainBox));
			box.InitExplainBox(item.GetType, id, item.Name, str);
			
		}
		else
		{
			box = obj.GetComponent<ExplainBox>();
			box.UpdateExplainBox(item.GetType, id, item.Name, str);
		}
		// Returns the ID of the last listed building or production, or 0 if the item's index list
		// is empty.
		return id;
	}
	
	public static void DestroyExplainBox()
	{
		// Does nothing when no ExplainBox exists; otherwise the box removes itself on its own
		// timer.
		GameObject obj= GameObject.Find ("ExplainBox");
		if (obj != null)
		{
			ExplainBox box = obj.GetComponent<ExplainBox>();
			box.SetDestoryTime();
		}
	}

	// OS에 로컬 푸시를 등록 합니다.
	public static void LocalPush(LOCAL_PUSH type, int sec)
	{
		// A zero alarm setting turns off every local push.
		if ( m_Config.m_Alarm == 0 )
			return;
		
		string msg = string.Empty;
		// Types not listed here leave msg empty but still schedule a push.
		switch ( type )
		{
		case LOCAL_PUSH.GOLD_MINE : msg = GetMsg("LOCALPUSH_GOLDMINE"); break;
		case LOCAL_PUSH.MART_SHIP : msg = GetMsg("LOCALPUSH_MART"); break;
		case LOCAL_PUSH.MERCHANT_DINO : msg = GetMsg("LOCALPUSH_MERCHANT");break;
		}

		// Hands the message, app title, message again, delay in seconds and type to the static
		// Android method "SetLocalPush"; when no activity is available nothing is scheduled.
		if(Network.GetPtr().GetActivity() != null)
		{
			Network.GetPtr().GetActivity().CallStatic("SetLocalPush", msg, GetMsg("APP_TITLE"), msg, sec, (int)type );
		}
	}

	// LocalPush 설정 함수
	public static void SetSpeedUpFinshTime(int finishTime)
	{
		// finishTime is compared with GetCurTimeStamp, so it must be a Unix timestamp in seconds.
		m_huntSpeedUpFinishTime = finishTime;
	}
	
	public static void SetDragonTimes(int times)
	{
		m_dragon_times = times;
	}

	public static void SetToolTimes(int times)
	{
		m_tool_times = times;
	}

	// LocalPush time 보정값 [dragonTimes][서버이벤트 유무에 따른 시간조정]
	public static int GetAdjustTime(int time)
	{
		// The speed-up counts as over when its finish stamp is now or earlier.
		if ((m_huntSpeedUpFinishTime -GetCurTimeStamp()) <= 0)
		{
			// With no active speed-up, 50 or more dragons scale the time by 1.5 and truncate (15
			// gives 22); fewer dragons ignore the input and return 22.
			if (m_dragon_times >= 50)
			{
				time = (int)((float)time*1.5f);
			}
			else
			{
				time = 22;
			}
		}
		else
		{
			// During a speed-up, 50 or more dragons keep the input time unchanged; fewer return a
			// fixed 14.
			if (m_dragon_times >= 50)
			{
				time = (int)((float)time*1f);
			}
			else
			{
				time = 14;
			}
		}
		
		return time;
	}

	public static int GetAdjustToolTime(int time)
	{
		// Fewer tools than DIA_GOLD (20) replace the time with 30; otherwise the input passes
		// through unchanged.
		if (m_tool_times < DIA_GOLD)
		{
			time = 30;
		}

		return time;
	}
}
