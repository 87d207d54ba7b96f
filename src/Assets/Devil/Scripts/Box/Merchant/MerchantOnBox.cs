/*
 * Shows the merchant order popup: it loads its prefab under the UI root, fills each slot from
 * MerchantManager and sends reward and completion requests to the server. InitMerchantOnBox must
 * run first, because it caches the box, background, panel, complete button and labels that Update
 * and the click handlers read later. Once the popup is open, Update refreshes the reward and time
 * labels about once a second and closes the popup when the time is used up. A slot click either
 * sends a reward request or opens a shortfall dialog whose callback pays with diamonds. Server
 * replies update MerchantManager and redraw the slots, then one second later the new money and exp
 * are applied to the chief.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class MerchantOnBox : MonoBehaviour
{
	/// <summary>
	/// Root of the instantiated prefab; it is registered in the popup list and is destroyed
	/// together with this component's own object.
	/// </summary>
	GameObject		m_BoxObj;
	/// <summary>
	/// Background found by name after the prefab loads; its appear and disappear steps frame the
	/// popup's lifetime, and it holds the labels InitLabel looks up.
	/// </summary>
	GameObject		m_BoxBgObj;

	UIPanel			m_BoxPanel;
	UILabel			m_labelTime;

	UILabel			m_labelDia;

	UIButton		m_CompleteBtn;
	
	/// <summary>
	/// Last successful server reply, kept so the one-second-delayed Invoke targets can still read
	/// its "output" node.
	/// </summary>
	JSONNode		m_CompleteData;

	/// <summary>
	/// Slot chosen by the last slot click, kept because CompleteWithDia runs later from the
	/// shortfall dialog with no slot argument.
	/// </summary>
	int				m_ChoiceSlot;

	/// <summary>
	/// Seconds since the last label refresh; the reset to zero drops any overshoot, so refreshes
	/// come slightly more than one second apart.
	/// </summary>
	float			m_UpdateTime = 0.0f;

	//----------------------------------------------------------------------
	void Start()
	{
		
	}

	//----------------------------------------------------------------------
	void Update()
	{
		m_UpdateTime += Time.deltaTime;

		if (m_UpdateTime >= 1.0f)
		{
			m_UpdateTime = 0.0f;

			UpdateLabel();
		}
	}

	//----------------------------------------------------------------------
	public void InitMerchantOnBox()
	{
		Sound.Play(Sound.SND.PORTBD);

		int building_id = (int)BuildingNames.MERCHANT;

		// The merchant tutorial is created only while the config entry for this building's id is
		// 0.
		if (Extern.m_Config.m_BuildingTutorial[building_id.ToString()].AsInt == 0)
			WorldManager.GetPtr().CreateBuildingTutorial(building_id);
		
		//--------------------------------------------------------------
		GameObject uiroot_object = GameObject.Find("UI Root");

		m_BoxObj	= Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/MerchantOnBox")) as GameObject;

		m_BoxObj.transform.parent	= uiroot_object.transform;

		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		// GameObject.Find only returns an active object, so the background must be active in the
		// loaded prefab when this runs.
		m_BoxBgObj	= GameObject.Find("MerchantOnBoxBg");

		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

		Extern.AppearBox(m_BoxBgObj);

		// Order matters: InitButton must set m_CompleteBtn and InitLabel must find both labels
		// before UpdateButton and UpdateLabel use them.
		LocalizationImg();
		
		InitButton();

		InitLabel();

		UpdateSlot();

		Extern.AddPopupList(m_BoxObj);
	}

	//----------------------------------------------------------------------
	void DeleteMerchantOnBox()
	{
		Extern.RemovePopupList(m_BoxObj);

		Destroy(m_BoxObj);
		
		Destroy(this.gameObject);
	}

	//----------------------------------------------------------------------
	void Close()
	{	
		// Does nothing when no background was found; otherwise it hands Extern.DisAppearBox the
		// background, this object and the teardown method's name, which must keep matching
		// DeleteMerchantOnBox.
		if (m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteMerchantOnBox");
		}
	}

	//----------------------------------------------------------------------
	void LocalizationImg()
	{
		UISprite[] Image		= m_BoxObj.GetComponentsInChildren<UISprite>();
		
		foreach (UISprite Obj in Image)
		{
			if (Obj.name.Equals("BoxTitle"))
			{
				Obj.spriteName	= "merchant_6_" + Extern.GetLanguage();
			}
		}
	}

	//----------------------------------------------------------------------
	void InitButton()
	{
		UIButton[] Buttons = m_BoxObj.GetComponentsInChildren<UIButton>();

		foreach (UIButton Obj in Buttons)
		{
			if (Obj.name.Equals("CancelBtn"))
			{
				EventDelegate CancelDelegate = new EventDelegate(Close);
				
				EventDelegate.Add(Obj.onClick, CancelDelegate);
			}
			
			// The caught button is kept so UpdateButton can switch its sprite and enabled state
			// after each server reply.
			if (Obj.name.Equals("Complete_Reward"))
			{
				EventDelegate SlotDelegate = new EventDelegate(ClickCompleteBtn);
				
				EventDelegate.Add(Obj.onClick, SlotDelegate);

				m_CompleteBtn = Obj;
			}
		}

		UpdateButton();
	}

	//----------------------------------------------------------------------
	void UpdateButton()
	{
		// Enabled with sprite set 5 when MerchantManager reports completion is possible, otherwise
		// disabled with set 4; both names end in the current language code.
		if (MerchantManager.GetPtr().CheckComplete() == true)
		{			
			m_CompleteBtn.normalSprite	= "merchant_5_" + Extern.GetLanguage();
			
			m_CompleteBtn.isEnabled		= true;
		}
		else
		{
			m_CompleteBtn.normalSprite	= "merchant_4_" + Extern.GetLanguage();
			
			m_CompleteBtn.isEnabled		= false;
		}
	}

	void ClickCompleteBtn()
	{
		// Checks completion again at click time, because the button state is only refreshed by
		// InitButton and after a reward reply.
		if (MerchantManager.GetPtr().CheckComplete() == true)
		{
			SendMerchantCompletePacket();
		}
	}

	//----------------------------------------------------------------------
	void InitLabel()
	{
		// These labels are searched under the background object, not the box; UpdateLabel needs
		// both labelCompleteReward and labelTime to be found here.
		UILabel[] labels = m_BoxBgObj.GetComponentsInChildren<UILabel>();

		foreach (UILabel Obj in labels)
		{
			if (Obj.name.Equals("labelBalloon"))
			{
				Obj.text = Extern.GetMsg("MERCHANT_MENT");
			}

			if (Obj.name.Equals("labelTimeInfo"))
			{
				Obj.text = Extern.GetMsg("MERCHANT_LEFT");
			}

			if (Obj.name.Equals("labelCompleteReward"))
			{
				m_labelDia = Obj;
			}

			if (Obj.name.Equals("labelTime"))
			{
				m_labelTime = Obj;
			}
		}

		UpdateLabel();
	}

	//----------------------------------------------------------------------
	void UpdateLabel()
	{
		m_labelDia.text	= "x" + MerchantManager.GetPtr().GetRewardDia();
		
		m_labelTime.text	= Extern.GetRemainderTimeFromString(MerchantManager.GetPtr().m_LeftTime);

		// Closes once the remaining seconds reach zero or below; Update keeps calling this every
		// second until the disappear step removes the popup.
		if (Extern.GetRemainderTimeFromSecond(MerchantManager.GetPtr().m_LeftTime) <= 0)
		{
			Close();
		}
	}

	//----------------------------------------------------------------------
	void UpdateSlot()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();

		foreach (UISprite sprite in sprites)
		{
			if (sprite.name.Contains("Slot_") == true)
			{
				// The slot number comes from the sprite name, for example "Slot_3" gives 3; any
				// sprite whose name contains "Slot_" must be "Slot_" followed by digits only, or
				// Convert.ToInt32 throws.
				int slot_num	= System.Convert.ToInt32(sprite.name.Replace("Slot_", string.Empty));

				//-------------------------------------------------
				int have_cnt	= MerchantManager.GetPtr().GetSlotHaveItemCount(slot_num);
				int require_cnt	= MerchantManager.GetPtr().GetSlotRequireItemCount(slot_num);

				//-------------------------------------------------
				UILabel[] labels = sprite.GetComponentsInChildren<UILabel>();
				
				foreach (UILabel label in labels)
				{
					if (label.name.Equals("labelXp"))
					{
						// A completed slot shows no xp or gold reward text.
						if (MerchantManager.GetPtr().GetSlotState(slot_num) != MerchantState.COMPLETE)
						{
							label.text	= "x" + MerchantManager.GetPtr().GetSlotXp(slot_num);
						}
						else
						{
							label.text	= string.Empty;
						}
					}

					if (label.name.Equals("labelGold"))
					{
						if (MerchantManager.GetPtr().GetSlotState(slot_num) != MerchantState.COMPLETE)
						{
							label.text	= "x" + MerchantManager.GetPtr().GetSlotGold(slot_num);
						}
						else
						{
							label.text	= string.Empty;
						}
					}
					
					if (label.name.Equals("labelItemCnt"))
					{
						if (MerchantManager.GetPtr().GetSlotState(slot_num) != MerchantState.COMPLETE)
						{
							if (have_cnt >= require_cnt)
							{
								label.text = have_cnt + "/" + require_cnt;
							}
							else
							{
								// NGUI colour markup: "[FF0000]" turns the text red and "[-]"
								// restores the previous colour. With 2 of 5 items, "2/" shows in
								// red and "5" in the normal colour.
								label.text = "[FF0000]" + have_cnt + "/[-]" + require_cnt;
							}
						}
						else
						{
							// A completed slot shows the requirement as met, for example "5/5",
							// whatever the current stock is.
							label.text = require_cnt + "/" + require_cnt;
						}
					}
				}

				//-------------------------------------------------
				UISprite[] sprites2 = sprite.GetComponentsInChildren<UISprite>();
				
				foreach (UISprite sprite2 in sprites2)
				{
					if (sprite2.name.Equals("Check") == true)
					{
						if (MerchantManager.GetPtr().GetSlotState(slot_num) != MerchantState.COMPLETE)
						{
							sprite2.enabled		= false;
						}
						else
						{
							sprite2.enabled		= true;
						}
					}

					if (sprite2.name.Equals("Reward_Bg") == true)
					{
						// The reward background is only ever switched off here, never switched
						// back on.
						if (MerchantManager.GetPtr().GetSlotState(slot_num) == MerchantState.COMPLETE)
						{
							sprite2.enabled		= false;
						}
					}
				}
				
				UITexture		item_texture		= sprite.GetComponentInChildren<UITexture>();
				
				//-------------------------------------------------
				Extern.ChangeUITextures(item_texture, "Devil/Textures/ProductIcon/icon_" + MerchantManager.GetPtr().GetSlotItemID(slot_num), 1.1f);
								
				//-------------------------------------------------
				UIButton slot_button = sprite.GetComponentInChildren<UIButton>();

				if (MerchantManager.GetPtr().GetSlotState(slot_num) == MerchantState.COMPLETE)
				{
					// Unity's GetComponentInParent checks the button's own object first, so this
					// hides the button's own sprite if it has one, otherwise the nearest parent
					// sprite.
					slot_button.GetComponentInParent<UISprite>().enabled = false;
				}
				else
				{	
					// btn_check_0 marks a slot that has enough items and btn_check_1 one that is
					// short; both kinds stay clickable.
					if (have_cnt >= require_cnt)
					{						
						slot_button.normalSprite = "btn_check_0";
					}
					else
					{						
						slot_button.normalSprite = "btn_check_1";
					}

					//-------------------------------------------------
					slot_button.name = "SlotBtn_" + slot_num;
					
					// The delegate is bound by method name with one GameObject parameter set to
					// the button, so the method name string must match ClickSlotButton.
					EventDelegate SlotDelegate	= new EventDelegate(this, "ClickSlotButton");
					
					SlotDelegate.parameters[0]				= new EventDelegate.Parameter();
					SlotDelegate.parameters[0].obj			= slot_button.gameObject;
					SlotDelegate.parameters[0].expectedType = typeof(GameObject);
					
					EventDelegate.Add(slot_button.onClick, SlotDelegate);
				}
			}
		}
	}

	//----------------------------------------------------------------------
	void ClickSlotButton(GameObject obj)
	{
		m_ChoiceSlot = System.Convert.ToInt32(obj.name.Replace("SlotBtn_", string.Empty));

		int have_cnt	= MerchantManager.GetPtr().GetSlotHaveItemCount(m_ChoiceSlot);
		int require_cnt	= MerchantManager.GetPtr().GetSlotRequireItemCount(m_ChoiceSlot);

		// With enough items the reward is requested at no diamond cost; otherwise the shortfall
		// dialog offers to cover the difference.
		if (have_cnt >= require_cnt)
		{
			SendMerchantRewardPacket(m_ChoiceSlot, 0);
		}
		else
		{
			CreateNotEnoughBox();
		}
	}

	//----------------------------------------------------------------------
	void CreateNotEnoughBox()
	{
		// The popup is hidden while the shortfall dialog is open; CompleteWithDia sets alpha back
		// to 1.
		m_BoxPanel.alpha = 0.0f;

		GameObject box_object = new GameObject("NotEnoughBox");
				
		NotEnoughBox com = box_object.AddComponent(typeof(NotEnoughBox)) as NotEnoughBox;

		int have_cnt	= MerchantManager.GetPtr().GetSlotHaveItemCount(m_ChoiceSlot);
		int require_cnt	= MerchantManager.GetPtr().GetSlotRequireItemCount(m_ChoiceSlot);
		
		int item_id		= MerchantManager.GetPtr().GetSlotItemID(m_ChoiceSlot);

		switch (MerchantManager.GetPtr().GetSlotItemType(m_ChoiceSlot))
		{
		case ITEM_TYPE.RESOURCE:
			{
				List<KeyValuePair<ResourceItems, int>> res_list = new List<KeyValuePair<ResourceItems, int>>();
				
				// The amount passed is the shortfall, for example 5 needed and 2 owned gives 3.
				res_list.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)item_id, require_cnt - have_cnt));

				// Each item type goes in its own argument position, with the other two lists null;
				// item types other than these three create the object but never initialize it.
				com.InitNotEnoughBox(m_BoxPanel, 0, 0, null, res_list, null, CompleteWithDia);
			}
			break;
		case ITEM_TYPE.TOOL:
			{
				List<KeyValuePair<ToolItems, int>> res_list = new List<KeyValuePair<ToolItems, int>>();
				
				res_list.Add(new KeyValuePair<ToolItems, int>((ToolItems)item_id, require_cnt - have_cnt));

				com.InitNotEnoughBox(m_BoxPanel, 0, 0, null, null, res_list, CompleteWithDia);
			}
			break;
		case ITEM_TYPE.TREASURE:
			{
				List<KeyValuePair<TreasureItems, int>> res_list = new List<KeyValuePair<TreasureItems, int>>();
				
				res_list.Add(new KeyValuePair<TreasureItems, int>((TreasureItems)item_id, require_cnt - have_cnt));

				com.InitNotEnoughBox(m_BoxPanel, 0, 0, res_list, null, null, CompleteWithDia);
			}
			break;
		}
	}

	//----------------------------------------------------------------------
	void CompleteWithDia(int dia)
	{
		m_BoxPanel.alpha = 1.0f;

		SendMerchantRewardPacket(m_ChoiceSlot, dia);
	}

	//----------------------------------------------------------------------
	void SendMerchantRewardPacket(int slot, int dia)
	{
		Request req = new GameObject("Request").AddComponent<Request>();
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(slot, "slot");
		// The value is 0 for a plain item hand-in and the amount from the shortfall dialog when
		// diamonds cover it.
		req.JsonInsertInt(dia, "require_dia");
		
		req.JsonAsk(Network.CMD.MERCHANT_REWARD, false);

		req.RecvFun = RecvMerchantRewardPacket;
	}
	
	//----------------------------------------------------------------------
	void RecvMerchantRewardPacket(Request req)
	{
		JSONNode root = req.GetRecvBuf();
		
		int result = root["result"].AsInt;
		
		switch (result)
		{
		case 0:
			{
				Sound.Play(Sound.SND.GET);

				m_CompleteData		= root;

				//----------------------------------------------------------------------
				int pre_xp			= WorldManager.GetPtr().m_Chief.m_Exp.INT;
				// The floating reward amount is the server's new total minus the local total,
				// which is not updated yet. Local 1200 and server 1350 gives 150; the local value
				// is only set one second later in CompleteMerchantReward.
				int new_xp			= root["output"]["chief"]["exp"].AsInt;
				
				WorldManager.GetPtr().QuestRewardEffect(new Vector3(-60.0f, -110.0f, 0.0f), WorldManager.GetPtr().m_XpPos, new_xp - pre_xp, "icon_xp");
				
				int pre_gold		= WorldManager.GetPtr().m_Chief.m_Gold.INT;
				int new_gold		= root["output"]["chief"]["gold"].AsInt;
				
				WorldManager.GetPtr().QuestRewardEffect(new Vector3(+60.0f, -110.0f, 0.0f), WorldManager.GetPtr().m_GoldPos, new_gold - pre_gold, "icon_gold");

				// Merchant state is updated before UpdateSlot and UpdateButton so that both redraw
				// from the reply.
				MerchantManager.GetPtr().UpdateMerchantInfo(root);

				UpdateSlot();

				UpdateButton();

				//---------------------------------------------
				Invoke("CompleteMerchantReward", 1.0f);

				QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.TRADE, 11015, 1);
			}
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	//----------------------------------------------------------------------
	void CompleteMerchantReward()
	{
		// Reads the reply stored in m_CompleteData; this only runs after a successful reward reply
		// has set it.
		WorldManager.GetPtr().m_Chief.SetUpdateMoney(m_CompleteData["output"]);
		WorldManager.GetPtr().m_Chief.SetUpdateExp(m_CompleteData["output"]["chief"]["exp"].AsInt);
	}

	//----------------------------------------------------------------------
	void CompleteMerchantComplete()
	{
		// Applies money from the completion reply, then starts the close animation.
		WorldManager.GetPtr().m_Chief.SetUpdateMoney(m_CompleteData["output"]);

		Close();
	}

	//----------------------------------------------------------------------
	void SendMerchantCompletePacket()
	{
		Request req = new GameObject("Request").AddComponent<Request>();

		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");

		req.JsonAsk(Network.CMD.MERCHANT_COMPLETE, false);

		req.RecvFun = RecvMerchantCompletePacket;
	}

	//----------------------------------------------------------------------
	void RecvMerchantCompletePacket(Request req)
	{
		JSONNode root = req.GetRecvBuf();
		
		int result = root["result"].AsInt;
		
		switch (result)
		{
		case 0:
			{
				Sound.Play(Sound.SND.GET);

				MerchantManager.GetPtr().UpdateMerchantInfo(root);

				MerchantManager.GetPtr().LeftMerchantDino();

				// Stored for CompleteMerchantComplete, which runs one second later.
				m_CompleteData = root;
				
				int pre_dia = WorldManager.GetPtr().m_Chief.m_Dia.INT;
				int new_dia = root["output"]["chief"]["dia"].AsInt;
				
				// The diamond effect plays only for a positive gain; the diamond total itself is
				// applied through SetUpdateMoney after the delay.
				if (new_dia - pre_dia > 0)
					WorldManager.GetPtr().QuestRewardEffect(new Vector3(0.0f, -110.0f, 0.0f), WorldManager.GetPtr().m_DiaPos,
					                                        new_dia - pre_dia, "icon_dia");

				//---------------------------------------------
				Invoke("CompleteMerchantComplete", 1.0f);

				QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.MERCHANT);

				AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.MERCHANT_COMPLETE, 1);
			}
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
}
