/*
 * Loads the player's posts from the server page by page into m_PostList. SendPostPacket starts or
 * continues a load. Its reply handler appends the page, stores the total count, and either asks
 * for the next page from the current list size or, when done, has WorldManager create the post
 * box. Each PostData combines packet fields with message text and a sender looked up by message
 * ID.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;	// https://github.com/Bunny83/SimpleJSON
using System;
using System.Globalization;

public class PostManager : MonoBehaviour {

	private static PostManager m_Ptr = null;

	public int m_PostCount;
	public List<PostData> m_PostList;


	void Start ()
	{
		
	}
	
	void Update () {
		
	}
	
	
	// -------------------- Get Function --------------------------------------------------------------------
	
	public static PostManager GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(PostManager)) as PostManager;
		}
		if (m_Ptr == null)
		{
			m_Ptr = new GameObject("PostManager").AddComponent(typeof(PostManager)) as PostManager;
			// InitPost runs only for an instance created here. An instance found in the scene
			// keeps whatever list it already holds.
			m_Ptr.InitPost();
		}
		return m_Ptr;
	}



	// -------------------- Init Function -------------------------------------------------------------------

	public void InitPost()
	{
		m_PostList = new List<PostData>();
	}


	// -------------------- Send Request --------------------------------------------------------------------

	public void SendPostPacket(int start, int end)
	{
		// A start of 0 begins a fresh load, so old posts are cleared. Later pages append.
		if (start == 0 && m_PostList != null)
		{
			m_PostList.Clear();
		}

		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(start, "start");
		req.JsonInsertInt(end, "end");
		req.JsonAsk(Network.CMD.POST, false);
		req.RecvFun = this.RecvPostPacket;
	}

	void RecvPostPacket(Request req)
	{
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		switch (result)
		{
		case 0:
			
			Extern.SetServerTime(json["output"]["datetime"].Value);
			m_PostCount = json["output"]["post_count"].AsInt;
			JSONNode post = json["output"]["post"];
			for (int i = 0; i < post.Count; i++)
			{
                m_PostList.Add(new PostData(post[i]));
			}

            // Example: with post_count 120 and a first page of 50, the list holds 50, so the next
            // request starts at 50. An empty page ends the loop even if fewer than post_count
            // posts arrived, so requests cannot repeat forever.
            if(m_PostCount > m_PostList.Count && post.Count > 0)
            {
                SendPostPacket(m_PostList.Count, 50);
            }
            else
            {
                // Reached after the last page or after an empty one.
                WorldManager.GetPtr().CreatePostBox();
            }

			break;

		default:
			Network.GetPtr().NetError(result);
			break;
		}
	} 
	
	
}





public class PostData
{
	public string m_PostID;
	public int m_MsgID;
	public DateTime m_ExpireTime;
	public int m_RewardType;
	public int m_RewardCount;
	public string m_SenderName;
	public string m_Msg;
    public int m_SenderIcon;

	// 화면상에 보여질 때 자신의 GameObject 주소
	public GameObject m_CellObj;

	public PostData(JSONNode data)
	{
		m_PostID = data["post_id"].Value;
		m_MsgID = data["msg_id"].AsInt;

        string expire = data["expire_date"].Value;
        // ParseExact throws unless expire_date matches this exact pattern. The invariant culture
        // keeps parsing independent of the device locale.
        m_ExpireTime = DateTime.ParseExact(expire, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		m_RewardType = data["reward_type"].AsInt;
		m_RewardCount = data["reward_count"].AsInt;

        // The message, sender name and icon come from the mailing table by msg_id, not from the
        // packet.
        MailingStruct mail = Extern.m_Parse.GetMailing(m_MsgID);
        m_Msg = mail.Message;
        m_SenderName = mail.SenderName;
        m_SenderIcon = mail.SenderIcon;
	}
}
