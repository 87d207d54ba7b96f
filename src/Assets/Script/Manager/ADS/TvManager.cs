using UnityEngine;

// The TV offer: every ads_cooltime seconds in the village the chief is offered a rewarded video for gems
// (UnityAdsManager, CHIEF_ADS), at most config ads_count times a day (Config.m_AdsCnt, reset by Config.SetDay).
public class TvManager : MonoBehaviour
{
	private static TvManager m_Ptr = null;

	private int m_CoolTime = 0;

	public static TvManager GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(TvManager)) as TvManager;
		}
		if (m_Ptr == null)
		{
			m_Ptr = new GameObject("TvManager").AddComponent(typeof(TvManager)) as TvManager;
		}
		return m_Ptr;
	}

	public void InitTvControl(int coolTime)
	{
		m_CoolTime = coolTime;
		// Cancelling first leaves only one pending offer however often this is called.
		CancelInvoke("ShowTv");
		Invoke("ShowTv", m_CoolTime);
	}

	void ShowTv()
	{
		// Past the daily limit nothing is rescheduled; offers stop until InitTvControl runs again.
		if (Extern.m_Config.m_AdsCnt >= Extern.m_Parse.GetConfigAsInt("ads_count"))
		{
			return;
		}

		// not over a popup, a tutorial or a mini-game: ask again a little later
		if (Extern.IsPopupList() || WorldManager.GetPtr().m_TutorialManager
			|| WorldManager.GetPtr().m_PlayingMiniGameType != MiniGameTypes.MAX)
		{
			Invoke("ShowTv", 10);
			return;
		}

		Extern.ConfirmBox(string.Format(Extern.GetMsg("TV_ADS"), Extern.m_Parse.GetConfigAsInt("ads_gem")), WatchTv, NextTv);
	}

	void WatchTv()
	{
		Extern.m_Config.AddAdsCount();
		// The count rises when the player agrees, before the video, so a skipped or failed video
		// still uses one.
		new GameObject("UnityAdsManager").AddComponent<UnityAdsManager>();
		NextTv();
	}

	void NextTv()
	{
		Invoke("ShowTv", m_CoolTime);
	}
}
