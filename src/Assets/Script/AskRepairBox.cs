/*
 * Shows a popup asking the player to repair a building, lists the gold and resource costs, and
 * sends the repair request to the server. InitAskRepairBox must run first: it builds the prefab
 * under "UI Root" and then calls CreateScroll. CreateScroll fills the cost cells and sets
 * m_NotEnough, m_NotEnoughGold and m_NotEnoughResList, and InitButton and AcceptRepair read those
 * values afterwards. Accepting sends the request with zero diamonds. When something is short,
 * accepting opens a NotEnoughBox instead, and its callback resends the request with the diamond
 * amount it passes back. A successful reply removes the repair mark, closes the popup, and gives
 * the building a finish time and a timer gauge.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class AskRepairBox : MonoBehaviour {

	/// <summary>
	/// Set to true by CreateScroll when the chief's gold or any resource is below the building's
	/// open cost. It picks the Accept button sprite and the path AcceptRepair takes.
	/// </summary>
	private bool m_NotEnough;
	/// <summary>
	/// Gold still missing. For example, a cost of 500 with 320 held gives 180.
	/// </summary>
	private int m_NotEnoughGold;
	/// <summary>
	/// Holds one entry for each short resource with the missing amount, and is handed to
	/// NotEnoughBox.
	/// </summary>
	private List<KeyValuePair<ResourceItems, int>> m_NotEnoughResList;
	private Building m_Building;
	private GameObject m_BoxObj;
	private GameObject m_BoxBgObj;
	private UIPanel m_BoxPanel;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Entry point. It resets the shortage state before CreateScroll recomputes it. The call order
	/// below matters because InitButton reads m_NotEnough, which only CreateScroll sets.
	/// </summary>
	public void InitAskRepairBox(Building building)
	{
		m_NotEnough = false;
		m_NotEnoughGold = 0;
		m_NotEnoughResList = new List<KeyValuePair<ResourceItems, int>>();
		m_Building = building;

		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/AskRepairBox"));
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1f, 1f, 1f);
		
		// Looked up by name across the whole scene, so the instantiated prefab must contain an
		// object with this name. It is also the object that the appear and disappear animations
		// run on.
		m_BoxBgObj = GameObject.Find("AskRepairBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		
		Extern.AppearBox(m_BoxBgObj);

		CreateScroll();
		LocalizationImg();
		InitButton();
		InitLabel();
		
		// Registered in the popup list here; DeleteAskRepairBox removes it again.
		Extern.AddPopupList(m_BoxObj);
	}

	private void LocalizationImg()
	{
		UISprite[] sprite = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach (UISprite spriteObj in sprite)
		{
			if(spriteObj.name.Equals("BoxTitle"))
			{
				spriteObj.spriteName = "title_repair_" + Extern.GetLanguage();
			}
		}
	}

	/// <summary>
	/// Its name is passed as a string to Extern.DisAppearBox, so renaming this method breaks the
	/// close path. The success reply also calls it directly.
	/// </summary>
	private void DeleteAskRepairBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		
		Extern.DestroyExplainBox();
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}

	private void InitButton()
	{
		UIButton[] button = m_BoxObj.GetComponentsInChildren<UIButton>();
		
		foreach(UIButton buttonObj in button)
		{
			if(true == buttonObj.name.Equals("AcceptBtn"))
			{
				// Changes only the look of the button. The click handler is attached either way,
				// and AcceptRepair branches on the shortage itself.
				if(true == m_NotEnough)
				{
					buttonObj.normalSprite = "btn_not";
				}
				
				EventDelegate acceptRepairDelegate = new EventDelegate(AcceptRepair);
				EventDelegate.Add(buttonObj.onClick, acceptRepairDelegate);
			}
			if(true == buttonObj.name.Equals("CancelBtn"))
			{
				EventDelegate cancelRepairDelegate = new EventDelegate(CancelRepair);
				EventDelegate.Add(buttonObj.onClick, cancelRepairDelegate);
			}
		}
	}

	private void InitLabel()
	{
		UILabel[] label = m_BoxObj.GetComponentsInChildren<UILabel>();
		
		foreach(UILabel labelObj in label)
		{
			if(labelObj.name.Equals("labelExplain"))
			{
				// The ASK_REPAIR message is a format string whose {0} receives the building name.
				labelObj.text = string.Format(Extern.GetMsg("ASK_REPAIR"), m_Building.m_szName);
			}
			if(labelObj.name.Equals("labelOpenTime"))
			{
				labelObj.text = Extern.GetStringTime(m_Building.m_OpenTime);
			}
		}
	}

	/// <summary>
	/// When nothing is short, it advances the tutorial if one is running and sends with 0 diamonds.
	/// When something is short during the tutorial, it advances the page and closes without
	/// sending; outside the tutorial it offers the NotEnoughBox.
	/// </summary>
	private void AcceptRepair()
	{
		if (false == m_NotEnough)
		{
			if(null != WorldManager.GetPtr().m_TutorialManager)
			{
				WorldManager.GetPtr().m_TutorialManager.NextPage();
			}
			SendBuildingRepairPacket(0);
		}
		else
		{
			if(null != WorldManager.GetPtr().m_TutorialManager)
			{
				WorldManager.GetPtr().m_TutorialManager.NextPage();
			
				if(m_BoxBgObj)
				{
					Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteAskRepairBox");
				}
			}
			else
			{
				CreateNotEnoughBox();
			}
		}
	}
	
	private void CreateNotEnoughBox()
	{
		// Hides this popup through its alpha rather than destroying it, and the panel is handed on
		// to NotEnoughBox.
		m_BoxPanel.alpha = 0f;
		
		GameObject obj = new GameObject ("NotEnoughBox");
		NotEnoughBox box = obj.AddComponent (typeof(NotEnoughBox)) as NotEnoughBox;
		// NotEnoughBox calls CompleteWithDia with a diamond count, which becomes require_dia in
		// the repair request.
		box.InitNotEnoughBox(m_BoxPanel, 0, m_NotEnoughGold, null, m_NotEnoughResList, null, CompleteWithDia);
	}
	
	private void CompleteWithDia(int dia)
	{
		SendBuildingRepairPacket(dia);
	}
	
	private void CancelRepair()
	{
		// While the tutorial runs and the chief is below level 3, Cancel does nothing, which keeps
		// the player in this box.
		if(null != WorldManager.GetPtr().m_TutorialManager)
		{
			if(WorldManager.GetPtr().m_Chief.m_Lv.INT < 3)
			{
				return;
			}
			WorldManager.GetPtr().m_TutorialManager.NextPage();
		}
		
		if(m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteAskRepairBox");
		}
	}

	private void CreateScroll()
	{
		UIScrollView uiScrollview = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid uiGrid = m_BoxObj.GetComponentInChildren<UIGrid>();
		// GetComponentInChildren also checks the root object itself, so this can return the box's
		// own UIPanel.
		UIPanel m_ItemCellPanel = m_BoxObj.GetComponentInChildren<UIPanel>();
		
		int count = 0;
		// A gold cell is added only for a positive cost. The count variable is the running cell
		// index shared with the resource loop.
		if(m_Building.m_OpenGold > 0)
		{
			if (WorldManager.GetPtr().m_Chief.m_Gold.INT < m_Building.m_OpenGold)
			{
				m_NotEnoughGold = m_Building.m_OpenGold - WorldManager.GetPtr().m_Chief.m_Gold.INT;
				m_NotEnough = true;

				// "[FF0000]...[-]" is NGUI colour markup. When gold is short, the full cost is
				// shown in red.
				Extern.SetScrollCell(count, "[FF0000]" + m_Building.m_OpenGold.ToString() + "[-]", uiGrid, "icon_gold", false, 1f, 1f);
			}
			else
			{
				Extern.SetScrollCell(count, "x" + m_Building.m_OpenGold.ToString(), uiGrid, "icon_gold", true, 1f, 1f);
			}
			
			count++;
		}
		
		for (int i = 0; i < m_Building.m_OpenResList.Count; i++)
		{
			GameObject btnObj = null;
			// The resource enum value doubles as the icon number; for example, a key with value 3
			// gives "icon_3".
			int img_num = System.Convert.ToInt32(m_Building.m_OpenResList[i].Key);
			int curCount = WorldManager.GetPtr().m_Chief.GetResourceItemCount(m_Building.m_OpenResList[i].Key);

			if (curCount < m_Building.m_OpenResList[i].Value)
			{
				// For example, needing 5 while holding 2 records a shortfall of 3, and the label
				// reads a red "2/" followed by "5".
				int subCount = m_Building.m_OpenResList[i].Value - curCount;
				m_NotEnoughResList.Add(new KeyValuePair<ResourceItems, int>(m_Building.m_OpenResList[i].Key, subCount));
				m_NotEnough = true;
				
				string cntStr = "[FF0000]" + curCount + "/[-]" + m_Building.m_OpenResList[i].Value;
				btnObj = Extern.SetScrollCell(count, cntStr, uiGrid, "icon_" + img_num, false, 1f, 1f);
			}
			else
			{
				string cntStr = curCount + "/" + m_Building.m_OpenResList[i].Value;
				btnObj = Extern.SetScrollCell(count, cntStr, uiGrid, "icon_" + img_num, true, 1f, 1f);
			}
			// Relies on SetScrollCell returning the cell object that contains a UIButton.
			WorldManager.GetPtr().ResourceDropPlace(btnObj.GetComponentInChildren<UIButton>(), img_num);
			
			count++;
		}
		
		// Repositions once after every cell exists; drag is disabled when all cells fit.
		uiGrid.Reposition();
		m_ItemCellPanel.Refresh();
		uiScrollview.disableDragIfFits = true;
	}
	
	/// <summary>
	/// dia is 0 from AcceptRepair, or the amount NotEnoughBox returns. Each call creates its own
	/// Request object, and its reply goes to RecvBuildingRepairPacket.
	/// </summary>
	private void SendBuildingRepairPacket(int dia)
	{
		GameObject obj = new GameObject ("Request");
		Request req = (Request)obj.AddComponent ("Request");
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt((int)m_Building.m_ID, "building_id");
		req.JsonInsertInt(dia, "require_dia");
		
		req.JsonAsk(Network.CMD.BUILDING_REPAIR, false);
		req.RecvFun = RecvBuildingRepairPacket;
	}
	
	private void RecvBuildingRepairPacket(Request req)
	{
		JSONNode recvBuf = req.GetRecvBuf();
		// A result of RESULT.NONE means success; any other code goes to NetError.
		int result = recvBuf["result"].AsInt;
		
		switch (result)
		{
		case (int) Network.RESULT.NONE:
		
			m_Building.DeleteRepairMark();
			
			// Destroy in Unity takes effect at the end of the frame, so the rest of this case
			// still runs on valid fields.
			DeleteAskRepairBox();
			
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvBuf ["output"]);
			m_Building.SetMotion(BuildingState.REPAIR);
			
			WorldManager.GetPtr().m_Chief.SetUpdateMoney (recvBuf ["output"]);
			JSONNode buildingData = recvBuf["output"]["building"];
			Extern.SetServerTime(buildingData["datetime"].Value);
			// The finish time must match "yyyy-MM-dd HH:mm:ss" exactly under the invariant
			// culture; any other format throws a FormatException.
			m_Building.m_FinishTime = System.DateTime.ParseExact(buildingData["finish"].Value,
			                                                "yyyy-MM-dd HH:mm:ss",
			                                                System.Globalization.CultureInfo.InvariantCulture);
			
			m_Building.CreateTimeGage();
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
}
