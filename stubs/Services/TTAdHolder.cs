// Stand-in for TTAdHolder, the wrapper of the ad SDK (rewarded videos) and of WeChat sign-in.
// No ad is shown: every ad counts as watched to the end, so the reward path runs at once.
// WeChat sign-in succeeds at once with this device's union id (the setting WECHAT_UNIONID, an environment variable, may name
// another), which the game sends in ACCOUNT_SESSION.
using UnityEngine;

public class TTAdHolder
{
	private static TTAdHolder m_Instance = null;

	public static TTAdHolder Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = new TTAdHolder();
			}
			return m_Instance;
		}
	}

	// the chief's name, handed to the ad SDK
	public string userName = string.Empty;

	public void PlayHorizontalAD(System.Action done)
	{
		Debug.Log("TTAdHolder: rewarded ad watched to the end");
		done();
	}

	public void SendWeChatLoginRequst()
	{
		string unionid = System.Environment.GetEnvironmentVariable("WECHAT_UNIONID") ?? "wx-" + System.Environment.MachineName;
		Debug.Log("TTAdHolder: WeChat signed in, union id " + unionid);
		TitleManager.GetPtr().SendSessionPacket(1, string.Empty, string.Empty, unionid);
	}
}
