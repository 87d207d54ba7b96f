/*
 * Runs the tool-production popup for a building. It builds a box prefab, fills three production
 * slots from the building's worker list, and lists the tools the building makes as scroll-view
 * cells. It sends server requests to assign a worker to a tool, to finish slot 0 early with
 * diamonds, or to unlock the next slot. InitProductBox must run first because it sets m_Building,
 * m_WorkerList, m_ProductFunc, m_Slot and m_BoxPanel, which Update and every handler read. Each
 * reply callback updates the shared m_Slot, m_Choice or building level and then redraws through
 * UpdateSlot. Closing plays the background's disappear animation and then destroys both the box
 * and this component.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

/// <summary>
/// Holds the data and widget references for one production slot. m_ProductID is -1 when the slot
/// holds no product, and CreateSlot fills the UI fields from the slot prefab.
/// </summary>
public class PRODUCT_SLOT
{
	public UISprite m_SlotBg;
	public int m_ProductID;
	public Worker m_Worker;
	public SLOT_STATE m_State;
	public UISprite m_OpenCost;
	public UITexture m_WorkerIcon;
	public UITexture m_ProductIcon;
	public UILabel m_labelWorkTime;
	public UILabel m_labelCost;
}
/// <summary>
/// InitSlot sets CLOSE, OPEN or EMPLOY from the open count and the worker list. A successful
/// worker-tool reply sets RESERVEATION. An upgrade reply turns the clicked CLOSE slot into OPEN.
/// </summary>
public enum SLOT_STATE
{
	CLOSE = 0,
	OPEN = 1,
	EMPLOY = 2,
	RESERVEATION = 3
}

public class ProductBox : MonoBehaviour {
	/// <summary>
	/// This many slots are always created whatever the building level. Slots at or beyond the open
	/// count from GetUpgradeVolumes stay CLOSE.
	/// </summary>
	const int MAX_SLOT = 3;
	
	Building m_Building;
	/// <summary>
	/// ProductClick searches only slot indices below this count, and a successful slot upgrade
	/// increments it.
	/// </summary>
	int m_OpenSlot;
	/// <summary>
	/// Parsed from the last clicked slot's name and kept so the upgrade reply knows which slot to
	/// mark OPEN.
	/// </summary>
	int m_OpenSlotIndex;
	GameObject m_BoxObj;
	GameObject m_BoxBgObj;
	UIPanel m_BoxPanel;
	List<Worker>		m_WorkerList;
	List<PRODUCT_SLOT> 	m_Slot;
	ProductBoxFunc 		m_ProductFunc;

	UISprite m_CompleteBtnSprite;
	UIButton m_CompleteBtn;
	UILabel m_CompleteCost;
	
	/// <summary>
	/// Holds the pending assignment (product, worker, slot) between ProductClick, the not-enough
	/// box callback and the worker-tool reply.
	/// </summary>
	CHOICE m_Choice;
	/// <summary>
	/// Rebuilt on every CheckInven call, so it describes only the last product checked.
	/// </summary>
	List<KeyValuePair<ResourceItems,int>> m_NotEnoughResList;
	/// <summary>
	/// Contains only the check buttons of tools the chief's level unlocks; UpdateCellBtn recolors
	/// these.
	/// </summary>
	List<UIButton> m_CellBtnList;
	
	void Start () 
	{

	}
	
	void Update () 
	{
		// Clicks are tested only while the panel is fully visible, and the child boxes set alpha
		// to 0. A zero-direction 2D raycast returns the collider under the point.
		if (Input.GetMouseButtonDown(0) && m_BoxPanel.alpha == 1.0f)
		{
			Vector3 pos = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
			RaycastHit2D hit = Physics2D.Raycast( pos, Vector2.zero );

			if (hit.collider != null)
			{
				CheckClickSlot(hit.collider.gameObject);
			}
		}
		// Runs every frame so slot 0's countdown and diamond cost stay current.
		UpdateCompleteButton();
	}

	void CheckClickSlot(GameObject obj)
	{
		// Slot clicks are ignored whenever a tutorial manager exists.
		if(WorldManager.GetPtr().m_TutorialManager)
			return;

		if(obj.name.Contains("slot_") == false)
			return ;

		// CreateSlot names slots "slot_" plus their index, so stripping the prefix gives the
		// index.
		m_OpenSlotIndex = System.Convert.ToInt32(obj.name.Replace("slot_", string.Empty));

		if(m_Slot[m_OpenSlotIndex].m_State == SLOT_STATE.CLOSE)
		{
			// Only the first closed slot offers an unlock. With 2 slots open, GetUpgradeVolumes
			// gives 2 and only slot_2 prompts; clicking a later closed slot does nothing.
			int open_cnt = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
			if(m_OpenSlotIndex == open_cnt)
			{
				Extern.ConfirmBox(Extern.GetMsg("UPGRADE_SLOT"), UpgradeSlot, null);
			}
		}
	}

	void UpgradeSlot()
	{
		// The cost comes from the next level's recipe. Diamonds win when ExpandDia is positive,
		// otherwise gold is used. If both are zero, no request is sent, and both branches pass 0
		// as require_dia.
		UpgradeRecipe rcp = Extern.m_Parse.GetBuildingUpgrade(m_Building.m_ID, m_Building.m_Lv+1);
		if(rcp.ExpandDia > 0)
		{
			if(WorldManager.GetPtr().m_Chief.IsEnoughDia(rcp.ExpandDia))
				SendBuildingUpgradePacket(m_Building.m_Lv+1, 0);
		}
		else if(rcp.ExpandGold > 0){
			if(WorldManager.GetPtr().m_Chief.IsEnoughGold(rcp.ExpandGold))
				SendBuildingUpgradePacket(m_Building.m_Lv+1, 0);
		}
	}
	
	/// <summary>
	/// The factory string picks a fixed title, and an unrecognized value leaves the title empty.
	/// </summary>
	public void InitProductBox(Building building, List<Worker> worker_list, ProductBoxFunc func, string factory)
	{
		string title = string.Empty;
		if(factory == "WorkShop")
		{
			title = "采矿工具工厂";
		}
		else if(factory == "WoodFactory")
		{
			title = "伐木工具工厂";
		}
		else if(factory == "Smithy")
		{
			title = "狩猎工具工厂";
		}
		else if(factory == "FarmTool")
		{
			title = "农场工具工厂";
		}
		
		Sound.Play(Sound.SND.TOOLBD);
		m_Building = building;
		m_CellBtnList = new List<UIButton>();
		m_NotEnoughResList = new List<KeyValuePair<ResourceItems, int>>();
		m_WorkerList = worker_list;
		m_ProductFunc = func;
		int open = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
		// Must precede CreateSlot, which indexes m_Slot for all MAX_SLOT entries.
		InitSlot(open);

		GameObject uiroot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/ProductBox")) as GameObject;
		m_BoxObj.transform.parent = uiroot.transform;
		m_BoxObj.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		// GameObject.Find searches the whole scene and returns the first object with this name,
		// expected to be the background inside the box just created.
		m_BoxBgObj = GameObject.Find("ProductBoxBg");
		
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		m_BoxObj.transform.Find("ProductBoxBg/LabelTitle").GetComponent<UILabel>().text = title;
		
		BuffManager.GetPtr().CheckBuff(m_Building.m_ID, m_BoxBgObj, new Vector3(-450,250,0));
		
		Extern.AppearBox(m_BoxBgObj);
		InitButton();
		CreateSlot();
		CreateScroll();

		// Registers the box in the shared popup list; DeleteProductBox removes it again.
		Extern.AddPopupList(m_BoxObj);
	}
	
	void InitSlot(int open)
	{
		m_OpenSlot = open;
		m_Slot = new List<PRODUCT_SLOT>();
		
		for(int i=0; i<MAX_SLOT; i++)
		{
			PRODUCT_SLOT s = new PRODUCT_SLOT();
			s.m_ProductID = -1;
			s.m_Worker = null;
			s.m_State = SLOT_STATE.CLOSE;
			m_Slot.Add(s);
		}
		
		// Workers map to slots by list position. With two workers and three open slots, slots 0
		// and 1 become EMPLOY and slot 2 becomes OPEN.
		for(int i=0; i<open; i++)
		{
			Worker worker = GetSlotWorker(i);
			if(worker != null)
			{
				m_Slot[i].m_Worker = worker;
				m_Slot[i].m_ProductID = worker.GetProduct();
				m_Slot[i].m_State = SLOT_STATE.EMPLOY;
			}
			else
			{
				m_Slot[i].m_State = SLOT_STATE.OPEN;
			}
		}
	}
	
	Worker GetSlotWorker(int idx)
	{
		if(m_WorkerList.Count > idx)
			return m_WorkerList[idx];
		return null;
	}
	
	/// <summary>
	/// Reached by name from DisAppearBox after the close animation, or directly after a successful
	/// early completion. It destroys the prefab and this component's GameObject.
	/// </summary>
	void DeleteProductBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		m_Slot.Clear();
		m_Slot = null;
		
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Buttons are matched by name. If the prefab has no CompleteBtn, m_CompleteBtn stays null and
	/// UpdateCompleteButton returns at once.
	/// </summary>
	void InitButton()
	{
		UIButton[] btn_list = m_BoxObj.GetComponentsInChildren<UIButton>();

		foreach(UIButton btn in btn_list)
		{
			if(btn.name.Equals("CloseBtn"))
			{
				EventDelegate clk = new EventDelegate(ClickClose);
				EventDelegate.Add(btn.onClick, clk);
			}
			
			if(btn.name.Equals("CompleteBtn"))
			{
				m_CompleteBtn = btn;
				EventDelegate clk = new EventDelegate(CompleteNow);
				EventDelegate.Add(btn.onClick, clk);
				m_CompleteBtnSprite = btn.GetComponent<UISprite>();
				m_CompleteCost = btn.GetComponentInChildren<UILabel>();
			}
		}
	}
	
	void ClickClose()
	{
		// During a tutorial, closing is blocked except on page 15, where closing also advances the
		// tutorial.
		if(WorldManager.GetPtr().m_TutorialManager)
		{
			if(WorldManager.GetPtr().m_TutorialManager.m_CurPage != 15)
				return;
			WorldManager.GetPtr().m_TutorialManager.NextPage();
		}
		
		CloseProductBox();
	}
	
	void SendWorkerCompletePacket(int dia)
	{
		Request req = new GameObject("Request").AddComponent<Request>();
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		// Early completion always targets the worker in slot 0.
		req.JsonInsertInt(m_Slot[0].m_Worker.m_ID, "worker_id");
		req.JsonInsertInt(dia, "require_dia");
		req.JsonAsk(Network.CMD.WORKER_COMPLETE, false);
		req.RecvFun = RecvWorkerCompletePacket;
	}
	
	void RecvWorkerCompletePacket(Request req)
	{
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		switch(result)
		{
		case (int)Res.RET.SUCCESS:
			JSONNode output;
			Extern.SetServerTime(json["output"]["datetime"].Value);
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);
			output = json["output"]["worker"];
			int time = output["degree_time"].AsInt;
			
			// Every slot's worker has its finish time shifted by the same degree_time seconds. A
			// value of 60 moves each one minute later, and a negative value moves it earlier.
			for(int i=0; i<m_Slot.Count; i++)
			{
				if(m_Slot[i].m_Worker != null)
				{
					m_Slot[i].m_Worker.m_FinishTime = m_Slot[i].m_Worker.m_FinishTime.AddSeconds(time);
				}
			}
			
			// The popup is destroyed right after success, without a redraw.
			DeleteProductBox();
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	void CompleteNow()
	{
		if(WorldManager.GetPtr().m_TutorialManager)
		{
			return;
		}
		
		// The diamond cost comes from slot 0's remaining time, using the same call as the button
		// label. The analytics event is logged when the request is sent, before any reply.
		int DIA = Extern.GetDiaFromTime(m_Slot[0].m_Worker.m_FinishTime);
		if(WorldManager.GetPtr().m_Chief.IsEnoughDia(DIA))
		{
			SendWorkerCompletePacket(DIA);
			ToolRecipe rcp = Extern.m_Parse.GetToolRecipe((ToolItems)m_Slot[0].m_ProductID);
			GoogleAnalyticsManager.GetPtr().LogEvent("즉시완료", "건물:"+(int)m_Building.m_ID, "물품:"+rcp.ID, 1L);
		}
	}
	
	void UpdateCompleteButton()
	{
		if(m_CompleteBtn == null)
			return;
		
		// The button is active only while slot 0's worker is in EMPLOY state. Otherwise the
		// button, its cost and slot 0's timer text are cleared.
		if(m_Slot[0].m_Worker != null && m_Slot[0].m_Worker.m_State == WorkerState.EMPLOY)
		{
			m_CompleteBtn.enabled = true;
			m_CompleteBtn.isEnabled = true;
			m_CompleteBtnSprite.enabled = true;
			m_CompleteCost.text = "x" + Extern.GetDiaFromTime(m_Slot[0].m_Worker.m_FinishTime);
			m_Slot[0].m_labelWorkTime.text = Extern.GetRemainderTimeFromString(m_Slot[0].m_Worker.m_FinishTime);
			
			 // 시간 완료시 슬롯 새로고침
			 if(( Extern.GetRemainderTimeFromSecond(m_Slot[0].m_Worker.m_FinishTime) < 0 )
			 	&& ( m_Slot[0].m_Worker.m_State == WorkerState.EMPLOY ))
			 {
				 // Sorting before UpdateSlot makes the redraw show the worker that moved into slot
				 // 0.
				 SortSlot();
				 UpdateSlot();
			 }
		}
		else
		{
			m_CompleteBtn.isEnabled = false;
			m_CompleteBtnSprite.enabled = false;
			m_Slot[0].m_labelWorkTime.text = string.Empty;
			m_CompleteCost.text = string.Empty;
		}
	}
	
	/// <summary>
	/// Shifts the queue left by one: slot 1 moves into 0 and slot 2 into 1. The last slot gets no
	/// worker and product -1. Slot states are left unchanged.
	/// </summary>
	void SortSlot()
	{
		for(int i=0; i<MAX_SLOT-1; i++)
		{
			m_Slot[i].m_Worker = m_Slot[i+1].m_Worker;
			m_Slot[i].m_ProductID = m_Slot[i+1].m_ProductID;
		}
		
		m_Slot[MAX_SLOT-1].m_Worker = null;
		m_Slot[MAX_SLOT-1].m_ProductID = -1;
	}

	void CloseProductBox()
	{
		if(m_BoxBgObj)
		{
			// DisAppearBox calls DeleteProductBox by name on this GameObject, so teardown waits
			// for the animation.
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteProductBox");
		}
	}
	
	void CreateScroll()
	{
		
		// UI Element Search //
		UIScrollView scroll_view = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		// UI Element Search //
		
		// Cell Scroll View //
		for (int i=0; i<m_Building.m_ProductItem.Count; i++)
		{
			ToolRecipe product = default;

			// An item whose recipe lookup throws NotDefinedItemException gets no cell. Cell names
			// still use the loop index, so the "cell_" numbers can have gaps.
			try{ product = Extern.m_Parse.GetToolRecipe((ToolItems)m_Building.m_ProductItem[i]); }
			catch(NotDefinedItemException){ continue; }
			
			// uiGrid 객체 생성
			GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/ProductCell")) as GameObject;
			cell.name = "cell_"+i;
			cell.transform.parent = grid.gameObject.transform;
			cell.transform.localScale = Vector3.one;
			
			ItemStruct tool_struct	 = Extern.m_Parse.GetTool((ToolItems)m_Building.m_ProductItem[i]);
			int itemcnt				 = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)product.ID);

			UIButton[] uiBtn		 = cell.GetComponentsInChildren<UIButton>();
			UILabel[]  uiLabel		 = cell.GetComponentsInChildren<UILabel>();
			
			// Label Matching //
			foreach(UILabel lbl in uiLabel)
			{
				if(lbl.name.Equals("ProductCnt"))
				{
					// Shows the recipe's output count as adjusted by this building's buffs.
					lbl.text = BuffManager.GetPtr().BuffBonusCount(m_Building.m_ID, product.OutPut);	
				}
				if(lbl.name.Equals("HaveCnt"))
				{
					lbl.text = "x" + itemcnt;
				}
			}
			
			// Btn Matching //
			foreach(UIButton btn in uiBtn)
			{
				if(btn.name.Equals("CheckBtn"))
				{
					// Both buttons are renamed to "btn_" plus the tool ID. ProductClick, InfoClick
					// and UpdateCellBtn read the ID back from that name.
					btn.name = "btn_" + m_Building.m_ProductItem[i];
					
					UILabel blbl			= btn.GetComponentInChildren<UILabel>();
					// A locked tool (chief level below OpenLv) shows its required level and is
					// disabled. It is left out of m_CellBtnList, and its icon is greyed below.
					if(WorldManager.GetPtr().m_Chief.m_Lv.INT < tool_struct.OpenLv)
					{
						btn.normalSprite	= "btn_level";
						btn.isEnabled 		= false;
						blbl.text = "Lv"+ tool_struct.OpenLv;
					}
					else
					{
						blbl.text = string.Empty;
						// The check sprite reflects whether resources suffice. CheckInven also
						// refills m_NotEnoughResList as a side effect.
						if(CheckInven(m_Building.m_ProductItem[i]))
						{
							btn.normalSprite = "btn_check_0";
						}
						else
						{
							btn.normalSprite = "btn_check_1";
						}
						
						m_CellBtnList.Add(btn);
	
					}
					
					// Add Button Event //
					EventDelegate clickEvent 	= new EventDelegate(this, "ProductClick");
					clickEvent.parameters[0] 	= new EventDelegate.Parameter();
					clickEvent.parameters[0].obj = btn.gameObject;
					clickEvent.parameters[0].expectedType = typeof(GameObject);
					EventDelegate.Add(btn.onClick, clickEvent);
				}
				
				if(btn.name.Equals("InfoBtn"))
				{
					btn.name = "btn_" + m_Building.m_ProductItem[i];
					// Add Button Event //
					EventDelegate clickEvent 	= new EventDelegate(this, "InfoClick");
					clickEvent.parameters[0] 	= new EventDelegate.Parameter();
					clickEvent.parameters[0].obj = btn.gameObject;
					clickEvent.parameters[0].expectedType = typeof(GameObject);
					EventDelegate.Add(btn.onClick, clickEvent);
				}
			}
			
			// Texture Matching
			UITexture[] uiTexture = cell.GetComponentsInChildren<UITexture>();
			foreach(UITexture img in uiTexture)
			{
				if(img.name.Equals("Icon"))
				{
					Extern.ChangeUITextures(img, "Devil/Textures/ProductIcon/icon_" + m_Building.m_ProductItem[i]);
					if(WorldManager.GetPtr().m_Chief.m_Lv.INT < tool_struct.OpenLv)
					{
						img.color = new Color32(90,90,90,255);
					}
				}
			}
		}
		// The grid is laid out once after all cells exist, and dragging is turned off when the
		// content fits.
		grid.Reposition();
		scroll_view.ResetPosition();
		scroll_view.disableDragIfFits = true;
	}
	
	void SetProgressBarValue()
	{
		UIProgressBar progressBar = m_BoxObj.GetComponentInChildren<UIProgressBar>();
		// Resets the first progress bar found in the box to 0.
		progressBar.value = 0;
	}
	
	void ProductClick(GameObject obj)
	{
		Sound.Play(Sound.SND.DONE);
		bool bFullSlot = false;
		// The tool ID is parsed from the button name. In a tutorial, only page 9 with the first
		// mining tool proceeds.
		m_Choice.product_id = System.Convert.ToInt32(obj.name.Replace("btn_", string.Empty));

		if(WorldManager.GetPtr().m_TutorialManager)
		{
			if(WorldManager.GetPtr().m_TutorialManager.m_CurPage != 9)
				return ;
			if(m_Choice.product_id != (int)ToolItems.MINING_TOOL_ID01)
				return ;
			WorldManager.GetPtr().m_TutorialManager.NextPage();
		}
		
		// Only the first empty open slot is tried. With slots 0 and 1 filled and 3 open, slot 2 is
		// chosen. bFullSlot means a free slot was found, so LACK_SLOT appears only when every open
		// slot has a worker.
		for(int i=0; i<m_Slot.Count; i++)
		{
			if(i >= m_OpenSlot)
				break;
			
			if(m_Slot[i].m_Worker == null)
			{
				// The worker comes from a global idle lookup, not from m_WorkerList. If none is
				// idle, the popup closes and a lack-of-worker message shows.
				m_Choice.worker = Extern.GetIdleWorker();
				m_Choice.slot	= i;

				if(m_Choice.worker != null)
				{
					if(CheckInven(m_Choice.product_id))
					{
						SendWorkerToolPacket(m_Choice.worker.m_ID, m_Choice.product_id, 0);
					}
					else
					{
						// When resources are short, the not-enough box opens instead of a request.
						// Its diamond callback, CompleteWithDia, sends the same request with that
						// amount.
						CreateNotEnoughBox();
					}		
				}
				else
				{
					CloseProductBox();
					Extern.OkBox(Extern.GetMsg("LACK_WORKER"), null);
				}

				bFullSlot = true;
				break;
			}
		}
		
		if(bFullSlot == false)
		{
			Extern.OkBox(Extern.GetMsg("LACK_SLOT"), null);
		}
	}
	
	/// <summary>
	/// Compares the chief's count of each recipe resource with the amount needed. A need of 5 with
	/// 3 held records a shortfall of 2. Returns true when nothing is short, including for a recipe
	/// with no resources.
	/// </summary>
	bool CheckInven(int product_id)
	{
		bool bEnough = true;
		m_NotEnoughResList.Clear();
		ToolRecipe rcp = Extern.m_Parse.GetToolRecipe((ToolItems)product_id);
		
		for(int i=0; i<rcp.ResourceItem.Count; i++)
		{
			int count = WorldManager.GetPtr().m_Chief.GetResourceItemCount(rcp.ResourceItem[i].Key);
			int need = rcp.ResourceItem[i].Value;
			if(count < need)
			{
				bEnough = false;
				m_NotEnoughResList.Add(new KeyValuePair<ResourceItems, int>(rcp.ResourceItem[i].Key, need-count));
			}
		}
		return bEnough;
	}
	
	void CreateNotEnoughBox()
	{
		// Hides this popup while the child box is shown, and CompleteWithDia sets alpha back to 1.
		// The panel is also handed to the box.
		m_BoxPanel.alpha = 0;
		GameObject obj = new GameObject("NotEnoughBox");
		NotEnoughBox box = obj.AddComponent(typeof(NotEnoughBox)) as NotEnoughBox;
		box.InitNotEnoughBox(m_BoxPanel, 0, 0, null, m_NotEnoughResList, null, CompleteWithDia);
	}
	
	void CompleteWithDia(int dia)
	{
		m_BoxPanel.alpha = 1;
		SendWorkerToolPacket(m_Choice.worker.m_ID, m_Choice.product_id, dia);
		ToolRecipe rcp = Extern.m_Parse.GetToolRecipe((ToolItems)m_Choice.product_id);
		GoogleAnalyticsManager.GetPtr().LogEvent("즉시시작", "건물:"+(int)m_Building.m_ID, "물품:"+rcp.ID, 1L);
	}
	
	void InfoClick(GameObject obj)
	{
		int tool_id = System.Convert.ToInt32(obj.name.Replace("btn_", string.Empty));
		
		if(WorldManager.GetPtr().m_TutorialManager)
		{
			if(WorldManager.GetPtr().m_TutorialManager.m_CurPage != 3)
				return ;
			if(tool_id != (int)ToolItems.MINING_TOOL_ID01)
				return ;
			WorldManager.GetPtr().m_TutorialManager.NextPage();
		}

		Sound.Play(Sound.SND.DONE);
		// Hides this popup and hands the panel to the info box.
		m_BoxPanel.alpha = 0;
		GameObject obj2 = new GameObject("ToolInfoBox");
		ToolInfoBox box = (ToolInfoBox)obj2.AddComponent("ToolInfoBox");
		box.InitToolInfoBox(m_BoxPanel, tool_id, m_Building.m_ID);
	}

	/// <summary>
	/// Places one slot prefab per entry, 160 units apart, at x = -160, 0 and 160 for indices 0–2
	/// with y 160. The background sprite is the one whose name matches the slot's own "slot_i"
	/// name.
	/// </summary>
	void CreateSlot()
	{		
		for(int i=0; i<m_Slot.Count; i++)
		{
			GameObject slot = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/CloseSlot")) as GameObject;
			slot.name = "slot_" + i;
			slot.transform.parent = m_BoxBgObj.gameObject.transform;
			slot.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			slot.transform.localPosition = new Vector3(-160 + (i*160), 160.0f, -1.0f);
			
			UISprite[] sp		= slot.GetComponentsInChildren<UISprite>();
			foreach(UISprite sprite in sp)
			{
				if(sprite.name.Equals(slot.name))
				{
					m_Slot[i].m_SlotBg  = sprite;
				}
				
				if(sprite.name.Equals("OpenCost"))
				{
					m_Slot[i].m_OpenCost = sprite;
					m_Slot[i].m_labelCost = sprite.GetComponentInChildren<UILabel>();
				}
			}
			
			UITexture[] st		= slot.GetComponentsInChildren<UITexture>();
			foreach(UITexture texture in st)
			{
				if(texture.name.Equals("worker"))
				{
					m_Slot[i].m_WorkerIcon = texture;
				}
				if(texture.name.Equals("icon"))
				{
					m_Slot[i].m_ProductIcon = texture;
				}
			}
			UILabel[] lb		= slot.GetComponentsInChildren<UILabel>();
			foreach(UILabel label in lb)
			{
				if(label.name.Equals("WorkTime"))
				{
					m_Slot[i].m_labelWorkTime = label;
				}
			}
		}
		
		// UpdateSlot needs the widget references gathered above, so it runs last.
		UpdateSlot();
	}
	
	void UpdateSlot()
	{
		// Redraws every slot from its data. The worker icon shows only for EMPLOY or WAIT workers.
		// Slots after 0 show their product's full make time, while UpdateCompleteButton drives
		// slot 0's label.
		for(int i=0; i<m_Slot.Count; i++)
		{
			if(m_Slot[i].m_Worker == null)
			{
				m_Slot[i].m_WorkerIcon.enabled = false;
				m_Slot[i].m_labelWorkTime.text = string.Empty;
			}
			else
			{
				if(m_Slot[i].m_Worker.m_State == WorkerState.EMPLOY
					|| m_Slot[i].m_Worker.m_State == WorkerState.WAIT)
				{
					m_Slot[i].m_WorkerIcon.enabled = true;
					Extern.ChangeUITextures(m_Slot[i].m_WorkerIcon, "Devil/Textures/WorkerIcon/icon_head_" + m_Slot[i].m_Worker.m_ID, 0.7f);
				}
				else
				{
					m_Slot[i].m_WorkerIcon.enabled = false;
				}
				
				if(i != 0)
				{
					ToolRecipe rcp = Extern.m_Parse.GetToolRecipe((ToolItems)m_Slot[i].m_ProductID);
					int time = WorldManager.GetPtr().GetMakeTime(rcp.ID, ITEM_TYPE.TOOL, rcp.MakeTime);
					m_Slot[i].m_labelWorkTime.text = Extern.GetStringTime(time);
				}
			}
			
			if(m_Slot[i].m_ProductID == -1)
			{
				m_Slot[i].m_ProductIcon.enabled = false;
			}
			else
			{
				m_Slot[i].m_ProductIcon.enabled = true;
				Extern.ChangeUITextures(m_Slot[i].m_ProductIcon, "Devil/Textures/ProductIcon/icon_" + m_Slot[i].m_ProductID, 0.8f);
			}
			
			if(m_Slot[i].m_State != SLOT_STATE.CLOSE)
			{
				m_Slot[i].m_OpenCost.enabled = false;
				m_Slot[i].m_labelCost.text = string.Empty;
			}
			else
			{
				// A closed slot shows an unlock cost only when it is the next one to open.
				int open_cnt = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
				if(open_cnt == i)
				{
					m_Slot[i].m_OpenCost.enabled = true;
					// The cost is read from upgrade level i+1, so with one slot open, slot 1 shows
					// the level-2 recipe's cost, in diamonds if it has any, otherwise gold.
					UpgradeRecipe upgrade = Extern.m_Parse.GetBuildingUpgrade(m_Building.m_ID, i+1);
					if(upgrade.ExpandDia > 0)
					{
						m_Slot[i].m_labelCost.text = "x" + upgrade.ExpandDia;
					}
					else
					{
						m_Slot[i].m_labelCost.text = "x" + upgrade.ExpandGold;
					}
				}
				else
				{
					m_Slot[i].m_OpenCost.enabled = false;
					m_Slot[i].m_labelCost.text = string.Empty;
				}
			}
			
			// A filled slot 0 uses the "on" sprite and other filled slots use a second sprite. An
			// empty closed slot uses the locked sprite, and an empty open slot uses the plain one.
			if(m_Slot[i].m_ProductID != -1)
			{
				if(i == 0)
				{
					m_Slot[i].m_SlotBg.spriteName = "ui_forge_slot_on";
				}
				else
				{
					m_Slot[i].m_SlotBg.spriteName = "ui_forge_slot_1";
				}
			}
			else
			{
				if(m_Slot[i].m_State == SLOT_STATE.CLOSE)
				{
					m_Slot[i].m_SlotBg.spriteName = "ui_forge_slot_2";
				}
				else
				{
					m_Slot[i].m_SlotBg.spriteName = "ui_forge_slot_0";
				}
			}
		}
	}

	////////////////////////////////////////////////////////////////////////////////////
	public void SendBuildingUpgradePacket(int lv, int dia)
	{
		// m_OpenSlotIndex must already hold the clicked slot, because the reply uses it.
		Request req = new GameObject("Request").AddComponent<Request>();
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt((int)m_Building.m_ID, "building_id");
		req.JsonInsertInt(lv, "level");
		req.JsonInsertInt(dia, "require_dia");
		req.JsonAsk(Network.CMD.BUILDING_UPGRADE, false);
		req.RecvFun = RecvBuildingUpgradePacket;
	}
	
	void RecvBuildingUpgradePacket(Request req)
	{
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		switch(result)
		{
		case (int)Res.RET.SUCCESS:
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);
			JSONNode building = json["output"]["building"];
			// On success, the level comes from the server, the clicked slot becomes OPEN and the
			// open count rises by one before the redraw.
			m_Building.m_Lv = building["level"].AsInt;
			m_Slot[m_OpenSlotIndex].m_State = SLOT_STATE.OPEN;
			m_OpenSlot++;
			UpdateSlot();
			GoogleAnalyticsManager.GetPtr().LogEvent("슬롯확장", "건물:"+m_Building.m_ID, "Lv:"+m_Building.m_Lv, 1L);
			break;
		default:
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	public void SendWorkerToolPacket(int worker_id, int tool_id, int require_dia)
	{
		/*
			INPUT:
				1. session_key
				2. building_id
				3. worker_id
				4. tool_id
				5. require_dia
		 */
		Request req = new GameObject("Request").AddComponent<Request>();
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt((int)m_Building.m_ID, "building_id");
		req.JsonInsertInt(worker_id, "worker_id");
		req.JsonInsertInt(tool_id, "tool_id");
		req.JsonInsertInt(require_dia, "require_dia");
		req.JsonAsk(Network.CMD.WORKER_TOOL, false);
		req.RecvFun = RecvWorkerToolPacket;
	}
	
	void RecvWorkerToolPacket(Request req)
	{
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		switch( result )
		{
		case (int)Res.RET.SUCCESS:
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(json["output"]);
			JSONNode worker		= json["output"]["worker"];
			Debug.LogError("工具次数："+json["output"]["tool_times"].AsInt);
			Extern.SetToolTimes(json["output"]["tool_times"].AsInt);
			WorldManager.GetPtr().UpdateGanJinManManBtn();
			int worker_id		= worker["worker_id"].AsInt;
			
			// The reply is ignored unless its worker ID matches the pending choice.
			if(m_Choice.worker.m_ID == worker_id)
			{
				m_Choice.worker.m_Building = (BuildingNames)worker["building"].AsInt;
				m_Choice.worker.m_Tool = worker["tool"].AsInt;
				
				// The finish time is parsed in a fixed format with invariant culture, so device
				// locale does not change it.
				m_Choice.worker.m_FinishTime = System.DateTime.ParseExact(worker["finish_time"].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				Extern.SetServerTime(worker["datetime"].Value);
				
				m_Choice.worker.m_State = WorkerState.RESERVEATION;
				
				m_Slot[m_Choice.slot].m_Worker = m_Choice.worker;
				m_Slot[m_Choice.slot].m_ProductID = m_Choice.worker.m_Tool;
				m_Slot[m_Choice.slot].m_State = SLOT_STATE.RESERVEATION;
				
				// The owner's callback is told the tool and worker before the slot is redrawn.
				m_ProductFunc(m_Choice.worker.m_Tool, m_Choice.worker);
				UpdateSlot();
				// Resources were spent, so every unlocked tool's check sprite is re-evaluated.
				UpdateCellBtn();
				
				QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.WORKER);
			}	
			break;
		default:
			Network.GetPtr().NetError( result );
			break;
		}
	}
	
	void UpdateCellBtn()
	{
		for(int i=0; i<m_CellBtnList.Count; i++)
		{
			// Recomputes each button's sprite from the tool ID in its name and the current
			// resources.
			int tool_id = System.Convert.ToInt32(m_CellBtnList[i].name.Replace("btn_", string.Empty));
			if(CheckInven(tool_id))
			{
				m_CellBtnList[i].normalSprite = "btn_check_0";
			}
			else
			{
				m_CellBtnList[i].normalSprite = "btn_check_1";
			}
		}
	}
	//////////////////////////////////////////////////////////////////////////////////
}
