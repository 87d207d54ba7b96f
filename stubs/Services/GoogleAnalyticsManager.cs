// Stand-in for GoogleAnalyticsManager, the wrapper of Google Analytics: screens and events go to standard output.
using UnityEngine;

public class GoogleAnalyticsManager
{
	private static GoogleAnalyticsManager m_Ptr = null;

	public static GoogleAnalyticsManager GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = new GoogleAnalyticsManager();
		}
		return m_Ptr;
	}

	public void LogScreen(string screen)
	{
		Debug.Log("GA screen: " + screen);
	}

	public void LogEvent(string category, string action, string label, long value)
	{
		Debug.Log("GA event: " + category + " / " + action + " / " + label + " / " + value);
	}
}
