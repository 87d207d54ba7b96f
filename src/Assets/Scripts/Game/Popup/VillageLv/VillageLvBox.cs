/*
 * Shows a popup listing, for each chief level from 2 up, what that level unlocks. InitVillageLvBox
 * loads the box under "UI Root", localizes the title, binds its button to Close, fills the scroll
 * grid and registers the popup. Close plays the disappear effect on the background, which calls
 * DeleteVillageLvBox by name to unregister and destroy everything.
 */
using UnityEngine;
using System.Collections.Generic;

public class VillageLvBox : MonoBehaviour
{
	private	GameObject		m_BoxObj;		
	
	private	GameObject		m_BoxBgObj;	

	void Start () {
	
	}
	
	void Update () {
	
	}

	public void InitVillageLvBox()
	{
		GameObject uiObj = GameObject.Find("UI Root");
	
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/VillageLvBox")) as GameObject;
		m_BoxObj.transform.parent	= uiObj.transform;
		m_BoxObj.transform.localScale = new Vector3 (1, 1, 1);
				
        m_BoxBgObj = GameObject.Find("VillageLvBoxBg");	
		Extern.AppearBox(m_BoxBgObj);
		
		LocalizationImg();
		InitButton();
		CreateScroll();
		
		Extern.AddPopupList(m_BoxObj);
	}

	private void LocalizationImg()
    {
        UISprite[] components = m_BoxObj.GetComponentsInChildren<UISprite>();

		foreach (UISprite cmp in components) {
			if(cmp.name.Equals("BoxTitle")){
				cmp.spriteName = "village_plan_" + Extern.GetLanguage();
			}
		}
	}

	private void DeleteVillageLvBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);	
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Only the first UIButton found in the box is bound; it becomes the close button.
	/// </summary>
	private void InitButton()
    {
        UIButton components = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate onClick = new EventDelegate(Close);
		EventDelegate.Add(components.onClick, onClick);
	}

	private void Close()
	{
        if (m_BoxBgObj)
        {
            Extern.DisAppearBox(m_BoxBgObj, this.gameObject, "DeleteVillageLvBox");
        }
	}

	/// <summary>
	/// Builds one cell per level from 2 to GetMaxChiefLevel inclusive. Levels that open no
	/// building, bed, object or tool are skipped. Each unlock gets an icon-and-name child inside
	/// the cell.
	/// </summary>
	private void CreateScroll()
	{
		UIGrid grid				= m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel			= m_BoxObj.GetComponentInChildren<UIPanel>();
		
		for(int i=2; i<=Extern.m_Parse.GetMaxChiefLevel(); ++i){
		
			LevelUpReward data = Extern.m_Parse.GetChiefLevel(i);
			
			if(data.OpenBuilding.Count == 0 && data.OpenBed.Count == 0
				&& data.OpenObject.Count == 0 && data.OpenTool.Count == 0){
				continue;
			}
			
			GameObject levelcell = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/VillageLvCell")) as GameObject;
        
			UISprite[] sprcells = levelcell.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprcell in sprcells) {
				if(sprcell.name.Equals("LevelTitle")){
					sprcell.spriteName = "village_lv_" + Extern.GetLanguage();
				}
			}
			
        	levelcell.name 					  = "cell_" + i;
        	levelcell.transform.parent 		  = grid.gameObject.transform;	
        	levelcell.transform.localScale 	  = new Vector3 (1, 1, 1);
			
			List<GameObject> OpenObjList = new List<GameObject>();
			
			foreach(BuildingNames each in data.OpenBuilding){
				GameObject subObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpBuilding")) as GameObject;
				subObj.transform.parent = levelcell.transform;
				subObj.transform.localScale = new Vector3(1f, 1f, 1f);
				UITexture iconTexture = subObj.GetComponent<UITexture>();
				// Building icons are loaded by the enum's integer value and scaled by 0.7; worker
				// icons below use 0.6.
				Extern.ChangeUITextures(iconTexture, "Devil/Textures/BuildingIcon/open_" + (int)each, 0.7f);
				UILabel	nameLabel = subObj.GetComponentInChildren<UILabel>();
				nameLabel.text = WorldManager.GetPtr().m_BuildingDic[each].m_szName;
				OpenObjList.Add(subObj);
			}
			
			List<int> bedDt = data.OpenBed;
			foreach(int each in bedDt){
				GameObject subObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpBuilding")) as GameObject;
				subObj.transform.parent = levelcell.transform;
				subObj.transform.localScale = new Vector3(1f, 1f, 1f);
				UITexture iconTexture = subObj.GetComponent<UITexture>();
				Extern.ChangeUITextures(iconTexture, "Devil/Textures/WorkerIcon/char_" + each, 0.6f);
				WorkerHut	data2 = Extern.m_Parse.GetWorker(each);
				UILabel	nameLabel = subObj.GetComponentInChildren<UILabel>();
				nameLabel.text = data2.Name;
				OpenObjList.Add(subObj);
			}
			
			List<ProductionList> productDt = data.OpenObject;
			foreach(ProductionList each in productDt){
				GameObject subObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpOpenObj")) as GameObject;
				subObj.transform.parent = levelcell.transform;
				subObj.transform.localScale = new Vector3(1f, 1f, 1f);
				UITexture iconTexture = subObj.GetComponent<UITexture>();
				Extern.ChangeUITextures(iconTexture, "Devil/Textures/ProductIcon/icon_" + (int)each, 0.7f);
				ResourceRecipe recipeDt = Extern.m_Parse.GetProduction(each);
				UILabel	nameLabel = subObj.GetComponentInChildren<UILabel>();
				nameLabel.text = recipeDt.Name;
				OpenObjList.Add(subObj);
			}
			
			List<ToolItems> toolDt = data.OpenTool;
			foreach(ToolItems each in toolDt){
				GameObject subObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpOpenObj")) as GameObject;
				subObj.transform.parent = levelcell.transform;
				subObj.transform.localScale = new Vector3(1f, 1f, 1f);
				UITexture iconTexture = subObj.GetComponent<UITexture>();
				Extern.ChangeUITextures(iconTexture, "Devil/Textures/ProductIcon/icon_" + (int)each, 0.7f);
				ToolRecipe toolrecipeDt = Extern.m_Parse.GetToolRecipe(each);
				UILabel	nameLabel = subObj.GetComponentInChildren<UILabel>();
				nameLabel.text = toolrecipeDt.Name;
				OpenObjList.Add(subObj);
			}
			
			int startOffset = 0;
			// Centers the icons horizontally, 130 units apart. Example: 3 icons give an offset of
			// 390/2 - 65 = 130, so x = -130, 0 and 130. 2 icons give an offset of 65, so x = -65
			// and 65.
			startOffset = (OpenObjList.Count * 130)/2 - 65;
			for(int n=0;n<OpenObjList.Count; ++n){
				OpenObjList[n].transform.localPosition = new Vector3(-startOffset + n*130, -75, 0f);
			}
			
			
			UILabel[] text = levelcell.GetComponentsInChildren<UILabel>();
			foreach (UILabel uilabel in text) {
				if(uilabel.name.Equals("LvCnt"))
				{
					uilabel.text = i.ToString();
				}
			}
        }
		
		grid.Reposition();
		// The grid is repositioned after all cells are added, and the panel is then refreshed to
		// redraw the new children.
		panel.Refresh();
	}
}
