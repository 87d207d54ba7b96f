/*
 * Shows another user's cart of items for sale and lets the player buy one. InitBuyUserCartBox only
 * stores the user and sends a CART request, and the popup is built only when RecvCartPacket
 * succeeds, after it has filled m_CartList. ShowBuyUserCartBox then creates one grid cell per cart
 * entry. Clicking a SELLING cell asks for confirmation, and BuyCartItem sends CART_BUY for the
 * chosen entry. On success RecvCartBuyPacket empties that entry and refreshes its cell, while
 * results 4200 or 4201 re-fetch the cart, then clear and rebuild the whole list inside the open
 * popup.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

/// @file		BuyUserCartBox.cs
/// @ingroup 	Popup
/// @brief   	구매 대행 구매칸 박스 클래스
/// 구매칸에 대한 정보 박스
public class BuyUserCartBox : MonoBehaviour
{
	GameObject m_BoxObj;	///< 구매칸 박스 오브젝트
	GameObject m_BoxBgObj;	///< 구매칸 박스 배경 오브젝트
	UIPanel m_BoxPanel;		///< 구매칸 창의 패널
	UIPanel m_ParentPanel;	///< 부모 패널
	UserCart m_UserCart;	///< 유저 구매대행 슬롯

	/// <summary>
	/// Index into m_CartList. It is set by ClickUserCartCell and read later by BuyCartItem and
	/// RecvCartBuyPacket, so it carries the chosen entry across the confirm box and the server
	/// round trip.
	/// </summary>
	int m_BuySlot;					///< 구매 칸
	/// <summary>
	/// Kept index-aligned with m_CellObj: CreateScroll adds cell i for entry i, and UpdateCellInfo
	/// reads both lists at the same index.
	/// </summary>
	public List<CartData> m_CartList;		///< 카트 리스트
	List<GameObject> m_CellObj;		///< 셀 오브젝트 리스트

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/// @brief 구매칸 정보 박스 초기화
	/// @param panel 부모 패널
	/// @param user_cart 유저 구매대행 슬롯
	public void InitBuyUserCartBox(UIPanel panel, UserCart user_cart)
	{
		Sound.Play( Sound.SND.CARTBD );
		m_UserCart = user_cart;
		m_ParentPanel = panel;
		
		// Both lists must exist before the CART response arrives, because RecvCartPacket and
		// CreateScroll add to them.
		m_CartList = new List<CartData>();
		m_CellObj  = new List<GameObject>();

		// No UI is created here; ShowBuyUserCartBox runs only from a successful CART response.
		SendCartPacket(m_UserCart.m_UserID);
	}
	
	/// @brief 구매칸 정보 박스 오픈
	void ShowBuyUserCartBox()
	{
		GameObject ui_root = GameObject.Find("UI Root");
		// The prefab is a separate object under UI Root, not a child of this component, so
		// DeleteBoothBox destroys both objects.
		m_BoxObj = GameObject.Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/BuyUserCartBox")) as GameObject;
		m_BoxObj.transform.parent = ui_root.transform;
		m_BoxObj.transform.localScale = new Vector3(1f,1f,1f);
		
		m_BoxBgObj = GameObject.Find("BuyUserCartBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		
		Extern.AppearBox(m_BoxBgObj);

		LocalizationImg();
		InitButton();
		InitUserInfo();

		// Needs m_CartList already filled; RecvCartPacket fills it before calling
		// ShowBuyUserCartBox.
		CreateScroll();

		Extern.AddPopupList(m_BoxObj);
	}
	
	/// @brief 스프라이트 이미지 현지화
	void LocalizationImg()
	{
		UISprite[] sprite = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite spr in sprite) {
			if(spr.name.Equals("BoxTitle")) {
				spr.spriteName = "stall_6_" + Extern.GetLanguage();
			}
		}
	}
	
	/// @brief 버튼 초기화
	void InitButton()
	{
		// The first UIButton found in the prefab is wired as the close button.
		UIButton close_btn = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate close = 						new EventDelegate(ClickClose);
		EventDelegate.Add(close_btn.onClick,		close);
	}
	
	/// @brief UI 라벨 초기화
	void InitUserInfo()
	{
		UITexture texture = m_BoxObj.GetComponentInChildren<UITexture>();
		Picture photo = m_BoxObj.AddComponent(typeof(Picture)) as Picture;
		photo.SetInfoFromUrl(m_UserCart.m_FacebookID, texture);
		
		UILabel name = m_BoxObj.GetComponentInChildren<UILabel>();
		name.text = m_UserCart.m_UserName;
	}
	
	/// @brief 확인 버튼 클릭 시 창 닫기
	void ClickClose()
	{
		Close();
	}
	
	/// @brief 구매칸 정보 박스 닫기
	void Close()
	{
		// Restores the parent panel's alpha to 1 before the disappear animation starts.
		m_ParentPanel.alpha = 1;
		// Passes this object and the name DeleteBoothBox to DisAppearBox, which is the only shown
		// route by which DeleteBoothBox gets run.
		if(m_BoxBgObj)
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteBoothBox");
	}
	
	/// @brief 구매칸 정보 박스 삭제
	void DeleteBoothBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	/// @brief UI 스크롤 리스트 생성
	void CreateScroll()
	{
		UIScrollView view = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		
		for(int i = 0; i < m_CartList.Count; ++i)
		{
			GameObject entity = GameObject.Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BuyUserCartCell")) as GameObject;
			entity.name = "cell_" + i;
			entity.transform.parent = grid.gameObject.transform;
			entity.transform.localScale = new Vector3(1f, 1f, 1f);
			m_CellObj.Add(entity);
			
			UIButton[] button = entity.GetComponentsInChildren<UIButton>();
			foreach(UIButton btn in button) {
				// The index is encoded in the button name so ClickUserCartCell can recover it; for
				// example, the button of the fourth cell is named cell_btn_3.
				btn.name = "cell_btn_" + i;
				// This is a name-based delegate whose single GameObject parameter is the button
				// itself, which is then passed to ClickUserCartCell.
				EventDelegate click_event = new EventDelegate (this, "ClickUserCartCell");
				click_event.parameters[0] = new EventDelegate.Parameter();
				click_event.parameters[0].obj = 		btn.gameObject;
				click_event.parameters[0].expectedType =typeof(GameObject);
				EventDelegate.Add(btn.onClick, click_event);
			}

			UpdateCellInfo(i);
		}
		// Repositioning runs once after all cells exist; the scroll view is then reset, and
		// dragging is disabled when the list fits.
		grid.Reposition();

		view.ResetPosition();
		view.disableDragIfFits = true;
	}
	
	/// @brief 카트 셀 클릭 시 이벤트
	void ClickUserCartCell(GameObject obj)
	{
		// Parses the index back out of the name; for example, "cell_btn_3" becomes 3.
		m_BuySlot = Convert.ToInt32(obj.name.Replace("cell_btn_", string.Empty));
		// Clicks on entries in any state other than SELLING do nothing.
		if( m_CartList[m_BuySlot].m_State == CART_STATE.SELLING )
		{
			string msg = String.Format( Extern.GetMsg("ASK_BUY_ITEM"), m_CartList[m_BuySlot].m_ItemName, m_CartList[m_BuySlot].m_ItemCnt, m_CartList[m_BuySlot].m_Gold);
			Extern.ConfirmBox( msg, BuyCartItem, null);
		}
	}

	void BuyCartItem()
	{
		// Sends the entry's server slot id, not the list index held in m_BuySlot.
		SendCartBuyPacket(m_UserCart.m_UserID, m_CartList[m_BuySlot].m_SlotID);
	}
	
	/// @brief 유저 카트 UI 셀 정보를 갱신
	public void UpdateCellInfo(int slot)
	{
		CartData cart = m_CartList[slot];
		GameObject cell_obj = m_CellObj[slot];

		UILabel[] label = cell_obj.GetComponentsInChildren<UILabel>();
		foreach(UILabel lb in label) {
			if(lb.name.Equals("ItemCnt")) {
				// A count of zero or less blanks the label; a count of 5 shows "x5". The price
				// label below follows the same rule.
				if(cart.m_ItemCnt <= 0)	lb.text = String.Empty;
				else						lb.text = "x" + cart.m_ItemCnt;
			}
			if(lb.name.Equals("PriceCnt")) {
				if(cart.m_Gold <= 0)		lb.text = String.Empty;
				else						lb.text = "x" + cart.m_Gold;
			}
			if(lb.name.Equals("BuyerName"))		lb.text = cart.m_BuyerName;
		}

		UISprite[] sprite = cell_obj.GetComponentsInChildren<UISprite>();
		foreach(UISprite spr in sprite) {
			// The price background is drawn only when the gold price is positive.
			if(spr.name.Equals("PriceBg")) {
				if(cart.m_Gold > 0) {
					spr.spriteName = "stall_1";
					spr.enabled = true;
				}
				else						spr.enabled = false;
			}
			if(spr.name.Equals("SoldOut")) {
				spr.spriteName = "stall_2_" + Extern.GetLanguage();
				if(cart.m_State == CART_STATE.SOLD_OUT)	spr.enabled = true;
				else									spr.enabled = false;
			}
		}
		
		UITexture[] texture = cell_obj.GetComponentsInChildren<UITexture>();
		foreach(UITexture tex in texture) {
			if(tex.name.Equals("ItemIcon")) {
				if(cart.m_ItemID != 0) {
					tex.enabled = true;
					Extern.ChangeUITextures(tex, "Devil/Textures/ProductIcon/icon_" + cart.m_ItemID, 1.3f);
				} else {
					tex.enabled = false;
				}
			}
			
			// The photo is shown only for sold-out entries and loads the buyer's picture; each
			// such call adds another Picture component to the cell.
			if(tex.name.Equals("Photo")) {
				if(cart.m_State != CART_STATE.SOLD_OUT) {
					tex.enabled = false;
				} else {
					tex.enabled = true;
					Picture image = cell_obj.AddComponent(typeof(Picture)) as Picture;
					image.SetInfoFromUrl(cart.m_FacebookID, tex);
				}
			}
		}
	}
	
	/// @brief 구매칸의 셀 리스트를 초기화
	void ClearCellList()
	{
		// Clears the data lists first, so the next CreateScroll starts again at index 0.
		m_CartList.Clear();
		m_CellObj.Clear();

		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();

		List<Transform> child = grid.GetChildList();
		for(int i = 0; i < child.Count; ++i)
		{
			// Detaching before Destroy takes the cell out of the grid at once, because Destroy is
			// deferred to the end of the frame. This keeps the rebuild in the same frame from
			// seeing old cells.
			child[i].gameObject.transform.parent = null;
			GameObject.Destroy(child[i].gameObject);
		}
	}
	
	//------------------------------------------------------
	//	Packet Function
	//------------------------------------------------------
	/// @brief 유저 카트 패킷 보내기
	void SendCartPacket(string user_id)
	{
		Request req = (Request) new GameObject("Request").AddComponent("Request");
		req.JsonInsertString(Network.GetPtr().GetSessionKey(),	"session_key");
		req.JsonInsertString(user_id,							"user_id");
		req.JsonAsk(Network.CMD.CART, false);
		req.RecvFun = new DeleFunc(RecvCartPacket);
	}
	
	/// @brief 유저 카트 패킷 받기
	void RecvCartPacket(Request req)
	{
		JSONNode recv_buf = req.GetRecvBuf();
		
		// A result of 0 is success; any other result goes to NetError, and in that case the popup
		// is never shown.
		int result = recv_buf["result"].AsInt;
		switch( result )
		{
		case 0:
		{
			Extern.SetServerTime(recv_buf["output"]["datetime"].Value);
			
			JSONNode cart = recv_buf["output"]["cart"];
			for(int i = 0; i < cart.Count; ++i) {
				CartData data = new CartData();
				data.UpdateCart(cart[i]);
				m_CartList.Add(data);
			}
			ShowBuyUserCartBox();
		}break;
		default:
		{
			Network.GetPtr().NetError(result);
		}break;
		}
	}

	/// @brief 구매 대행 구매 패킷 보내기
	void SendCartBuyPacket(string user_id, int slot_id)
	{
		Request req = (Request) new GameObject("Request").AddComponent("Request");
		req.JsonInsertString(Network.GetPtr().GetSessionKey(),	"session_key");
		req.JsonInsertString(user_id,							"user_id");
		req.JsonInsertInt(slot_id,								"slot_id");
		req.JsonAsk(Network.CMD.CART_BUY, false);
		req.RecvFun = new DeleFunc(RecvCartBuyPacket);
	}
	
	/// @brief 구매 대행 구매 패킷 받기
	void RecvCartBuyPacket(Request req)
	{
		JSONNode recv_buf = req.GetRecvBuf();
		
		int result = recv_buf["result"].AsInt;
		switch( result )
		{
		case 0:
		{
            Sound.Play( Sound.SND.SALE );
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recv_buf["output"]);
			
			// Only the bought entry is emptied and redrawn; the rest of the list stays as it is.
			m_CartList[m_BuySlot].EmptySlot();
			UpdateCellInfo(m_BuySlot);
			
			QuestManager.GetPtr().CheckMainQuest( MAIN_QUEST_TYPE.CART_BUY, 10118, 1);
			
			int add_gold = recv_buf["output"]["chief"]["add_gold"].AsInt;
			// Passes the negated value, so an add_gold of -300 is counted as 300.
			AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.CARTBUY_GOLD, -add_gold);
			
			JSONNode treasure = recv_buf["output"]["treasure"];
			// Any treasure entries in the output count as one treasure-collection achievement
			// step.
			if(treasure.Count > 0)
			{
				AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.COLLECT_TREASURE, 1);
			}
			
			GoogleAnalyticsManager.GetPtr().LogEvent("거래", "구매", string.Empty, 1);
		}break;
		// Both results re-request the cart instead of reporting an error.
		case 4200:
		case 4201:
		{
			SendReCartPacket(m_UserCart.m_UserID);
		}break;
		default:
		{
			Network.GetPtr().NetError(result);
		}break;
		}
	}
	
	/// @brief 유저 카트 패킷 보내기
	void SendReCartPacket(string user_id)
	{
		Request req = (Request) new GameObject("Request").AddComponent("Request");
		req.JsonInsertString(Network.GetPtr().GetSessionKey(),	"session_key");
		req.JsonInsertString(user_id,							"user_id");
		req.JsonAsk(Network.CMD.CART, false);
		req.RecvFun = new DeleFunc(RecvReCartPacket);
	}
	
	/// @brief 유저 카트 패킷 받기
	void RecvReCartPacket(Request req)
	{
		JSONNode recv_buf = req.GetRecvBuf();
		
		int result = recv_buf["result"].AsInt;
		switch( result )
		{
		case 0:
		{
			// Old cells are removed before the new cart data is added, so both lists rebuild from
			// empty.
			ClearCellList();
			Extern.OkBox(Extern.GetMsg("SOLD_OUT"), null);
			
			Extern.SetServerTime(recv_buf["output"]["datetime"].Value);
			
			JSONNode cart = recv_buf["output"]["cart"];
			for(int i = 0; i < cart.Count; ++i) {
				CartData data = new CartData();
				data.UpdateCart(cart[i]);
				m_CartList.Add(data);
			}
			// Rebuilds the cells inside the popup that is already open.
			CreateScroll();
		}break;
		default:
		{
			Network.GetPtr().NetError(result);
		}break;
		}
	}
}
