/*
 * Runs a cart building that advances its repair timer and gauge once per second and reacts to
 * clicks that do not land on a UI object, choosing an action from its current state. In the
 * completed state a click shows the cart box, and the cart data comes either from a server request
 * or from the copy cached on WorldManager. A request is sent only after the stored refresh time
 * has passed. A successful reply that contains items replaces the cache and pushes the next
 * allowed request REFRESH_CART_TIME seconds into the future.
 */
using UnityEngine;

public class Cart : Building {

	private const int REFRESH_CART_TIME = 300;
	private float m_UpdateTime = 0;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		m_UpdateTime += Time.deltaTime;
		// The timer is reset to zero rather than reduced by one, so any fraction over a second is
		// dropped and the ticks drift slightly later.
		if(m_UpdateTime >= 1){
			m_UpdateTime = 0;
			UpdateRepairTime();
			UpdateTimeGage();
		}

		if(UICamera.hoveredObject != null)
			return;
		
		if(ClickBuilding()){
			ChoiceAction();
		}
	}
	
	public void Init(GameObject parent, int id)
	{
		InitBuilding(id);
		m_Obj.transform.parent = parent.transform;

	}

	void ChoiceAction()
	{
		switch(m_State)
		{
		case BuildingState.POSITION:
		case BuildingState.BROKEN:
			// The building unlocks once the chief's level reaches m_OpenLv; with an open level of
			// 5, a chief at level 4 gets the locked info instead of a repair prompt.
			if(m_OpenLv <= WorldManager.GetPtr().m_Chief.m_Lv.INT){
				if( WorldManager.GetPtr().m_TutorialManager) {
					WorldManager.GetPtr().m_TutorialManager.NextPage();
				}
				//비었으면 수리부터 시작
				AskRepair();
			}
			else RockInfo();
			break;
		case BuildingState.COMPLETE:
			SendCartViewPacket();
			break;
		case BuildingState.REPAIR:
			Repairing();
			break;

		}

	}
	
	void CreateCartBox( SimpleJSON.JSONNode data)
	{
		GameObject obj = new GameObject("UserCartBox");
		UserCartBox box = obj.AddComponent("UserCartBox") as UserCartBox;
		box.InitUserCartBox( data );
	}

	bool EnableSendCartView()
	{
		// A negative remainder means the stored refresh time is already past, so a new server
		// request is allowed.
		if(Extern.GetRemainderTimeFromSecond(WorldManager.GetPtr().m_SendCartViewTime) < 0)
			return true;
		else
			return false;
	}
	
	
	public void SendCartViewPacket()
	{
		if(EnableSendCartView()){
			Request packet = new GameObject("Request").AddComponent("Request") as Request;
			packet.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
			packet.JsonInsertInt(0, "refresh");
			packet.JsonAsk(Network.CMD.CART_VIEW);
			packet.RecvFun = RecvCartViewPacket;
		} else {
			// Within the refresh window, the cached data from the last successful reply is shown
			// without contacting the server.
			CreateCartBox( WorldManager.GetPtr().m_CartViewData );
		}

	}

	
	void RecvCartViewPacket(Request req)
	{
		SimpleJSON.JSONNode node = req.GetRecvBuf();
		int errCode = node["result"].AsInt;
		
		switch(errCode)
		{
		case 0:
		{
			Extern.SetServerTime(node["output"]["datetime"].Value);
			WorldManager.GetPtr().m_CartViewData = node["output"]["cart"];

			// An empty cart shows a message and leaves the refresh time unchanged, so the next
			// click asks the server again.
			if(WorldManager.GetPtr().m_CartViewData.Count > 0){
				CreateCartBox( WorldManager.GetPtr().m_CartViewData );
				// With REFRESH_CART_TIME at 300, further clicks during the next five minutes reuse
				// the cache.
				WorldManager.GetPtr().m_SendCartViewTime = Extern.GetCurTime().AddSeconds((double)REFRESH_CART_TIME);
			} else {
				Extern.OkBox( Extern.GetMsg("NOT_FIND_ITEM") );
			}
		}
		break;
		default:
			Network.GetPtr().NetError(errCode);
			break;
		}

	}
}
