/*
 * Runs the production popup for a resource building. It spawns the popup prefab under the UI root,
 * builds the worker slots and a scrollable list of product cells, and sends server requests to
 * start production, finish the front worker early with diamonds, or buy the next slot.
 * InitProductBox must run first, because it fills m_Slot, m_WorkerList and the popup references
 * that Update, the click handlers and the packet callbacks all read. Slot 0 holds the worker now
 * producing, and when its time runs out the queue shifts forward and is redrawn. Closing plays the
 * disappear animation and then destroys the popup and this component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class ResourceProductBox : MonoBehaviour
{
	/// <summary>
	/// Number of slot entries that InitSlot builds and CreateSlot lays out; SortSlot also shifts
	/// across exactly this many.
	/// </summary>
	private const int MAX_SLOT = 3;

	private Building m_Building;

	/// <summary>
	/// Count of usable slots. It starts at the building's upgrade volume and grows by one per
	/// successful slot purchase; ProductClick searches only the slots below it.
	/// </summary>
	private int m_OpenSlot;

	/// <summary>
	/// Index parsed from the last clicked slot; RecvBuildingUpgradePacket reads it to decide which
	/// slot becomes open.
	/// </summary>
	private int m_OpenSlotIndex;
	
	private GameObject m_BoxObj;
	
	private GameObject m_BoxBgObj;

	private UIPanel m_BoxPanel;

	private List<Worker> m_WorkerList;

	private List<PRODUCT_SLOT> m_Slot;

	private ProductBoxFunc m_ProductFunc;

	private UISprite m_CompleteBtnSprite;

	private UIButton m_CompleteBtn;

	private UILabel m_CompleteCost;

	/// <summary>
	/// Holds the product, idle worker and target slot between ProductClick and the worker-resource
	/// reply; the send and receive methods both read it.
	/// </summary>
	private CHOICE m_Choice;

	/// <summary>
	/// Rebuilt by every CheckInven call with each missing tool and its shortfall, so it reflects
	/// only the last product checked.
	/// </summary>
	private List<KeyValuePair<ToolItems, int>> m_NotEnoughToolList;

	/// <summary>
	/// Check buttons of cells the chief's level has unlocked; UpdateCellBtn recolours them after
	/// production starts.
	/// </summary>
	private List<UIButton> m_CellBtnList;

	void Start ()
	{
		
	}

	void Update ()
	{
		// Clicks are tested only while the panel is fully visible; CreateNotEnoughBox and
		// InfoClick set alpha to 0, so clicks behind those child popups are ignored here.
		if (Input.GetMouseButtonDown(0) && m_BoxPanel.alpha == 1.0f)
		{
			Vector3 vec = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
			// A 2D raycast with zero direction returns the collider lying under the pointer's
			// world position.
			RaycastHit2D hit = Physics2D.Raycast(vec, Vector2.zero);
			if (hit.collider != null )
			{
				this.CheckClickSlot(hit.collider.gameObject);
			}
		}

		// Runs every frame so the countdown label and diamond cost stay current.
		this.UpdateCompleteButton();
	}
	
	/// <summary>
	/// CreateSlot names slot objects "slot_N", so the suffix is the index: "slot_2" gives 2. Only
	/// the closed slot whose index equals the current upgrade volume offers an upgrade; with volume
	/// 1, clicking slot_1 asks for confirmation and slot_2 does nothing.
	/// </summary>
	void CheckClickSlot(GameObject obj)
	{
		if (obj.name.Contains("slot_") == false)
		{
			return;
		}

		m_OpenSlotIndex = Convert.ToInt32(obj.name.Replace("slot_", string.Empty));
		
		if (m_Slot[m_OpenSlotIndex].m_State == SLOT_STATE.CLOSE)
		{
			int upgradeVolumes = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
			
			if (m_OpenSlotIndex == upgradeVolumes)
			{
				Extern.ConfirmBox(Extern.GetMsg("UPGRADE_SLOT"), UpgradeSlot, null);
			}
		}
	}

	/// <summary>
	/// Reads the next level's upgrade recipe, and a diamond cost takes precedence over gold. The
	/// request goes out with 0 diamonds only when the chief has enough of that currency; otherwise
	/// nothing happens.
	/// </summary>
	void UpgradeSlot()
	{
		UpgradeRecipe Upgrade = Extern.m_Parse.GetBuildingUpgrade(m_Building.m_ID, m_Building.m_Lv + 1);
		
		if (Upgrade.ExpandDia > 0)
		{
			if (WorldManager.GetPtr().m_Chief.IsEnoughDia(Upgrade.ExpandDia) == true)
			{
				SendBuildingUpgradePacket(m_Building.m_Lv + 1, 0);
			}
		}
		else if (Upgrade.ExpandGold > 0)
		{
			if (WorldManager.GetPtr().m_Chief.IsEnoughGold(Upgrade.ExpandGold) == true)
			{
				SendBuildingUpgradePacket(m_Building.m_Lv + 1, 0);
			}
		}
	}
	
	
	/// <summary>
	/// The order matters: InitSlot needs m_WorkerList, and CreateSlot and CreateScroll need
	/// m_BoxObj, m_BoxBgObj and m_CellBtnList, which are set before them.
	/// </summary>
	public void InitProductBox(Building building, List<Worker> worker_list, ProductBoxFunc func)
	{
		m_Building = building;

		// Any building other than the listed mines and forests plays the farm sound.
		switch(m_Building.m_ID)
		{
		case BuildingNames.MINE1 :
		case BuildingNames.MINE2 :
			Sound.Play(Sound.SND.MINEBD);
			break;
		case BuildingNames.FOREST1 :
		case BuildingNames.FOREST2 :
			Sound.Play(Sound.SND.WOODBD);
			break;
		default :
			Sound.Play(Sound.SND.FARMBD);
			break;
		}

		m_CellBtnList = new List<UIButton>();
		m_NotEnoughToolList = new List<KeyValuePair<ToolItems, int>>();
		m_WorkerList = worker_list;
		m_ProductFunc = func;
		int Volumes = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
		InitSlot(Volumes);

		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/ProductBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1,1,1);


		// The background is found by name across the whole scene, not under m_BoxObj, so this
		// relies on that name being unique while the popup exists.
		m_BoxBgObj = GameObject.Find("ProductBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		m_BoxObj.transform.Find("ProductBoxBg/LabelTitle").GetComponent<UILabel>().text = m_Building.m_szName;

		BuffManager.GetPtr().CheckBuff(m_Building.m_ID, m_BoxBgObj, new Vector3(-450.0f, 250.0f, 0.0f));

		Extern.AppearBox(m_BoxBgObj);

		InitButton();
		CreateSlot();
		CreateScroll();

		Extern.AddPopupList(m_BoxObj);
	}

	/// <summary>
	/// Every slot starts closed with product -1, then the first `open` slots take workers from
	/// m_WorkerList in order. With open 2 and one worker, the states are EMPLOY, OPEN, CLOSE.
	/// </summary>
	void InitSlot(int open)
	{
		m_OpenSlot = open;
		m_Slot = new List<PRODUCT_SLOT>();

		for (int i = 0; i < MAX_SLOT; i++)
		{
			PRODUCT_SLOT slot = new PRODUCT_SLOT();
			slot.m_ProductID = -1;
			slot.m_Worker = null;
			slot.m_State = SLOT_STATE.CLOSE;
			m_Slot.Add(slot);
		}
		
		for (int i = 0; i < open; i++)
		{
			Worker worker = GetSlotWorker(i);
			
			if (worker != null)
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

	/// <summary>
	/// Returns null when the list holds idx or fewer workers, which leaves that slot OPEN.
	/// </summary>
	Worker GetSlotWorker(int idx)
	{
		if (m_WorkerList.Count > idx)
		{
			return m_WorkerList[idx];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Reached by name from Extern.DisAppearBox after the close animation, and directly after a
	/// successful early completion.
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
	/// Matches buttons by prefab name. CompleteBtn's sprite and cost label are cached for
	/// UpdateCompleteButton.
	/// </summary>
	void InitButton()
	{
		UIButton[] btnList = m_BoxObj.GetComponentsInChildren<UIButton>();

		foreach (UIButton btn in btnList)
		{
			if ( btn.name.Equals("CloseBtn") )
			{
				EventDelegate closeDele = new EventDelegate(CloseProductBox);
				EventDelegate.Add(btn.onClick, closeDele);

			}
			if ( btn.name.Equals("CompleteBtn") )
			{
				m_CompleteBtn = btn;

				EventDelegate completeDele = new EventDelegate(CompleteNow);
				EventDelegate.Add(btn.onClick, completeDele);

				m_CompleteBtnSprite = btn.GetComponent<UISprite>();
				m_CompleteCost = btn.GetComponentInChildren<UILabel>();

			}
		}
	}

	/// <summary>
	/// Early completion always targets the worker in slot 0, and dia is the cost CompleteNow
	/// computed, sent as require_dia.
	/// </summary>
	void SendWorkerCompletePacket(int dia)
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;

		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt( m_Slot[0].m_Worker.m_ID, "worker_id");
		req.JsonInsertInt( dia , "require_dia");

		req.JsonAsk(Network.CMD.WORKER_COMPLETE, false);

		req.RecvFun = RecvWorkerCompletePacket;
	}
	
	/// <summary>
	/// Result 0 means success; any other value is passed to NetError.
	/// </summary>
	void RecvWorkerCompletePacket(Request req)
	{
		JSONNode recvData = req.GetRecvBuf();
		int result = recvData["result"].AsInt;
		
		switch(result)
		{
		case 0 :
		{
			Extern.SetServerTime(recvData["output"]["datetime"].Value);
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvData["output"]);
			
			// The returned degree_time seconds are added to every slot's worker finish time, so
			// queued workers move by the same amount. The popup is then removed instead of
			// redrawn.
			int worker_time = recvData["output"]["worker"]["degree_time"].AsInt;
			
			for (int i = 0; i < m_Slot.Count; ++i)
			{
				if (m_Slot[i].m_Worker != null)
				{
					m_Slot[i].m_Worker.m_FinishTime = m_Slot[i].m_Worker.m_FinishTime.AddSeconds(worker_time);
				}
			}
			this.DeleteProductBox();
		} break;
		default : Network.GetPtr().NetError(result); break;
		}
	}

	/// <summary>
	/// The cost comes from slot 0's finish time. The request is sent and the analytics event logged
	/// only when the chief has enough diamonds, and the event is logged before any server reply
	/// arrives.
	/// </summary>
	void CompleteNow()
	{
		int dia = Extern.GetDiaFromTime(m_Slot[0].m_Worker.m_FinishTime);

		if (WorldManager.GetPtr().m_Chief.IsEnoughDia(dia))
		{
			this.SendWorkerCompletePacket(dia);

			ResourceRecipe recipe = Extern.m_Parse.GetProduction( (ProductionList)m_Slot[0].m_ProductID );

			GoogleAnalyticsManager.GetPtr().LogEvent("즉시완료", "건물:" + ( int )m_Building.m_ID, "물품:" + recipe.ID, 1);
		}
	}
	
	/// <summary>
	/// The button is enabled only while slot 0 holds an EMPLOY worker, and then it shows the cost
	/// and countdown. Once the remaining seconds go negative, the queue advances and the slots are
	/// redrawn.
	/// </summary>
	void UpdateCompleteButton()
	{
		if (m_CompleteBtn != null)
		{
			if (m_Slot[0].m_Worker != null && m_Slot[0].m_Worker.m_State == WorkerState.EMPLOY)
			{
				m_CompleteBtn.isEnabled = true;
				m_CompleteBtnSprite.enabled = true;
				
				m_CompleteCost.text = "x" + Extern.GetDiaFromTime(m_Slot[0].m_Worker.m_FinishTime);
				m_Slot[0].m_labelWorkTime.text = Extern.GetRemainderTimeFromString(m_Slot[0].m_Worker.m_FinishTime);

				if ( Extern.GetRemainderTimeFromSecond(m_Slot[0].m_Worker.m_FinishTime) < 0 )
				{
					if ( m_Slot[0].m_Worker.m_State == WorkerState.EMPLOY )
					{
						this.SortSlot();
						this.UpdateSlot();
					}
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
	}
	
	/// <summary>
	/// Moves each worker and product one slot toward the front and clears the last one, so [A, B,
	/// C] becomes [B, C, empty]. Slot states are left as they were.
	/// </summary>
	void SortSlot()
	{
		for (int i = 0; i < MAX_SLOT - 1; ++i)
		{
			m_Slot[i].m_Worker = m_Slot[i+1].m_Worker;
			m_Slot[i].m_ProductID = m_Slot[i+1].m_ProductID;
		}
		
		m_Slot[MAX_SLOT-1].m_Worker = null;
		m_Slot[MAX_SLOT-1].m_ProductID = -1;
	}

	/// <summary>
	/// Deletion waits for the disappear animation, which calls DeleteProductBox by name on this
	/// GameObject.
	/// </summary>
	void CloseProductBox()
	{
		if(m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteProductBox");
		}
	}

	/// <summary>
	/// Builds one cell per product of the building. Products with no recipe throw
	/// NotDefinedItemException and are skipped, but cells are still named from the loop index, so
	/// the numbering can have gaps.
	/// </summary>
	void CreateScroll()
	{
		UIScrollView myScroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid myGrid = m_BoxObj.GetComponentInChildren<UIGrid>();
		
		for (int i = 0; i < m_Building.m_ProductItem.Count; ++i)
		{
			// cell
			ResourceRecipe item;

			try
			{
				item = Extern.m_Parse.GetProduction( (ProductionList)m_Building.m_ProductItem[ i ] );
			}
			catch ( NotDefinedItemException )
			{
				continue;
			}

			GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/ResourceProductCell")) as GameObject;
			cell.name = "cell_" + i;
			cell.transform.parent = myGrid.gameObject.transform;
			cell.transform.localScale = new Vector3(1,1,1);
			
			// label, sprite
			UIButton[] btnList = cell.GetComponentsInChildren<UIButton>();
			UILabel[] labelList = cell.GetComponentsInChildren<UILabel>();

			foreach (UILabel label in labelList)
			{
				if ( label.name.Equals("ProductCnt") )
				{
					// Only the first Reward entry fills the count labels; the break stops the loop
					// after it.
					foreach ( KeyValuePair< ResourceItems, int > pair in item.Reward )
					{
						label.text = BuffManager.GetPtr().BuffBonusCount(m_Building.m_ID, pair.Value);
						break;
					}
				}

				if ( label.name.Equals("HaveCnt") )
				{
					foreach ( KeyValuePair< ResourceItems, int > pair in item.Reward )
					{
						label.text = "x" + WorldManager.GetPtr().m_Chief.GetResourceItemCount(pair.Key);
						break;
					}
				}

			}
			
			foreach (UIButton btn in btnList)
			{
				if ( btn.name.Equals("CheckBtn") )
				{
					// Renaming to "btn_<productId>" lets ProductClick, InfoClick and UpdateCellBtn
					// parse the id back from the button name.
					btn.name = "btn_" + m_Building.m_ProductItem[ i ];

					UILabel checkBtnLabel = btn.GetComponentInChildren<UILabel>();

					// Products above the chief's level get a disabled "Lv" button and are kept out
					// of m_CellBtnList, so UpdateCellBtn never recolours them. The click delegate
					// is still attached.
					if( WorldManager.GetPtr().m_Chief.m_Lv.INT < item.OpenLv )
					{
						btn.normalSprite = "btn_level";
						btn.isEnabled = false;
						
						checkBtnLabel.text = "Lv" + item.OpenLv;
					}
					else
					{
						checkBtnLabel.text = string.Empty;

						// btn_check_0 means every required tool is in the inventory, and
						// btn_check_1 means at least one is short.
						if( this.CheckInven( m_Building.m_ProductItem[ i ] ) == true )
						{
							btn.normalSprite = "btn_check_0";
						}
						else
						{
							btn.normalSprite = "btn_check_1" ;
						}

						m_CellBtnList.Add( btn );
					}

					// The delegate names its method and passes the button's GameObject, so the
					// handler knows which product was clicked.
					EventDelegate dele1 = new EventDelegate(this, "ProductClick");
					dele1.parameters[0] = new EventDelegate.Parameter();
					dele1.parameters[0].obj = btn.gameObject;
					dele1.parameters[0].expectedType = typeof(GameObject);
					
					
					EventDelegate.Add(btn.onClick, dele1);
				}

				if ( btn.name.Equals("InfoBtn") )
				{
					btn.name = "btn_" + m_Building.m_ProductItem[ i ];

					EventDelegate dele2 = new EventDelegate(this, "InfoClick");
					dele2.parameters[0] = new EventDelegate.Parameter();
					dele2.parameters[0].obj = btn.gameObject;
					dele2.parameters[0].expectedType = typeof(GameObject);

					EventDelegate.Add(btn.onClick, dele2);
				}

			}

			// texture
			UITexture[] textureList = cell.GetComponentsInChildren<UITexture>();

			foreach (UITexture texture in textureList)
			{
				if ( texture.name.Equals("Icon") )
				{
					Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + m_Building.m_ProductItem[ i ], 1.0f);

					if( WorldManager.GetPtr().m_Chief.m_Lv.INT < item.OpenLv )
					{
						texture.color = new Color32(90, 90, 90, 255);
					}

				}

				if ( texture.name.Equals("GetResIcon") )
				{
					foreach ( KeyValuePair< ResourceItems, int > pair in item.Reward )
					{
						// When a recipe has several rewards, each one overwrites the same texture
						// and the last one stays.
						Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + ( int )pair.Key, 0.5f);
					}
				}
				
			}
		}
		
		// The grid is repositioned after all cells are added, then the scroll view is reset to
		// match.
		myGrid.Reposition();
		myScroll.ResetPosition();
	}

	void SetProgressBarValue()
	{
		UIProgressBar progressBar = m_BoxObj.GetComponentInChildren<UIProgressBar>();
		progressBar.value = 0.0f;
	}
	
	/// <summary>
	/// Picks the first slot below m_OpenSlot that has no worker; with m_OpenSlot 2 and slot 0 busy,
	/// it picks slot 1. With an idle worker and enough tools the start request is free. Missing
	/// tools open NotEnoughBox for a diamond purchase, and having no idle worker closes the popup.
	/// LACK_SLOT appears only when no empty open slot exists.
	/// </summary>
	void ProductClick(GameObject obj)
	{
		Sound.Play(Sound.SND.DONE);

		bool bSlotFlag = false;
		m_Choice.product_id = Convert.ToInt32(obj.name.Replace("btn_", string.Empty));

		for (int i = 0; i < m_Slot.Count; ++i)
		{
			if (m_OpenSlot <= i)
			{
				break;
			}
			
			if (m_Slot[i].m_Worker == null)
			{
				// 제조장 유졍 일꾼 리스트에 임자가 없는 일꾼 리스트를 얻어옴
				m_Choice.worker = Extern.GetIdleWorker();	
				m_Choice.slot = i;
							
				if (m_Choice.worker != null)
				{
					// 재료확인
					if (this.CheckInven( m_Choice.product_id ) == true)
					{
						this.SendWorkerResourcePacket(0);
					}
					else
					{
						this.CreateNotEnoughBox();
					}
				}
				else
				{
					this.CloseProductBox();
					Extern.OkBox(Extern.GetMsg("LACK_WORKER"), null);
				}

				bSlotFlag = true;

				break;
			}
		}
		
		if ( bSlotFlag == false )
		{
			Extern.OkBox(Extern.GetMsg("LACK_SLOT"), null);
		}
	}

	/// <summary>
	/// Compares each tool requirement with the inventory and returns true only when none is short;
	/// needing 5 and having 3 records a shortfall of 2. A recipe with no tools returns true.
	/// Callers rely on the list being rebuilt here just before CreateNotEnoughBox.
	/// </summary>
	bool CheckInven(int product_id)
	{
		bool bFlag = true;
		m_NotEnoughToolList.Clear();

		ResourceRecipe production = Extern.m_Parse.GetProduction((ProductionList)product_id);

		for (int i = 0; i < production.m_Tool.Count; ++i)
		{
			int invenCount = WorldManager.GetPtr().m_Chief.GetToolItemCount(production.m_Tool[i].Key);
			int itemCount  = production.m_Tool[i].Value;

			if (invenCount < itemCount) 
			{
				bFlag = false;

				m_NotEnoughToolList.Add(
					new KeyValuePair<ToolItems, int>(production.m_Tool[i].Key, 
				                                 (itemCount - invenCount))
					);
			}
		}


		
		return bFlag;
	}

	/// <summary>
	/// Hides this panel by alpha and passes the panel, the tool shortfall list and the
	/// CompleteWithDia callback to the new box.
	/// </summary>
	void CreateNotEnoughBox()
	{
		m_BoxPanel.alpha = 0;

		GameObject obj  = new GameObject("NotEnoughBox");
		NotEnoughBox box = obj.AddComponent(typeof(NotEnoughBox)) as NotEnoughBox;
		
		box.InitNotEnoughBox(m_BoxPanel, 0, 0, null, null, m_NotEnoughToolList, CompleteWithDia);
	}

	/// <summary>
	/// NotEnoughBox calls this with a diamond amount. It restores the panel and sends the same
	/// start request for the m_Choice that ProductClick set.
	/// </summary>
	void CompleteWithDia(int dia)
	{
		m_BoxPanel.alpha = 1;

		SendWorkerResourcePacket( dia );

		ResourceRecipe recipe = Extern.m_Parse.GetProduction( (ProductionList)m_Choice.product_id );
		
		GoogleAnalyticsManager.GetPtr().LogEvent("즉시시작", "건물:" + ( int )m_Building.m_ID, "물품:" + recipe.ID, 1);
	}

	/// <summary>
	/// Hides the panel and opens an info box for the product parsed from the button name, giving it
	/// m_BoxPanel.
	/// </summary>
	void InfoClick( GameObject obj )
	{
		Sound.Play(Sound.SND.DONE);

		m_BoxPanel.alpha = 0;

		int product_id = Convert.ToInt32( obj.name.Replace( "btn_", string.Empty ) );

		GameObject box       = new GameObject( "ResourceInfoBox" );
		ResourceInfoBox info = (ResourceInfoBox)box.AddComponent( "ResourceInfoBox" );

		info.InitResourceInfoBox( m_BoxPanel, product_id, m_Building.m_ID );
	}

	/// <summary>
	/// Places slots at x = -160, 0 and 160 (step 160) on the background, and names them "slot_i"
	/// for CheckClickSlot. It caches each slot's sprites, textures and label into PRODUCT_SLOT for
	/// UpdateSlot.
	/// </summary>
	void CreateSlot()
	{
		for (int i = 0; i < m_Slot.Count; ++i)
		{
			GameObject slot = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/CloseSlot")) as GameObject;
			slot.name = "slot_" + i;
			slot.transform.parent = m_BoxBgObj.gameObject.transform;
			slot.transform.localScale = new Vector3(1,1,1);
			slot.transform.localPosition = new Vector3(-160 + (i * 160), 160, -1);
			
			// label, sprite
			UISprite[] spriteList = slot.GetComponentsInChildren<UISprite>();
			
			foreach (UISprite sprite in spriteList)
			{
				// The slot background is the child sprite whose name matches the slot's new name.
				if( sprite.name.Equals( slot.name ) )
				{
					m_Slot[i].m_SlotBg = sprite;
				}

				if (sprite.name.Equals("OpenCost"))
				{
					m_Slot[i].m_OpenCost = sprite;
					m_Slot[i].m_labelCost = sprite.GetComponentInChildren<UILabel>();
				}
			}
			
			// texture
			UITexture[] textureList = slot.GetComponentsInChildren<UITexture>();
			foreach (UITexture texture in textureList)
			{
				if (texture.name.Equals("worker"))
				{
					m_Slot[i].m_WorkerIcon = texture;
				}
				
				if (texture.name.Equals("icon"))
				{
					m_Slot[i].m_ProductIcon = texture;
				}
			}
			
			// label
			UILabel[] labelList = slot.GetComponentsInChildren<UILabel>();
			
			foreach (UILabel label in labelList)
			{
				if (label.name.Equals("WorkTime"))
				{
					m_Slot[i].m_labelWorkTime = label;
				}
			}
		}
		
		this.UpdateSlot();
	}
	
	/// <summary>
	/// Redraws every slot from its worker, product and state. The worker icon shows only for
	/// workers in the EMPLOY or WAIT state.
	/// </summary>
	void UpdateSlot()
	{
		for (int i = 0; i < m_Slot.Count; ++i)
		{
			// 일꾼 얼굴 아이콘
			if ( m_Slot[i].m_Worker == null )
			{
				m_Slot[i].m_WorkerIcon.enabled = false;
				m_Slot[i].m_labelWorkTime.text = string.Empty;
			}
			else
			{
				if( m_Slot[ i ].m_Worker.m_State == WorkerState.EMPLOY || m_Slot[ i ].m_Worker.m_State == WorkerState.WAIT )
				{
					m_Slot[i].m_WorkerIcon.enabled = true;
					Extern.ChangeUITextures(m_Slot[i].m_WorkerIcon, "Devil/Textures/WorkerIcon/icon_head_" + m_Slot[i].m_Worker.m_ID, 0.7f);
				}
				else
				{
					m_Slot[i].m_WorkerIcon.enabled = false;
				}

				// Slot 0's time label is driven by the countdown in UpdateCompleteButton. Other
				// slots show the total production time from the recipe, after the world and Extern
				// adjustments.
				if (i != 0)
				{
					ResourceRecipe recipe = Extern.m_Parse.GetProduction( (ProductionList)m_Slot[ i ].m_ProductID );
					int time = WorldManager.GetPtr().GetMakeTime( recipe.ID, ITEM_TYPE.RESOURCE, recipe.WorkTime );
					time = Extern.GetAdjustTime( time );

					m_Slot[i].m_labelWorkTime.text = Extern.GetStringTime( time );
				}
			}

			// 제조품 아이콘
			if ( m_Slot[i].m_ProductID == -1 )
			{
				m_Slot[i].m_ProductIcon.enabled = false;
			}
			else
			{
				m_Slot[i].m_ProductIcon.enabled = true;
				Extern.ChangeUITextures(m_Slot[i].m_ProductIcon, "Devil/Textures/ProductIcon/icon_" + m_Slot[i].m_ProductID, 0.8f);
			}
			
			// Only the closed slot whose index equals the current upgrade volume shows a price,
			// taken from the level i+1 recipe. With volume 1, slot 1 shows the level 2 cost, in
			// diamonds if any and gold otherwise.
			if (m_Slot[i].m_State != SLOT_STATE.CLOSE)
			{
				m_Slot[i].m_OpenCost.enabled = false;
				m_Slot[i].m_labelCost.text = string.Empty;
			}
			else
			{
				int upgradeVolumes = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
				
				if (upgradeVolumes == i)
				{
					m_Slot[i].m_OpenCost.enabled = true;

					UpgradeRecipe Upgrade = Extern.m_Parse.GetBuildingUpgrade(m_Building.m_ID, i+1); 
					
					if (Upgrade.ExpandDia > 0)
					{
						m_Slot[i].m_labelCost.text = "x" + Upgrade.ExpandDia;
					}
					else
					{
						m_Slot[i].m_labelCost.text = "x" + Upgrade.ExpandGold;
					}
				}
				else
				{
					m_Slot[i].m_OpenCost.enabled = false;
					m_Slot[i].m_labelCost.text = string.Empty;
				}
			}

			// 슬롯 이미지
			if (m_Slot[i].m_ProductID != -1)
			{
				if (i == 0)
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
				if (m_Slot[i].m_State == SLOT_STATE.CLOSE)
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

	/// <summary>
	/// UpgradeSlot calls this with the next level and 0 diamonds.
	/// </summary>
	public void SendBuildingUpgradePacket(int lv, int dia)
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt((int) m_Building.m_ID, "building_id");
		req.JsonInsertInt(lv, "level");
		req.JsonInsertInt(dia, "require_dia");
		
		req.JsonAsk(Network.CMD.BUILDING_UPGRADE, false);
		
		req.RecvFun = RecvBuildingUpgradePacket;
	}
	
	/// <summary>
	/// On success this stores the new level, opens the slot at m_OpenSlotIndex, counts it in
	/// m_OpenSlot and redraws. Because UpdateSlot reads the volume from the new level, the price
	/// tag moves to the next closed slot.
	/// </summary>
	void RecvBuildingUpgradePacket(Request req)
	{
		JSONNode recvData = req.GetRecvBuf();
		int result = recvData["result"].AsInt;
		JSONNode building;
		
		switch(result)
		{
		case 0 :
		{
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvData["output"]);
			building = recvData["output"]["building"];
			
			m_Building.m_Lv = building["level"].AsInt;
			
			m_Slot[ m_OpenSlotIndex ].m_State = SLOT_STATE.OPEN;
			++m_OpenSlot;
			
			this.UpdateSlot();
			
			GoogleAnalyticsManager.GetPtr().LogEvent("슬롯확장", "건물:" + m_Building.m_ID, "Lv:" + m_Building.m_Lv, 1);
		} break;
		default : Network.GetPtr().NetError(result); break;
		}
	}
	
	/// <summary>
	/// dia is 0 when the tools suffice, or the amount chosen in NotEnoughBox.
	/// </summary>
	void SendWorkerResourcePacket(int dia)
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;

		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt((int)m_Building.m_ID, "building_id");
		req.JsonInsertInt(m_Choice.worker.m_ID, "worker_id");
		req.JsonInsertInt(m_Choice.product_id, "resource_id");
		req.JsonInsertInt(dia, "require_dia");
		
		req.JsonAsk(Network.CMD.WORKER_RESOURCE, false);
		
		req.RecvFun = RecvWorkerResourcePacket;
	}
	
	
	/// <summary>
	/// On success the money and dragon times are always updated. The worker and slot change only
	/// when the returned worker_id matches m_Choice.worker. The finish time is parsed with a fixed
	/// pattern and the invariant culture.
	/// </summary>
	void RecvWorkerResourcePacket(Request req)
	{
		JSONNode recvData = req.GetRecvBuf();
		int result = recvData["result"].AsInt;
		JSONNode worker;
		int worker_id;
		
		switch(result)
		{
		case 0 :
		{
			WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvData["output"]);
			
			worker = recvData["output"]["worker"];
			worker_id = worker["worker_id"].AsInt;

			Debug.LogError("生产次数：" + recvData["output"]["dragon_times"].AsInt);
			Extern.SetDragonTimes(recvData["output"]["dragon_times"].AsInt);
			WorldManager.GetPtr().UpdateGanJinManManBtn();

			if (m_Choice.worker.m_ID == worker_id)
			{
				Extern.SetServerTime(worker["datetime"].Value);
				m_Choice.worker.m_Building = (BuildingNames) worker["building"].AsInt;
				m_Choice.worker.m_Resource = worker["product"].AsInt;
				m_Choice.worker.m_FinishTime = System.DateTime.ParseExact(worker["finish_time"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				// Both the worker and the slot become RESERVEATION, and m_ProductFunc passes the
				// product and worker back to the owner.
				m_Choice.worker.m_State = WorkerState.RESERVEATION;
				
				m_Slot[m_Choice.slot].m_Worker = m_Choice.worker;
				m_Slot[m_Choice.slot].m_ProductID = m_Choice.worker.m_Resource;
				m_Slot[m_Choice.slot].m_State = SLOT_STATE.RESERVEATION;
				
				m_ProductFunc(m_Choice.worker.m_Resource, m_Choice.worker);
				
				this.UpdateSlot();
				this.UpdateCellBtn();
				QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.WORKER);

				// Counts one production toward the achievement for the building type; buildings
				// outside these cases count toward none.
				switch( m_Building.m_ID )
				{
				case BuildingNames.FARM_1 :
				case BuildingNames.FARM_2 :
				case BuildingNames.FARM_3 :
				case BuildingNames.FARM_4 :			
					AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.FARM, 1);
					break;
				case BuildingNames.MINE1 :
				case BuildingNames.MINE2 :
					AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.MINING, 1);
					break;
				case BuildingNames.FOREST1 :
				case BuildingNames.FOREST2 :	
					AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.WOODCUTTING, 1);
					break;
				}

			}
		} break;
		default : Network.GetPtr().NetError(result); break;
		}
	}

	/// <summary>
	/// The inventory has just changed, so tool availability is checked again for each unlocked
	/// cell. Each CheckInven call also rebuilds m_NotEnoughToolList.
	/// </summary>
	void UpdateCellBtn()
	{
		for ( int i = 0; i < m_CellBtnList.Count; ++i )
		{
			int product_id = Convert.ToInt32( m_CellBtnList[i].name.Replace( "btn_", string.Empty ) );

			if ( this.CheckInven( product_id ) == true )
			{
				m_CellBtnList[i].normalSprite = "btn_check_0";
			}
			else
			{
				m_CellBtnList[i].normalSprite = "btn_check_1" ;
			}
		}
	}
};
