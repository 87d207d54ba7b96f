/*
 * Shows a name-entry popup for a new account and sends the chosen name to the server. InitProfile
 * keeps the guid, builds the box and wires OK to CreateAccount. CreateAccount sends
 * ACCOUNT_NEW_USER with the session key and the name. The guid is saved to the config only when
 * the reply's result is 0 or 2001; the ad object is then released and the WorldMap scene loads.
 * Any other result goes to the shared error popup.
 */
using UnityEngine;

// Names the chief of a new account (ACCOUNT_SESSION is_create == 1), then enters the village.
public class ProfileBox : MonoBehaviour
{
	private GameObject m_BoxObj = null;
	private GameObject m_BoxBgObj = null;
	private UIInput m_InputName = null;
	private string m_Guid;

	public void InitProfile(string guid)
	{
		m_Guid = guid;

		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Profile/ProfileBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		m_BoxBgObj = GameObject.Find("ProfileBoxBg");
		Extern.AppearBox(m_BoxBgObj);

		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach (UISprite sprite in sprites)
		{
			if (sprite.name.Equals("BoxTitle"))
			{
				sprite.spriteName = "box_profile_" + Extern.GetLanguage();
			}
		}

		m_InputName = m_BoxObj.GetComponentInChildren<UIInput>();
		// Together with the two-character minimum in CreateAccount, a name must be 2 to 12
		// characters.
		m_InputName.characterLimit = 12;

		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			if (button.name.Equals("OkBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(CreateAccount));
			}
		}
	}

	void CreateAccount()
	{
		string name = m_InputName.value.Trim();
		// For example, " A " trims to "A" with length 1, so nothing is sent and no message is
		// shown.
		if (name.Length < 2)
		{
			return;
		}
		SendNewUserPacket(name);
	}

	void SendNewUserPacket(string name)
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertString(name, "name");
		req.JsonAsk(Network.CMD.ACCOUNT_NEW_USER, false);
		req.RecvFun = RecvNewUserPacket;
	}

	void RecvNewUserPacket(Request req)
	{
		SimpleJSON.JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		switch (result)
		{
		case 0:
		// Result 2001 is handled the same way as success.
		case 2001:
			Extern.m_Config.SetGUID(m_Guid);

			// 전면광고 삭제
			if (Network.USE_ADMOB && Extern.m_objAdmob)
			{
				AdmobManager admob = Extern.m_objAdmob.GetComponent<AdmobManager>();
				admob.Release();
				Destroy(Extern.m_objAdmob);
			}

			Application.LoadLevel("WorldMap");
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
}
