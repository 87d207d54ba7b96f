/*
 * Plays a harvest reward popup. InitHarvestEffect parses the reward JSON into three lists and
 * builds a resource or tool gauge under "UI Root", choosing by whether any resource was harvested.
 * Update then steps a state machine each frame: APPEAR fades in, OPEN raises the cap sprite, WAIT
 * idles until an Invoke fires, CLOSE lowers the cap, and DISAPPEAR fades out and destroys
 * everything. When the fade-in finishes, reward icons are spawned and flown along Bezier paths to
 * the XP, gauge or gold positions. InitHarvestEffect must run before the first Update, because the
 * phase handlers use the panel and cap it finds.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using SimpleJSON;
public class HarvestEffect : MonoBehaviour
{
	public List<KeyValuePair<ResourceItems, int>> m_ResList;
	public List<KeyValuePair<ToolItems, int>> m_ToolList;
	public List<KeyValuePair<TreasureItems, int>> m_TreasureList;
	private GameObject m_Obj;
	private UISprite m_Cap;
	/// <summary>
	/// Current animation phase; it defaults to APPEAR, the first enum member.
	/// </summary>
	private EFFECT_MOTION m_Motion;
	private UIPanel m_Panel;
	private UILabel m_Label;
	private UIProgressBar m_Bar;
	private Building m_Building;
	/// <summary>
	/// Kept so CloseMotion can read the chief's new exp again when it applies it.
	/// </summary>
	private JSONNode m_JsonData;
	/// <summary>
	/// The chief's exp after the harvest; Appear shows its difference from the current exp.
	/// </summary>
	private int m_Exp;
	
	private enum EFFECT_MOTION
	{
		APPEAR,
		OPEN,
		WAIT,
		CLOSE,
		DISAPPEAR,
		
	}
	
	
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		// WAIT does nothing here; CloseMotion, scheduled with Invoke, moves it on to CLOSE.
		switch (m_Motion)
		{
		case EFFECT_MOTION.APPEAR:
			Appear ();
			break;
			
		case EFFECT_MOTION.OPEN:
			Open ();			
			break;
			
		case EFFECT_MOTION.WAIT:
			break;
			
		case EFFECT_MOTION.CLOSE:
			Close ();
			break;
			
		case EFFECT_MOTION.DISAPPEAR:
			DisAppear ();
			break;
		}
	}
	
	private void UpdateLabel()
	{
		if (m_Building == null) return;
		
		// Capacity of the warehouse for its id and level; the bar is the ratio, e.g. 30 of 120
		// gives 0.25.
		int max_cnt = Extern.m_Parse.GetUpgradeVolumes(m_Building.m_ID, m_Building.m_Lv);
		
		int cur_cnt = 0;
		
		// Uses the same rule as InitHarvestEffect: resource counts if any resource was harvested,
		// otherwise tool counts.
		if (m_ResList.Count > 0)
		{
			cur_cnt = WorldManager.GetPtr().m_Chief.GetResourceCount();
		}
		else
		{			
			cur_cnt = WorldManager.GetPtr().m_Chief.GetToolCount();
		}
		
		m_Label.text = cur_cnt + "/" + max_cnt;
		m_Bar.value = (float)cur_cnt/(float)max_cnt;		
	}
	
	public void InitHarvestEffect(JSONNode data)
	{
		m_JsonData = data;
		SetInfo (data);
		m_Motion = EFFECT_MOTION.APPEAR;
		
		GameObject uiroot = GameObject.Find("UI Root");
		
		// A harvest with only tools or only treasure also falls through to the tool gauge.
		if (m_ResList.Count > 0)
		{
			m_Obj = Instantiate (Resources.Load("Devil/Prefabs/Effect/ResourceInven")) as GameObject;
			m_Building = WorldManager.GetPtr().m_BuildingDic[BuildingNames.RESOURCE_WAREHOUSE];
		}
		else
		{
			m_Obj = Instantiate (Resources.Load("Devil/Prefabs/Effect/ToolInven")) as GameObject;
			m_Building = WorldManager.GetPtr().m_BuildingDic[BuildingNames.TOOL_WAREHOUSE];
		}
				
		
		m_Obj.transform.parent = uiroot.transform;
		m_Obj.transform.localScale = new Vector3 (1f, 1f, 1f);
		m_Obj.transform.localPosition = new Vector3 (240f, 180f, 0f);
		
		m_Panel = m_Obj.GetComponent<UIPanel>();
		m_Label = m_Obj.GetComponentInChildren<UILabel>();
		m_Bar = m_Obj.GetComponentInChildren<UIProgressBar>();
		// Finds sprites by name: "Top" is the cap moved by Open and Close, and the cover and title
		// get language-suffixed sprite names.
		UISprite[] ss = m_Obj.GetComponentsInChildren<UISprite>();
		foreach (var item in ss)
		{
			if (item.name.Equals("Top"))
			{
				m_Cap = item;
			}
				
			if (item.name.Equals ("Corver"))
			{
				item.spriteName = "gage_2_" + Extern.GetLanguage();
			}
			
			if (item.name.Equals("Title"))
			{
				if (m_ResList.Count > 0)
				{
					item.spriteName = "gage_silo_" + Extern.GetLanguage();
				}
				else
				{
					item.spriteName = "gage_barn_" + Extern.GetLanguage();
				}
			}
		}
			
		// Starting fully transparent lets Appear fade the gauge in.
		m_Panel.alpha = 0f;
		
		// Fills the gauge with the counts as they are now; CloseMotion refreshes it again.
		UpdateLabel ();
	}
	
	void SetInfo(JSONNode data)
	{
		// Each entry of the "resource", "tool" and "treasure" arrays supplies an "item" id cast to
		// the enum and an "add" amount.
		m_Exp = data["chief"]["exp"].AsInt;
		
		m_ResList = new List<KeyValuePair<ResourceItems, int>>();
		m_ToolList = new List<KeyValuePair<ToolItems, int>>();
		m_TreasureList = new List<KeyValuePair<TreasureItems, int>>();
		
		JSONNode output_resource = data["resource"];
		JSONNode output_tool = data["tool"];
		JSONNode output_treasure = data["treasure"];

		for (int i = 0; i < output_resource.Count; i++)
		{
			m_ResList.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)output_resource[i]["item"].AsInt,
				output_resource[i]["add"].AsInt));
		}
		
		for (int i = 0; i < output_tool.Count; i++)
		{
			m_ToolList.Add (new KeyValuePair<ToolItems, int>((ToolItems)output_tool[i]["item"].AsInt, 
			                                                output_tool[i]["add"].AsInt));
		}
		
		for (int i = 0; i < output_treasure.Count; i++)
		{
			m_TreasureList.Add(new KeyValuePair<TreasureItems, int>((TreasureItems)output_treasure[i]["item"].AsInt, 
			                                                      output_treasure[i]["add"].AsInt));
		}
	}
	
	private void DestroyEffect()
	{
		Destroy (m_Obj);
		Destroy (this.gameObject);
	}
	
	private void Appear()
	{
		m_Panel.alpha += 0.05f;
		
		// The phase check plus the phase change make the drops fire once. At 0.05 per frame the
		// fade-in takes about 20 frames.
		if (m_Panel.alpha >= 1f && m_Motion == EFFECT_MOTION.APPEAR)
		{
			m_Motion = EFFECT_MOTION.OPEN;
			
			// Shows the gained exp, e.g. 150 new minus 120 current gives "x30". The difference is
			// taken before CloseMotion applies the new exp.
			DropExpEffect(new Vector3(-30f, -100f, 0f), m_Exp - WorldManager.GetPtr().m_Chief.m_Exp.INT);
			
			for (int i = 0; i < m_ResList.Count; i++)
			{
				DropItemEffect (new Vector3(30f, -100f, 0f), (int)m_ResList[i].Key, m_ResList[i].Value);
			}
			
			for (int i = 0; i < m_ToolList.Count; i++)
			{
				DropItemEffect (new Vector3(30f, -100f, 0f), (int)m_ToolList[i].Key, m_ToolList[i].Value);
			}
			
			for (int i = 0; i < m_TreasureList.Count; i++)
			{
				DropTreasureEffect(new Vector3(30f, -100f, 0f), (int)m_TreasureList[i].Key, m_TreasureList[i].Value);
			}
		}
	}
	
	private void Open()
	{
		Vector3 pos = m_Cap.transform.localPosition;
		
		pos.y += 5f;
		m_Cap.transform.localPosition = pos;
		
		// The cap rises 5 units per frame until it reaches y 100; from 55 that takes 9 frames.
		if (pos.y >= 100f && m_Motion == EFFECT_MOTION.OPEN)
		{			
			m_Motion = EFFECT_MOTION.WAIT;
			
			// Invoke works by method name, so this string must match CloseMotion exactly.
			Invoke ("CloseMotion", 0.8f);
		}
	}
	
	private void CloseMotion()
	{
		// Applies the new exp only after the icons have had time to fly, then refreshes the gauge
		// before the cap closes.
		WorldManager.GetPtr().m_Chief.SetUpdateExp(m_JsonData["chief"]["exp"].AsInt);
		// Update
		UpdateLabel ();
		
		m_Motion = EFFECT_MOTION.CLOSE;
	}
	
	private void Close()
	{
		Vector3 pos = m_Cap.transform.localPosition;
		pos.y -= 5f;
		m_Cap.transform.localPosition = pos;
		
		
		// Lowers the cap back to y 55, then hands over to the fade-out.
		if (pos.y <= 55f && m_Motion == EFFECT_MOTION.CLOSE)
		{
			m_Motion = EFFECT_MOTION.DISAPPEAR;
		}
	}
	
	private void DisAppear()
	{
		m_Panel.alpha -= 0.05f;
		
		// After about 20 frames this removes both the gauge object and the GameObject holding this
		// component.
		if (m_Panel.alpha <= 0f)
		{
			DestroyEffect ();
		}
	}
	
	public void DropExpEffect(Vector3 start, int cnt)
	{
		GameObject uiroot = GameObject.Find("UI Root");		
			
		GameObject item = Instantiate (Resources.Load("Devil/Prefabs/Effect/RewardIcon")) as GameObject;
		
		item.transform.parent = uiroot.transform;
		item.transform.localScale = new Vector3 (1f, 1f, 1f);
		item.transform.localPosition = new Vector3 (start.x, start.y, 0f);
			
		UILabel label = item.GetComponentInChildren <UILabel>();
		label.text = "x" + cnt;
		//Bezier
		Vector3 start_pos = item.transform.localPosition;
		Bezier work = new GameObject("Bezier").AddComponent("Bezier") as Bezier;
		Vector2 start_vec2 = new Vector2(start_pos.x, start_pos.y);
		Vector2 goal_p = WorldManager.GetPtr().m_XpPos;
		// The middle control point sits straight below the start by half the vertical distance to
		// the goal. For example, start y -100 and goal y 300 give mid y -300, so the icon dips
		// before rising.
		Vector2 mid_p = new Vector2 (start_pos.x, start_pos.y - Math.Abs(start_vec2.y - goal_p.y)/2);
		work.InitBezier(item, start_vec2, mid_p, goal_p, 0.02f);
	}
	
	public void DropItemEffect(Vector3 start, int item, int cnt)
	{
		GameObject uiroot = GameObject.Find ("UI Root");
		GameObject prefab_item = Instantiate (Resources.Load("Devil/Prefabs/Effect/RewardIcon")) as GameObject;
		
		prefab_item.transform.parent = uiroot.transform;
		prefab_item.transform.localScale = new Vector3 (1f, 1f, 1f);
		prefab_item.transform.localPosition = new Vector3 (start.x, start.y, 0f);
		UITexture texture = prefab_item.GetComponentInChildren <UITexture>();
		// The icon texture path is built from the item's integer id, so resource and tool ids
		// share one icon folder.
		Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + item, 1f);		
		
		UILabel label = prefab_item.GetComponentInChildren <UILabel>();
		label.text = "x" + cnt;
		Vector3 start_pos = prefab_item.transform.localPosition;
		
		
		Bezier work = new GameObject("Bezier").AddComponent("Bezier") as Bezier;
		Vector2 start_vec2 = new Vector2(start_pos.x, start_pos.y);
		// Fixed target near the gauge, which is placed at (240, 180).
		Vector2 goal_p = new Vector2(240f,200f);
		Vector2 mid_p = new Vector2 (start_pos.x, start_pos.y - Math.Abs(start_vec2.y - goal_p.y)/2);
		work.InitBezier(prefab_item, start_vec2, mid_p, goal_p, 0.02f);
	}
	
	public void DropTreasureEffect(Vector3 start, int item, int cnt)
	{
		GameObject uiroot = GameObject.Find ("UI Root");
		GameObject prefab_item = Instantiate (Resources.Load("Devil/Prefabs/Effect/RewardIcon")) as GameObject;
		
		prefab_item.transform.parent = uiroot.transform;
		prefab_item.transform.localScale = new Vector3 (1f, 1f, 1f);
		prefab_item.transform.localPosition = new Vector3 (start.x, start.y, 0f);
		UITexture texture = prefab_item.GetComponentInChildren <UITexture>();
		Extern.ChangeUITextures(texture, "Devil/Textures/ProductIcon/icon_" + item, 1f);		
		
		UILabel label = prefab_item.GetComponentInChildren <UILabel>();
		label.text = "x" + cnt;
		Vector3 start_pos = prefab_item.transform.localPosition;
		
		
		Bezier work = new GameObject("Bezier").AddComponent("Bezier") as Bezier;
		Vector2 start_vec2 = new Vector2(start_pos.x, start_pos.y);
		// Treasure flies to x 570 at the height of the gold display.
		Vector2 goal_p = new Vector2(570f,WorldManager.GetPtr().m_GoldPos.y);
		Vector2 mid_p = new Vector2 (start_pos.x, start_pos.y - Math.Abs(start_vec2.y - goal_p.y)/2);
		work.InitBezier(prefab_item, start_vec2, mid_p, goal_p, 0.02f);
	}
}
