/*
 * Builds and runs the shop popup: InitShop loads the box prefab under "UI Root", localizes images,
 * wires the close, tab and benefit buttons, fills the item list for the starting tab, then shows
 * the VIP bar. Tab clicks reload the item list from Extern.m_Parse and rebuild the scroll grid.
 * Buy clicks go one of three ways: a free purchase (optionally after an ad), a store purchase
 * through IAP, or a confirmed gem exchange. Every server reply that succeeds refreshes the shared
 * money state. Open popups are tracked through Extern.AddPopupList and RemovePopupList.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopBox : MonoBehaviour
{
	private void Start ()
	{
	}

	private void Update ()
	{
	}

	/// <summary>
	/// Entry point; the order matters. InitButton indirectly runs CreateScroll, which on the
	/// DIAMOND tab assigns m_ExpireMsg. InitVipInfo then calls UpdateMonthGoodsInfo, which reads
	/// m_ExpireMsg. The popup camera disabled here is re-enabled in Close.
	/// </summary>
	public void InitShop (PurchasedItem tab)
	{
		this.m_LabelList = new List <UILabel> ();
		this.m_TabBtn = new UIButton[3];
		this.m_Tab = tab;
		GameObject uiRoot = GameObject.Find ("UI Root");
		// The box is parented under the UI root and its scale is reset to 1, so it keeps its
		// designed size whatever the root's scale is.
		this.m_BoxObj = (Object.Instantiate (Resources.Load ("Devil/Prefabs/Popup/ShopBox")) as GameObject);
		this.m_BoxObj.transform.parent = uiRoot.transform;
		this.m_BoxObj.transform.localScale = new Vector3 (1f, 1f, 1f);
		this.m_BoxBgObj = GameObject.Find ("ShopBoxBg");
		this.m_Panel = this.m_BoxObj.GetComponent <UIPanel> ();
		Extern.AppearBox (this.m_BoxBgObj);
		this.LocalizationImg ();
		this.InitButton ();
		this.InitVipInfo ();
		Extern.AddPopupList (this.m_BoxObj);
		GameObject popupCameraObj = GameObject.Find ("PopupCamera");
		if (popupCameraObj != null) {
			Camera popupCamera = popupCameraObj.GetComponent <Camera> ();
			popupCamera.enabled = false;
		}
	}

	/// <summary>
	/// Swaps the title and benefit-button sprites for language variants, e.g. "shop_9_" followed by
	/// the current language code.
	/// </summary>
	private void LocalizationImg ()
	{
		UISprite[] sprites = this.m_BoxObj.GetComponentsInChildren <UISprite> ();
		for (int i = 0; i < sprites.Length; i++) {
			UISprite sprite = sprites [i];
			if (sprite.name.Equals ("BoxTitle")) {
				sprite.spriteName = "shop_9_" + Extern.GetLanguage ();
			}
		}
		UIButton[] buttons = this.m_BoxObj.GetComponentsInChildren <UIButton> ();
		for (int j = 0; j < buttons.Length; j++) {
			UIButton button = buttons [j];
			if (button.name.Equals ("BenefitBtn")) {
				button.normalSprite = "shop_11_" + Extern.GetLanguage ();
			}
		}
	}

	/// <summary>
	/// Called by name through Extern.DisAppearBox from Close. It unregisters the popup, then
	/// destroys both the prefab instance and the host object.
	/// </summary>
	private void DeleteShopBox ()
	{
		Extern.RemovePopupList (this.m_BoxObj);
		Object.Destroy (this.m_BoxObj);
		Object.Destroy (base.gameObject);
	}

	private void Close ()
	{
		GameObject popupCameraObj = GameObject.Find ("PopupCamera");
		if (popupCameraObj != null) {
			Camera popupCamera = popupCameraObj.GetComponent <Camera> ();
			popupCamera.enabled = true;
		}
		if (this.m_BoxBgObj) {
			Extern.DisAppearBox (this.m_BoxBgObj, base.gameObject, "DeleteShopBox");
		}
	}

	/// <summary>
	/// Caches the VIP level label, the VIP experience label and the progress bar by child name,
	/// then fills them in once.
	/// </summary>
	private void InitVipInfo ()
	{
		UILabel[] labels = this.m_BoxObj.GetComponentsInChildren <UILabel> ();
		for (int i = 0; i < labels.Length; i++) {
			UILabel label = labels [i];
			if (label.name.Equals ("VipLv")) {
				this.m_VipLv = label;
			}
			if (label.name.Equals ("VipExp")) {
				this.m_VipExp = label;
			}
		}
		this.m_VipBar = this.m_BoxObj.GetComponentInChildren <UIProgressBar> ();
		this.UpdateVipInfo ();
	}

	/// <summary>
	/// Shows progress inside the current VIP level. Points are counted from the level's StartPoint,
	/// and the bar is that count over EndPoint. Example: total points 300, StartPoint 100, EndPoint
	/// 400 gives the text "200/400" and a bar value of 0.5.
	/// </summary>
	private void UpdateVipInfo ()
	{
		int vipLv = WorldManager.GetPtr ().m_Chief.m_VipLv.INT;
		this.m_VipLv.text = vipLv.ToString ();
		VipReward vipReward = Extern.m_Parse.GetVIPReward (vipLv);
		float endPoint = vipReward.EndPoint;
		int vipPoint = WorldManager.GetPtr ().m_Chief.m_VipPoint.INT - vipReward.StartPoint;
		this.m_VipExp.text = string.Concat (new object[] {
			vipPoint,
			"/",
			( int )endPoint
		});
		// The cast to float keeps this a fractional value; integer division would give a bar of 0
		// until it is full.
		this.m_VipBar.value = ( float )vipPoint / endPoint;
		this.UpdateMonthGoodsInfo ();
	}

	/// <summary>
	/// Only the DIAMOND tab has the expiry label. If time remains it shows the remaining days,
	/// otherwise the plain bonus message.
	/// </summary>
	private void UpdateMonthGoodsInfo ()
	{
		if (this.m_Tab == PurchasedItem.DIAMOND) {
			if (Extern.GetRemainderTimeFromSecond (WorldManager.GetPtr ().m_Chief.m_ExpireTime) <= 0) {
				this.m_ExpireMsg.text = Extern.GetMsg ("SHOP_BONUS");
			} else {
				this.m_ExpireMsg.text = string.Format (Extern.GetMsg ("SHOP_BONUS_EXPIRE"), Extern.GetRemainderDay (WorldManager.GetPtr ().m_Chief.m_ExpireTime));
			}
		}
	}

	/// <summary>
	/// Matches buttons by child name. TabBtn_0..2 fill m_TabBtn, whose indices must line up with
	/// the PurchasedItem values that ChangeTabSpr compares against.
	/// </summary>
	private void InitButton ()
	{
		UIButton[] buttons = this.m_BoxObj.GetComponentsInChildren <UIButton> ();
		for (int i = 0; i < buttons.Length; i++) {
			UIButton button = buttons [i];
			if (button.name.Equals ("CloseBtn")) {
				EventDelegate onClick = new EventDelegate (new EventDelegate.Callback (this.Close));
				EventDelegate.Add (button.onClick, onClick);
			}
			if (button.name.Equals ("TabBtn_0")) {
				this.m_TabBtn [0] = button;
				EventDelegate onClick2 = new EventDelegate (new EventDelegate.Callback (this.ClickDiaTab));
				EventDelegate.Add (button.onClick, onClick2);
			}
			if (button.name.Equals ("TabBtn_1")) {
				this.m_TabBtn [1] = button;
				EventDelegate onClick3 = new EventDelegate (new EventDelegate.Callback (this.ClickGoldTab));
				EventDelegate.Add (button.onClick, onClick3);
			}
			if (button.name.Equals ("TabBtn_2")) {
				this.m_TabBtn [2] = button;
				EventDelegate onClick4 = new EventDelegate (new EventDelegate.Callback (this.ClickTicketTab));
				EventDelegate.Add (button.onClick, onClick4);
			}
			if (button.name.Equals ("BenefitBtn")) {
				EventDelegate onClick5 = new EventDelegate (new EventDelegate.Callback (this.ClickBenefitBtn));
				EventDelegate.Add (button.onClick, onClick5);
			}
		}
		this.ChangeTabSpr ();
	}

	/// <summary>
	/// Hides the shop by making its panel transparent instead of destroying it, and hands the panel
	/// to the new VipBox.
	/// </summary>
	private void ClickBenefitBtn ()
	{
		this.m_Panel.alpha = 0f;
		GameObject vipBoxObj = new GameObject ("VipBox");
		VipBox vipBox = vipBoxObj.AddComponent ("VipBox") as VipBox;
		vipBox.InitVipBox (WorldManager.GetPtr ().m_Chief.m_VipLv.INT, this.m_Panel);
	}

	/// <summary>
	/// A click on the tab that is already open returns early, so the grid is not rebuilt for
	/// nothing.
	/// </summary>
	private void ClickDiaTab ()
	{
		if (this.m_Tab == PurchasedItem.DIAMOND) {
			return;
		}
		this.m_Tab = PurchasedItem.DIAMOND;
		this.ChangeTabSpr ();
	}

	private void ClickGoldTab ()
	{
		if (this.m_Tab == PurchasedItem.GOLD) {
			return;
		}
		this.m_Tab = PurchasedItem.GOLD;
		this.ChangeTabSpr ();
	}

	private void ClickTicketTab ()
	{
		if (this.m_Tab == PurchasedItem.TICKET) {
			return;
		}
		this.m_Tab = PurchasedItem.TICKET;
		this.ChangeTabSpr ();
	}

	/// <summary>
	/// Reloads the item list for m_Tab and swaps the tab sprites. The selected tab i uses
	/// "shop_(i+3)" and the others use "shop_i". Example: with tab 1 selected the sprites are
	/// shop_0, shop_4 and shop_2.
	/// </summary>
	private void ChangeTabSpr ()
	{
		if (this.m_ShopData != null) {
			this.m_ShopData.Clear ();
		}
		this.m_LabelList.Clear ();
		this.m_ShopData = Extern.m_Parse.GetShopItemList (this.m_Tab);
		for (int i = 0; i < 3; i++) {
			if (( int )this.m_Tab == i) {
				this.m_TabBtn [i].normalSprite = "shop_" + (i + 3).ToString ();
			} else {
				this.m_TabBtn [i].normalSprite = "shop_" + i.ToString ();
			}
		}
		this.CreateScroll (this.m_Tab);
	}

	/// <summary>
	/// Rebuilds the grid from m_ShopData. With needAD on the DIAMOND tab, cells come from the ad
	/// prefab and skip the sprite setup. On that tab every cell except the last is hidden.
	/// </summary>
	private void CreateScroll (PurchasedItem tab)
	{
		UIScrollView scrollView = this.m_BoxObj.GetComponentInChildren <UIScrollView> ();
		UIGrid grid = this.m_BoxObj.GetComponentInChildren <UIGrid> ();
		List <Transform> childList = grid.GetChildList ();
		for (int i = 0; i < childList.Count; i++) {
			// Each child is detached before Destroy because Unity destroys objects at the end of
			// the frame. A child still attached would be counted by the Reposition call below.
			childList [i].gameObject.transform.parent = null;
			Object.Destroy (childList [i].gameObject);
		}
		for (int j = 0; j < this.m_ShopData.Count; j++) {
			GameObject cell = null;
			if (tab == PurchasedItem.DIAMOND && this.needAD) {
				cell = (Object.Instantiate (Resources.Load ("Devil/Prefabs/Popup/ShopAdCell")) as GameObject);
			} else {
				cell = (Object.Instantiate (Resources.Load ("Devil/Prefabs/Popup/ShopCell")) as GameObject);
			}
			cell.name = "cell_" + j;
			cell.transform.parent = grid.gameObject.transform;
			cell.transform.localScale = new Vector3 (1f, 1f, 1f);
			UIButton buyButton = cell.GetComponentInChildren <UIButton> ();
			// The button name carries the item index. ClickBuyButton parses it back, e.g.
			// "shop_btn_3" becomes index 3.
			buyButton.name = "shop_btn_" + j;
			// The buy handler is bound by method name, with the button's GameObject as its single
			// parameter.
			EventDelegate onClick = new EventDelegate (this, "ClickBuyButton");
			onClick.parameters [0] = new EventDelegate.Parameter ();
			onClick.parameters [0].obj = buyButton.gameObject;
			onClick.parameters [0].expectedType = typeof(GameObject);
			EventDelegate.Add (buyButton.onClick, onClick);
			UISprite[] sprites = cell.GetComponentsInChildren <UISprite> ();
			if (tab != PurchasedItem.DIAMOND || !this.needAD) {
				foreach (UISprite sprite in sprites) {
					if (sprite.name.Equals ("Bonus")) {
						sprite.spriteName = "shop_14_" + Extern.GetLanguage ();
					}
					if (sprite.name.Equals ("ShopIcon")) {
						Vector3 localPosition = sprite.transform.localPosition;
						if (tab == PurchasedItem.DIAMOND) {
							// On the DIAMOND tab the first cell keeps its icon position. Every
							// other cell's icon is moved down 20 units.
							if (j != 0) {
								localPosition.y -= 20f;
							}
						} else {
							localPosition.y -= 20f;
						}
						sprite.transform.localPosition = localPosition;
						sprite.spriteName = "icon_" + this.m_ShopData [j].Icon;
						// The sprite is resized to the atlas sprite's native size so icons of
						// different sizes are not stretched.
						sprite.width = sprite.GetAtlasSprite ().width;
						sprite.height = sprite.GetAtlasSprite ().height;
					}
					if (sprite.name.Equals ("Vip")) {
						if (tab == PurchasedItem.DIAMOND) {
							sprite.enabled = true;
						} else {
							sprite.enabled = false;
						}
					}
					if (sprite.name.Equals ("Symbol")) {
						if (tab == PurchasedItem.DIAMOND) {
							sprite.spriteName = "symbol_en";
						} else {
							sprite.spriteName = "shop_18";
						}
					}
				}
			}
			UILabel[] labels = cell.GetComponentsInChildren <UILabel> ();
			foreach (UILabel uilabel in labels) {
				if (uilabel.name.Equals ("VipCnt")) {
					if (tab == PurchasedItem.DIAMOND) {
						uilabel.text = "+" + this.m_ShopData [j].VipPoint;
					} else {
						uilabel.text = string.Empty;
					}
				}
				if (uilabel.name.Equals ("BonusCnt")) {
					if (tab == PurchasedItem.DIAMOND) {
						if (j == 0) {
							uilabel.text = "+" + this.m_ShopData [j].DailyBonus;
						} else {
							uilabel.text = "+" + this.GetBonusCount (this.m_ShopData [j]);
						}
					} else {
						uilabel.text = "+" + this.GetBonusCount (this.m_ShopData [j]);
					}
					// Bonus labels are collected in cell order, one per item. UpdateBonusLabel
					// indexes this list in step with m_ShopData.
					this.m_LabelList.Add (uilabel);
				}
				if (uilabel.name.Equals ("PriceCnt")) {
					// The price is left blank only for the last DIAMOND cell when needAD is set,
					// since that cell is the ad-based free offer.
					if (!(tab == PurchasedItem.DIAMOND && j == this.m_ShopData.Count - 1 && this.needAD)) {
						uilabel.text = this.m_ShopData [j].Price.ToString ();
					}
				}
				if (uilabel.name.Equals ("ShopTitle")) {
					if (tab != PurchasedItem.DIAMOND || !this.needAD) {
						uilabel.text = this.m_ShopData [j].ProductName;
					} else {
						this.m_diamondTitle = uilabel;
						this.UpdateDiamondTitle ();
					}
				}
				if (uilabel.name.Equals ("MonthEvent")) {
					if (tab == PurchasedItem.DIAMOND) {
						if (j == 0) {
							// Cell 0 on the DIAMOND tab owns the expiry message, so the label is
							// cached and filled right away.
							this.m_ExpireMsg = uilabel;
							this.UpdateMonthGoodsInfo ();
						} else {
							uilabel.text = string.Empty;
						}
					} else {
						uilabel.text = string.Empty;
					}
				}
			}
			// On the DIAMOND tab only the last item stays visible; the rest are still created and
			// bound, just deactivated.
			if (tab == PurchasedItem.DIAMOND && j != this.m_ShopData.Count - 1) {
				cell.SetActive (false);
			}
		}
		grid.Reposition ();
		scrollView.ResetPosition ();
	}

	/// <summary>
	/// Writes the free-diamond title with today's remaining free count. Negative counts are shown
	/// as 0.
	/// </summary>
	private void UpdateDiamondTitle ()
	{
		int freeTimes = Extern.m_getDiamondsFreeTimes;
		if (Extern.m_getDiamondsFreeTimes <= 0) {
			freeTimes = 0;
		}
		this.m_diamondTitle.text = "免费钻石(今日可领取" + freeTimes + "次)";
	}

	/// <summary>
	/// Players with a VipCount of zero get FirstBonus; all others get SecondBonus.
	/// </summary>
	private int GetBonusCount (ShopStruct data)
	{
		if (WorldManager.GetPtr ().m_Chief.m_VipCount.INT == 0) {
			return data.FirstBonus;
		}
		return data.SecondBonus;
	}

	/// <summary>
	/// On the DIAMOND tab with CHINA_FGT set: if needAD is on, a zero free count stops the purchase
	/// with a message, otherwise an ad plays first and its callback sends the free-buy request.
	/// Without CHINA_FGT the request goes to store purchase. Other tabs ask for confirmation before
	/// a gem exchange.
	/// </summary>
	private void ClickBuyButton (GameObject obj)
	{
		int idx = System.Convert.ToInt32 (obj.name.Replace ("shop_btn_", string.Empty));
		if (this.m_Tab == PurchasedItem.DIAMOND) {
			if (Network.CHINA_FGT) {
				if (this.needAD) {
					if (Extern.m_getDiamondsFreeTimes <= 0) {
						Extern.OkBox ("今日购买钻石次数已达上限", null);
						return;
					}
					TTAdHolder.Instance.PlayHorizontalAD(delegate{
						this.SendFreeShopPacket (this.m_ShopData [idx]);
					});
				} else {
					this.SendFreeShopPacket (this.m_ShopData [idx]);
				}
			} else {
				Debug.LogError ("SendShopInfoPacket");
				this.SendShopInfoPacket (this.m_ShopData [idx]);
			}
		} else {
			// The chosen item is stored so OkExchange can read it when the confirm box calls back.
			this.m_ChoiceItem = this.m_ShopData [idx];
			string str = string.Format (Extern.GetMsg ("SHOP_EXCHANGE"), this.m_ChoiceItem.ProductName, this.m_ChoiceItem.Price, Extern.GetMsg ("GEM"));
			Extern.ConfirmBox (str, new MsgBoxFunc (this.OkExchange), null);
		}
	}

	/// <summary>
	/// The exchange is sent only if the chief has enough diamonds for the item's price.
	/// </summary>
	private void OkExchange ()
	{
		if (WorldManager.GetPtr ().m_Chief.IsEnoughDiaFromShop (( int )this.m_ChoiceItem.Price)) {
			this.SendShopExchangePacket (this.m_ChoiceItem);
		}
	}

	/// <summary>
	/// Assumes m_LabelList holds one label per item in the same order. Item 0 shows DailyBonus and
	/// the rest show the VIP-dependent bonus.
	/// </summary>
	private void UpdateBonusLabel ()
	{
		for (int i = 0; i < this.m_ShopData.Count; i++) {
			if (i == 0) {
				this.m_LabelList [i].text = "+" + this.m_ShopData [i].DailyBonus;
			} else {
				this.m_LabelList [i].text = "+" + this.GetBonusCount (this.m_ShopData [i]);
			}
		}
	}

	/// <summary>
	/// Builds a Request on a new GameObject with the session key, market, product number and data
	/// version, sends SHOP_FREE_BUY, and routes the reply to RecvFreeShopPacket.
	/// </summary>
	private void SendFreeShopPacket (ShopStruct data)
	{
		int market = ( int )Extern.GetMarket ();
		int productNo = data.ProductNo;
		int version = data.Version;
		Request request = (new GameObject ("Request").AddComponent ("Request")) as Request;
		request.JsonInsertString (Network.GetPtr ().GetSessionKey (), "session_key");
		request.JsonInsertInt (market, "market");
		request.JsonInsertInt (productNo, "product_no");
		request.JsonInsertInt (version, "version");
		request.JsonAsk (Network.CMD.SHOP_FREE_BUY, false);
		request.RecvFun = new DeleFunc (this.RecvFreeShopPacket);
	}

	/// <summary>
	/// A nonzero result goes to NetError. On success the shared free count is replaced by the
	/// server's left_num, then the title is redrawn.
	/// </summary>
	private void RecvFreeShopPacket (Request req)
	{
		SimpleJSON.JSONNode recvBuf = req.GetRecvBuf ();
		int result = recvBuf ["result"].AsInt;
		if (result != 0) {
			Network.GetPtr ().NetError (result);
		} else {
			this.SuccessBuy (recvBuf);

            Extern.m_getDiamondsFreeTimes = recvBuf["output"]["left_num"].AsInt;

            this.UpdateDiamondTitle();
        }
	}

	private void SendShopInfoPacket (ShopStruct data)
	{
		int market = ( int )Extern.GetMarket ();
		int productNo = data.ProductNo;
		int version = data.Version;
		Request request = (new GameObject ("Request").AddComponent ("Request")) as Request;
		request.JsonInsertString (Network.GetPtr ().GetSessionKey (), "session_key");
		request.JsonInsertInt (market, "market");
		request.JsonInsertInt (productNo, "product_no");
		request.JsonInsertInt (version, "version");
		request.JsonAsk (Network.CMD.SHOP_INFO, false);
		request.RecvFun = new DeleFunc (this.RecvShopInfoPacket);
	}

	/// <summary>
	/// On success the server's payload and signature are passed to IAP.Purchase, and SuccessBuy
	/// receives the purchase result.
	/// </summary>
	private void RecvShopInfoPacket (Request req)
	{
		SimpleJSON.JSONNode recvBuf = req.GetRecvBuf ();
		int result = recvBuf ["result"].AsInt;
		if (result != 0) {
			Network.GetPtr ().NetError (result);
		} else {
			string payload = recvBuf ["output"] ["payload"].Value;
			string sigCode = recvBuf ["output"] ["sig_code"].Value;
			IAP.GetPtr ().Purchase (sigCode, payload, new IapFunc (this.SuccessBuy));
		}
	}

	/// <summary>
	/// Shared completion for free and store purchases. A null reply is ignored. On success money,
	/// VIP progress and bonus labels are refreshed before the success box is shown.
	/// </summary>
	private void SuccessBuy (SimpleJSON.JSONNode json)
	{
		if (json == null) {
			return;
		}
		int result = json ["result"].AsInt;
		if (result != 0) {
			Network.GetPtr ().NetError (result);
		} else {
			WorldManager.GetPtr ().m_Chief.SetUpdateMoney (json ["output"]);
			this.UpdateVipInfo ();
			this.UpdateBonusLabel ();
			Extern.OkBox (Extern.GetMsg ("SUCCESS_BUY"), null);
		}
	}

	private void SendShopExchangePacket (ShopStruct data)
	{
		int market = ( int )Extern.GetMarket ();
		int productNo = data.ProductNo;
		int version = data.Version;
		Request request = (new GameObject ("Request").AddComponent ("Request")) as Request;
		request.JsonInsertString (Network.GetPtr ().GetSessionKey (), "session_key");
		request.JsonInsertInt (market, "market");
		request.JsonInsertInt (productNo, "product_no");
		request.JsonInsertInt (version, "version");
		request.JsonAsk (Network.CMD.SHOP_EXCHANGE, false);
		request.RecvFun = new DeleFunc (this.RecvShopExchangePacket);
		// Only GOLD and TICKET exchanges are logged to analytics.
		switch (data.Item) {
		case PurchasedItem.GOLD:
			GoogleAnalyticsManager.GetPtr ().LogEvent ("교환", "골드", data.ProductName, 1L);
			break;
		case PurchasedItem.TICKET:
			GoogleAnalyticsManager.GetPtr ().LogEvent ("교환", "티켓", data.ProductName, 1L);
			break;
		}
	}

	/// <summary>
	/// Ticket exchanges also advance the BUY_TICKET daily quest.
	/// </summary>
	private void RecvShopExchangePacket (Request req)
	{
		SimpleJSON.JSONNode recvBuf = req.GetRecvBuf ();
		int result = recvBuf ["result"].AsInt;
		if (result != 0) {
			Network.GetPtr ().NetError (result);
		} else {
			WorldManager.GetPtr ().m_Chief.SetUpdateMoney (recvBuf ["output"]);
			Extern.OkBox (Extern.GetMsg ("SUCCESS_BUY"), null);
			if (this.m_Tab == PurchasedItem.TICKET) {
				QuestManager.GetPtr ().CheckDailyQuest (DAILY_QUEST_TYPE.BUY_TICKET);
			}
		}
	}

	private GameObject m_BoxObj;

	private GameObject m_BoxBgObj;

	private UIButton[] m_TabBtn;

	private UIPanel m_Panel;

	/// <summary>
	/// Item list for the current tab, replaced by ChangeTabSpr on each tab change.
	/// </summary>
	private List <ShopStruct> m_ShopData;

	private PurchasedItem m_Tab;

	private UILabel m_VipLv;

	private UILabel m_VipExp;

	private UILabel m_ExpireMsg;

	private UIProgressBar m_VipBar;

	private ShopStruct m_ChoiceItem;

	/// <summary>
	/// Bonus labels in cell order, used by UpdateBonusLabel.
	/// </summary>
	private List <UILabel> m_LabelList;

	private UILabel m_diamondTitle;

	/// <summary>
	/// Selects the ad cell layout and the ad-gated free purchase on the DIAMOND tab.
	/// </summary>
	private bool needAD = true;
}
