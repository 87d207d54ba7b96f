using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

// Achievements (AchieveBox, TownHall alert, Google Play): one AchieveData per MySource_Achievement row.
// The achievement `no` equals (int)ACHIEVE_TYPE. Progress (level, count toward the level's count) is counted here,
// kept per account in achieve_<guid>.sav; ACHIEVEMENT_REWARD's reply sets the new level and count.
public class AchieveManager : MonoBehaviour
{
	private static AchieveManager m_Ptr = null;

	private const int GOOGLE_LEVEL = 5;	// Google Play has one achievement per level 0..4 (AchieveData.SendAllCompleteAchieve)

	public Dictionary<int, AchieveData> m_AchieveDic = null;
	public string[,] GOOGLE_ID;

	private string m_SavedText = string.Empty;

	public static AchieveManager GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(AchieveManager)) as AchieveManager;
		}
		if (m_Ptr == null)
		{
			m_Ptr = new GameObject("AchieveManager").AddComponent(typeof(AchieveManager)) as AchieveManager;
		}
		return m_Ptr;
	}

	/// <summary>
	/// GOOGLE_ID is sized by the highest achievement ID + 1 and the highest MaxLv + 1, at least 5.
	/// Example: IDs up to 12 and MaxLv 6 give [13, 7].
	/// </summary>
	public void Init()
	{
		Dictionary<int, MyAchievement> table = Extern.m_Parse.GetAchievementDictionary();
		int maxId = 0;
		int maxLv = GOOGLE_LEVEL;
		foreach (MyAchievement achieve in table.Values)
		{
			maxId = System.Math.Max(maxId, achieve.ID);
			maxLv = System.Math.Max(maxLv, achieve.MaxLv + 1);
		}
		GOOGLE_ID = new string[maxId + 1, maxLv];

		// Without a save file, every achievement's level and count are read from an empty object.
		JSONNode saved = JSON.Parse("{}");
		if (System.IO.File.Exists(GetSavePath()))
		{
			saved = JSON.Parse(Crypt.DecryptRJ256FromKey(Extern.LoadFile(GetSavePath()), Extern.SAVE_KEY, Extern.SAVE_IV));
		}

		m_AchieveDic = new Dictionary<int, AchieveData>();
		foreach (MyAchievement achieve in table.Values)
		{
			for (int lv = 0; lv < maxLv; lv++)
			{
				GOOGLE_ID[achieve.ID, lv] = "achievement_" + achieve.ID + "_" + lv;
			}

			AchieveData data = new AchieveData();
			data.InitAchieveData(achieve);
			data.UpdateAchieveData(MakeProgress(saved[achieve.ID + "_level"].AsInt, saved[achieve.ID + "_count"].AsInt));
			m_AchieveDic.Add(achieve.ID, data);

			// Google Play gets every level reached so far
			data.SendAllCompleteAchieve();
		}
		// Snapshot of the loaded state, so Update does not write the file right after loading.
		m_SavedText = GetSaveText();
	}

	/// <summary>
	/// Loads on first use. Unknown types and achievements at max level are ignored; count is added
	/// to the current count.
	/// </summary>
	public void CheckAchievement(ACHIEVE_TYPE type, int count)
	{
		if (m_AchieveDic == null)
		{
			Init();
		}

		AchieveData data;
		if (!m_AchieveDic.TryGetValue((int)type, out data) || data.m_Lv >= data.m_MaxLv)
		{
			return;
		}
		data.CheckComplete(MakeProgress(data.m_Lv, data.m_CurCnt + count));
	}

	JSONNode MakeProgress(int level, int count)
	{
		JSONClass node = new JSONClass();
		node["level"] = level.ToString();
		node["count"] = count.ToString();
		return node;
	}

	string GetSavePath()
	{
		return Extern.GetFilePath("achieve_" + Extern.m_Config.m_GUID + ".sav");
	}

	string GetSaveText()
	{
		JSONClass root = new JSONClass();
		foreach (AchieveData data in m_AchieveDic.Values)
		{
			root[data.m_ID + "_level"] = data.m_Lv.ToString();
			root[data.m_ID + "_count"] = data.m_CurCnt.ToString();
		}
		return root.ToString();
	}

	// progress changes here and in AchieveBox (reward reply); whatever changed is saved
	void Update()
	{
		if (m_AchieveDic == null)
		{
			return;
		}
		// Serialized every frame but written only when the text has changed.
		string text = GetSaveText();
		if (!text.Equals(m_SavedText))
		{
			m_SavedText = text;
			Extern.SaveFile(GetSavePath(), Crypt.EncryptRJ256FromKey(text, Extern.SAVE_KEY, Extern.SAVE_IV));
		}
	}
}
