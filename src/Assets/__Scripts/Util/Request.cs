using UnityEngine;
using System;
using System.Text;
using SimpleJSON;

// One command to the game server: its fields as JSON, POSTed to the server's address + the command's name.
// Once logged in (a session_key field), the fields and the reply are encrypted with the session cipher (Crypt) and the
// session key goes beside them in the URL. RecvFun gets this request when the reply is in; the request then removes itself.
public class Request : MonoBehaviour
{
	public DeleFunc RecvFun = null;

	private JSONClass m_Send = new JSONClass();
	private JSONNode m_Recv = null;
	private WWW m_WWW = null;

	public void JsonInsertString(string value, string key)
	{
		m_Send[key] = value;
	}

	public void JsonInsertInt(int value, string key)
	{
		m_Send[key] = value.ToString();
	}

	public string GetJsonParmeter(string key)
	{
		return m_Send[key].Value;
	}

	public JSONNode GetRecvBuf()
	{
		return m_Recv;
	}

	public void JsonAsk(Network.CMD cmd, bool flag = false)
	{
		string url = Network.GetServerUrl() + cmd.ToString();
		string body = m_Send.ToString();
		string session = GetJsonParmeter("session_key");
		if (session.Length > 0)
		{
			url += "?session_key=" + Uri.EscapeDataString(session);
			body = Crypt.Encrypt(body);
		}
		m_WWW = new WWW(url, Encoding.UTF8.GetBytes(body));
	}

	void Update()
	{
		if (m_WWW == null || !m_WWW.isDone)
		{
			return;
		}

		string text = "{\"result\":-1}";
		if (m_WWW.error != null)
		{
			Debug.LogError("Request " + m_WWW.url + ": " + m_WWW.error);
		}
		else
		{
			text = m_WWW.text.StartsWith("{") ? m_WWW.text : Crypt.Decrypt(m_WWW.text);
		}
		m_WWW = null;
		m_Recv = JSONNode.Parse(text);

		// the server's event bits (a sold cart, new mail) for the village's alerts
		string flag = m_Recv["output"]["event_flag"].Value;
		if (flag.Length > 0)
		{
			Extern.SetSymbol(Convert.ToInt32(flag));
		}

		Destroy(gameObject);
		if (RecvFun != null)
		{
			RecvFun(this);
		}
	}
}
