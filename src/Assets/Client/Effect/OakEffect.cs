/*
 * Plays a reward-opening effect from a server JSON node. It spawns a popup box under the UI root
 * and an opening animation under the existing bone object, and loads the reward icon. On timers it
 * then plays a sound at 1 s, and at 2 s reveals the icon and count and applies the money and exp
 * updates. The box removes itself after 5 s.
 */
using UnityEngine;

public class OakEffect : MonoBehaviour 
{
	private int m_ItemCount;
	private UITexture m_ItemIcon;
	private UILabel m_ItemCnt;
	private int m_ItemType;
	private SimpleJSON.JSONNode m_Node;

	void Start() 
	{                   
	
	}
	
	void Update() 
	{
	
	}

	/// <summary>
	/// Keeps data in m_Node so the delayed ShowItem can apply it; Invoke schedules both follow-ups
	/// by method name on this component.
	/// </summary>
	public void InitOrcEffect( SimpleJSON.JSONNode data )
	{
		m_Node = data;
		GameObject uirootobj = GameObject.Find("UI Root");
		
		GameObject box = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Event/OakEffectBox") );
		box.transform.parent = uirootobj.transform;
		box.transform.localScale = new Vector3(1f,1f,1f);
		
		GameObject parentobj = GameObject.Find("OakEffectBone");
		GameObject obj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Event/OakOpen") );
		obj.transform.parent = parentobj.transform;
		obj.transform.localScale = new Vector3(1f,1f,1f);
		obj.transform.localPosition = new Vector3(0f,0f,0f);
		obj.layer = LayerMask.NameToLayer("SMOOTH");
		
		// The 5 s lifetime outlasts the 2 s reveal, so ShowItem still finds the box's label and
		// texture alive.
		Destroy( box,5f );
		
		m_ItemIcon = box.GetComponentInChildren<UITexture>();
		m_ItemCnt = box.GetComponentInChildren<UILabel>();
		m_ItemCnt.text = string.Empty;
		
		m_ItemType = data["reward"]["treasure_item"].AsInt;
		m_ItemCount = data["reward"]["treasure_count"].AsInt;
		// Type 0 uses the exp icon, and ShowItem also applies chief exp for it; any other value
		// picks a product icon by number, e.g. 7 gives ".../icon_7".
		switch( m_ItemType )
		{
		case 0:
			Extern.ChangeUITextures( m_ItemIcon ,"Devil/Textures/PetIcon/icon_exp" , 1.0f );
			break;
		default:
			Extern.ChangeUITextures( m_ItemIcon , "Devil/Textures/ProductIcon/icon_"+m_ItemType , 1.0f);
			break;
		}
		m_ItemIcon.enabled = false;
		Invoke("ShowItem" , 2.0f);
		Invoke("PlaySound" , 1.0f );
	}

	void PlaySound()
	{
		Sound.Play(Sound.SND.GIFTOPEN);
	}

	void ShowItem()
	{
		m_ItemIcon.enabled = true;
		m_ItemCnt.text = "x" + m_ItemCount;

		WorldManager.GetPtr().m_Chief.SetUpdateMoney( m_Node );
		if( m_ItemType == 0 )
		{
			WorldManager.GetPtr().m_Chief.SetUpdateExp( m_Node["chief"]["exp"].AsInt );
		}
	}
}
