/*
 * Turns rows of BSON game data into typed records: crafting and production recipes, upgrade costs,
 * shop products, pets, daily events, worker huts, scenario entries, mail, level-up rewards and VIP
 * tiers. Every type is built by a constructor that takes one BSONObject and reads fixed column
 * names. Localized text comes from a column picked by appending Extern.GetLanguage() to a prefix
 * such as "Name_". Several constructors check item codes against their enum and throw
 * NotDefinedItemException, or DataMalformedException when parallel arrays differ in length, before
 * any field is set. Item slots coded 0 mean empty and are left out of the resulting collections.
 * Every ToString builds a SimpleJSON object from the fields and returns its text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Kernys.Bson;

#region Recipe

/// <summary>
/// 제작 아이템 정보 구조체
/// </summary>
public struct ToolRecipe
{
	// 아이템 아이디
	public int ID;
	// 아이템 이름
	public string Name;
	// 만들기 필요한 물질 목록
	public List<KeyValuePair<ResourceItems, int>> ResourceItem;
	// 만드는데 걸리는 시간
	public int MakeTime;
	// 결과물 갯수
	public int OutPut;
	// 보상 경험치
	public int Exp;

	/// <summary>
	/// Reads one crafting row with up to three ingredient slots (MakeRes1..3, each paired with a
	/// MakeResNCount column). A struct constructor must assign every field before it returns, so
	/// each field is set here even when its list ends up empty.
	/// </summary>
	public ToolRecipe(BSONObject node)
	{
		// All three slot codes are validated before anything is assigned, so a bad row throws
		// without leaving a half-built value. An empty slot holds 0, so it passes this check only
		// if ResourceItems defines a member with value 0.
		if (!Enum.IsDefined(typeof(ResourceItems), node["MakeRes1"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ResourceItems Item => " + node["MakeRes1"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node["MakeRes2"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ResourceItems Item => " + node["MakeRes2"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node["MakeRes3"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ResourceItems Item => " + node["MakeRes3"].int32Value);
		}
		
		// Only non-zero slots are added, so the list holds 0 to 3 entries. Example: MakeRes1=5
		// with MakeRes1Count=2 and the other two slots 0 gives one entry, (ResourceItems)5 → 2.
		ResourceItem = new List<KeyValuePair<ResourceItems, int>>();
		ID = node["No"].int32Value;
		// The column name depends on the current language, so a row missing that localized column
		// fails here rather than in the checks above.
		Name = node["Name_" + Extern.GetLanguage()].stringValue;
		if (node["MakeRes1"].int32Value != 0)
		{
			ResourceItem.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)node["MakeRes1"].int32Value, node["MakeRes1Count"].int32Value));
		}
		if (node["MakeRes2"].int32Value != 0)
		{
			ResourceItem.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)node["MakeRes2"].int32Value, node["MakeRes2Count"].int32Value));
		}
		if (node["MakeRes3"].int32Value != 0)
		{
			ResourceItem.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)node["MakeRes3"].int32Value, node["MakeRes3Count"].int32Value));
		}
		MakeTime = node["MakeTime"].int32Value;
		OutPut = node["OutPut"].int32Value;
		Exp = node["Exp"].int32Value;
	}

	/// <summary>
	/// Serializes the recipe as a JSON object. Numbers are stored as strings, and ingredients go
	/// under a single "ResourceItem" key.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("ID", ID.ToString());
		c.Add("Name", Name);
		foreach (KeyValuePair<ResourceItems, int> item in ResourceItem)
		{
			// Each ingredient is appended as an "Item:count" string, for example
			// "(ResourceItems)5" rendered as its enum name followed by ":2".
			c["ResourceItem"].Add(item.Key.ToString() + ":" + item.Value.ToString());
		}
		c.Add("MakeTime", MakeTime.ToString());
		c.Add("OutPut", OutPut.ToString());
		c.Add("Exp", Exp.ToString());
		return c.ToString();
	}
}

/// <summary>
/// 제작 아이템 정보 구조체
/// </summary>
public struct ResourceRecipe
{
	// 아이템 아이디
	public int ID;
	// 아이템 이름
	public string Name;
	// 아이템의 종류
	public ProductTypes Type;
	// 오픈 레벨
	public int OpenLv;
	// 필요한 도구
	public List<KeyValuePair<ToolItems, int>> m_Tool;
	// 일하는 시간
	public int WorkTime;
	// 공룡 사용시 생산력
	public int GenerationRate;
	// 보상 경험치
	public int Exp;
	// 보상 재료들
	public Dictionary<ResourceItems, int> Reward;
	// 보상 보물들
	public Dictionary<TreasureItems, KeyValuePair<float, int>> Treasure;

	/// <summary>
	/// Reads one production row: a product type, up to two required tools, and reward and
	/// random-treasure tables stored as parallel BSON arrays. Every check that can throw runs
	/// before any field is assigned.
	/// </summary>
	public ResourceRecipe(BSONObject node)
	{
		// ItemType must match a ProductTypes member, because it is cast directly into Type further
		// down.
		if (!Enum.IsDefined(typeof(ProductTypes), node["ItemType"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ProductTypes => " + node["ItemType"].int32Value);
		}

		if (!Enum.IsDefined(typeof(ToolItems), node["Tool1"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ToolItems Item => " + node["Tool1"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ToolItems), node["Tool2"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ToolItems Item => " + node["Tool2"].int32Value);
		}

		// Reward2/Reward2Count give resource rewards, while Random1/RandomPercent/Random1Count
		// give treasure drops. Each group is indexed together by position, so its arrays must have
		// equal length.
		BSONArray Resource_item = node["Reward2"] as BSONArray;
		BSONArray Resource_count = node["Reward2Count"] as BSONArray;
		BSONArray Treasure_item = node["Random1"] as BSONArray;
		BSONArray Treasure_percent = node["RandomPercent"] as BSONArray;
		BSONArray Treasure_count = node["Random1Count"] as BSONArray;

		// Example: Reward2=[3,0] with Reward2Count=[10] throws here, because index 1 would have no
		// count.
		if (Resource_item.Count != Resource_count.Count)
		{
			throw new DataMalformedException("Malformed Production Data => " + Resource_item.Count + "!=" + Resource_count.Count);
		}
		// Together with the next check, this requires all three treasure arrays to have the same
		// length.
		if(Treasure_percent.Count != Treasure_item.Count)
		{
			throw new DataMalformedException("Malformed Production Data => " + Treasure_percent.Count + "!=" + Treasure_item.Count);
		}
		if(Treasure_percent.Count != Treasure_count.Count)
		{
			throw new DataMalformedException("Malformed Production Data => " + Treasure_percent.Count + "!=" + Treasure_count.Count);
		}

		ID = node["No"].int32Value;
		GenerationRate = node["DinoGen"].int32Value;
		Name = node["Name_" + Extern.GetLanguage()].stringValue;
		// This cast is safe to read as a known member because ItemType was checked against
		// ProductTypes above.
		Type = (ProductTypes)node["ItemType"].int32Value;
		OpenLv = node["OpenLv"].int32Value;
		m_Tool = new List<KeyValuePair<ToolItems, int>>();
		// A tool code of 0 means no tool in that slot, so m_Tool ends up with 0 to 2 entries, each
		// paired with its ToolNCount.
		if (node["Tool1"].int32Value != 0)
		{
			if (!Enum.IsDefined(typeof(ToolItems), node["Tool1"].int32Value))
			{
				throw new NotDefinedItemException("UnDefined ToolItems Item => " + node["Tool1"].int32Value);
			}
			m_Tool.Add(new KeyValuePair<ToolItems, int>((ToolItems)node["Tool1"].int32Value, node["Tool1Count"].int32Value));
		}
		if (node["Tool2"].int32Value != 0)
		{
			if (!Enum.IsDefined(typeof(ToolItems), node["Tool2"].int32Value))
			{
				throw new NotDefinedItemException("UnDefined ToolItems Item => " + node["Tool2"].int32Value);
			}
			m_Tool.Add(new KeyValuePair<ToolItems, int>((ToolItems)node["Tool2"].int32Value, node["Tool2Count"].int32Value));
		}
		WorkTime = node["WorkTime"].int32Value;
		// The experience reward comes from the Reward1 column, not from a column named Exp.
		Exp = node["Reward1"].int32Value;
		Reward = new Dictionary<ResourceItems, int>();
		Treasure = new Dictionary<TreasureItems, KeyValuePair<float, int>>();
		
		// Positions whose item code is 0 are skipped, but their counts still occupy the slot.
		// Example: Reward2=[3,0,8] with counts [10,4,1] gives Reward {3:10, 8:1}. Repeating the
		// same non-zero code makes Dictionary.Add throw ArgumentException.
		for (int i = 0; i < Resource_item.Count; ++i)
		{
			if (Resource_item[i].int32Value != 0)
			{
				// Resource codes in the reward array are cast without an enum check, unlike the
				// tool and type columns.
				Reward.Add((ResourceItems)Resource_item[i].int32Value, Resource_count[i].int32Value);
			}
		}

		// Builds the drop table keyed by treasure item. Each value pairs the percentage with the
		// drop count, and zero codes are skipped in the same way as rewards.
		for (int i = 0; i < Treasure_item.Count; ++i)
		{
			if (Treasure_item[i].int32Value != 0)
			{
				// RandomPercent is read as an int and widened to float, so a stored 25 becomes 25f
				// rather than 0.25. A repeated treasure code throws from Dictionary.Add.
				Treasure.Add((TreasureItems)Treasure_item[i].int32Value, new KeyValuePair<float, int>(Treasure_percent[i].int32Value, Treasure_count[i].int32Value));
			}
		}
	}

	/// <summary>
	/// Serializes the production row. Tools are appended as "Tool: count" strings under one "Tool"
	/// key.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("ID", ID.ToString());
		c.Add("GenerationRate", GenerationRate.ToString());
		c.Add("Name", Name.ToString());
		c.Add("Type", Type.ToString());
		c.Add("OpenLv", OpenLv.ToString());
		foreach (KeyValuePair<ToolItems, int> item in m_Tool)
		{
			c["Tool"].Add((item.Key + ": " + item.Value.ToString()));
		}
		c.Add("WorkTime", WorkTime.ToString());
		c.Add("Exp", Exp.ToString());
		// Reward and Treasure are passed through the dictionaries' own ToString, so their entries
		// are not expanded one by one here.
		c.Add("Reward", Reward.ToString());
		c.Add("Treasure", Treasure.ToString());
		return c.ToString();
	}
}

/// <summary>
/// 업그레이드 정보 구조체
/// </summary>

public struct UpgradeRecipe
{
	// 레벨
	public int Lv;
	// 피로도
	public int Volume;
	// 강화시 필요 골드
	public int ExpandGold;
	// 강화시 필요 다이아
	public int ExpandDia;
	// 강화시 필요 아이템
	public List<KeyValuePair<ResourceItems, int>> ExpandRes;

	/// <summary>
	/// Reads one upgrade level: gold and diamond costs plus up to four resource slots
	/// (ExpandRes1..4 with matching ExpandResNCount columns).
	/// </summary>
	public UpgradeRecipe(BSONObject node)
	{
		// All four codes are checked before any assignment, so an undefined code throws before the
		// struct is filled. A zero slot passes only if ResourceItems defines 0.
		if (!Enum.IsDefined(typeof(ResourceItems), node["ExpandRes1"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ResourceItems Item => " + node["ExpandRes1"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node["ExpandRes2"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ResourceItems Item => " + node["ExpandRes2"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node["ExpandRes3"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ResourceItems Item => " + node["ExpandRes3"].int32Value);
		}
		if (!Enum.IsDefined(typeof(ResourceItems), node["ExpandRes4"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ResourceItems Item => " + node["ExpandRes4"].int32Value);
		}
		Lv = node["Lv"].int32Value;
		Volume = node["Volume"].int32Value;
		ExpandGold = node["ExpandGold"].int32Value;
		ExpandDia = node["ExpandDia"].int32Value;
		ExpandRes = new List<KeyValuePair<ResourceItems, int>>();
		// Zero-coded slots are skipped, so ExpandRes lists 0 to 4 costs in slot order. Example:
		// ExpandRes1=2 (count 5), ExpandRes2=0, ExpandRes3=7 (count 1) gives [(2,5),(7,1)].
		if (node["ExpandRes1"].int32Value != 0)
		{
			ExpandRes.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)node["ExpandRes1"].int32Value, node["ExpandRes1Count"].int32Value));
		}
		if (node["ExpandRes2"].int32Value != 0)
		{
			ExpandRes.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)node["ExpandRes2"].int32Value, node["ExpandRes2Count"].int32Value));
		}
		if (node["ExpandRes3"].int32Value != 0)
		{
			ExpandRes.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)node["ExpandRes3"].int32Value, node["ExpandRes3Count"].int32Value));
		}
		if (node["ExpandRes4"].int32Value != 0)
		{
			ExpandRes.Add(new KeyValuePair<ResourceItems, int>((ResourceItems)node["ExpandRes4"].int32Value, node["ExpandRes4Count"].int32Value));
		}
	}
	/// <summary>
	/// Serializes level, volume and costs. Resource costs are appended as "Item: count" strings
	/// under "ExpandRes".
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("Lv", Lv.ToString());
		c.Add("Volume", Volume.ToString());
		c.Add("ExpandGold", ExpandGold.ToString());
		c.Add("ExpandDia", ExpandDia.ToString());
		foreach (KeyValuePair<ResourceItems, int> item in ExpandRes)
		{
			c["ExpandRes"].Add(item.Key + ": " + item.Value.ToString());
		}
		return c.ToString();
	}
}

#endregion

/// <summary>
/// 상점 구조체
/// </summary>
public struct ShopStruct
{
	public int Version;
	public PurchasedItem Item;
	public int ProductNo;
	public string ProductName;
	public int BasicCount;
	public int FirstBonus;
	public int SecondBonus;
	public int DailyBonus;
	public Currencys ContryCurrency;
	public float Price;
	public int VipPoint;
	public string SigCode;
	public int Icon;

	/// <summary>
	/// Reads one shop product row. Item and currency are validated first because both are cast
	/// straight to enums below.
	/// </summary>
	public ShopStruct(BSONObject node)
	{
		// Item must be a PurchasedItem member, and ContryCurrency must be a Currencys member.
		// Either failure throws before any field is set.
		if (!Enum.IsDefined(typeof(PurchasedItem), node["Item"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined ProductType => " + node["Item"].int32Value);
		}
		if (!Enum.IsDefined(typeof(Currencys), node["ContryCurrency"].int32Value))
		{
			throw new NotDefinedItemException("UnDefined Languages => " + node["ContryCurrency"].int32Value);
		}
		Version = node["Version"].int32Value;
		Item = (PurchasedItem)node["Item"].int32Value;
		ProductNo = node["ProductNo"].int32Value;
		// Only the product name is localized; every other column is read the same way for every
		// language.
		ProductName = node["ProductName_" + Extern.GetLanguage()].stringValue;
		BasicCount = node["BasicCount"].int32Value;
		FirstBonus = node["FirstBonus"].int32Value;
		SecondBonus = node["SecondBonus"].int32Value;
		DailyBonus = node["DailyBonus"].int32Value;
		ContryCurrency = (Currencys)node["ContryCurrency"].int32Value;
		// Price is stored as a BSON double and narrowed to float, so very precise prices may lose
		// digits.
		Price = (float)node["Price"].doubleValue;
		VipPoint = node["VipPoint"].int32Value;
		SigCode = node["SigCode"].stringValue;
		Icon = node["Icon"].int32Value;
	}

	/// <summary>
	/// Serializes every shop field as a string, including Price, which is formatted with
	/// float.ToString and therefore the current culture.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("Version", Version.ToString());
		c.Add("Item", Item.ToString());
		c.Add("ProductNo", ProductNo.ToString());
		c.Add("ProductName", ProductName);
		c.Add("BasicCount", BasicCount.ToString());
		c.Add("FirstBonus", FirstBonus.ToString());
		c.Add("SecondBonus", SecondBonus.ToString());
		c.Add("DailyBonus", DailyBonus.ToString());
		c.Add("ContryCurrency", ContryCurrency.ToString());
		c.Add("Price", Price.ToString());
		c.Add("VipPoint", VipPoint.ToString());
		c.Add("SigCode", SigCode);
		c.Add("Icon", Icon.ToString());
		return c.ToString();
	}
}

/// <summary>
/// 공룡 구조체
/// </summary>
public struct Pets
{
	public int No;
	public int OpenLv;
	public string Name;
	public string Comment;
	public int SaleDia;
	public int SaleGold;

	public int Gifttime;
	public int GiftType;
	// 해금시 보상물
	public List<DailyRewardItems> Reward;


	/// <summary>
	/// Builds a pet from its data row plus a reward list prepared by the caller. The list is stored
	/// as given, not copied, so later changes to it show up in Reward.
	/// </summary>
	public Pets(BSONObject node, List<DailyRewardItems> reward)
	{
		No = node["No"].int32Value;
		OpenLv = node["OpenLv"].int32Value;
		Name = node["Name_" + Extern.GetLanguage()].stringValue;
		Comment = node["Comment_" + Extern.GetLanguage()].stringValue;
		SaleDia = node["SaleDia"].int32Value;
		SaleGold = node["SaleGold"].int32Value;
		Gifttime = node["Gifttime"].int32Value;
		// GiftType is read from the Giftboxtype column.
		GiftType = node["Giftboxtype"].int32Value;
		Reward = reward;
	}

	/// <summary>
	/// Serializes the pet, adding each unlock reward's own ToString text under "reward". Iterating
	/// Reward requires that it is non-null.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("No", No.ToString());
		c.Add("Openlv", OpenLv.ToString());
		c.Add("Name", Name);
		c.Add("Comment", Comment.ToString());
		c.Add("Gold", SaleGold.ToString());
		c.Add("Dia", SaleDia.ToString());
		c.Add("Comment", Comment.ToString());
		foreach (DailyRewardItems item in Reward)
		{
			c["reward"].Add(item.ToString());
		}
		return c.ToString();
	}
}

#region PerDay
/// <summary>
/// 일별 이벤트 구조체
/// </summary>
public struct DailyStruct
{
	public int No;
	public int OpenLv;
	public string Text;
	public int Count;
	public int RewardDia;
	
	/// <summary>
	/// Reads one daily-event row. This table uses lower-case column names (no, level, text_, count,
	/// dia), unlike the recipe tables.
	/// </summary>
	public DailyStruct(BSONObject node)
	{
		No = node["no"].int32Value;
		OpenLv = node["level"].int32Value;
		Text = node["text_" + Extern.GetLanguage()].stringValue;
		Count = node["count"].int32Value;
		RewardDia = node["dia"].int32Value;
	}

	/// <summary>
	/// Serializes the daily event with every value stored as a string.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("No", No.ToString());
		c.Add("OpenLv", OpenLv.ToString());
		c.Add("Text", Text.ToString());
		c.Add("Count", Count.ToString());
		c.Add("RewardDia", RewardDia.ToString());
		return c.ToString();
	}
}
#endregion

/// <summary>
/// 일꾼 오두막 구조체
/// </summary>
public struct WorkerHut
{
	public int ID;
	public string Name;
	public int OpenLv;
	public string Description;

	public int HP;
	public int RestTime;
	public int GetGold;
	public int GetDia;

	/// <summary>
	/// Reads one worker-hut row. The description is taken from the localized Conment_ column.
	/// </summary>
	public WorkerHut(BSONObject node)
	{
		ID = node["No"].int32Value;
		Name = node["Name_" + Extern.GetLanguage()].stringValue;
		Description = node["Conment_" + Extern.GetLanguage()].stringValue;
		OpenLv = node["OpenLv"].int32Value;
		HP = node["HP"].int32Value;
		RestTime = node["RestTime"].int32Value;
		GetGold = node["GetGold"].int32Value;
		GetDia = node["GetDia"].int32Value;
	}

	/// <summary>
	/// Serializes the hut; Name and Description must be non-null strings for their values to
	/// serialize.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("ID", ID.ToString());
		c.Add("Name", Name);
		c.Add("Description", Description.ToString());
		c.Add("OpenLv", OpenLv.ToString());
		c.Add("HP", HP.ToString());
		c.Add("RestTime", RestTime.ToString());
		c.Add("GetGold", GetGold.ToString());
		c.Add("GetDia", GetDia.ToString());
		return c.ToString();
	}
}

/// <summary>
/// NPC 구조체
/// </summary>
public class ScenarioStruct
{
	public int No;
	public int OpenLv;
	public int PreQuest;
	public int Npc;
	public string Title;
	public string Text;
	public int Action;
	public int RequirItem;
	public int Count;
	public int RewardExp;
	public int RewardGold;
	public int RewardDia;
	public int RewardTicket;

	/// <summary>
	/// Reads one scenario row with lower-case columns. PreQuest, Npc, Action and RequirItem stay
	/// raw ints and are not checked against any enum.
	/// </summary>
	public ScenarioStruct(BSONObject node)
	{
		No = node["no"].int32Value;
		OpenLv = node["level"].int32Value;
		PreQuest = node["prequest"].int32Value;
		Npc = node["npc"].int32Value;
		Title = node["title_" + Extern.GetLanguage()].stringValue;
		Text = node["text_" + Extern.GetLanguage()].stringValue;
		// Action comes from the type column, and RequirItem and Count come from typeitem and
		// typecount.
		Action = node["type"].int32Value;
		RequirItem = node["typeitem"].int32Value;
		Count = node["typecount"].int32Value;
		RewardExp = node["exp"].int32Value;
		RewardGold = node["gold"].int32Value;
		RewardDia = node["dia"].int32Value;
		RewardTicket = node["minigameticket"].int32Value;
	}

	/// <summary>
	/// Serializes every scenario field as a string; Title and Text must be non-null.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("No", No.ToString());
		c.Add("OpenLv", OpenLv.ToString());
		c.Add("PreQuest", PreQuest.ToString());
		c.Add("Npc", Npc.ToString());
		c.Add("Title", Title.ToString());
		c.Add("Text", Text.ToString());
		c.Add("Action", Action.ToString());
		c.Add("RequirItem", RequirItem.ToString());
		c.Add("Count", Count.ToString());
		c.Add("RewardExp", RewardExp.ToString());
		c.Add("RewardGold", RewardGold.ToString());
		c.Add("RewardDia", RewardDia.ToString());
		c.Add("RewardTicket", RewardTicket.ToString());
		return c.ToString();
	}
}

/// <summary>
/// 메일 구조체
/// </summary>
public struct MailingStruct
{
	public int MailType;	// 메일 레벨
	public string SenderName;	// 발신인명
	public int SenderIcon;	// 발신인 아이콘
	public string Message;	// 메시지 내용

	/// <summary>
	/// Reads one mail row. The sender name and the message are both localized, while type and icon
	/// index are plain ints.
	/// </summary>
	public MailingStruct(BSONObject node)
	{
		MailType = node["mailtype"].int32Value;
		SenderName = node["sender_" + Extern.GetLanguage()].stringValue;
		SenderIcon = node["iconindex"].int32Value;
		Message = node["message_" + Extern.GetLanguage()].stringValue;
	}

	/// <summary>
	/// Serializes the mail fields; SenderName and Message must be non-null for their ToString
	/// calls.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("MailType", MailType.ToString());
		c.Add("SenderName", SenderName.ToString());
		c.Add("SenderIcon", SenderIcon.ToString());
		c.Add("Message", Message.ToString());
		return c.ToString();
	}
}

/// <summary>
/// 레벨 업 보상 구조체
/// </summary>
public struct LevelUpReward
{
	public int ExpVolume;
	public int ExpTotalVolume;
	public int RewardGold;
	public int RewardDia;
	public List<BuildingNames> OpenBuilding;
	public List<int> OpenBed;
	public List<ProductionList> OpenObject;
	public List<ToolItems> OpenTool;
	/// <summary>
	/// Reads one level's rewards. Each unlock column may be absent, a single value, or a BSON
	/// array, so every list starts empty and is filled only from what the row holds.
	/// </summary>
	public LevelUpReward(BSONObject node)
	{
		ExpVolume = node["ExpVolume"].int32Value;
		ExpTotalVolume = node["ExpTotalVolume"].int32Value;
		RewardGold = node["RewardGold"].int32Value;
		RewardDia = node["RewardDia"].int32Value;
		OpenBuilding = new List<BuildingNames>();
		OpenBed = new List<int>();
		OpenObject = new List<ProductionList>();
        OpenTool = new List<ToolItems>();

		// ContainsKey guards the lookup so a level with no building unlock simply leaves
		// OpenBuilding empty.
		if (node.ContainsKey("Building"))
		{
			// The array case is detected by the runtime type name of the stored value. Example:
			// Building=4 gives [4], while Building=[4,7] checks and adds both codes.
			if (node["Building"].GetType().Name == "BSONArray")
			{
                BSONArray arr = node["Building"] as BSONArray;

				for (int i = 0; i < arr.Count; ++i)
				{
					// Array elements are checked against BuildingNames, so one undefined code
					// makes the whole row throw.
					if (!Enum.IsDefined(typeof(BuildingNames), arr[i].int32Value))
					{
						throw new NotDefinedItemException("UnDefined Building Item => " + arr[i].int32Value);
					}

					OpenBuilding.Add((BuildingNames)arr[i].int32Value);
				}

			}
			else
			{
				// A single value is cast without the enum check used for array elements.
				OpenBuilding.Add((BuildingNames)node["Building"].int32Value);
			}
		}

        // Bed unlocks are plain ints with no enum, so both the array and single-value forms are
        // copied as is.
        if (node.ContainsKey("OpenBed"))
        {
            if (node["OpenBed"].GetType().Name == "BSONArray")
            {
                BSONArray arr = node["OpenBed"] as BSONArray;

                for (int i = 0; i < arr.Count; ++i)
                {
                    OpenBed.Add(arr[i].int32Value);
                }

            }
            else
            {
                OpenBed.Add(node["OpenBed"].int32Value);
            }
        }

		// Same single-or-array handling for production objects, checking array elements against
		// ProductionList.
		if (node.ContainsKey("OpenObject"))
		{
			if (node["OpenObject"].GetType().Name == "BSONArray")
			{
				BSONArray arr = node["OpenObject"] as BSONArray;

				for (int i = 0; i < arr.Count; ++i)
				{
					if (!Enum.IsDefined(typeof(ProductionList), arr[i].int32Value))
					{
						throw new NotDefinedItemException("UnDefined OpenObject Item => " + arr[i].int32Value);
					}

					OpenObject.Add((ProductionList)arr[i].int32Value);
				}

			}
			else
			{
				OpenObject.Add((ProductionList)node["OpenObject"].int32Value);
			}
		}

        // Same single-or-array handling for tools, checking array elements against ToolItems.
        if (node.ContainsKey("OpenTool"))
        {
            if (node["OpenTool"].GetType().Name == "BSONArray")
            {
                BSONArray arr = node["OpenTool"] as BSONArray;

                for (int i = 0; i < arr.Count; ++i)
                {
                    if (!Enum.IsDefined(typeof(ToolItems), arr[i].int32Value))
                    {
                        throw new NotDefinedItemException("UnDefined ToolItems Item => " + arr[i].int32Value);
                    }

                    OpenTool.Add((ToolItems)arr[i].int32Value);
                }

            }
            else
            {
                OpenTool.Add((ToolItems)node["OpenTool"].int32Value);
            }
        }
	}

	/// <summary>
	/// Serializes the rewards. Building unlocks are appended under one "OpenBuilding" key, while
	/// beds, objects and tools are each added under a fixed key once per item.
	/// </summary>
	public override string ToString()
	{
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("ExpVolume", ExpVolume.ToString());
		c.Add("ExpTotalVolume", ExpTotalVolume.ToString());
		c.Add("RewardGold", RewardGold.ToString());
		c.Add("RewardDia", RewardDia.ToString());
		foreach (BuildingNames item in OpenBuilding)
		{
			c["OpenBuilding"].Add(item.ToString());
		}
		foreach (int item in OpenBed)
		{
			c.Add("OpenBed",item.ToString());
		}
		foreach (ProductionList item in OpenObject)
		{
			c.Add("OpenObject", item.ToString());
		}
        foreach (ToolItems item in OpenTool)
        {
            c.Add("OpenTool", item.ToString());
        }
		return c.ToString();
	}
}

/// <summary>
/// VIP 레벨 정보 구조체
/// </summary>
public struct VipReward
{
	public int Lv; //vip 레벨
	public int StartPoint; 
	public int EndPoint; 
	public int DailyGem;	// 일일 보상 다이아
	public int DailyGold;	// 일일 보상 골드
	public int DailyTicket;	// 일일 보상 티켓
	public int MartReduce;	// 노틸러스 상회 감소
	public int TicketReduce;	// 파블로 티켓 감소
	public int NestReduce;	// 미발굴 유성 검사 시간감소
	public int MerchantReduce;   // 상인 방문 시간감소

	/// <summary>
	/// Reads one VIP tier: its point range, daily grants and the time-reduction values for several
	/// services.
	/// </summary>
	public VipReward(BSONObject node)
	{
		Lv = node["VIPLv"].int32Value;
		// StartPoint comes from the start column and EndPoint from the Point column, so together
		// they give the point range for this Lv.
		StartPoint = node["start"].int32Value;
		EndPoint = node["Point"].int32Value;
		DailyGem = node["dailygem"].int32Value;
		DailyGold = node["dailygold"].int32Value;
		DailyTicket = node["dailygameticket"].int32Value;
		MartReduce = node["martboattime"].int32Value;
		TicketReduce = node["tickettime"].int32Value;
		NestReduce = node["itemsearchtime"].int32Value;
		MerchantReduce = node["tradervisittime"].int32Value;
	}
	
	/// <summary>
	/// Serializes every VIP field as a string under the struct's own field names rather than the
	/// source column names.
	/// </summary>
	public override string ToString()
    {
		SimpleJSON.JSONClass c = new SimpleJSON.JSONClass();
		c.Add("Lv", Lv.ToString());
		c.Add("StartPoint", StartPoint.ToString());
		c.Add("EndPoint", EndPoint.ToString());
		c.Add("DailyGem", DailyGem.ToString());
		c.Add("DailyGold", DailyGold.ToString());
		c.Add("DailyTicket", DailyTicket.ToString());
		c.Add("MartReduce", MartReduce.ToString());
		c.Add("TicketReduce", TicketReduce.ToString());
		c.Add("NestReduce", NestReduce.ToString());
		c.Add("MerchantReduce", MerchantReduce.ToString());
		return c.ToString();
	}

}
