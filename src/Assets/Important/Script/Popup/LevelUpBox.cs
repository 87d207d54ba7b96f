/*
 * Shows the level-up popup for a given chief level. InitLevelUpBox raises WorldManager's level-up
 * flag, stores the tip level, resets the tutorial step and loads the reward before building the
 * popup. It then fills the title, close button, gold and dia labels and a centred row of icons for
 * each unlocked building, bed, product and tool. Update spins the "Light" object while the popup
 * exists. Closing passes Extern.DisAppearBox the name DeleteLevelUpBox, which clears the flag,
 * checks the level tutorial and destroys everything.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelUpBox : MonoBehaviour {

	GameObject m_BoxObj = null;
	GameObject m_BoxBgObj = null;


	GameObject m_LightObj = null;

	LevelUpReward	m_Reward;	


	
	/// <summary>
	/// Degrees, lowered by one each frame, so the spin speed depends on frame rate: at 60 frames
	/// per second one turn takes 6 seconds.
	/// </summary>
	int m_Angle = 0;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		// Null until InitLevelUpBox finds "Light", so nothing turns before then.
		if(m_LightObj != null)
		{
			m_LightObj.transform.localRotation = Quaternion.Euler(0, 0, m_Angle);
			--m_Angle;
		}
	}

	public void InitLevelUpBox(int lv)
	{
		// Set first and cleared only in DeleteLevelUpBox.
		WorldManager.GetPtr().m_LevelUpBox = true;
		Extern.m_Config.SetTipLv(lv);
		Sound.Play (Sound.SND.LEVELUP);
		Extern.m_Config.InitTutorialStep();

		// Must be loaded before InitLabel and InsertOpenObject, which both read it.
		m_Reward = Extern.m_Parse.GetChiefLevel(lv);

		GameObject uiRoot = GameObject.Find("UI Root");

		
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpBox")) as GameObject;
		
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1); 
		
		m_BoxBgObj = GameObject.Find("LevelUpBoxBg");
		

		m_LightObj = GameObject.Find("Light");

		Extern.AppearBox(m_BoxBgObj); 

		LocalizationImg();
		InitButton();
		InitLabel(lv);
		InsertOpenObject();

		Extern.AddPopupList(m_BoxObj);

		GoogleAnalyticsManager.GetPtr ().LogScreen (lv + " 레벨업 화면");
	
	}


	// 언어별 Image
	void LocalizationImg()
	{
		UISprite[] allChildren = m_BoxObj.GetComponentsInChildren<UISprite>();  
		
		foreach (UISprite child in allChildren)
		{ 
			if (child.name.Equals("BoxTitle"))
			{
				child.spriteName = "levelup_1_" + Extern.GetLanguage();
			}
		}
	}

	void DeleteLevelUpBox()
	{
		WorldManager.GetPtr().m_LevelUpBox = false;
		WorldManager.GetPtr().CheckLevelTutorial();
		Extern.RemovePopupList(m_BoxObj);

		// UIRoot에 붙어있는 Obj Destroy.
		Destroy(m_BoxObj);
		// 자신 Destroy
		Destroy(transform.gameObject);
	}

	void InitButton()
	{
		// Only the first UIButton found in the popup gets the close handler.
		UIButton btn = m_BoxObj.GetComponentInChildren<UIButton>();  
		
		EventDelegate ed = new EventDelegate (CloseLevelUpBox);
		EventDelegate.Add(btn.onClick, ed);
	}

	void CloseLevelUpBox()
	{
		if(m_BoxBgObj != null)
		{
			Extern.DisAppearBox(m_BoxBgObj, transform.gameObject, "DeleteLevelUpBox");
		}
	}

	void InitLabel(int lv)
	{
		UILabel[] allChildren = m_BoxObj.GetComponentsInChildren<UILabel>();  
		
		foreach (UILabel child in allChildren)
		{ 
			if (child.name.Equals("labelLv"))
			{
				child.text = lv.ToString();
			}

			if (child.name.Equals("labelGold"))
			{
				child.text = "+" + m_Reward.RewardGold;;
			}

			if (child.name.Equals("labelDia"))
			{
				child.text = "+" + m_Reward.RewardDia;
			}
		}	
	}

	/// <summary>
	/// Icons are added in the order buildings, beds, products, tools and parented to the background
	/// object, then spaced 130 apart on one row at y = -190.
	/// </summary>
	void InsertOpenObject()
	{
		// 이미지들을 담을 리스트.
		List<GameObject> img = new List<GameObject>();


		// 레벨업시 오픈하는건물
		foreach(BuildingNames name in m_Reward.OpenBuilding)
		{
			GameObject itemObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpBuilding")) as GameObject;
			
			itemObj.transform.parent = m_BoxBgObj.transform;
			itemObj.transform.localScale = new Vector3(1, 1, 1);
			
			UITexture tex = itemObj.GetComponent<UITexture>();
			Extern.ChangeUITextures(tex, "Devil/Textures/BuildingIcon/open_" + (int)name, 1.0f);
			
			UILabel label = itemObj.GetComponentInChildren<UILabel>();
			// The display name comes from WorldManager's building dictionary, keyed by the enum.
			label.text = WorldManager.GetPtr().m_BuildingDic[name].m_szName;

			img.Add(itemObj);
		}

		// 레벨업시 오픈하는 침대.
		List<int> bed = m_Reward.OpenBed;
		foreach(int num in bed)
		{
			GameObject itemObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpBuilding")) as GameObject;
			
			itemObj.transform.parent = m_BoxBgObj.transform;
			itemObj.transform.localScale = new Vector3(1, 1, 1);
			
			UITexture tex = itemObj.GetComponent<UITexture>();
			Extern.ChangeUITextures(tex, "Devil/Textures/WorkerIcon/char_" + num, 1.0f);

			// Bed names come from the worker data for that number.
			WorkerHut wh = Extern.m_Parse.GetWorker(num);

			UILabel label = itemObj.GetComponentInChildren<UILabel>();
			label.text = wh.Name;

			img.Add(itemObj);
		}

		// 레벨업시 오픈하는 생산품
		List<ProductionList> production = m_Reward.OpenObject;      
		foreach(ProductionList pro in production)
        {
			GameObject itemObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpOpenObj")) as GameObject;
			
			itemObj.transform.parent = m_BoxBgObj.transform;
			itemObj.transform.localScale = new Vector3(1, 1, 1);
			
			UITexture tex = itemObj.GetComponent<UITexture>();
			Extern.ChangeUITextures(tex, "Devil/Textures/ProductIcon/icon_" + (int)pro, 1.0f);

			// 다국어용
			ResourceRecipe recipe = Extern.m_Parse.GetProduction(pro);

			UILabel label = itemObj.GetComponentInChildren<UILabel>();
			label.text = recipe.Name;
			
			img.Add(itemObj);
		}

		// 레벨업시 연구 툴
		List<ToolItems> tools = m_Reward.OpenTool;
		foreach(ToolItems tItem in tools)
		{
			GameObject itemObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/LevelUpOpenObj")) as GameObject;
			
			itemObj.transform.parent = m_BoxBgObj.transform;
			itemObj.transform.localScale = new Vector3(1, 1, 1);
			
			UITexture tex = itemObj.GetComponent<UITexture>();
			Extern.ChangeUITextures(tex, "Devil/Textures/ProductIcon/icon_" + (int)tItem, 1.0f);
			
			// 다국어용
			ToolRecipe recipe = Extern.m_Parse.GetToolRecipe(tItem);
			
			UILabel label = itemObj.GetComponentInChildren<UILabel>();
			label.text = recipe.Name; 
			
			img.Add(itemObj);
		}


		int half = 0;

		// Offset that centres the row: 3 icons gives 3*130/2-65 = 130, so x is -130, 0 and 130. 2
		// icons gives x of -65 and 65, and with none the loop below does not run.
		half = img.Count * 130 / 2 - 65;
		

		for(int i=0; i<img.Count; i++)
		{		
			img[i].transform.localPosition = new Vector3(-half + 130 * i, -190, 0); 
		}
	}
}
