/*
 * Tracks one achievement's level, progress count and reward for display, plus the UI widgets that
 * show it. InitAchieveData seeds it from the static definition; UpdateAchieveData and
 * CheckComplete then refresh it from server JSON, looking up the definition by m_ID. m_MaxLv is
 * only set in InitAchieveData, so that must run before either update. CheckComplete does
 * everything UpdateAchieveData does and also reports a reached target to Google Play and
 * analytics. SendAllCompleteAchieve re-reports levels already earned.
 */
using Devil.GamePlay;
using UnityEngine;
using SimpleJSON;

public class AchieveData
{
	//---------[member variable]
	public int m_ID;
	public int m_Lv;
	public int m_CurCnt;
	public int m_MaxCnt;
	public string m_Title;
	public string m_Comment;
	public DailyRewardItems m_RewardType;
	public int m_RewardCnt;
	public int m_MaxLv;
	public float m_Percent;
	
	public UIButton m_Btn;
	public UIProgressBar m_Bar;
	public UILabel m_labelPoint;
	public UILabel m_labelReward;
	public UISprite m_Mark;
	public UISprite m_Complete;
	public void UpdateAchieveData (JSONNode data)
	{
		m_Lv = data["level"].AsInt;
		m_CurCnt = data["count"].AsInt;
		
		// The reward shown is the next level's, clamped to the top one: with MaxLv 5 and level 5,
		// nextLv 6 becomes 5.
		int nextLv = m_Lv + 1;
		MyAchievement achieve = Extern.m_Parse.GetAchievement (m_ID);
		
		if (nextLv > achieve.MaxLv) {
			nextLv = achieve.MaxLv;
		}
		
		// Target count for the current level, indexed by level rather than nextLv.
		m_MaxCnt = achieve.Counts [m_Lv];
		
		m_RewardType = achieve.Rewards [nextLv].Key;
		m_RewardCnt = achieve.Rewards [nextLv].Value;
		
		// m_Percent is a 0..1 fraction, e.g. 30 of 50 gives 0.6; the float casts avoid integer
		// division, and at max level it is 0.
		if (m_Lv < m_MaxLv) {
			if (m_CurCnt >= m_MaxCnt) {
				WorldManager.GetPtr ().m_TownHall.ShowAchievementAlert ();
			}
			m_Percent = (float)m_CurCnt / (float)m_MaxCnt;
		} else {
			m_Percent = 0;
		}
	}
	
	public void CheckComplete (JSONNode data)
	{
		m_Lv = data["level"].AsInt;
		m_CurCnt = data["count"].AsInt;
		
		int nextLv = m_Lv + 1;
		MyAchievement achieve = Extern.m_Parse.GetAchievement (m_ID);
		
		if (nextLv > achieve.MaxLv) {
			nextLv = achieve.MaxLv;
		}
		
		m_MaxCnt = achieve.Counts [m_Lv];
		
		m_RewardType = achieve.Rewards [nextLv].Key;
		m_RewardCnt = achieve.Rewards [nextLv].Value;
		
		if (m_Lv < m_MaxLv) {
			if (m_CurCnt >= m_MaxCnt) {
				WorldManager.GetPtr ().m_TownHall.ShowAchievementAlert ();
				
				GooglePlayManager.GetPtr ().SetAcheivement (AchieveManager.GetPtr ().GOOGLE_ID [m_ID, m_Lv]);
				
				GoogleAnalyticsManager.GetPtr ().LogEvent ("업적", "ID:" + m_ID, "Lv:" + m_Lv, 1);
			}
			
			m_Percent = (float)m_CurCnt / (float)m_MaxCnt;
		} else {
			m_Percent = 0;
		}
	}
	
	public void InitAchieveData (MyAchievement data)
	{
		m_Lv = 0;
		m_ID = data.ID;
		m_MaxLv = data.MaxLv;
		
		m_MaxCnt = data.Counts [m_Lv];
		m_Title = data.Title;
		m_Comment = data.Coment;
		
		m_RewardType = data.Rewards [m_Lv + 1].Key;
		m_RewardCnt = data.Rewards [m_Lv + 1].Value;
		
		m_Percent = 0;
	}
	
	public void SendAllCompleteAchieve ()
	{
		// Levels below m_Lv are reported unconditionally; the current level only once its count
		// reaches the target. With m_Lv 2 and the count short, levels 0 and 1 are sent and the
		// loop breaks at 3.
		for (int ii = 0; ii < 5; ii++) {
			if (m_Lv < ii)
				break;
			else {
				if (m_Lv == ii) {
					if (m_CurCnt >= m_MaxCnt) {
						GooglePlayManager.GetPtr ().SetAcheivement (AchieveManager.GetPtr ().GOOGLE_ID [m_ID, ii]);
					}
				} else {
					GooglePlayManager.GetPtr ().SetAcheivement (AchieveManager.GetPtr ().GOOGLE_ID [m_ID, ii]);
				}
			}
		}
	}
}
