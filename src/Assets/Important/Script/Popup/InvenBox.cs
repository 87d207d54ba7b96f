/*
 * Shows an inventory popup for a warehouse building or, when no building is given, for the
 * treasure inventory. InitInvenBox must run first: it loads the prefab under "UI Root" and sets
 * the fields that every later method reads, then fills the title sprites, buttons, the count label
 * and a scrolled grid of item cells, in that order. Counts come from the chief held by
 * WorldManager, and capacity comes from Extern.m_Parse by building id and level. The increase
 * button opens an UpgradeBox that calls back UpdateLabel. Closing passes Extern.DisAppearBox this
 * object and the name DeleteInvenBox, which destroys the popup and this component's object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;


public class InvenBox : MonoBehaviour {

	/// <summary>
	/// Warehouse being shown; null selects the treasure inventory, and each method branches on it
	/// through Unity's bool conversion.
	/// </summary>
	Building m_Building = null;

	/// <summary>
	/// Popup instance parented under "UI Root"; every child lookup for buttons, labels, sprites and
	/// the grid searches inside it.
	/// </summary>
	GameObject m_BoxObj = null;
	/// <summary>
	/// Close does nothing while this is null.
	/// </summary>
	GameObject m_BoxBgObj = null;
	
	/// <summary>
	/// Hidden in IncreaseInven and then handed to UpgradeBox.
	/// </summary>
	UIPanel m_BoxPanel = null;

	/// <summary>
	/// Takes the first UILabel found under the popup.
	/// </summary>
	UILabel m_InvenInfo = null;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void InitInvenBox(Building building)
	{
		Sound.Play (Sound.SND.WAREHOUSEBD);

		// 정보 셋팅.
		m_Building = building;

		GameObject uiRoot = GameObject.Find("UI Root");

		
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/InvenBox")) as GameObject;
		
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);
		
		// Found by name across the whole scene rather than under m_BoxObj.
		m_BoxBgObj = GameObject.Find("InvenBoxBg"); 
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();

		Extern.AppearBox(m_BoxBgObj); 

		LocalizationImg();
		InitButton();
		InitLabel();
		CreateScroll();

		// Registered here and removed again in DeleteInvenBox.
		Extern.AddPopupList(m_BoxObj);
	}
	
	
	/// <summary>
	/// Runs by name through the string passed in Close. After the two Destroy calls no field of
	/// this component may be used again.
	/// </summary>
	void DeleteInvenBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Extern.DestroyExplainBox();

		// UIRoot에 붙어있는 Obj Destroy.
		Destroy(m_BoxObj);
		// 자신 Destroy
		Destroy(transform.gameObject);
	}
	
	/// <summary>
	/// CloseBtn is always wired. IncreaseBtn is wired only for a warehouse below its max upgrade
	/// level, e.g. max 5 and level 3 wires it while level 5 disables it. For treasure it is left
	/// unwired here, and LocalizationImg disables its sprite instead.
	/// </summary>
	void InitButton()
	{
		UIButton[] allChildren = m_BoxObj.GetComponentsInChildren<UIButton>();  
		
		foreach (UIButton child in allChildren)
		{ 
			if (child.name.Equals("CloseBtn"))
            {
				EventDelegate ed = new EventDelegate (Close);
				EventDelegate.Add(child.onClick, ed);
			}
			
			if(m_Building != null)
			{
				if (child.name.Equals("IncreaseBtn"))
				{	
					int MaxLevel = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_Building.m_ID);
					
					if (MaxLevel > m_Building.m_Lv)
					{
						EventDelegate ed = new EventDelegate (IncreaseInven);
						EventDelegate.Add(child.onClick, ed);
					}
					else
					{
						child.isEnabled = false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// For a warehouse the text is "count/capacity", e.g. 12 resources with an upgrade volume of 50
	/// gives "12/50". A building id other than the two warehouses keeps nCount at 0, giving "0/50".
	/// Treasure shows only the count.
	/// </summary>
	void InitLabel()
	{
		int nCount = 0;
		m_InvenInfo = m_BoxObj.GetComponentInChildren<UILabel>();	



		// Building이 존재한다면, 창고
		if(m_Building)
		{
			int volume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);

			switch(m_Building.m_ID)
			{
			case BuildingNames.RESOURCE_WAREHOUSE:
				nCount = WorldManager.GetPtr().m_Chief.GetResourceCount();
				break;
			case BuildingNames.TOOL_WAREHOUSE:
				nCount = WorldManager.GetPtr().m_Chief.GetToolCount();
				break;
			}

			m_InvenInfo.text = nCount + "/" + volume;
		}
		// 없다면 보물
		else
		{
			nCount = WorldManager.GetPtr().m_Chief.GetTreasureCount();
			m_InvenInfo.text = nCount.ToString();
		}

	}

	// 생산해서 Label이 변경되었을 때.
	public void UpdateLabel()
	{
		// Passed to UpgradeBox as a callback, so the level may have changed and the volume is read
		// again. The resource warehouse also rebuilds its grid, the tool warehouse only updates
		// the label, and treasure does nothing.
		if(m_Building)
		{
			int volume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
			int nCount = 0;
			
			switch(m_Building.m_ID)
			{
			case BuildingNames.RESOURCE_WAREHOUSE:
				nCount = WorldManager.GetPtr().m_Chief.GetResourceCount();
				ResourceScroll();
				break;
			case BuildingNames.TOOL_WAREHOUSE:
				nCount = WorldManager.GetPtr().m_Chief.GetToolCount();
				break;
			}
			
			m_InvenInfo.text = nCount + "/" + volume;
		}
	}

	// 언어별 Image
	void LocalizationImg()
	{
		UISprite[] allChildren = m_BoxObj.GetComponentsInChildren<UISprite>();  
		
		foreach (UISprite child in allChildren)
		{ 
			if (child.name.Equals("BoxTitle"))
			{
				if(m_Building)
				{
					switch(m_Building.m_ID)
					{
					case BuildingNames.RESOURCE_WAREHOUSE:
						child.spriteName = "title_silo_" + Extern.GetLanguage();
						break;
					case BuildingNames.TOOL_WAREHOUSE:
						child.spriteName = "title_barn_" + Extern.GetLanguage();
						break;

					}
				}
				else
				{
					child.spriteName = "title_treasure_" + Extern.GetLanguage();
				}

				// Size is copied from the atlas sprite so the swapped title keeps its own
				// dimensions instead of the prefab's.
				child.width = child.GetAtlasSprite().width;
				child.height = child.GetAtlasSprite().height;
			}


			// 건설 버튼.
			if (child.name.Equals("IncreaseBtn"))
			{
				// 창고이면.

				if(m_Building)
				{
					child.spriteName = "dock_1_" + Extern.GetLanguage();
				}
				// 보물창고면
				else
				{
					// Only this sprite component is disabled.
					child.enabled = false;
				}
			}	
		}
	}
	
	void Close()
	{
		if(m_BoxBgObj != null)
		{
			Extern.DisAppearBox(m_BoxBgObj, transform.gameObject, "DeleteInvenBox");
		}
	}
	/// <summary>
	/// InitButton wires this handler once, but each upgrade raises m_Lv, so the max-level check is
	/// repeated on every click.
	/// </summary>
	void IncreaseInven()
	{
		int MaxLevel = Extern.m_Parse.GetBuildingUpgradeMaxLevel(m_Building.m_ID);
		
		if (MaxLevel <= m_Building.m_Lv)
		{
			return;
		}
		
		// 박스 Panel 가림. Upgrade box의 Collider를 위해서.
		m_BoxPanel.alpha = 0;

		// 건설 박스 생성.
		GameObject obj = new GameObject("UpgradeBox");
		// UpgradeBox gets the hidden panel, the building and UpdateLabel, which it can call to
		// refresh this popup's count and capacity.
		UpgradeBox ug = obj.AddComponent(typeof(UpgradeBox)) as UpgradeBox;
		ug.InitUpgradeBox(m_BoxPanel, m_Building, UpdateLabel);
	}



	// 생산물 힘에 Scroll을 추가.
	void CreateScroll()
	{
		// A building id other than the two warehouses produces no cells.
		if(m_Building)
		{
			switch(m_Building.m_ID)
			{
			case BuildingNames.RESOURCE_WAREHOUSE:
				ResourceScroll();
				break;
			case BuildingNames.TOOL_WAREHOUSE:
				ToolScroll();
				break;
			}
		}
		else
		{
			TreasureScroll();
		}
	}

	/// <summary>
	/// Old cells are cleared first because UpdateLabel calls this again on an open popup. Each cell
	/// is unparented before Destroy because Destroy takes effect later in the frame, and Reposition
	/// would otherwise still lay it out.
	/// </summary>
	void ResourceScroll()
	{
		UIScrollView ScrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
		
		// grid가 가지고있는 cell을 초기화.
		var list = grid.GetChildList ();
		for(int i=0; i<list.Count; i++)
		{
			list[i].gameObject.transform.parent = null;
			Destroy(list[i].gameObject);
		}
		
		// Snapshot of the dictionary; cell order follows its enumeration order.
		List<KeyValuePair<ResourceItems, MYDATA>> items = WorldManager.GetPtr().m_Chief.m_InvenRes.ToList();
		
		// Five items per cell, rounded up: 12 items gives ceil(2.4) = 3 cells, with 2 slots filled
		// in the last and 3 hidden. Zero items gives no cells.
		int nCellCount = (int)Math.Ceiling((float)items.Count / 5);
		int nIndex = 0;
		
		// cell을 생서함.
		for(int i=0; i < nCellCount; i++)
		{
			GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/InvenCell")) as GameObject;
			cell.name = "cell_" + i;
			
			cell.transform.parent = grid.gameObject.transform;
			cell.transform.localScale = new Vector3(1, 1, 1);
			
			// 아이템을 셋팅
			UITexture[] texArray = new UITexture[5];
			UITexture[] item = cell.GetComponentsInChildren<UITexture>();
			foreach (UITexture tex in item)
			{
				// Slot index is parsed from child names "Icon_0" to "Icon_4"; any other name makes
				// Convert throw or the array index fail.
				int nLocation = Convert.ToInt32(tex.name.Replace("Icon_", string.Empty));
				texArray[nLocation] = tex;
			}
			
			for (int j = 0; j < 5; j++)
			{					
				// Flat item index, e.g. cell 2, slot 1 gives 11.
				nIndex = i * 5 + j;
				
				if(nIndex < items.Count)
				{
					// The enum key's integer value selects the icon and is registered with
					// WorldManager as a drop place for that button.
					int number = (int)items[nIndex].Key;
					Extern.ChangeUITextures(texArray[j], "Devil/Textures/ProductIcon/icon_" + number, 1.0f);
					
					
					UILabel label = texArray[j].GetComponentInChildren<UILabel>();
					label.text = items[nIndex].Value.INT.ToString();
					
					WorldManager.GetPtr().ResourceDropPlace(texArray[j].GetComponent<UIButton>(), number);
				}
				else
				{
					 // Slots past the end of the list are hidden so the last row can be partly
					 // filled.
					 texArray[j].enabled = false;
				}			
			}
		}
		
		// After laying out the grid, the scroll returns to the start, the panel is refreshed, and
		// dragging is turned off when all cells fit.
		grid.Reposition ();
		
		ScrollView.ResetPosition();
		panel.Refresh();
		ScrollView.disableDragIfFits = true;
	}

	/// <summary>
	/// Same layout as ResourceScroll, but without clearing old cells. It is reached only from
	/// CreateScroll when the popup is built.
	/// </summary>
	void ToolScroll()
	{
		UIScrollView ScrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
		

		List<KeyValuePair<ToolItems, MYDATA>> items = WorldManager.GetPtr().m_Chief.m_InvenTool.ToList();
		
		int nCellCount = (int)Math.Ceiling((float)items.Count / 5);
		int nIndex = 0;
		
		// cell을 생서함.
		for(int i=0; i < nCellCount; i++)
		{
			GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/InvenCell")) as GameObject;
			cell.name = "cell_" + i;
			
			cell.transform.parent = grid.gameObject.transform;
			cell.transform.localScale = new Vector3(1, 1, 1);
			
			// 아이템을 셋팅
			UITexture[] texArray = new UITexture[5];
			UITexture[] item = cell.GetComponentsInChildren<UITexture>();
			foreach (UITexture tex in item)
			{
				int nLocation = Convert.ToInt32(tex.name.Replace("Icon_", string.Empty));
				texArray[nLocation] = tex;
			}
			
			for (int j = 0; j < 5; j++)
			{					
				nIndex = i * 5 + j;
				
				if(nIndex < items.Count)
				{
					int number = (int)items[nIndex].Key;
					Extern.ChangeUITextures(texArray[j], "Devil/Textures/ProductIcon/icon_" + number, 1.0f);
					
					
					UILabel label = texArray[j].GetComponentInChildren<UILabel>();
					label.text = items[nIndex].Value.INT.ToString();
					
					WorldManager.GetPtr().ToolDropPlace(texArray[j].GetComponent<UIButton>(), number);
				}
				else
				{
					 texArray[j].enabled = false;
				}			
			}
		}
		
		grid.Reposition ();
		
		ScrollView.ResetPosition();
		panel.Refresh();
		ScrollView.disableDragIfFits = true;
	}

	/// <summary>
	/// Same layout for the treasure inventory, also only at build time.
	/// </summary>
	void TreasureScroll()
	{
		UIScrollView ScrollView = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
		

		List<KeyValuePair<TreasureItems, MYDATA>> items = WorldManager.GetPtr().m_Chief.m_InvenTreasure.ToList();
		
		int nCellCount = (int)Math.Ceiling((float)items.Count / 5);
		int nIndex = 0;
		
		// cell을 생서함.
		for(int i=0; i < nCellCount; i++)
		{
			GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/InvenCell")) as GameObject;
			cell.name = "cell_" + i;
			
			cell.transform.parent = grid.gameObject.transform;
			cell.transform.localScale = new Vector3(1, 1, 1);
			
			// 아이템을 셋팅
			UITexture[] texArray = new UITexture[5];
			UITexture[] item = cell.GetComponentsInChildren<UITexture>();
			foreach (UITexture tex in item)
			{
				int nLocation = Convert.ToInt32(tex.name.Replace("Icon_", string.Empty));
				texArray[nLocation] = tex;
			}
			
			for (int j = 0; j < 5; j++)
			{					
				nIndex = i * 5 + j;
				
				if(nIndex < items.Count)
				{
					int number = (int)items[nIndex].Key;
					Extern.ChangeUITextures(texArray[j], "Devil/Textures/ProductIcon/icon_" + number, 1.0f);
					
					
					UILabel label = texArray[j].GetComponentInChildren<UILabel>();
					label.text = items[nIndex].Value.INT.ToString();
					
					WorldManager.GetPtr().TreasureDropPlace(texArray[j].GetComponent<UIButton>(), number);
				}
				else
				{
					 texArray[j].enabled = false;
				}			
			}
		}
		
		grid.Reposition ();
		
		ScrollView.ResetPosition();
		panel.Refresh();
		ScrollView.disableDragIfFits = true;
	}



}
