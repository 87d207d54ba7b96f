/*
 * Keeps the server's list of daily buffs in m_BuffDic, keyed by buff type, and turns them into
 * building badges, bonus-adjusted count text and a short explain popup. InitBuffControl sends the
 * first request, and RecvChiefBuffPacket fills the dictionary and the single expiry time all buffs
 * share. While buffs are held, Update checks that expiry about once a second; once it has passed,
 * Update clears everything and asks the server again. Update also turns a press and release on the
 * same buff object into BuffExplainBox. GetBuffData and BuffBonusCount each map a building to its
 * buff type with their own copy of the same switch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;


public class BuffManager : MonoBehaviour
{
	/// <summary>
	/// One expiry instant shared by every buff in m_BuffDic, so all of them are dropped and
	/// re-requested together.
	/// </summary>
	private DateTime	m_ExpireTime;
	private float		m_UpdateTime;
	private static		BuffManager m_Ptr = null;
	/// <summary>
	/// Uses the cached instance if there is one. Otherwise it takes one already in the scene, or
	/// else adds the component to a new GameObject named BuffManager. The result is cached in
	/// m_Ptr.
	/// </summary>
	public static BuffManager GetPtr ()
	{
		if( m_Ptr == null )
		{
			m_Ptr = FindObjectOfType(typeof(BuffManager)) as BuffManager;
		}
		
		if( m_Ptr == null )
		{
			m_Ptr = new GameObject("BuffManager").AddComponent(typeof(BuffManager)) as BuffManager;
		}
		
		return m_Ptr;
	}
	
	private Dictionary<BUFF_TYPE, BuffData> m_BuffDic = new Dictionary<BUFF_TYPE, BuffData>();
	
	//-----------------------------------------------
	void Start () {}


	/// <summary>
	/// The buff hit when the left button went down, kept until release so that the popup only opens
	/// for a press and release on the same object.
	/// </summary>
	BuffData 			m_ClickBuffDataObj;
	void Update ()
	{
		// While the pointer is over UI the whole frame is skipped, including the one-second timer
		// below.
		if( UICamera.hoveredObject != null )
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			Camera CurrentCamera = Camera.main;
			
			if( CurrentCamera != null )
			{
				Ray ray = CurrentCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				
				if( Physics.Raycast(ray, out hit, 1000f) )
				{
					foreach(KeyValuePair<BUFF_TYPE, BuffData> pair in m_BuffDic)
					{
						if (hit.collider.gameObject == pair.Value.m_Obj )
						{
							m_ClickBuffDataObj = pair.Value;
						}	
					}
				}
			}
		}

		if( Input.GetMouseButtonUp(0) )
		{
			Camera CurrentCamera = Camera.main;
			
			if( CurrentCamera != null )
			{
				Ray ray = CurrentCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				
				if( Physics.Raycast(ray, out hit, 1000f) )
				{
					if ( m_ClickBuffDataObj != null && hit.collider.gameObject == m_ClickBuffDataObj.m_Obj )
					{
						BuffExplainBox(m_ClickBuffDataObj);
					}	
				}
			}
			// Any release clears the selection, even one that hits no collider, so a later release
			// cannot reuse an old press.
			m_ClickBuffDataObj = null;
		}
		
		m_UpdateTime += Time.deltaTime;
		
		// Example: frames of 0.4, 0.4 and 0.3 seconds add up to 1.1; the third frame runs the
		// check and resets the counter to 0, dropping the extra 0.1.
		if( m_UpdateTime >= 1.0f )
		{
			m_UpdateTime = 0.0f;

			if( m_BuffDic.Count > 0 )
			{
				if( Extern.GetRemainderTimeFromSecond(m_ExpireTime) < 0 )
				{
					// Clearing has to come first, because RecvChiefBuffPacket adds with
					// Dictionary.Add, which throws on a buff type that is already present.
					ClearBuffData();
					SendChiefBuffPacket();
				}	
			}
		}
	}

	public void InitBuffControl()
	{
		SendChiefBuffPacket();	
	}
	
	//-----------------------------------------------
	public void ClearBuffData()
	{
		foreach(KeyValuePair<BUFF_TYPE, BuffData> pair in m_BuffDic)
		{
			 pair.Value.DeleteBuffData();
		}
		
		m_BuffDic.Clear();
	}
	
	//-----------------------------------------------
	public BuffData GetBuffData(BuildingNames id)
	{
		// Buildings not named in the switch leave dailyType at the enum's zero value, and that key
		// is looked up as it is.
		BUFF_TYPE dailyType = 0;
		
		switch (id)
		{
		case BuildingNames.MINE1:
		case BuildingNames.WORKSHOP:
		case BuildingNames.MINE2:
			dailyType = BUFF_TYPE.MINE_DAY;
			break;
		case BuildingNames.SMITHY:
			dailyType = BUFF_TYPE.HUNTING_DAY;
			break;
		case BuildingNames.FOREST1:
		case BuildingNames.WOOD_FACTORY:
		case BuildingNames.FOREST2:
			dailyType = BUFF_TYPE.FOREST_DAY;
			break;
		case BuildingNames.PET:
			dailyType = BUFF_TYPE.PET_DAY;
			break;
		case BuildingNames.HARBOR:
			dailyType = BUFF_TYPE.GUEST_DAY;
			break;
		case BuildingNames.JURASSIC_MART_CASHIER:
			dailyType = BUFF_TYPE.GOLD_DAY;
			break;
		case BuildingNames.TASK_BOARD:
			dailyType = BUFF_TYPE.TASKBOARD_DAY;
			break;
		}
		
		if( m_BuffDic.ContainsKey(dailyType) )
		{
			return m_BuffDic[dailyType];
		}
		
		return null;
	}
	
	//-----------------------------------------------
	public int BuffBonusCount(BuildingNames id)
	{
		// The same building-to-buff mapping as in GetBuffData; a change to one switch needs the
		// same change here.
		BUFF_TYPE dailyType = 0;
		
		switch (id)
		{
		case BuildingNames.MINE1:
		case BuildingNames.WORKSHOP:
		case BuildingNames.MINE2:
			dailyType = BUFF_TYPE.MINE_DAY;
			break;
		case BuildingNames.SMITHY:
			dailyType = BUFF_TYPE.HUNTING_DAY;
			break;
		case BuildingNames.FOREST1:
		case BuildingNames.WOOD_FACTORY:
		case BuildingNames.FOREST2:
			dailyType = BUFF_TYPE.FOREST_DAY;
			break;
		case BuildingNames.PET:
			dailyType = BUFF_TYPE.PET_DAY;
			break;
		case BuildingNames.HARBOR:
			dailyType = BUFF_TYPE.GUEST_DAY;
			break;
		case BuildingNames.JURASSIC_MART_CASHIER:
			dailyType = BUFF_TYPE.GOLD_DAY;
			break;
		case BuildingNames.TASK_BOARD:
			dailyType = BUFF_TYPE.TASKBOARD_DAY;
			break;
		}
		
		if( m_BuffDic.ContainsKey(dailyType) )
		{
			return m_BuffDic[dailyType].m_Value;
		}
		
		return 0;
	}
	
	//-----------------------------------------------
	public string BuffBonusCount(BuildingNames id, int count)
	{
		string szBonus = string.Empty;
		
		// Adds the flat bonus to count: count 5 with bonus 2 gives x7 inside a color tag, while
		// without a positive bonus the text is plain x5.
		int bonus = BuffBonusCount(id);
		
		if( bonus > 0 )
		{
			szBonus = "[00FFFF]x" + (count + bonus) + "[-]";
		}
		else
		{
			szBonus = "x" + count;
		}
		
		return szBonus;
	}
	
	//-----------------------------------------------
	public string BuffBonusPercent(BuildingNames id, int count)
	{
		string szBonus = string.Empty;
		
		float bonus = BuffBonusCount(id);
		
		if( bonus > 0 )
		{
			float percent = (1.0f + bonus / 100.0f);
			
			// Here the bonus is read as a percentage and the result is rounded up: count 10 with
			// bonus 15 gives 10 × 1.15 = 11.5, which becomes 12.
			int iResult = (int)Math.Ceiling(count * percent);
			
			szBonus = "[00FFFF]x" + iResult + "[-]";
		}
		else
		{
			szBonus = "x" + count;
		}
		
		return szBonus;
	}
	
	//-----------------------------------------------
	private void SetExpireTime(string time)
	{
		m_ExpireTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	//-----------------------------------------------
	private void SendChiefBuffPacket()
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonAsk( Network.CMD.CHIEF_BUFF, false );
		req.RecvFun = RecvChiefBuffPacket;
	}

	//-----------------------------------------------
	private void RecvChiefBuffPacket(Request req)
	{
		SimpleJSON.JSONNode root = req.GetRecvBuf();
		int result = root["result"].AsInt;
		
		switch( result )
		{
		case 0:
		{
			int i = 0;
			
			Extern.SetServerTime( root["output"]["datetime"].Value );
			SetExpireTime( root["output"]["expire"].Value );
			
			SimpleJSON.JSONNode data = root["output"]["buffs"];
			
			for( i = 0; i < data.Count; i++)
			{
				BuffData temp = new BuffData();
				temp.InitBuffData(data[i]);
				// Entries are keyed by m_ID cast to BUFF_TYPE, so a type that is repeated or
				// already stored makes Add throw.
				m_BuffDic.Add( (BUFF_TYPE)temp.m_ID, temp );
			}
		}
		break;
		
		default:
			// Any nonzero result goes to the network error handler and leaves the buffs and the
			// expiry untouched.
			Network.GetPtr().NetError(result);
			break;
		}
	}
	
	//-----------------------------------------------
	public void CheckBuff(BuildingNames id, GameObject parent, Vector3 pos)
	{
		BuffData data = GetPtr().GetBuffData(id);
		
		if( data != null )
		{
			GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/BuffState")) as GameObject;
			obj.transform.parent = parent.transform;
			obj.transform.localScale = new Vector3(1, 1, 1);
			obj.transform.localPosition = pos;
			
			
			UISprite[] sprites = obj.GetComponentsInChildren<UISprite>();
			
			foreach(UISprite sprite in sprites)
			{
				if( sprite.name.Equals("BuffIcon") )
				{
					// Each child sprite named BuffIcon shows daily_ followed by the buff ID, for
					// example daily_3 when m_ID is 3.
					sprite.spriteName = "daily_" + data.m_ID;
				}
			}
			
			UILabel label = obj.GetComponentInChildren<UILabel>();
			
			label.text = data.m_szToolTip;	
		}	
	}
	
	//-----------------------------------------------
	public void BuffExplainBox(BuffData buff)
	{
		// The box is placed under the scene object named UI Root, 250 units above its origin, and
		// shows the buff's comment rather than its tooltip.
		GameObject UI_Root = GameObject.Find("UI Root");
		GameObject obj = GameObject.Instantiate(Resources.Load("Devil/Prefabs/Popup/BuffExplainBox")) as GameObject;
		
		obj.transform.parent = UI_Root.transform;
		obj.transform.localScale = new Vector3(1, 1, 1);
		obj.transform.localPosition = new Vector3(0, 250, 0);
		
		UISprite[] sprites = obj.GetComponentsInChildren<UISprite>();
		
		foreach(UISprite sprite in sprites)
		{
			if( sprite.name.Equals("BuffIcon") )
			{
				sprite.spriteName = "daily_" + buff.m_ID;
			}
		}
		
		UILabel label = obj.GetComponentInChildren<UILabel>();
		
		label.text = buff.m_szComment;
		
		// The popup removes itself after 1.5 seconds, so nothing else has to close it.
		Destroy(obj, 1.5f);
	}
}
