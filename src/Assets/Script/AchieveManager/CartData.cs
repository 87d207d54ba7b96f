/*
 * Holds one cart slot of the market: its open state, the item and count on offer, the gold price,
 * an ad timestamp and the buyer. InitCartData and EmptySlot clear every item field and differ only
 * in the state they set (NOT_OPEN versus CLOSE). UpdateCart overwrites the slot from a server JSON
 * record. It resolves the item's name and gold value from the parsed resource, treasure or tool
 * table.
 */
using UnityEngine;
using Devil;
using System;
using System.Globalization;
using SimpleJSON;

public class CartData
{
	public string m_UserID;
	public int m_SlotID;
	public CART_STATE m_State;
	
	public ITEM_TYPE m_ItemType;
	public int m_ItemID;
	public int m_ItemCnt;
	
	public int m_Gold;
	public DateTime m_Ad_Time;
	
	public string m_FacebookID;
	public string m_BuyerName;
	
	public string m_ItemName;
	public int m_GoldValue;

	public void InitCartData( int slot )
	{
		m_SlotID = slot;
		m_State = CART_STATE.NOT_OPEN;
		
		m_ItemType = ITEM_TYPE.NONE;
		m_ItemID = 0;
		m_ItemCnt = 0;
		
		m_Gold = 0;
		m_Ad_Time = new DateTime();
		
		m_FacebookID = string.Empty;
		m_BuyerName = string.Empty;

		m_ItemName = string.Empty;
		m_GoldValue = 0;
	}
	
	public void EmptySlot()
	{
		m_State = CART_STATE.CLOSE;
		
		m_ItemType = ITEM_TYPE.NONE;
		m_ItemID = 0;
		m_ItemCnt = 0;
		
		m_Gold = 0;
		m_Ad_Time = new DateTime();
		
		m_FacebookID = string.Empty;
		m_BuyerName = string.Empty;

		m_ItemName = string.Empty;
		m_GoldValue = 0;
	}
	
	public int UpdateCart( JSONNode data )
	{
		m_UserID = data["user_id"].Value;
		m_SlotID = data["slot_id"].AsInt;
		m_State = (CART_STATE)data["state"].AsInt;
		m_ItemCnt = data["count"].AsInt;
		
		m_Gold = data["gold"].AsInt;
		// An empty ad_time yields a default DateTime whose Ticks is 0.
		string ad_time = data["ad_time"].Value;
		SetAdTime( ad_time );

		// Cleared first so a record with no item leaves id 0 and no name; m_ItemType is left
		// untouched here.
		m_ItemID = 0;
		m_ItemName = string.Empty;
		m_GoldValue = 0;

		// The three id fields are checked in order, so if more than one is nonzero the last (tool)
		// wins.
		int itemID = data["resource"].AsInt;
		if( itemID != 0 )
		{
			m_ItemType = ITEM_TYPE.RESOURCE;
			m_ItemID = itemID;
			
			ItemStruct info = Extern.m_Parse.GetResource( (ResourceItems)m_ItemID );
			m_ItemName = info.Name;
			m_GoldValue = info.Gold;
		}
		
		itemID = data["treasure"].AsInt;
		if( itemID != 0 )
		{
			m_ItemType = ITEM_TYPE.TREASURE;
			m_ItemID = itemID;
			
			ItemStruct info = Extern.m_Parse.GetTreasure( (TreasureItems)m_ItemID );
			m_ItemName = info.Name;
			m_GoldValue = info.Gold;
		}
		
		itemID = data["tool"].AsInt;
		if( itemID != 0 )
		{
			m_ItemType = ITEM_TYPE.TOOL;
			m_ItemID = itemID;
			
			ItemStruct info = Extern.m_Parse.GetTool( (ToolItems)m_ItemID );
			m_ItemName = info.Name;
			m_GoldValue = info.Gold;
		}
		
		m_FacebookID = data["fb_id"].Value;
		
		m_BuyerName = data["name"].Value;

		// Returns the item id, or 0 when the record carries none.
		return m_ItemID;
	}

    public void SetAdTime(string time)
    {
        if (time.Length > 0)
        {
            // ParseExact throws if the text does not match this exact format.
            m_Ad_Time = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        else
        {
            m_Ad_Time = new DateTime();
        }
    }
}
