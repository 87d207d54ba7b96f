// Stand-in for GooglePlayManager and ExternCallback, the wrapper of Google Play Games sign-in and achievements.
// Sign-in and sign-out succeed at once; unlocked achievements are kept in memory.
using UnityEngine;
using System.Collections.Generic;

public class ExternCallback
{
	// who is told the result of a Google Play sign-in or sign-out
	public enum GooglePlayCallback
	{
		TITLE_CALLBACK,
	}
}

public class GooglePlayManager
{
	private static GooglePlayManager m_Ptr = null;

	private bool m_Login = false;
	private HashSet<string> m_Achievement = new HashSet<string>();

	public static GooglePlayManager GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = new GooglePlayManager();
		}
		return m_Ptr;
	}

	public void Init()
	{
		Debug.Log("GooglePlay: ready");
	}

	public void Login(ExternCallback.GooglePlayCallback cb)
	{
		m_Login = true;
		Debug.Log("GooglePlay: signed in");
		SendResult(cb, 1);
	}

	public void Logout(ExternCallback.GooglePlayCallback cb)
	{
		m_Login = false;
		Debug.Log("GooglePlay: signed out");
		SendResult(cb, 0);
	}

	void SendResult(ExternCallback.GooglePlayCallback cb, int login)
	{
		switch (cb)
		{
		case ExternCallback.GooglePlayCallback.TITLE_CALLBACK:
			Extern.m_Config.m_Google = login;
			Extern.m_Config.SaveConfig();
			TitleManager.GetPtr().UpdateGoogleButton(login);
			break;
		}
	}

	public void ShowAcheivement()
	{
		if (!m_Login)
		{
			Debug.Log("GooglePlay: not signed in");
			return;
		}
		Debug.Log("GooglePlay achievements: " + string.Join(", ", m_Achievement));
	}

	public void SetAcheivement(string id)
	{
		if (!m_Login)
		{
			return;
		}
		if (m_Achievement.Add(id))
		{
			Debug.Log("GooglePlay: achievement unlocked " + id);
		}
	}
}
