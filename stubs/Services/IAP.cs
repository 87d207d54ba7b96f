// Stand-in for IAP, the wrapper of the store's in-app billing (Google Play purchase, then the game server's receipt check).
// Billing stays in force: every purchase answers unpaid (the callback gets null, as when the player cancels),
// unless a test's own call has set IAP.m_TestPay. Then the purchase is paid and its receipt goes to the game server
// (SHOP_BUY with the order's sig_code and payload from SHOP_INFO), whose reply {result, output.chief} reaches the callback.
using UnityEngine;

public delegate void IapFunc(SimpleJSON.JSONNode json);

public class IAP
{
	// set only by a test's own call
	public static bool m_TestPay = false;

	private static IAP m_Ptr = null;

	public static IAP GetPtr()
	{
		if (m_Ptr == null)
		{
			m_Ptr = new IAP();
		}
		return m_Ptr;
	}

	public void Purchase(string sigCode, string payload, IapFunc done)
	{
		if (!m_TestPay)
		{
			Debug.Log("IAP: purchase " + sigCode + " not paid");
			done(null);
			return;
		}

		Debug.Log("IAP: purchase " + sigCode + " paid, receipt sent to the game server");
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertString(sigCode, "sig_code");
		req.JsonInsertString(payload, "payload");
		req.JsonAsk(Network.CMD.SHOP_BUY, false);
		req.RecvFun = (Request recv) => done(recv.GetRecvBuf());
	}
}
