/*
 * Plays a timed egg-opening reward animation. InitEggEffect spawns a box prefab under the UI root
 * and an egg prefab under the "EggEffectBone" object, then picks the reward icon from the JSON
 * reward type. Timers play a sound at one second and at two seconds reveal the item and apply the
 * chief's money and exp from the same JSON. The box is destroyed after four seconds.
 */
using UnityEngine;
using SimpleJSON;

public class EggEffect : MonoBehaviour
{
	private int m_ItemCount;

	private UITexture m_ItemIcon;
	private UILabel m_ItemCnt;

	private JSONNode m_Node;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{	
	}

	public void InitEggEffect(int egg, JSONNode data)
	{
		// Kept so ShowItem, which runs later by Invoke, can read the chief's money and exp.
		m_Node = data;
		GameObject root = GameObject.Find("UI Root");
		
		GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/Pet/EggEffectBox")) as GameObject;
		obj.transform.parent = root.transform;
		obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		GameObject mes_parent = GameObject.Find("EggEffectBone");
		
		GameObject bg_egg = Instantiate (Resources.Load ("Devil/Prefabs/Pet/Egg_" + egg)) as GameObject;
		bg_egg.transform.parent = mes_parent.transform;
		bg_egg.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		bg_egg.transform.localPosition = new Vector3 (0.0f, -150.0f, 0.0f);
		bg_egg.layer = LayerMask.NameToLayer ("SMOOTH");
		
		// Four seconds is after ShowItem's two-second reveal, so the icon and label still exist
		// when it runs.
		GameObject.Destroy(obj, 4f);
		m_ItemIcon = obj.GetComponentInChildren<UITexture>();
		m_ItemCnt = obj.GetComponentInChildren<UILabel>();
		m_ItemCnt.text = string.Empty;
		
		DailyRewardItems type = (DailyRewardItems)data["reward"]["type"].AsInt;
		m_ItemCount = data["reward"]["count"].AsInt;
		
		// Any other reward type leaves the icon texture as the prefab set it.
		switch (type)
		{
			case DailyRewardItems.GEM :
			Extern.ChangeUITextures(m_ItemIcon, "Devil/Textures/PetIcon/icon_dia", 1.0f);
			break;
			case DailyRewardItems.GOLD:
			Extern.ChangeUITextures(m_ItemIcon, "Devil/Textures/PetIcon/icon_gold", 1.0f);
			break;
			case DailyRewardItems.EXP:
			Extern.ChangeUITextures(m_ItemIcon, "Devil/Textures/PetIcon/icon_exp", 1.0f);
			break;
			case DailyRewardItems.TICKET:
			Extern.ChangeUITextures(m_ItemIcon, "Devil/Textures/PetIcon/icon_ticket", 1.0f);
			break;
		}
		
		// Stays hidden, with the label blank, until ShowItem turns it on.
		m_ItemIcon.enabled = false;
		
		Invoke("ShowItem", 2.0f);
		Invoke("PlaySound", 1.0f);
	}
	
	private void PlaySound()
	{
		Sound.Play(Sound.SND.GIFTOPEN);
	}
	
	private void ShowItem()
	{
		m_ItemIcon.enabled = true;
		// For example, a count of 5 shows "x5".
		m_ItemCnt.text = "x" + m_ItemCount;

		WorldManager.GetPtr ().m_Chief.SetUpdateMoney (m_Node);
		WorldManager.GetPtr ().m_Chief.SetUpdateExp (m_Node["chief"]["exp"].AsInt);
	}
}
