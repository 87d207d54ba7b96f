/*
 * Keeps one task-board slot. UpdateTaskInfo clears the item lists, reads the slot, exp, gold and
 * cooldown, and appends each wanted resource, tool and treasure as an item/count pair. It then
 * calls CheckItem, which compares the pairs with the chief's inventory. CheckItem writes one
 * m_Complete flag per wanted item, in the order resources, tools, treasures, into an array of two
 * entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

// a task-board slot from the server row {slot, cooldown, exp, gold, resource[], tool[], treasure[] of {item, count}};
// TaskBoardBox fills the UI arrays
public class Task
{
	public int m_Slot;
	public int m_Exp;
	public int m_Gold;
	public DateTime m_CoolTime;
	public List<KeyValuePair<ResourceItems, int>> m_Res = new List<KeyValuePair<ResourceItems, int>>();
	public List<KeyValuePair<ToolItems, int>> m_Tool = new List<KeyValuePair<ToolItems, int>>();
	public List<KeyValuePair<TreasureItems, int>> m_Treasure = new List<KeyValuePair<TreasureItems, int>>();

	public UITexture[] m_Icon = new UITexture[2];
	public UILabel[] label_Cnt = new UILabel[2];
	public bool[] m_Complete = new bool[2];
	public UISprite m_Check;
	public UISprite m_Timer;
	public UILabel labelCoolTime;

	public void InitTask(JSONNode data)
	{
		UpdateTaskInfo(data);
	}

	public void UpdateTaskInfo(JSONNode data)
	{
		// Clearing first keeps a repeated update from adding to the previous item lists.
		ClearTaskBoard();
		m_Slot = data["slot"].AsInt;
		m_Exp = data["exp"].AsInt;
		m_Gold = data["gold"].AsInt;
		string cool = data["cooldown"].Value;
		// A cooldown in any other format makes ParseExact throw. An empty cooldown gives the
		// default DateTime, whose Ticks are 0, and IsComplete reads that as no cooldown.
		m_CoolTime = cool.Length > 0 ? DateTime.ParseExact(cool, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : new DateTime();

		for (int i = 0; i < data["resource"].Count; i++)
			m_Res.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)data["resource"][i]["item"].AsInt, data["resource"][i]["count"].AsInt));
		for (int i = 0; i < data["tool"].Count; i++)
			m_Tool.Add(new KeyValuePair<ToolItems, int>((ToolItems)data["tool"][i]["item"].AsInt, data["tool"][i]["count"].AsInt));
		for (int i = 0; i < data["treasure"].Count; i++)
			m_Treasure.Add(new KeyValuePair<TreasureItems, int>((TreasureItems)data["treasure"][i]["item"].AsInt, data["treasure"][i]["count"].AsInt));

		CheckItem();
	}

	public void ClearTaskBoard()
	{
		m_Res.Clear();
		m_Tool.Clear();
		m_Treasure.Clear();
		m_Exp = 0;
		m_Gold = 0;
	}

	// marks each wanted item held in the chief's inventory
	public void CheckItem()
	{
		Chief chief = WorldManager.GetPtr().m_Chief;
		int num = 0;
		foreach (KeyValuePair<ResourceItems, int> item in m_Res)
			m_Complete[num++] = chief.GetResourceItemCount(item.Key) >= item.Value;
		foreach (KeyValuePair<ToolItems, int> item in m_Tool)
			m_Complete[num++] = chief.GetToolItemCount(item.Key) >= item.Value;
		foreach (KeyValuePair<TreasureItems, int> item in m_Treasure)
			m_Complete[num++] = chief.GetTreasureItemCount(item.Key) >= item.Value;
		// Unused entries are set true, so a task wanting one item is complete as soon as that item
		// is held.
		for (; num < m_Complete.Length; num++)
			m_Complete[num] = true;
	}

	public bool IsComplete()
	{
		// For example, an empty cooldown and one wanted resource that is held give flags [true,
		// true], so the result is true. A task with no wanted items always returns false.
		return m_CoolTime.Ticks <= 0 && m_Res.Count + m_Tool.Count + m_Treasure.Count > 0 && m_Complete[0] && m_Complete[1];
	}
}
