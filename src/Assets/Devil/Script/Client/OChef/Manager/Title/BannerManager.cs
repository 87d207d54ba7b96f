using UnityEngine;
using System.Collections.Generic;

// Shows the event banner of the player's language (MySource_Banners) once the static data is parsed.
// m_CompleteShow turns true when the banner is closed, or at once when there is none; the title waits for it.
public class BannerManager : MonoBehaviour
{
	private static BannerManager m_Ptr = null;

	public bool m_CompleteShow = false;

	private GameObject m_BoxObj = null;
	private Banners m_Banner;

	public static BannerManager GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(BannerManager)) as BannerManager;
		}
		if (m_Ptr == null)
		{
			m_Ptr = new GameObject("BannerManager").AddComponent(typeof(BannerManager)) as BannerManager;
		}
		return m_Ptr;
	}

	public void InitBanner()
	{
		List<string> keys = Extern.m_Parse.GetBannerKeys();
		if (!keys.Contains(Extern.GetLanguage()))
		{
			m_CompleteShow = true;
			return;
		}
		m_Banner = Extern.m_Parse.GetBanner(Extern.GetLanguage());

		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/BannerBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);
		Extern.AppearBox(GameObject.Find("BannerBoxBg"));

		// prefab_url names the banner picture
		if (m_Banner.Prefab_url.Length > 0)
		{
			Extern.ChangeUITextures(m_BoxObj.GetComponentInChildren<UITexture>(), m_Banner.Prefab_url);
		}

		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			if (button.name.Equals("OpenBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(OpenBanner));
			}
			if (button.name.Equals("CloseBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(CloseBanner));
			}
		}
	}

	void OpenBanner()
	{
		if (m_Banner.Open_url.Length > 0)
		{
			Application.OpenURL(m_Banner.Open_url);
		}
		CloseBanner();
	}

	void CloseBanner()
	{
		Destroy(m_BoxObj);
		m_CompleteShow = true;
	}
}
