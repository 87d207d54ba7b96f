/*
 * Keeps the device's local settings and progress counters in memory and mirrors them to an
 * encrypted JSON save, with building tutorial flags in a second encrypted file. LoadConfig must
 * run first: it writes defaults when no save exists, otherwise it decrypts and parses the save,
 * and then it loads the tutorial flags. The setters change their field and rewrite the whole
 * config file through SaveConfig, so the keys written there must match the ones LoadConfig reads.
 */
using UnityEngine;
using System.IO;

public class Config
{
	public string				m_GUID;			// 기기 iden

	public MYDATA				m_Account;		// 계정 데이터 시트 번호
	public MYDATA				m_TutorialStep;	// 튜토리얼 단계
	public string				m_Day;			// 광고 1일 체크
	public int					m_DailyRewardDays;
	public int					m_TipLv;
	

	public int					m_Sound;
	public int					m_Music;
	public int					m_Alarm;
	
	public int					m_FaceBook;
	public int					m_Google;
	
	public int					m_AdsCnt;
	/// <summary>
	/// One explain counter per mini game, five in all, starting at 3 and lowered by
	/// SaveMiniGameTutorial.
	/// </summary>
	public int[]				m_MiniGameTutorialExplain = new int[5];
	
	public SimpleJSON.JSONNode	m_BuildingTutorial;

	public string 				m_username;
	public string 				m_password;

	//-----------------------------------------------
	public Config()
	{
		// The wrappers exist from construction, so LoadConfig can assign their INT values.
		m_Account = new MYDATA();
		m_TutorialStep = new MYDATA();
	}

	//-----------------------------------------------
	~Config()
	{
		
	}

	//-----------------------------------------------
	public void LoadConfig ()
	{
		string szFilesParse = null;
		
		string szFile = Extern.GetFilePath("config.sav");
		
		// With no save yet, defaults are set and written at once, so the next launch takes the
		// decrypt branch.
		if( System.IO.File.Exists(szFile) == false )
		{
			m_GUID = string.Empty;			
			m_Account.INT = 0;
			m_TutorialStep.INT = 0;
			
			m_Day = string.Empty;

			m_TipLv = 1;
			
			m_Sound = 1;
			m_Music = 1;
			m_Alarm = 1;
			m_FaceBook = 0;
			m_Google = 0;
			
			m_AdsCnt = 0;
			m_DailyRewardDays = 0;

			m_username = string.Empty;
			m_password = string.Empty;
			
			for(int i = 0; i < 5; i++)
			{
				m_MiniGameTutorialExplain[i] = 3;
			}
			SaveConfig();
		}
		else
		{
			// Decrypted with the same key and IV that SaveConfig encrypts with, then parsed as
			// JSON.
			szFilesParse = Crypt.DecryptRJ256FromKey(Extern.LoadFile(szFile), Extern.SAVE_KEY, Extern.SAVE_IV);
				
			SimpleJSON.JSONNode root = SimpleJSON.JSONNode.Parse(szFilesParse);
			
			m_GUID = root["guid"].Value;
			m_Account.INT = root["account"].AsInt;
			m_TutorialStep.INT = root["step"].AsInt;
			
			m_Day = root["day"].Value;

			m_TipLv = root["tip_lv"].AsInt;
			
			m_Sound = root["sound"].AsInt;
			m_Music = root["music"].AsInt;
			m_Alarm = root["alarm"].AsInt;
			
			m_FaceBook = root["facebook"].AsInt;
			m_Google = root["google"].AsInt;
			
			m_AdsCnt = root["ads_cnt"].AsInt;
			m_DailyRewardDays = root["daily_reward_days"].AsInt;

			m_username = root["username"].Value;
			m_password = root["password"].Value;
			
			for(int i = 0; i < 5; i++)
			{
				m_MiniGameTutorialExplain[i] = root["mini_tutorial_" + i].AsInt;
			}
		}
		
		LoadBuildingTutorial();
	}
	
	//-----------------------------------------------
	private void LoadBuildingTutorial()
	{
		string szFilesParse = null;
		
		string szFile = Extern.GetFilePath("building_tutorial.sav");
		
		if( System.IO.File.Exists(szFile) == false )
		{
			// Without a save, the bundled resource seeds the flags and is written out at once, so
			// later completions persist across launches.
			TextAsset file = Resources.Load("Devil/Crypt/building_tutorial") as TextAsset;
			
			m_BuildingTutorial = SimpleJSON.JSONNode.Parse( Crypt.DecryptRJ256FromKey(file.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV) );
			
			SaveBuildingTutorial();
		}
		else
		{
			szFilesParse = Crypt.DecryptRJ256FromKey(Extern.LoadFile(szFile), Extern.SAVE_KEY, Extern.SAVE_IV);
			
			m_BuildingTutorial = SimpleJSON.JSONNode.Parse(szFilesParse);
		}
	}
	
	//-----------------------------------------------
	public void CompleteBuildingTutorial(int id)
	{
		// Marks the entry keyed by the id's decimal text, for example "7" for 7, with the value
		// "1".
		m_BuildingTutorial[id.ToString()].Value = "1";
		
		SaveBuildingTutorial();
	}
	
	//-----------------------------------------------
	private void SaveBuildingTutorial()
	{
		string szFile = Extern.GetFilePath("building_tutorial.sav");
		Extern.SaveFile(szFile, Crypt.EncryptRJ256FromKey(m_BuildingTutorial.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV));
	}

	//-----------------------------------------------
	public void InitTutorialStep()
	{
		m_TutorialStep.INT = 0;
		SaveConfig();
	}

	//-----------------------------------------------
	public void SaveTutorialStep()
	{
		m_TutorialStep.INT++;
		SaveConfig();
	}
	
	//-----------------------------------------------
	public void SaveMiniGameTutorial(int MiniGame)
	{
		// Decrements with no lower limit, so 3 becomes 2. A MiniGame value outside 0 to 4 throws
		// IndexOutOfRangeException.
		m_MiniGameTutorialExplain[MiniGame]--;
		SaveConfig();
	}	
	
	//-----------------------------------------------
	public void SetGUID(string guid)
	{
		m_GUID = guid;
		SaveConfig();
	}
	
	public void SetUsernameAndPassword(string name, string password)
    {
		m_username = name;
		m_password = password;
		SaveConfig();
	}
	
	//-----------------------------------------------
	public void SetDay(string day)
	{
		m_Day = day;
		// Setting a new day also resets the ad counter to zero.
		m_AdsCnt = 0;
		SaveConfig();
	}
	
	//-----------------------------------------------
	public void SetDailyRewardDay(int day)
	{
		m_DailyRewardDays = day;
		SaveConfig();
	}

	//-----------------------------------------------
	public void SetTipLv(int lv)
	{
		m_TipLv = lv;
		SaveConfig();
	}

	//-----------------------------------------------
	public void AddAdsCount()
	{
		m_AdsCnt++;
		SaveConfig();
	}

	//-----------------------------------------------
	public void SaveConfig ()
	{
		string szFile = Extern.GetFilePath("config.sav");
		
		SimpleJSON.JSONClass root = new SimpleJSON.JSONClass();
		
		// Numbers are stored as strings, and LoadConfig reads them back with AsInt.
		root["guid"]	 	= m_GUID;
		root["account"]	 	= m_Account.INT.ToString();
		root["step"]		= m_TutorialStep.INT.ToString();
		root["day"]			= m_Day;
		root["tip_lv"]		= m_TipLv.ToString();

		root["sound"]		= m_Sound.ToString();
		root["music"]		= m_Music.ToString();
		root["alarm"]		= m_Alarm.ToString();
		
		root["facebook"]	= m_FaceBook.ToString();
		root["google"]		= m_Google.ToString();
		
		root["ads_cnt"]		= m_AdsCnt.ToString();
		root["daily_reward_days"]		= m_DailyRewardDays.ToString();

		root["username"]	= m_username.ToString();
		root["password"]	= m_password.ToString();
		
		for(int i = 0; i < 5; i++)
		{
			root["mini_tutorial_" + i] = m_MiniGameTutorialExplain[i].ToString();
		}
		
		Extern.SaveFile(szFile, Crypt.EncryptRJ256FromKey(root.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV));
	}
}
