/*
 * Builds the mailbox popup under the UI Root with one cell per mail in PostManager's list, and
 * claims a mail's reward from the server. InitPostBox must run first: it creates the box, wires
 * the close button and finds the count label, then calls CreateScroll to fill the grid. Each cell
 * is stored on its PostData as m_CellObj, and that link lets a click find its mail. On a
 * POST_REWARD reply with result 0, the mail leaves the shared list, the count drops by one and an
 * OK box names the reward. Closing plays the disappear effect, then destroys the box and this
 * component.
 */
using UnityEngine;
using System.Collections.Generic;

// The mailbox: the mails PostManager fetched (POST); a mail's reward is taken with POST_REWARD.
public class PostBox : MonoBehaviour
{
	private GameObject m_BoxObj = null;
	private GameObject m_BoxBgObj = null;
	private UIGrid m_Grid = null;
	private UILabel m_PostCnt = null;

	public void InitPostBox()
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/PostBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		// The background is looked up by name in the whole scene, so only one object named
		// PostBoxBg should exist while this box is open.
		m_BoxBgObj = GameObject.Find("PostBoxBg");
		Extern.AppearBox(m_BoxBgObj);

		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			if (button.name.Equals("CloseBtn"))
			{
				EventDelegate.Add(button.onClick, new EventDelegate(Close));
			}
		}

		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach (UILabel label in labels)
		{
			if (label.name.Equals("PostCnt"))
			{
				// If no label is named PostCnt, m_PostCnt stays null and UpdatePostCount does
				// nothing.
				m_PostCnt = label;
			}
		}

		CreateScroll();
		Extern.AddPopupList(m_BoxObj);
		GoogleAnalyticsManager.GetPtr().LogScreen("우편함 화면");
	}

	void CreateScroll()
	{
		UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
		m_Grid = m_BoxObj.GetComponentInChildren<UIGrid>();

		List<PostData> list = PostManager.GetPtr().m_PostList;
		for (int i = 0; i < list.Count; i++)
		{
			PostData post = list[i];
			GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/Popup/PostCell")) as GameObject;
			cell.name = "cell_" + i;
			cell.transform.parent = m_Grid.gameObject.transform;
			cell.transform.localScale = new Vector3(1, 1, 1);
			// GetPost and the reward reply find this cell again through this link on the shared
			// PostData.
			post.m_CellObj = cell;

			UILabel[] labels = cell.GetComponentsInChildren<UILabel>();
			foreach (UILabel label in labels)
			{
				if (label.name.Equals("SenderName")) label.text = post.m_SenderName;
				if (label.name.Equals("Msg")) label.text = post.m_Msg;
				if (label.name.Equals("ExpireTime")) label.text = Extern.GetRemainderTimeFromString(post.m_ExpireTime);
				if (label.name.Equals("RewardCnt")) label.text = "x" + post.m_RewardCount;
			}

			UISprite[] sprites = cell.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				if (sprite.name.Equals("RewardIcon"))
				{
					// Any other reward type, such as EXP, keeps the sprite the prefab already has.
					switch ((DailyRewardItems)post.m_RewardType)
					{
					case DailyRewardItems.GEM: sprite.spriteName = "icon_dia"; break;
					case DailyRewardItems.GOLD: sprite.spriteName = "icon_gold"; break;
					case DailyRewardItems.TICKET: sprite.spriteName = "icon_ticket"; break;
					}
				}
			}

			UIButton button = cell.GetComponentInChildren<UIButton>();
			// The delegate calls ClickReceive by name with this cell as its GameObject argument,
			// so each button reports which mail it belongs to.
			EventDelegate receive = new EventDelegate(this, "ClickReceive");
			receive.parameters[0] = new EventDelegate.Parameter();
			receive.parameters[0].obj = cell;
			receive.parameters[0].expectedType = typeof(GameObject);
			EventDelegate.Add(button.onClick, receive);
		}

		UpdatePostCount();
		// The grid is laid out once, after every cell has been added.
		m_Grid.Reposition();
		scroll.ResetPosition();
	}

	void UpdatePostCount()
	{
		if (m_PostCnt != null)
		{
			m_PostCnt.text = PostManager.GetPtr().m_PostCount.ToString();
		}
	}

	PostData GetPost(GameObject cell)
	{
		// Compares by reference and returns the first match, or null when the cell's mail is no
		// longer in the list.
		foreach (PostData post in PostManager.GetPtr().m_PostList)
		{
			if (post.m_CellObj == cell)
			{
				return post;
			}
		}
		return null;
	}

	void ClickReceive(GameObject cell)
	{
		PostData post = GetPost(cell);
		if (post == null)
		{
			return;
		}
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertString(post.m_PostID, "post_id");
		req.JsonAsk(Network.CMD.POST_REWARD, false);
		req.RecvFun = RecvPostRewardPacket;
	}

	void RecvPostRewardPacket(Request req)
	{
		SimpleJSON.JSONNode json = req.GetRecvBuf();
		// Any result other than 0 goes to the shared error popup, and the mail stays in the list.
		int result = json["result"].AsInt;
		if (result != 0)
		{
			Network.GetPtr().NetError(result);
			return;
		}

		WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);

		// The mail is found again by the post_id sent in the request, so a reply removes the mail
		// it was asked for.
		string postId = req.GetJsonParmeter("post_id");
		PostData post = PostManager.GetPtr().m_PostList.Find(p => p.m_PostID.Equals(postId));
		if (post == null)
		{
			return;
		}
		PostManager.GetPtr().m_PostList.Remove(post);
		PostManager.GetPtr().m_PostCount--;
		if (post.m_CellObj != null)
		{
			// Unity runs Destroy only at the end of the frame, so the cell is detached first to
			// keep it out of the Reposition just below.
			post.m_CellObj.transform.parent = null;
			Destroy(post.m_CellObj);
			m_Grid.Reposition();
		}
		UpdatePostCount();

		string item = string.Empty;
		switch ((DailyRewardItems)post.m_RewardType)
		{
		case DailyRewardItems.GEM: item = Extern.GetMsg("GEM"); break;
		case DailyRewardItems.GOLD: item = Extern.GetMsg("GOLD"); break;
		case DailyRewardItems.TICKET: item = Extern.GetMsg("TICKET"); break;
		}
		// For a type other than the three above, item stays empty in the formatted message.
		Extern.OkBox(string.Format(Extern.GetMsg("REWARD_MSG"), item, post.m_RewardCount));
	}

	void Close()
	{
		if (m_BoxBgObj)
		{
			// If the background was never found, Close does nothing; otherwise DeletePostBox is
			// named as the callback to run on this object.
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeletePostBox");
		}
	}

	void DeletePostBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
}
