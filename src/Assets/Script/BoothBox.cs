/*
 * Opens the booth popup, with one cell per cart slot showing the item, price, advertising timer,
 * sold-out state and buyer photo, and handles taps on those slots. InitBoothBox sizes m_CartList
 * to the building's maximum slot count and asks the server for cart data. The popup is built only
 * in RecvCartPacket after the reply fills that list, so m_CellObj stays empty until then. Taps
 * route by the slot's CART_STATE to a sell box, an advertise box, a collect request or a
 * slot-upgrade confirmation, and tutorial pages limit which taps work. Update redraws advertised
 * cells about once a second, and the upgrade and collect replies update the list and then redraw
 * the cells they affect.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using SimpleJSON;

public class BoothBox : MonoBehaviour 
{
	private GameObject m_BoxObj;
	private GameObject m_BoxBgObj;
	private UIPanel m_BoxPanel;
	
	private Building m_Building;
	/// <summary>
	/// Set by SetPromotionTime. It stays a default DateTime (Ticks 0) when the server sends an
	/// empty string.
	/// </summary>
	public DateTime m_PromotionTime;
	
	/// <summary>
	/// Indexed by slot id and sized by GetBuildingUpgradeMaxVolume, including slots that are not
	/// yet opened.
	/// </summary>
	public List<CartData> m_CartList;
	/// <summary>
	/// Cell objects that run parallel to m_CartList by index; CreateScroll fills this list.
	/// </summary>
	private List<GameObject> m_CellObj;

	/// <summary>
	/// Holds the collect reply so that CompleteCartCollect, invoked one second later, can apply the
	/// money from it.
	/// </summary>
	private JSONNode m_CartCollect;
	/// <summary>
	/// Accumulates deltaTime and resets at 1 second, so advertising countdowns refresh about once
	/// per second.
	/// </summary>
	private float m_UpdateTime;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		m_UpdateTime += Time.deltaTime;
		
		if(m_UpdateTime >= 1f)
		{
			m_UpdateTime = 0f;
			
			// Redraws only slots that have an advertising time, which keeps their countdown labels
			// moving.
			for(int i = 0; i < m_CartList.Count; i++ )
			{
				if(m_CartList[i].m_Ad_Time.Ticks > 0)
				{
					UpdateCellInfo(i);
				}
			}
		}
	}

	/// <summary>
	/// Plays the sound and prepares the slot list, then sends the request. The popup itself appears
	/// only once RecvCartPacket runs.
	/// </summary>
	public void InitBoothBox(Building building)
	{
		Sound.Play(Sound.SND.CARTBD);
		m_Building = building;
		m_CartList = new List<CartData>();
		m_CellObj = new List<GameObject>();
		InitCartList();
		
		SendCartPacket(WorldManager.GetPtr().m_Chief.m_UserID);
	}
	
	void InitCartList()
	{
		// Creates a CartData for every possible slot, including locked ones; each is given its own
		// slot index.
		int count = Extern.m_Parse.GetBuildingUpgradeMaxVolume(m_Building.m_ID);
		
		for(int i =0; i< count; i++)
		{
			CartData data = new CartData();
			data.InitCartData(i);
			
			m_CartList.Add(data);
		}
	}
	
	public void SetPromotionTime(string time)
	{
		if (0 < time.Length)
		{
			m_PromotionTime = DateTime.ParseExact(time,
			                                      "yyyy-MM-dd HH:mm:ss",
			                                      CultureInfo.InvariantCulture);
		}
		else
		{
			m_PromotionTime = new DateTime();
		}
	}
	
	private void ShowBoothBox()
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/BoothBox"));

		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);
		
		// Found by name in the scene. It is the object the appear and disappear animations run on.
		m_BoxBgObj = GameObject.Find("BoothBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		
		Extern.AppearBox(m_BoxBgObj);
		
		LocalizationImg();
		InitButton();
		
		CreateScroll();
		
		Extern.AddPopupList(m_BoxObj);
	}

	private void LocalizationImg()
	{
		UISprite[] sprite = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach (UISprite spriteObj in sprite)
		{
			if(spriteObj.name.Equals("BoxTitle"))
			{
				spriteObj.spriteName = "stall_6_" + Extern.GetLanguage();
			}
		}
	}

	private void InitButton()
	{
		// InitButton runs before CreateScroll adds cell buttons, so only the prefab's own
		// UIButtons are searched; the first one found gets the close handler.
		UIButton button = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate closeDelegate = new EventDelegate(ClickClose);
		EventDelegate.Add(button.onClick, closeDelegate);
	}
	
	private void ClickClose()
	{
		// Closing is ignored while a tutorial manager exists.
		if(WorldManager.GetPtr().m_TutorialManager)
		{
			return;
		}
		
		Close();
	}
	
	private void Close()
	{
		if(m_BoxBgObj)
		{
			// DeleteBoothBox is passed by name as a string, so renaming it breaks closing.
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteBoothBox");
		}
	}
	
	private void DeleteBoothBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}

	private void CreateScroll()
	{
		UIScrollView uiScrollview = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid uiGrid = m_BoxObj.GetComponentInChildren<UIGrid>();
		
		for(int i = 0; i < m_CartList.Count; i++)
		{
			GameObject obj = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BoothCell"));
			// The cell and its buttons carry the slot index in their names, and the click handlers
			// parse it back. For example, slot 3 gives "PriceBg_3" and "cell_3".
			obj.name = "cell_" + i;
			obj.transform.parent = uiGrid.gameObject.transform;
			obj.transform.localScale = new Vector3(1f, 1f, 1f);
			
			m_CellObj.Add(obj);
			
			UIButton[] button = obj.GetComponentsInChildren<UIButton>();
			foreach (UIButton buttonObj in button)
			{
				if(buttonObj.name.Equals("PriceBg"))
				{
					buttonObj.name = "PriceBg_" + i;
					
					// A string-based EventDelegate with one GameObject parameter. The button's own
					// object is passed so the handler can read the slot from its name.
					EventDelegate priceDelegate = new EventDelegate(this, "ClickPriceBg");
					priceDelegate.parameters[0] = new EventDelegate.Parameter();
					priceDelegate.parameters[0].obj = buttonObj.gameObject;
					priceDelegate.parameters[0].expectedType = typeof(GameObject);
					EventDelegate.Add(buttonObj.onClick, priceDelegate);
				}
				else
				{
					// Every other button in the cell gets the same "cell_i" name and routes to
					// ClickBoothCell.
					buttonObj.name = "cell_" + i;
					
					EventDelegate delegateobj = new EventDelegate(this, "ClickBoothCell");
					delegateobj.parameters[0] = new EventDelegate.Parameter();
					delegateobj.parameters[0].obj = buttonObj.gameObject;
					delegateobj.parameters[0].expectedType = typeof(GameObject);
					EventDelegate.Add(buttonObj.onClick, delegateobj);
				}
			}
			
			// The cell was already added to m_CellObj, so UpdateCellInfo can index it here.
			UpdateCellInfo(i);
		}
		
		uiGrid.Reposition();
		uiScrollview.ResetPosition();
		uiScrollview.disableDragIfFits = true;
		
		if(WorldManager.GetPtr().m_TutorialManager)
		{
			// During the tutorial, a custom movement of (0, 0) stops the list from scrolling.
			uiScrollview.movement = UIScrollView.Movement.Custom;
			uiScrollview.customMovement = new Vector2(0f, 0f);
		}
	}
	
	private void ClickPriceBg(GameObject obj)
	{
		Sound.Play(Sound.SND.DONE);
		// Strips the prefix to get the slot; for example, "PriceBg_2" gives 2. The routing below
		// is the same as in ClickBoothCell.
		int slot = System.Convert.ToInt32(obj.name.Replace("PriceBg_", string.Empty));

		switch(m_CartList[slot].m_State)
		{
		case CART_STATE.CLOSE:
			
			if(WorldManager.GetPtr().m_TutorialManager)
			{
				// During the tutorial, only slot 0 reacts, and only on page 2 for selling or page
				// 9 for advertising; each of those taps also advances the page.
				if(WorldManager.GetPtr().m_TutorialManager.m_CurPage == 2 )
				{
					if(slot == 0)
					{
						WorldManager.GetPtr().m_TutorialManager.NextPage();
						CreateBoothSellBox(slot);
					}
				}
			}
			else
			{
				CreateBoothSellBox(slot);
			}
			break;
			
		case CART_STATE.SELLING:
			if(WorldManager.GetPtr().m_TutorialManager)
			{
				if(WorldManager.GetPtr().m_TutorialManager.m_CurPage == 9 )
				{
					if(slot == 0)
					{
						WorldManager.GetPtr().m_TutorialManager.NextPage();
						CreateAdvertiseBox(slot);
					}
				}
			}
			else
			{
				CreateAdvertiseBox(slot);
			}
			break;
			
		case CART_STATE.SOLD_OUT:
			SendCartCollectPacket(slot);
			break;
			
		case CART_STATE.NOT_OPEN:
			if(WorldManager.GetPtr().m_TutorialManager)
			{
				return;
			}
			
			// This value is the index of the slot that the next level upgrade opens, and only that
			// slot asks for confirmation. For example, if it returns 4, tapping slot 4 asks, while
			// locked slot 5 does nothing.
			int upgradeMaxvolume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
			if(slot == upgradeMaxvolume)
			{
				Extern.ConfirmBox(Extern.GetMsg("UPGRADE_SLOT"),
				                  new MsgBoxFunc( UpgradeSlot ), null);
			}
			break;
		}
	}
	
	private void ClickBoothCell(GameObject obj)
	{
		Sound.Play(Sound.SND.DONE);
		// Uses the same routing as ClickPriceBg, but the slot is parsed from the "cell_" prefix.
		int slot = System.Convert.ToInt32(obj.name.Replace("cell_", string.Empty));

		switch(m_CartList[slot].m_State)
		{
		case CART_STATE.CLOSE:
			
			if(WorldManager.GetPtr().m_TutorialManager)
			{
				if(WorldManager.GetPtr().m_TutorialManager.m_CurPage == 2 )
				{
					if(slot == 0)
					{
						WorldManager.GetPtr().m_TutorialManager.NextPage();
						CreateBoothSellBox(slot);
					}
				}
			}
			else
			{
				CreateBoothSellBox(slot);
			}
			break;
			
		case CART_STATE.SELLING:
			if(WorldManager.GetPtr().m_TutorialManager)
			{
				if(WorldManager.GetPtr().m_TutorialManager.m_CurPage == 9 )
				{
					if(slot == 0)
					{
						WorldManager.GetPtr().m_TutorialManager.NextPage();
						CreateAdvertiseBox(slot);
					}
				}
			}
			else
			{
				CreateAdvertiseBox(slot);
			}
			break;
			
		case CART_STATE.SOLD_OUT:
			SendCartCollectPacket(slot);
			break;
			
		case CART_STATE.NOT_OPEN:
			if(WorldManager.GetPtr().m_TutorialManager)
			{
				return;
			}
			
			int upgradeMaxvolume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
			if(slot == upgradeMaxvolume)
			{
				Extern.ConfirmBox(Extern.GetMsg("UPGRADE_SLOT"),
				                  new MsgBoxFunc( UpgradeSlot ), null);
			}
			
			break;
		}
	}
	
	private void UpgradeSlot()
	{
		// Uses the next level's recipe. A diamond cost is checked first, and gold is checked only
		// when there is no diamond cost. If the check fails, or neither cost is positive, nothing
		// is sent.
		UpgradeRecipe info = Extern.m_Parse.GetBuildingUpgrade(m_Building.m_ID, m_Building.m_Lv+1);
		
		if(info.ExpandDia > 0)
		{
			if(WorldManager.GetPtr().m_Chief.IsEnoughDia(info.ExpandDia))
			{
				this.SendBuildingUpgradePacket(m_Building.m_Lv + 1, 0);
			}
		}
		else if(info.ExpandGold > 0)
		{
			if ( true == WorldManager.GetPtr().m_Chief.IsEnoughGold(info.ExpandGold) )
			{
				this.SendBuildingUpgradePacket(m_Building.m_Lv + 1, 0);
			}
		}
	}
	
	private void CreateBoothSellBox(int slot)
	{
		// Hides this popup through its alpha, and passes the panel and this BoothBox to the child
		// box.
		m_BoxPanel.alpha = 0f;

		GameObject obj = new GameObject ("BoothSellBox");
		BoothSellBox box = (BoothSellBox)obj.AddComponent ("BoothSellBox");
		box.InitBoothSellBox(m_BoxPanel, slot, this);
	}
	
	private void CreateAdvertiseBox(int slot)
	{
		m_BoxPanel.alpha = 0f;
		
		GameObject obj = new GameObject ("AdvertiseBox");
		AdvertiseBox box = (AdvertiseBox)obj.AddComponent ("AdvertiseBox");
		box.InitAdvertiseBox(m_BoxPanel, slot, this);
	}
	
	/// <summary>
	/// Redraws one cell from its CartData. Slots at or above the maximum volume are ignored.
	/// </summary>
	public void UpdateCellInfo(int slot)
	{
		Debug.Log("slot --> " + slot);
		int upgradeMaxvolume = Extern.m_Parse.GetBuildingUpgradeMaxVolume(m_Building.m_ID);
		if(slot >= upgradeMaxvolume)
		{
			return;
		}
		CartData data = m_CartList[slot];
		GameObject parentObj = m_CellObj[slot];

		UISprite[] sprite = parentObj.GetComponentsInChildren<UISprite>();
		// When upgradeVolume equals the slot, the cell is drawn as the upgrade slot: stall_5 price
		// background, stall_4 plus sign, and the next upgrade's cost.
		int upgradeVolume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
		
		UIButton[] button = parentObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton buttonObj in button)
		{
			if(buttonObj.name.Contains("PriceBg"))
			{
				if(upgradeVolume != slot)
				{
					// With no gold price on a normal slot, the button's sprite is left as it was.
					if(data.m_Gold > 0)
					{
						buttonObj.normalSprite = "stall_1";
					}
				}
				else
				{
					buttonObj.normalSprite = "stall_5";
				}
			}
			else
			{
				if(data.m_State == CART_STATE.NOT_OPEN)
				{
					buttonObj.normalSprite = "stall_3";
				}
				else
				{
					buttonObj.normalSprite = "stall_0";
				}
			}
		}

		UILabel[] label = parentObj.GetComponentsInChildren<UILabel>();
		foreach (UILabel labelObj in label)
		{
			if(labelObj.name.Equals("ItemCnt"))
			{
				if(data.m_ItemCnt <= 0)
				{
					labelObj.text = string.Empty;
				}
				else
				{
					labelObj.text = "x" + data.m_ItemCnt;
				}
			}
			if(labelObj.name.Equals("PriceCnt"))
			{
				if(upgradeVolume != slot)
				{
					if(data.m_Gold <= 0)
					{
						labelObj.text = string.Empty;
					}
					else
					{
						labelObj.text = "x" + data.m_Gold;
					}
				}
				else
				{
					UpgradeRecipe info = Extern.m_Parse.GetBuildingUpgrade(m_Building.m_ID, m_Building.m_Lv + 1);
					// The diamond cost is preferred. For example, with ExpandDia 0 and ExpandGold
					// 3000 the label reads "x3000".
					labelObj.text = "x" + (info.ExpandDia > 0 ? info.ExpandDia : info.ExpandGold);
				}
			}
			if(labelObj.name.Equals("text"))
			{
				if(data.m_State == CART_STATE.CLOSE)
				{
					labelObj.text = Extern.GetMsg("CART_MSG");
				}
				else
				{
					labelObj.text = string.Empty;
				}
			}
			if(labelObj.name.Equals("time"))
			{
				// No ad time leaves the label blank. An expired ad time is cleared on the
				// CartData, so Update stops redrawing that slot.
				if(data.m_Ad_Time.Ticks <= 0)
				{
					labelObj.text = string.Empty;
				}
				else if(Extern.GetRemainderTimeFromSecond(data.m_Ad_Time) < 0)
				{
					data.SetAdTime(string.Empty);
					labelObj.text = string.Empty;
				}
				else
				{
					labelObj.text = Extern.GetRemainderTimeFromString(data.m_Ad_Time);
				}
			}
			if(labelObj.name.Equals("BuyerName"))
			{
				labelObj.text = data.m_BuyerName;
			}
		}

		foreach(UISprite spriteObj in sprite)
		{
			if(spriteObj.name.Equals("Plus"))
			{
				if(upgradeVolume != slot)
				{
					if(data.m_State == CART_STATE.NOT_OPEN)
					{
						spriteObj.spriteName = "stall_rock";
					}
					else
					{
						spriteObj.enabled = false;
					}
				}
				else
				{
					spriteObj.spriteName = "stall_4";
					spriteObj.enabled = true;
				}
			}
			
			if(spriteObj.name.Contains("PriceBg"))
			{
				if(upgradeVolume != slot)
				{
					if(data.m_Gold > 0)
					{
						spriteObj.spriteName = "stall_1";
						spriteObj.enabled = true;
					}
					else
					{
						spriteObj.enabled = false;
					}
				}
				else
				{
					spriteObj.enabled = true;
					spriteObj.spriteName = "stall_5";
				}
			}
			
			if(spriteObj.name.Equals("Advertise"))
			{
				spriteObj.spriteName = "stall_7_" + Extern.GetLanguage();
				if(data.m_Ad_Time.Ticks > 0)
				{
					spriteObj.enabled = true;
				}
				else
				{
					spriteObj.enabled = false;
				}
			}
			
			if(spriteObj.name.Equals("SoldOut"))
			{
				spriteObj.spriteName = "stall_2_" + Extern.GetLanguage();
				if(data.m_State == CART_STATE.SOLD_OUT)
				{
					spriteObj.enabled = true;
				}
				else
				{
					spriteObj.enabled = false;
				}
			}
		}
		
		UITexture[] texture = parentObj.GetComponentsInChildren<UITexture>();
		foreach(UITexture textureObj in texture)
		{
			if(textureObj.name.Equals("ItemIcon"))
			{
				if(data.m_ItemID != 0)
				{
					textureObj.enabled = true;
					Extern.ChangeUITextures(textureObj, "Devil/Textures/ProductIcon/icon_" + data.m_ItemID, 1.3f);
				}
				else
				{
					textureObj.enabled = false;
				}
			}
			if(textureObj.name.Equals("Photo"))
			{
				if(data.m_State != CART_STATE.SOLD_OUT)
				{
					textureObj.enabled = false;
				}
				else
				{
					textureObj.enabled = true;
					// Picture loads the buyer's photo into this texture from m_FacebookID.
					Picture pic = parentObj.AddComponent(typeof(Picture)) as Picture;
					pic.SetInfoFromUrl(data.m_FacebookID, textureObj);
				}
			}
		}
	}

	/// <summary>
	/// Spawns a reward icon at start and sends it along a Bezier curve to end. The control point
	/// sits straight below start by half the vertical distance: for start y -110 and end y 310,
	/// half of 420 is 210, so the middle y is -320.
	/// </summary>
	public void CartGoldEffect(Vector3 start, Vector2 end, int cnt, string img)
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		GameObject box = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/Effect/RewardIcon"));
		box.transform.parent = uiRoot.transform;
		box.transform.localScale = new Vector3(1f, 1f, 1f);
		box.transform.localPosition = new Vector3(start.x, start.y, 0);

		UITexture texture = box.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/" + img, 1f);
		
		UILabel label = box.GetComponentInChildren<UILabel>();
		label.text = "x" + cnt;

		Vector3 localPos = box.transform.localPosition;
		
		GameObject effectObj = new GameObject ("Bezier");
		Bezier script = (Bezier)effectObj.AddComponent ("Bezier");

		Vector2 strVec = new Vector2(localPos.x, localPos.y);
		Vector2 middleVec = new Vector2(localPos.x, localPos.y - (Math.Abs(strVec.y - end.y) / 2) );

		script.InitBezier( box, strVec, middleVec, end, 0.02f);
	}
	
	/// <summary>
	/// Called by name through Invoke one second after a collect, and applies the stored reply to
	/// the chief's money.
	/// </summary>
	private void CompleteCartCollect()
	{
		WorldManager.GetPtr().m_Chief.SetUpdateMoney(m_CartCollect["output"]);
	}
	
	private void SendCartPacket(string user_id)
	{
		GameObject obj = new GameObject ("Request");
		Request req = (Request)obj.AddComponent ("Request");

		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertString(user_id, "user_id");

		req.JsonAsk(Network.CMD.CART, false);
		req.RecvFun = RecvCartPacket;
	}

	private void RecvCartPacket(Request req)
	{
		JSONNode recvBuf = req.GetRecvBuf();
		int result = recvBuf["result"].AsInt;
		
		switch (result)
		{
		case (int) Network.RESULT.NONE:
			// Counts slots for which UpdateCart returns a nonzero value; the booth tutorial below
			// uses this count.
			int usedCnt = 0;
			
			Extern.SetServerTime(recvBuf["output"]["datetime"].Value);
			SetPromotionTime(recvBuf["output"]["promotion"].Value);
			
			JSONNode cartData = recvBuf["output"]["cart"];
			for(int i = 0; i < cartData.Count; i++)
			{
				// slot_id indexes m_CartList directly, so an id outside the list throws.
				int index = cartData[i]["slot_id"].AsInt;
				if(m_CartList[index].UpdateCart(cartData[i]) != 0)
				{
					usedCnt += 1;
				}
			}
			
			// ● 대박 튜토리얼
			int buildingId = (int)BuildingNames.BOOTH;
			// A flag of 0 means the booth tutorial has not been done. It starts only if no slot is
			// in use and the chief holds resources; otherwise the tutorial is marked complete
			// without being shown.
			if (Extern.m_Config.m_BuildingTutorial[buildingId.ToString()].AsInt == 0)
			{
				if (usedCnt == 0 && WorldManager.GetPtr().m_Chief.GetResourceCount() > 0)
				{
					WorldManager.GetPtr().CreateBuildingTutorial (buildingId);
				}
				else
				{
					Extern.m_Config.CompleteBuildingTutorial(buildingId);
				}
			}
			
			// The box is built after the list is updated, so the first draw shows the server's
			// state.
			ShowBoothBox();
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	public void SendBuildingUpgradePacket(int lv, int dia)
	{
		GameObject obj = new GameObject ("Request");
		Request req = (Request)obj.AddComponent ("Request");
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt((int)m_Building.m_ID, "building_id");
		req.JsonInsertInt(lv, "level");
		req.JsonInsertInt(dia, "require_dia");
		
		req.JsonAsk(Network.CMD.BUILDING_UPGRADE, false);
		req.RecvFun = RecvBuildingUpgradePacket;
	}
	
	private void RecvBuildingUpgradePacket(Request req)
	{
		JSONNode recvBuf = req.GetRecvBuf();
		int result = recvBuf["result"].AsInt;
		
		switch (result)
		{
		case (int) Network.RESULT.NONE:
			
			// Taken at the old level, this is the slot the upgrade opens, and it is set to CLOSE.
			// After the level changes, newLv points at the next upgrade slot, and both cells are
			// redrawn.
			int oldLv = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
			m_CartList[oldLv].m_State = CART_STATE.CLOSE;
		
			WorldManager.GetPtr().m_Chief.SetUpdateMoney (recvBuf ["output"]);
			
			JSONNode buildingData = recvBuf["output"]["building"];
			m_Building.m_Lv = buildingData["level"].AsInt;
			
			int newLv = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
			UpdateCellInfo(oldLv);
			UpdateCellInfo(newLv);

			AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.CART_UPGARDE, 1);
			GoogleAnalyticsManager.GetPtr().LogEvent("슬롯확장", "판매대", "Lv:" + m_Building.m_Lv, 1);
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	private void SendCartCollectPacket(int slot_id)
	{
		GameObject obj = new GameObject ("Request");
		Request req = (Request)obj.AddComponent ("Request");
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(slot_id, "slot_id");
		
		req.JsonAsk(Network.CMD.CART_COLLECT, false);
		req.RecvFun = RecvCartCollectPacket;
	}
	
	private void RecvCartCollectPacket(Request req)
	{
		JSONNode recvBuf = req.GetRecvBuf();
		int result = recvBuf["result"].AsInt;
		
		switch (result)
		{
		case (int) Network.RESULT.NONE:

			Sound.Play(Sound.SND.GET);
			JSONNode cartData = recvBuf["output"]["cart"];
			int index = cartData["slot_id"].AsInt;
			m_CartList[index].UpdateCart(cartData);
			UpdateCellInfo(index);
			
			// The gain is the reply's gold minus the current gold, read before CompleteCartCollect
			// applies the reply. For example, going from 1000 to 1250 shows "x250".
			int prevGold = WorldManager.GetPtr().m_Chief.m_Gold.INT;
			int nowGold = recvBuf["output"]["chief"]["gold"].AsInt;
			CartGoldEffect(new Vector3(0, -110, 0),
			               new Vector2(-30f, 310),
			               nowGold - prevGold,
			               "icon_gold");
			               
			m_CartCollect = recvBuf;
			Invoke("CompleteCartCollect", 1f);
			
			// achievement
			int addGold = recvBuf["output"]["chief"]["add_gold"].AsInt;
			AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.CART_COLLECT_GOLD, addGold);
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
}
