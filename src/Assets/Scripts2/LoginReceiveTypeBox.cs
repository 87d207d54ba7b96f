using UnityEngine;

// Claims today's login reward (LoginReward calendar): as it is, or doubled after an ad (CHIEF_DAILY is_adv).
public class LoginReceiveTypeBox : MonoBehaviour
{
	private GameObject m_BoxObj = null;
	private GameObject m_BoxBgObj = null;

	public void InitLoginReceiveTypeBox()
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Event/LoginReceiveTypeBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		m_BoxBgObj = GameObject.Find("LoginReceiveTypeBoxBg");
		Extern.AppearBox(m_BoxBgObj);

		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			if (button.name.Equals("DoubleBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(ClickDouble));
			}
			if (button.name.Equals("NormalBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(ClickNormal));
			}
		}

		Extern.AddPopupList(m_BoxObj);
	}

	void ClickDouble()
	{
		Close();
		TTAdHolder.Instance.PlayHorizontalAD(() => WorldManager.GetPtr().SendChiefDailyPacket(1));
	}

	void ClickNormal()
	{
		Close();
		WorldManager.GetPtr().SendChiefDailyPacket(0);
	}

	void Close()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
}
