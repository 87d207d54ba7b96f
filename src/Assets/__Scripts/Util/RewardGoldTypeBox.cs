/*
 * Builds the popup from a prefab under the UI Root and wires its buttons by child name. Each
 * choice closes the box first. The normal choice then calls Normalfunc at once, while the double
 * choice hands Doublefunc to TTAdHolder's horizontal ad call as its callback.
 */
using UnityEngine;

// Collect the gold mine's gold as it is, or doubled after an ad (Extern.RewardTypeBox).
public class RewardGoldTypeBox : MonoBehaviour
{
	public RewardGoldTypeBoxFunc Doublefunc = null;
	public RewardGoldTypeBoxFunc Normalfunc = null;

	private GameObject m_BoxObj = null;
	private GameObject m_BoxBgObj = null;

	public void InitRewardGoldTypeBox()
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/RewardGoldTypeBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		// Setting the parent keeps the world scale, so the local scale is reset to 1 to keep the
		// prefab's size under the UI Root.
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		m_BoxBgObj = GameObject.Find("RewardGoldTypeBoxBg");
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
			if (button.name.Equals("CloseBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(Close));
			}
		}

		Extern.AddPopupList(m_BoxObj);
	}

	void ClickDouble()
	{
		Close();
		TTAdHolder.Instance.PlayHorizontalAD(() => Doublefunc());
	}

	void ClickNormal()
	{
		Close();
		Normalfunc();
	}

	void Close()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
}
