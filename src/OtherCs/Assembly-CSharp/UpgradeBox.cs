/*
 * Shows the upgrade popup for a building, lists the next level's costs against what the chief
 * owns, and sends the upgrade request. InitUpgradeBox resets the shortage state. CreateScroll must
 * run before InitButton, because it sets m_NotEnough, which decides the accept button's sprite. On
 * accept, a shortage opens a NotEnoughBox that can pay with diamonds through CompleteWithDia;
 * otherwise the request goes out at once. A successful reply stores the new level, runs the
 * caller's callback, does per-building follow-ups (including a mart request for the harbor), and
 * closes the popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Called after a successful upgrade reply, once the building's new level has been stored.
/// </summary>
public delegate void UpgradeCallBackFunc ();

public class UpgradeBox : MonoBehaviour {
	/// <summary>
	/// Set by CreateScroll when any diamond, gold or resource cost exceeds what the chief holds;
	/// UpgradeBuilding reads it to choose between sending the request and opening NotEnoughBox.
	/// </summary>
	private bool m_NotEnough;
	/// <summary>
	/// Shortfalls, not totals: cost minus the amount held, left at 0 when there is enough.
	/// </summary>
	private int m_NotEnoughDia;
	private int m_NotEnoughGold;
	/// <summary>
	/// Per-resource shortfalls in recipe order, handed to NotEnoughBox.
	/// </summary>
	private List<KeyValuePair<ResourceItems, int>> m_NotEnoughResList;
	/// <summary>
	/// May be null; checked before it is called.
	/// </summary>
	private UpgradeCallBackFunc m_UpgradeFunc;
	
	private Building m_Building;
	
	private GameObject m_BoxObj;
	private GameObject m_BoxBgObj;
	/// <summary>
	/// This popup's own panel, hidden while NotEnoughBox is shown; m_ParentPanel is the caller's
	/// panel, restored to full alpha on close.
	/// </summary>
	private UIPanel m_BoxPanel;
	
	private UIPanel m_ParentPanel;

	// Use this for initialization
	void Start () {}
	// Update is called once per frame
	void Update () {}
	
	public void InitUpgradeBox(UIPanel panel, Building building, UpgradeCallBackFunc func)
	{
		m_UpgradeFunc = func;
		m_ParentPanel = panel;
		
		// Reset here because CreateScroll only ever sets the flag and adds to the list.
		m_NotEnough = false;
		m_NotEnoughDia = 0;
		m_NotEnoughGold = 0;
		m_NotEnoughResList = new List<KeyValuePair<ResourceItems, int>>();
		
		m_Building = building;
		GameObject obj = GameObject.Find("UI Root"); 
		m_BoxObj = Instantiate(Resources.Load ("Devil/Prefabs/BuildingPopup/UpgradeBox")) as GameObject;	
		m_BoxObj.transform.parent = obj.transform;
		m_BoxObj.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		m_BoxBgObj = GameObject.Find("UpgradeBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel> ();
		Extern.AppearBox (m_BoxBgObj);
		
		// Must run before InitButton, which reads the m_NotEnough value computed here.
		CreateScroll();
		LocalizationImg();
		InitButton();
		InitLabel();
		
		Extern.AddPopupList(m_BoxObj);
	}
	private void LocalizationImg()
	{
		UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite image in images)
		{
			if(image.name.Equals("BoxTitle") == true)
				image.spriteName = "title_storage_" + Extern.GetLanguage();
		}
	}
	private void InitLabel()
	{
		// The chief's VIP reward, used only to shorten the harbor values below.
		VipReward vip = Extern.m_Parse.GetVIPReward(WorldManager.GetPtr ().m_Chief.m_VipLv.INT);
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach(UILabel label in labels)
		{
			if (label.name.Equals("labelExplain") == true)
			{
				switch(m_Building.m_ID)
				{
					case BuildingNames.JURASSIC_MART_HALL:
						label.text = Extern.GetMsg ("UPGRADE_MARTHALL");
						break;
					case BuildingNames.HARBOR:
						label.text = Extern.GetMsg ("UPGRADE_MARTSHIP");
						break;
					case BuildingNames.GOLD_MINE:
						label.text = Extern.GetMsg ("COLLECT_GOLD");
						break;
					default:
						label.text = Extern.GetMsg ("UPGRADE_INVEN");
						break;
				}
			}
			if (label.name.Equals("Before") == true)
			{
				// Shows the current level's value. For the harbor it is reduced by MartReduce
				// times 60 and formatted as a time; with 3600 and MartReduce 10 the label shows
				// the time for 3000. For the gold mine it is shown as 60 times the stored value.
				int volume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
				switch(m_Building.m_ID)
				{
					case BuildingNames.HARBOR:
						volume -= (vip.MartReduce * 60);
						label.text = Extern.GetStringTime (volume);
						break;
					case BuildingNames.GOLD_MINE:
						volume *= 60;
						label.text = volume.ToString ();
						break;
					default:
						label.text = volume.ToString ();
						break;
				}
			}
			if (label.name.Equals("After") == true)
			{
				int max_lv = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_Building.m_ID);
				int volume = 0;
				// At or past the max level there is no next level, so After repeats the current
				// level's value instead of reading level+1.
				if(max_lv <= m_Building.m_Lv)
				{
					volume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
				}
				else
				{
					volume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv + 1);
				}
				switch(m_Building.m_ID)
				{
					case BuildingNames.HARBOR:
						volume -= (vip.MartReduce * 60);
						label.text = Extern.GetStringTime (volume);
						break;
					case BuildingNames.GOLD_MINE:
						volume *= 60;
						label.text = volume.ToString ();
						break;
					default:
						label.text = volume.ToString ();
						break;
				}
			}
		}
	}
	private void DeleteUpgradeBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy (m_BoxObj);
		Destroy (this.gameObject);
	}
	private void InitButton()
	{
		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach(UIButton btn in buttons)
		{
			if (btn.name.Equals ("AcceptBtn") == true)
			{
				// Accept stays clickable when resources are short; only its sprite changes, and
				// UpgradeBuilding then opens NotEnoughBox instead.
				if(m_NotEnough == true)
					btn.normalSprite = "btn_not";
				
				EventDelegate ed = new EventDelegate (UpgradeBuilding);
				EventDelegate.Add (btn.onClick, ed);
			}
			
			if (btn.name.Equals ("CancelBtn") == true)
			{
				EventDelegate ed = new EventDelegate (Close);
				EventDelegate.Add (btn.onClick, ed);
			}
		}
	}
	private void UpgradeBuilding()
	{
		int max_lv = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_Building.m_ID);
		// At max level the accept click does nothing.
		if(m_Building.m_Lv >= max_lv)
			return;

		if(m_NotEnough == false)
		{
			// Nothing is short, so 0 is sent as require_dia.
			SendBuildingUpgradePacket(m_Building.m_Lv + 1, 0);
		}
		else
		{
			CreateNotEnoughBox();
		}
	}
	void CreateNotEnoughBox()
	{
		// Hides this popup while the shortage popup is open; the panel is handed to NotEnoughBox.
		m_BoxPanel.alpha = 0.0f;
		GameObject temp_obj = new GameObject("NotEnoughBox");
		NotEnoughBox not_enough_box = temp_obj.AddComponent(typeof(NotEnoughBox)) as NotEnoughBox;
		// Passes the diamond and gold shortfalls and the resource shortfall list; when the user
		// pays, CompleteWithDia receives the diamond amount.
		not_enough_box.InitNotEnoughBox(m_BoxPanel, m_NotEnoughDia, m_NotEnoughGold, null, m_NotEnoughResList, null, new NotEnoughBoxFunc(CompleteWithDia));
	}
	void CompleteWithDia(int dia)
	{
		// Same request as a normal upgrade, but carrying the diamond amount from NotEnoughBox as
		// require_dia.
		SendBuildingUpgradePacket(m_Building.m_Lv + 1, dia);
	}
	private void Close()
	{
		// Skips closing if the background was not found at init.
		if(m_BoxBgObj)
		{
			m_ParentPanel.alpha = 1.0f;
			Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteUpgradeBox");
		}
	}
	void CreateScroll()
	{
		UIScrollView scroll_view = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
		// Costs come from the recipe for the next level, level+1, compared against the chief's
		// current holdings.
		UpgradeRecipe recipe = Extern.m_Parse.GetBuildingUpgrade(m_Building.m_ID, m_Building.m_Lv + 1);
		int slot = 0;
		
		// Each cost type takes a slot only when present, in the order diamonds, gold, then
		// resources. For example, a recipe needing 50 diamonds with 30 held records a shortfall of
		// 20 and shows 50 in red with the cell flagged false.
		if(recipe.ExpandDia > 0)
		{
			if(WorldManager.GetPtr().m_Chief.m_Dia.INT < recipe.ExpandDia)
			{
				m_NotEnoughDia = recipe.ExpandDia - WorldManager.GetPtr().m_Chief.m_Dia.INT;
				m_NotEnough = true;
				Extern.SetScrollCell (slot, "[FF0000]" + recipe.ExpandDia + "[-]", grid, "icon_dia", false, 1.0f, 1.0f);
			}
			else
			{
				Extern.SetScrollCell (slot, "x" + recipe.ExpandDia, grid, "icon_dia", true, 1.0f, 1.0f);
			}
			
			++slot;
		}
		if(recipe.ExpandGold > 0)
		{
			if(WorldManager.GetPtr().m_Chief.m_Gold.INT < recipe.ExpandGold)
			{
				m_NotEnoughGold = recipe.ExpandGold - WorldManager.GetPtr().m_Chief.m_Gold.INT;
				m_NotEnough = true;
				Extern.SetScrollCell (slot, "[FF0000]" + recipe.ExpandGold + "[-]", grid, "icon_gold", false, 1.0f, 1.0f);
			}
			else
			{
				Extern.SetScrollCell (slot, "x" + recipe.ExpandGold, grid, "icon_gold", true, 1.0f, 1.0f);
			}
			
			++slot;
		}
		// With 3 held of 5 needed, the shortfall 2 is recorded and the cell reads 3/5, with "3/"
		// in red.
		for(int i = 0; i < recipe.ExpandRes.Count; ++i)
		{
			GameObject req_cell = null;
			
			int icon_id = System.Convert.ToInt32(recipe.ExpandRes [i].Key);
			int resource_val = WorldManager.GetPtr ().m_Chief.GetResourceItemCount(recipe.ExpandRes [i].Key);
			if(resource_val < recipe.ExpandRes [i].Value)
			{
				int dif_val = recipe.ExpandRes [i].Value - resource_val;
				m_NotEnoughResList.Add (new KeyValuePair<ResourceItems, int> (recipe.ExpandRes [i].Key, dif_val));
				m_NotEnough = true;
				
				string info = "[FF0000]" + resource_val + "/[-]" + recipe.ExpandRes [i].Value;
				req_cell = Extern.SetScrollCell (slot, info, grid, "icon_" + icon_id, false, 1.0f, 1.0f);
			}
			else
			{
				string info = resource_val + "/" + recipe.ExpandRes [i].Value;
				req_cell = Extern.SetScrollCell (slot, info, grid, "icon_" + icon_id, true, 1.0f, 1.0f);
			}
			
			//리소스 드랍 위치 등록
			WorldManager.GetPtr ().ResourceDropPlace(req_cell.GetComponentInChildren<UIButton>(), icon_id);

			++slot;
		}
		
		// Layout and refresh run once all cells are added, so the grid places its final children;
		// dragging is then disabled when the content fits.
		grid.Reposition ();
		panel.Refresh ();

		scroll_view.disableDragIfFits = true;
	}
	public void SendBuildingUpgradePacket(int lv, int dia)
	{
		// Each request gets its own new GameObject carrying a Request component; the reply comes
		// back through RecvFun.
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString (Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt ((int)m_Building.m_ID, "building_id");
		req.JsonInsertInt (lv, "level");
		req.JsonInsertInt (dia, "require_dia");
		req.JsonAsk (Network.CMD.BUILDING_UPGRADE, false);
		req.RecvFun = RecvBuildingUpgradePacket;
	}
	private void RecvBuildingUpgradePacket(Request req)
	{
		JSONNode packet_node = req.GetRecvBuf ();

		// Any result other than SUCCESS goes to NetError and leaves the popup open and the level
		// unchanged.
		int result = packet_node["result"].AsInt;
		switch (result) 
		{
		case (int)Network.CMD_RESULT.SUCCESS:
			// Money totals from the reply are applied before the building's level.
			WorldManager.GetPtr ().m_Chief.SetUpdateMoney(packet_node["output"]);
			{
				JSONNode building_node = packet_node["output"]["building"];
				// The level is taken from the server reply rather than incremented locally.
				m_Building.m_Lv = building_node ["level"].AsInt;
				if(m_UpgradeFunc != null)
					m_UpgradeFunc();
				// Each listed building triggers its own quest check, completion popup and
				// analytics event. Both warehouses also recheck their inventory fill and count the
				// inventory-upgrade achievement. Other buildings skip all of this but still close.
				switch (m_Building.m_ID) 
				{
				case BuildingNames.RESOURCE_WAREHOUSE:
					WorldManager.GetPtr ().m_ResourceInven.CheckInvenPercent ();
					AchieveManager.GetPtr ().CheckAchievement (ACHIEVE_TYPE.INVEN_UPGRADE, 1);
					QuestManager.GetPtr ().CheckMainQuest (MAIN_QUEST_TYPE.RES_INVEN_UPGRADE, 11003, 1);
					WorldManager.GetPtr ().CreateUpgradeCompleteBox (m_Building);
					GoogleAnalyticsManager.GetPtr ().LogEvent ("업그레이드", "자원창고", "레벨->" + m_Building.m_Lv, 1);
					break;
				case BuildingNames.TOOL_WAREHOUSE:
					WorldManager.GetPtr ().m_ToolInven.CheckInvenPercent ();
					AchieveManager.GetPtr ().CheckAchievement (ACHIEVE_TYPE.INVEN_UPGRADE, 1);
					QuestManager.GetPtr ().CheckMainQuest (MAIN_QUEST_TYPE.TOOL_INVEN_UPGRADE, 11004, 1);
					WorldManager.GetPtr ().CreateUpgradeCompleteBox (m_Building);
					GoogleAnalyticsManager.GetPtr ().LogEvent ("업그레이드", "도구창고", "레벨->" + m_Building.m_Lv, 1);
					break;
				case BuildingNames.HARBOR :
					QuestManager.GetPtr().CheckMainQuest (MAIN_QUEST_TYPE.HARBOR_UPGRADE, 11002, 1);
					// Requests mart data again so the stored ship time is refreshed.
					SendMartPacket();
					WorldManager.GetPtr ().CreateUpgradeCompleteBox (m_Building);
					GoogleAnalyticsManager.GetPtr().LogEvent ("업그레이드", "선착장", "레벨->" + m_Building.m_Lv, 1);
					break;
				case BuildingNames.GOLD_MINE:
					WorldManager.GetPtr ().CreateUpgradeCompleteBox (m_Building);
					WorldManager.GetPtr ().m_GoldMine.SetGoldMineLocalPush();
					QuestManager.GetPtr ().CheckMainQuest (MAIN_QUEST_TYPE.GOLD_MINE_UPGRADE, 11008, 1);
					GoogleAnalyticsManager.GetPtr().LogEvent ("업그레이드", "사금광산", "레벨->" + m_Building.m_Lv, 1);
					break;
				case BuildingNames.JURASSIC_MART_HALL:
					QuestManager.GetPtr().CheckMainQuest (MAIN_QUEST_TYPE.MART_UPGRADE, 11001, 1);
					WorldManager.GetPtr ().CreateUpgradeCompleteBox (m_Building);
					GoogleAnalyticsManager.GetPtr().LogEvent ("업그레이드", "마트", "레벨->" + m_Building.m_Lv, 1);
					break;
				}
				
				// Closes only on success, after the callback and follow-ups have run.
				Close();
				
			}
			break;
		default:
			Network.GetPtr ().NetError (result);
			break;
		}
	}
	
	private void SendMartPacket()
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString (Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonAsk (Network.CMD.MART, false);
		req.RecvFun = RecvMartPacket;
	}
	private void RecvMartPacket(Request req)
	{
		JSONNode packet_node = req.GetRecvBuf ();
		int result = packet_node["result"].AsInt;
		switch (result) 
		{
		case (int)Network.CMD_RESULT.SUCCESS :
			// Server time is set first. The ship time is then parsed as yyyy-MM-dd HH:mm:ss with
			// the invariant culture, and any other format makes ParseExact throw.
			Extern.SetServerTime(packet_node["output"]["datetime"].Value);
			MartManager.GetPtr().m_ShipTime = DateTime.ParseExact(packet_node["output"]["ship"].Value, "yyyy-MM-dd HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture);
			break;
		// MART_SHIP is treated as a non-error result and changes nothing.
		case (int)Network.CMD_RESULT.MART_SHIP :
			break;
		default :
			Network.GetPtr ().NetError (result);
			break;
		}
	}
}
