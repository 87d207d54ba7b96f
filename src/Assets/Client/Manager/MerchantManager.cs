/*
 * Tracks a merchant with three item slots filled from the server's MERCHANT reply, and walks the
 * merchant character between a start point and a waiting spot. InitMerchantManager creates the
 * slot list and sends a request, and its reply adds the slots through InitMerchantInfo.
 * SendMerchantPacketAndCreateDino's reply instead refreshes those slots in place and then walks
 * the character in, so the init path has to run first. Slot accessors report half-value gold and
 * xp and compare required counts with owned counts. Each walk tween calls back into this component
 * to switch the animation and the hotel building's motion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class MerchantData
{
	public int m_Slot;		// slot 0 , 1 , 2
	public MerchantState m_State;
	public ITEM_TYPE m_ItemType;
	public int m_ItemID;
	public int m_ItemCnt;

	/// <summary>
	/// Checks the resource, tool and treasure lists in that order and takes entry 0 of each
	/// non-empty one, so treasure wins if several are filled; if all are empty the item fields keep
	/// their defaults.
	/// </summary>
	public MerchantData(int slot, int state, SimpleJSON.JSONNode data)
	{
		m_Slot = slot;
		m_State = (MerchantState)state;

		SimpleJSON.JSONNode node;

		node = data["resource"];
		if( node.Count > 0 )
		{
			m_ItemType = ITEM_TYPE.RESOURCE;
			m_ItemID = node[0]["item"].AsInt;
			m_ItemCnt = node[0]["count"].AsInt;
		}

		node = data["tool"];
		if( node.Count > 0 )
		{
			m_ItemType = ITEM_TYPE.TOOL; 
			m_ItemID = node[0]["item"].AsInt;
			m_ItemCnt = node[0]["count"].AsInt;
		}

		node = data["treasure"];
		if( node.Count > 0 )
		{
			m_ItemType = ITEM_TYPE.TREASURE; 
			m_ItemID = node[0]["item"].AsInt;
			m_ItemCnt = node[0]["count"].AsInt;
		}
	}

	/// <summary>
	/// Same parsing as the constructor for an existing slot; the slot index stays, and empty lists
	/// leave the previous item fields unchanged.
	/// </summary>
	public void UpdateMerchantData( int state , SimpleJSON.JSONNode data )
	{
		m_State = (MerchantState)state;
		
		SimpleJSON.JSONNode node;
		
		node = data["resource"];
		if( node.Count > 0 )
		{
			m_ItemType = ITEM_TYPE.RESOURCE;
			m_ItemID = node[0]["item"].AsInt;
			m_ItemCnt = node[0]["count"].AsInt;
		}
		
		node = data["tool"];
		if( node.Count > 0 )
		{
			m_ItemType = ITEM_TYPE.TOOL; 
			m_ItemID = node[0]["item"].AsInt;
			m_ItemCnt = node[0]["count"].AsInt;
		}
		
		node = data["treasure"];
		if( node.Count > 0 )
		{
			m_ItemType = ITEM_TYPE.TREASURE; 
			m_ItemID = node[0]["item"].AsInt;
			m_ItemCnt = node[0]["count"].AsInt;
		}
	}
}

public class MerchantManager : MonoBehaviour 
{
	public DateTime m_VisitTime;
	public DateTime m_LeftTime;

	/// <summary>
	/// Holds slots 0 to 2 in order after InitMerchantInfo; the accessors index it directly, so a
	/// bad index or a call before init throws.
	/// </summary>
	List<MerchantData> m_Slot;

	private GameObject m_MerchantDino;
	private SmoothMoves.BoneAnimation m_MerchantDinoBone;

	private static MerchantManager m_Ptr = null;
	/// <summary>
	/// Lazy singleton: reuses a component found in the scene, otherwise creates a new GameObject
	/// carrying one.
	/// </summary>
	public static MerchantManager GetPtr()
	{
		if( m_Ptr == null )
		{
			m_Ptr = FindObjectOfType( typeof(MerchantManager) ) as MerchantManager;
		}
		
		if( m_Ptr == null )
		{
			m_Ptr = new GameObject("MerchantManager").AddComponent( typeof (MerchantManager) ) as MerchantManager;
		}
		
		return m_Ptr;
	}

	void Start() 
	{
	
	}

	void Update() 
	{
	}

	/// <summary>
	/// Spawns at the start point and tweens in 3 s to the spot CreateMerchantDino uses; iTween then
	/// calls DoneCallDino on this component's gameObject.
	/// </summary>
	public void CallMerchantDino()
	{
		m_MerchantDino = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Merchant/MerchantDino") );
		m_MerchantDino.transform.position = new Vector3(-955,-1067,-100);
		m_MerchantDinoBone = m_MerchantDino.GetComponent<SmoothMoves.BoneAnimation>();
		m_MerchantDinoBone.Play("move");

		iTween.MoveTo( m_MerchantDino , iTween.Hash("x" , -121 , "y" , -428 , "time"  , 3 , "easetype" , "linear" , "oncomplete" , "DoneCallDino" , "oncompletetarget" , gameObject ));
	}

	void DoneCallDino()
	{
		m_MerchantDinoBone.Play("wait");
		WorldManager.GetPtr().m_HotelBuilding.SetMotion( BuildingState.WAITING );
	}

	/// <summary>
	/// Places the character at the end point of CallMerchantDino's walk, with no tween and no
	/// building motion change.
	/// </summary>
	public void CreateMerchantDino()
	{
		m_MerchantDino = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Merchant/MerchantDino") );
		m_MerchantDino.transform.position = new Vector3(-121,-428,-100);
		m_MerchantDinoBone = m_MerchantDino.GetComponent<SmoothMoves.BoneAnimation>();
		m_MerchantDinoBone.Play("wait");
	}

	/// <summary>
	/// Needs m_MerchantDino from CallMerchantDino or CreateMerchantDino; turns it 180 degrees about
	/// y, walks it back to the start point, and DoneLeftDino then destroys it.
	/// </summary>
	public void LeftMerchantDino()
	{
		WorldManager.GetPtr().m_HotelBuilding.SetMotion( BuildingState.COMPLETE );

		m_MerchantDino.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);		// z
		m_MerchantDinoBone.Play("move");
		
		iTween.MoveTo( m_MerchantDino , iTween.Hash("x" , -955 , "y" , -1067 , "time"  , 3 , "easetype" , "linear" , "oncomplete" , "DoneLeftDino" , "oncompletetarget" , gameObject ));
	}
	
	void DoneLeftDino()
	{
		Destroy(m_MerchantDino);
	}

	public void InitMerchantManager()
	{
		m_Slot = new List<MerchantData>();
		SendMerchantPacket(0);
	}

	public void SetVisitTime( string time )
	{
		// ParseExact throws FormatException unless the string matches this pattern exactly.
		m_VisitTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		int sec = Extern.GetRemainderTimeFromSecond(m_VisitTime);
		// A local push is scheduled only while the visit time is still ahead.
		if( sec > 0 )
			Extern.LocalPush( LOCAL_PUSH.MERCHANT_DINO , sec );
	}

	public void SetLeftTime( string time )
	{
		m_LeftTime = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Also returns true when the list is empty.
	/// </summary>
	public bool CheckComplete()
	{
		foreach( MerchantData data in m_Slot )
		{
			if( data.m_State != MerchantState.COMPLETE )
				return false;
		}
		return true;
	}

	/// <summary>
	/// Picks the reward by seconds elapsed since the visit time: 1500 s gives 8, 4000 s gives 5,
	/// and a visit still in the future gives 10.
	/// </summary>
	public int GetRewardDia()
	{
		System.TimeSpan diff = Extern.GetCurTime() - m_VisitTime;
		int sec = (int)(diff.TotalSeconds);
		if( sec < 1200 ) return 10;
		if( sec >= 1200 && sec < 2400 ) return 8;
		if( sec >= 2400 && sec < 3600 ) return 6;
		return 5;
	}

	public int GetSlotXp( int slot )
	{
		int xp = 0;
		switch( m_Slot[slot].m_ItemType )
		{
		case ITEM_TYPE.RESOURCE:
			ItemStruct res = Extern.m_Parse.GetResource((ResourceItems)m_Slot[slot].m_ItemID);
			// The ceiling is taken on half the per-unit value before multiplying, e.g. Exp 5 gives
			// ceil(2.5)=3, and a count of 4 gives 12.
			xp = (int)Math.Ceiling(res.Exp*0.5) * m_Slot[slot].m_ItemCnt;
			break;
		case ITEM_TYPE.TOOL:
			ItemStruct tool = Extern.m_Parse.GetTool((ToolItems)m_Slot[slot].m_ItemID);
			xp = (int)Math.Ceiling(tool.Exp*0.5) * m_Slot[slot].m_ItemCnt;
			break;
		case ITEM_TYPE.TREASURE:
			ItemStruct treasure = Extern.m_Parse.GetTreasure((TreasureItems)m_Slot[slot].m_ItemID);
			xp = (int)Math.Ceiling(treasure.Exp*0.5) * m_Slot[slot].m_ItemCnt;
			break;
		}
		return xp;
	}

	/// <summary>
	/// Uses the same half-value rounding as GetSlotXp, applied to Gold; an item type outside the
	/// three cases gives 0.
	/// </summary>
	public int GetSlotGold( int slot )
	{
		int gold = 0;
		switch( m_Slot[slot].m_ItemType )
		{
		case ITEM_TYPE.RESOURCE:
			ItemStruct res = Extern.m_Parse.GetResource((ResourceItems)m_Slot[slot].m_ItemID);
			gold = (int)Math.Ceiling(res.Gold*0.5) * m_Slot[slot].m_ItemCnt;
			break;
		case ITEM_TYPE.TOOL:
			ItemStruct tool = Extern.m_Parse.GetTool((ToolItems)m_Slot[slot].m_ItemID);
			gold = (int)Math.Ceiling(tool.Gold*0.5) * m_Slot[slot].m_ItemCnt;
			break;
		case ITEM_TYPE.TREASURE:
			ItemStruct treasure = Extern.m_Parse.GetTreasure((TreasureItems)m_Slot[slot].m_ItemID);
			gold = (int)Math.Ceiling(treasure.Gold*0.5) * m_Slot[slot].m_ItemCnt;
			break;
		}
		return gold;
	}

	public int GetSlotRequireItemCount( int slot )
	{
		return m_Slot[slot].m_ItemCnt;
	}

	/// <summary>
	/// Asks the chief for its owned count of the slot's item, to compare with
	/// GetSlotRequireItemCount.
	/// </summary>
	public int GetSlotHaveItemCount( int slot )
	{
		int cnt = 0;
		switch( m_Slot[slot].m_ItemType )
		{
		case ITEM_TYPE.RESOURCE:
			cnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)m_Slot[slot].m_ItemID);
			break;
		case ITEM_TYPE.TOOL:
			cnt = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)m_Slot[slot].m_ItemID);
			break;
		case ITEM_TYPE.TREASURE:
			cnt = WorldManager.GetPtr().m_Chief.GetTreasureItemCount((TreasureItems)m_Slot[slot].m_ItemID);
			break;
		}
		return cnt;
	}

	public int GetSlotItemID( int slot )
	{
		return m_Slot[slot].m_ItemID;
	}

	public MerchantState GetSlotState( int slot )
	{
		return m_Slot[slot].m_State;
	}

	public ITEM_TYPE GetSlotItemType( int slot )
	{
		return m_Slot[slot].m_ItemType;
	}

	/// <summary>
	/// Writes into existing slots, so InitMerchantInfo must already have added all three; unlike
	/// that path, it does not apply a money update.
	/// </summary>
	public void UpdateMerchantInfo( SimpleJSON.JSONNode json )
	{
		Extern.SetServerTime( json["output"]["datetime"].Value );
		SetVisitTime( json["output"]["merchant"]["visit_time"].Value );
		SetLeftTime( json["output"]["merchant"]["left_time"].Value );
		// Slot data comes from the keys state_0 to state_2 and item_0 to item_2.
		for( int i = 0 ; i < 3 ; i++ )
		{
			int state = json["output"]["merchant"]["state_"+i].AsInt;
			SimpleJSON.JSONNode data = json["output"]["merchant"]["item_"+i];
			m_Slot[i].UpdateMerchantData( state , data );
		}
	}

	/// <summary>
	/// Appends three new slots, so it expects the empty list that InitMerchantManager creates.
	/// </summary>
	public void InitMerchantInfo( SimpleJSON.JSONNode json )
	{
		Extern.SetServerTime( json["output"]["datetime"].Value );
		WorldManager.GetPtr().m_Chief.SetUpdateMoney( json["output"] );
		SetVisitTime( json["output"]["merchant"]["visit_time"].Value );
		SetLeftTime( json["output"]["merchant"]["left_time"].Value );
		for( int i = 0 ; i < 3 ; i++ )
		{
			int state = json["output"]["merchant"]["state_"+i].AsInt;
			SimpleJSON.JSONNode data = json["output"]["merchant"]["item_"+i];
			m_Slot.Add( new MerchantData(i, state, data ));
		}
	}

	/// <summary>
	/// Sends dia as require_dia; the reply reaches RecvMerchantPacket through the Request's RecvFun
	/// delegate.
	/// </summary>
	public void SendMerchantPacket( int dia )
	{
		Request req = (new GameObject("Request")).AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(dia, "require_dia");
		req.JsonAsk(Network.CMD.MERCHANT , false );
		req.RecvFun = new DeleFunc(RecvMerchantPacket);
	}


	void RecvMerchantPacket(Request req)
    {
        SimpleJSON.JSONNode resData = req.GetRecvBuf();
		int result = resData["result"].AsInt;
        // Result 0 fills the slots, 3303 is dropped without any action, and every other code goes
        // to NetError.
        switch (result)
        {
			case 0:
            {
				InitMerchantInfo( resData );
				break;
			}
			case 3303:		// 젬이 부족합니다.
			{
				break;
			}
			default:
			{
				Network.GetPtr().NetError(result);
				break;
			}
        }
    }

	/// <summary>
	/// Sends the same request as SendMerchantPacket, but its reply refreshes the existing slots and
	/// walks the character in.
	/// </summary>
	public void SendMerchantPacketAndCreateDino( int dia )
	{
		Request req = (new GameObject("Request")).AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(dia, "require_dia");
		req.JsonAsk(Network.CMD.MERCHANT , false );
		req.RecvFun = new DeleFunc(RecvMerchantPacketAndCreateDino);
	}
	
	
	void RecvMerchantPacketAndCreateDino(Request req)
    {
        SimpleJSON.JSONNode resData = req.GetRecvBuf();
		int result = resData["result"].AsInt;
        switch (result)
        {
			case 0:
            {
				// Slots are refreshed before the walk starts, so the slot data is already current
				// when the character arrives.
				UpdateMerchantInfo( resData );
				MerchantManager.GetPtr().CallMerchantDino();
				break;
			}
			case 3303:		// 젬이 부족합니다.
			{
				break;
			}
			default:
			{
				Network.GetPtr().NetError(result);
				break;
			}
        }
    }
}
