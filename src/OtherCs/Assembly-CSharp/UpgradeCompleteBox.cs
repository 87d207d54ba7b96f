/*
 * Shows a popup after a building's upgrade finishes. InitUpgradeCompleteBox loads the box prefab
 * under "UI Root" and then fills in its title sprite, close button, explanation and before/after
 * labels, and building icon, all from the stored Building. Update spins the "Light" object while
 * it exists. Close starts the box's disappear effect and passes along the name of
 * DeleteUpgradeCompleteBox, which removes the box from the popup list and destroys both the box
 * and this component's object.
 */
using UnityEngine;
using SimpleJSON;

public class UpgradeCompleteBox : MonoBehaviour {

	private Building m_Building;
	
	private GameObject m_BoxObj;
	private GameObject m_BoxBgObj;
	
	private GameObject m_LightObj;
	
	/// <summary>
	/// Z rotation in degrees; Update decrements it each frame, so the spin speed depends on frame
	/// rate.
	/// </summary>
	private int m_Angle;

	// Use this for initialization
	void Start () {}
	// Update is called once per frame
	void Update () 
	{
		if(m_LightObj != null)
			m_LightObj.transform.localRotation = Quaternion.Euler(0 ,0, m_Angle--); 
	}
	
	public void InitUpgradeCompleteBox(Building building)
	{
		m_Building = building;
		GameObject obj = GameObject.Find("UI Root"); 
		// m_Building must be set before the Init calls below, which read its ID and level.
		m_BoxObj = Instantiate(Resources.Load ("Devil/Prefabs/BuildingPopup/UpgradeCompleteBox")) as GameObject;	
		m_BoxObj.transform.parent = obj.transform;
		m_BoxObj.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		// GameObject.Find searches the whole scene by name, not only the new box, and returns
		// active objects only.
		m_BoxBgObj = GameObject.Find("UpgradeCompleteBoxBg");
		m_LightObj = GameObject.Find("Light");
		Extern.AppearBox (m_BoxBgObj);

		LocalizationImg();
		InitButton();
		InitLabel();
		InitTexture();
		
		Extern.AddPopupList(m_BoxObj);
	}
	
	private void LocalizationImg()
	{
		UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite image in images)
		{
			if(image.name.Equals("BoxTitle") == true)
				image.spriteName = "title_complete_" + Extern.GetLanguage();
		}
	}
	
	void InitTexture()
	{
		UITexture txt = m_BoxObj.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures(txt, "Devil/Textures/BuildingIcon/open_" + (int)m_Building.m_ID, 1.0f);
	}
	
	void InitButton()
	{
		UIButton button = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate ed = new EventDelegate (Close);
		EventDelegate.Add (button.onClick, ed);
	}
	/// <summary>
	/// If no background object was found, this does nothing and the box stays open.
	/// </summary>
	private void Close()
	{
		if(m_BoxBgObj)
		{
			Extern.DisAppearBox (m_BoxBgObj, this.gameObject, "DeleteUpgradeCompleteBox");
		}
	}
	private void DeleteUpgradeCompleteBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy (m_BoxObj);
		Destroy (this.gameObject);
	}
	private void InitLabel()
	{
		// The VIP reward is looked up once for the current chief level; only its MartReduce is
		// used, for the harbor rows.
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
				// "Before" shows the value at the previous level and "After" at the current one.
				int volume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv - 1);
				switch(m_Building.m_ID)
				{
					case BuildingNames.HARBOR:
						// MartReduce is scaled by 60 before subtracting, e.g. 600 minus 2*60 gives
						// 480, which is then formatted as a time.
						volume -= (vip.MartReduce * 60);
						label.text = Extern.GetStringTime (volume);
						break;
					case BuildingNames.GOLD_MINE:
						// The gold mine value is scaled by 60, so 5 shows as 300.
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
				
				volume = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
				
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
}
