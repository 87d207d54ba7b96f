/*
 * Builds one message popup under the UI Root each time it is called. SetOkBox shows only OkBtn;
 * SetConfirmBox shows only YesBtn and NoBtn. Both set the text and add the box to the popup list.
 * OK and Yes both run ClickYes. Every click closes the box first, removing it from the popup list
 * and destroying it along with this component, and then runs the matching callback if one is set.
 */
using UnityEngine;

// The OK box and the Yes/No box behind Extern.OkBox and Extern.ConfirmBox.
public class MsgBox : MonoBehaviour
{
	public MsgBoxFunc YesFunc = null;
	public MsgBoxFunc NoFunc = null;

	private GameObject m_BoxObj = null;

	public void SetConfirmBox(string str)
	{
		InitMsgBox(str, true);
	}

	public void SetOkBox(string str)
	{
		InitMsgBox(str, false);
	}

	void InitMsgBox(string str, bool confirm)
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/MsgBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		// several message boxes may be open at once, so the background is looked up in this box only
		Extern.AppearBox(m_BoxObj.transform.Find("MsgBoxBg").gameObject);

		// GetComponentInChildren returns the first UILabel in the hierarchy, so the message label
		// must come before any label inside the buttons.
		UILabel label = m_BoxObj.GetComponentInChildren<UILabel>();
		label.text = str;

		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			if (button.name.Equals("OkBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(ClickYes));
				button.gameObject.SetActive(!confirm);
			}
			if (button.name.Equals("YesBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(ClickYes));
				button.gameObject.SetActive(confirm);
			}
			if (button.name.Equals("NoBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(ClickNo));
				button.gameObject.SetActive(confirm);
			}
		}

		Extern.AddPopupList(m_BoxObj);
	}

	void Close()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}

	void ClickYes()
	{
		Close();
		// A null callback means the click only closes the box.
		if (YesFunc != null)
		{
			YesFunc();
		}
	}

	void ClickNo()
	{
		Close();
		if (NoFunc != null)
		{
			NoFunc();
		}
	}
}
