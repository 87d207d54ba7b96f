/*
 * Loads the game's static tables from Base64-encoded BSON text assets under Unity Resources and
 * serves them through lookup methods. A lazily created singleton runs the table loaders once, in a
 * fixed order, inside its constructor. Each loader reads one asset through Read, skips rows newer
 * than the client version where it checks "Ver", validates enum ids, and fills private
 * dictionaries keyed by id or level. Getters then return those dictionaries directly, copy their
 * values into new lists, or filter them by item type and unlock level, with many of them throwing
 * a custom exception on an unknown key. Clear drops the singleton so the next GetInstance reloads
 * every asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Security.Cryptography;
using Kernys.Bson;

public class JsonParse
{
	/// <summary>
	/// Maps each entry id from the "game" index asset to the lowercase hex SHA-1 of that entry's
	/// decoded bytes, or to an empty string when the entry's asset is absent; only LoadConfig
	/// writes to it.
	/// </summary>
	private Dictionary<string, string> m_StaticHash = new Dictionary<string, string>();
	
	/// <summary>
	/// Item tables keyed by enum value; each key passes Enum.IsDefined before the cast, so every
	/// key is a defined member.
	/// </summary>
	private Dictionary<ResourceItems, ItemStruct> m_ResourceItems = new Dictionary<ResourceItems, ItemStruct>();
	private Dictionary<TreasureItems, ItemStruct> m_TreasureItems = new Dictionary<TreasureItems, ItemStruct>();
	private Dictionary<ToolItems, ItemStruct> m_ToolItems = new Dictionary<ToolItems, ItemStruct>();
	/// <summary>
	/// Rows newer than the client version are skipped, so a tool present in m_ToolItems can have no
	/// entry here.
	/// </summary>
	private Dictionary<ToolItems, ToolRecipe> m_ToolRecipes = new Dictionary<ToolItems, ToolRecipe>();

	/// <summary>
	/// All five production groups (rock, tree, dino, crop, mutation) share this one dictionary, so
	/// a number repeated across groups throws on Add.
	/// </summary>
	private Dictionary<ProductionList, ResourceRecipe> m_Production = new Dictionary<ProductionList, ResourceRecipe>();

	private Dictionary<BuildingNames, BuildingRecipe> m_BuildingOpen = new Dictionary<BuildingNames, BuildingRecipe>();
	/// <summary>
	/// Outer key is the building and inner key is the upgrade level taken from each row's "Lv"
	/// field.
	/// </summary>
	private Dictionary<BuildingNames, Dictionary<int, UpgradeRecipe>> m_BuildingUpgrade = new Dictionary<BuildingNames, Dictionary<int, UpgradeRecipe>>();

	private Dictionary<ProductionList, InstituteRecipe> m_ResourceInstitute = new Dictionary<ProductionList, InstituteRecipe>();
	private Dictionary<ToolItems, InstituteRecipe> m_ToolInstitute = new Dictionary<ToolItems, InstituteRecipe>();

	/// <summary>
	/// Worker rows numbered below 100 land here and the rest in m_WorkersExtend, keyed by their raw
	/// numbers.
	/// </summary>
	private Dictionary<int, WorkerHut> m_Workers = new Dictionary<int, WorkerHut>();
	private Dictionary<int, WorkerHut> m_WorkersExtend = new Dictionary<int, WorkerHut>();
	/// <summary>
	/// Keyed by chief level; the experience helpers read ExpTotalVolume and ExpVolume of
	/// neighbouring levels from here.
	/// </summary>
	private Dictionary<int, LevelUpReward> m_LevelTable = new Dictionary<int, LevelUpReward>();

	private Dictionary<int, ScenarioStruct> m_ScenarioQuest = new Dictionary<int, ScenarioStruct>();
	/// <summary>
	/// Repeatable quests from the "repeat" group, keyed by their lowercase "no" field.
	/// </summary>
	private Dictionary<int, DailyStruct> m_RePeatQuest = new Dictionary<int, DailyStruct>();

	/// <summary>
	/// The three shop tables hold only the current market's rows, split by each row's Item field
	/// and keyed by ProductNo.
	/// </summary>
	private Dictionary<int, ShopStruct> m_DiamondShop = new Dictionary<int, ShopStruct>();
	private Dictionary<int, ShopStruct> m_GoldShop = new Dictionary<int, ShopStruct>();
	private Dictionary<int, ShopStruct> m_TicketShop = new Dictionary<int, ShopStruct>();

	private Dictionary<int, VipReward> m_VIP = new Dictionary<int, VipReward>();
	private Dictionary<int, MailingStruct> m_Mailing = new Dictionary<int, MailingStruct>();
	/// <summary>
	/// Daily rewards keyed by the row's "day" value.
	/// </summary>
	private Dictionary<int, DailyReward> m_Daily = new Dictionary<int, DailyReward>();
	
	private Dictionary<int, MyAchievement> m_Achievement = new Dictionary<int, MyAchievement>();

	private Dictionary<int, Pets> m_Pets = new Dictionary<int, Pets>();

    private Dictionary<int, GameTip> m_Tips = new Dictionary<int, GameTip>();

    private Dictionary<int, BuffEvent> m_Buff = new Dictionary<int, BuffEvent>();

	/// <summary>
	/// Configuration values kept as strings under fixed names; GetConfigAsInt converts on every
	/// read.
	/// </summary>
	private Dictionary<string, string> m_Config = new Dictionary<string, string>();

    /// <summary>
    /// Holds only banners whose date window contained the load time, keyed by the language key
    /// under "android".
    /// </summary>
    private Dictionary<string, Banners> m_Banner = new Dictionary<string, Banners>();

	private Dictionary<int, string> m_MissionText = new Dictionary<int, string>();

	/// <summary>
	/// Reward type, then percent threshold, then gem count; m_MissionMulti has the same shape with
	/// multipliers.
	/// </summary>
	private Dictionary<int, Dictionary<int, int>> m_MissionGem = new Dictionary<int, Dictionary<int, int>>();
    private Dictionary<int, Dictionary<int, int>> m_MissionMulti = new Dictionary<int, Dictionary<int, int>>();

	/// <summary>
	/// Prefix put before every source name; being empty, assets load by their bare name from a
	/// Resources folder root.
	/// </summary>
	private string m_FilePath = string.Empty;

	/// <summary>
	/// Runs the table loaders once, in this order. An exception from any of them leaves GetInstance
	/// before instance is assigned, so the next GetInstance call retries the whole load from the
	/// start.
	/// </summary>
	private JsonParse()
	{
		LoadItems();
		LoadToolRecipe();

		LoadProductionList();

		LoadBuildings();

		LoadInstitute();

		LoadWorkers();

		LoadLevelTable();

		LoadQuest();

		LoadShop();

		LoadDaily();

		LoadAchievement();

		LoadTips();

		LoadPets();

        LoadBuff();

		LoadGameSetup();

        LoadBanners();

        LoadMission();
	}
	private static JsonParse instance = null;
	/// <summary>
	/// Creates the cache on the first call and returns the same object afterwards until Clear
	/// resets the static reference.
	/// </summary>
	public static JsonParse GetInstance()
	{
		if (instance == null)
		{
			instance = new JsonParse();
		}
		return instance;
	}
	/// <summary>
	/// Only the static reference is dropped; objects that callers already hold keep their data, and
	/// the next GetInstance rebuilds every table from the assets.
	/// </summary>
	public void Clear()
	{
		instance = null;
	}
	~JsonParse()
	{

	}

	/// <summary>
	/// Loads the text asset at filePath, Base64-decodes its text and parses the bytes as BSON. When
	/// no asset exists at the path the cast yields null and reading .text throws, so a loader never
	/// sees a missing table as an empty one.
	/// </summary>
	private BSONObject Read(string filePath)
	{
        TextAsset bytes = (TextAsset)Resources.Load(filePath);
        string encoded = bytes.text;
        byte[] bson = System.Convert.FromBase64String(encoded);
        return SimpleBSON.Load(bson);
	}

	/// <summary>
	/// Reads the "game" index, whose entries each name a "source" file and an "id", and records one
	/// fingerprint per id in m_StaticHash. The ".txt" suffix is stripped because Resources.Load
	/// takes paths without extensions. A repeated id throws on Add.
	/// </summary>
	private void LoadConfig()
	{
		string sourceName = "game";
		string path = "Elrevia/Bson/" + sourceName; 

		BSONObject root = Read(path);
		foreach (var conventionKey in root.Keys)
		{
			string resName = "Elrevia/Bson" + root[conventionKey]["source"].stringValue.Replace(".txt", string.Empty);
            TextAsset bytes = (TextAsset)Resources.Load(resName);
			// An entry whose asset cannot be found is recorded with an empty string instead of
			// failing the whole index.
			if (bytes == null)
			{
				m_StaticHash.Add(root[conventionKey]["id"].stringValue, string.Empty);
				continue;
			}
            byte[] bson = System.Convert.FromBase64String(bytes.text);
			
			// The hash is taken over the decoded BSON bytes, not over the Base64 text stored in
			// the asset.
			SHA1 CSP = new SHA1CryptoServiceProvider();
			byte[] hash = CSP.ComputeHash(bson);
			
			var formatted = new System.Text.StringBuilder();
			// Each byte becomes two lowercase hex digits, so byte 10 gives "0a" and a 20-byte
			// SHA-1 digest gives a 40-character string.
			for(int i = 0; i < hash.Length; i++)
			{
				formatted.Append(hash[i].ToString("x2"));
			}
			string rtn = formatted.ToString();
			
			m_StaticHash.Add(root[conventionKey]["id"].stringValue, rtn);
		}
	}
	
	/// <summary>
	/// Fills the three item tables from the "resource", "treasure" and "tool" groups of one asset,
	/// using each row's numeric "No" as the enum key. An undefined number throws
	/// JsonParsingException and a repeated one throws on Add, and either aborts the singleton's
	/// construction. These rows carry no version check.
	/// </summary>
	private void LoadItems()
	{
		string sourceName = "MySource_Items";
		string path = m_FilePath + sourceName;
		BSONObject items = Read(path);
		
		BSONObject resource = items["resource"] as BSONObject;
		BSONObject treasure = items["treasure"] as BSONObject;
		BSONObject tool = items["tool"] as BSONObject;
		
		foreach(string id in resource.Keys)
		{
			BSONObject item = resource[id] as BSONObject;
			if(!Enum.IsDefined(typeof(ResourceItems), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Resources Item => " + item["No"].int32Value);
			ItemStruct it = new ItemStruct(item);
			m_ResourceItems.Add((ResourceItems)item["No"].int32Value, it);
		}
		
		foreach(string id in treasure.Keys)
		{
			BSONObject item = treasure[id] as BSONObject;
			if(!Enum.IsDefined(typeof(TreasureItems), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Treasure Item => " + item["No"].int32Value);
			ItemStruct it = new ItemStruct(item);
			m_TreasureItems.Add((TreasureItems)item["No"].int32Value, it);
		}

		foreach(string id in tool.Keys)
		{
			BSONObject item = tool[id] as BSONObject;
			if(!Enum.IsDefined(typeof(ToolItems), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined ToolItems Item => " + item["No"].int32Value);
			ItemStruct it = new ItemStruct(item);
			m_ToolItems.Add((ToolItems)item["No"].int32Value, it);
		}
	}	
	
	/// <summary>
	/// Loads crafting recipes keyed by tool; the enum check only runs on rows that pass the version
	/// check, so a row too new for this client is never validated.
	/// </summary>
	private void LoadToolRecipe()
	{
		string sourceName = "MySource_ToolRecipe";
		string path = m_FilePath + sourceName;
		BSONObject recipe = Read(path);
		
		foreach(string keys in recipe.Keys)
		{
			BSONObject root = recipe[keys] as BSONObject;				
			
			// A row is kept only when its Ver is at most the client version: with
			// Extern.GetVersion() returning 3, a row with Ver 4 is skipped while Ver 3 or lower is
			// loaded.
			if(Extern.GetVersion() < root["Ver"].int32Value)
			{
				continue;
			}
			
			if(!Enum.IsDefined(typeof(ToolItems), root["No"].int32Value))
				 throw new JsonParsingException("UnDefined ToolItems Item => " + root["No"].int32Value);		
			
			ToolRecipe tr = new ToolRecipe(root);
			m_ToolRecipes.Add((ToolItems)root["No"].int32Value, tr);
			
		}
	}

	/// <summary>
	/// Merges the five groups into m_Production with identical handling: version-gated rows, an
	/// enum check on No, and an Add that throws when an earlier group already used the number. Only
	/// the exception text tells the groups apart.
	/// </summary>
	private void LoadProductionList()
	{
		string sourceName = "MySource_ProductionList";
		string path = m_FilePath + sourceName;
		BSONObject products = Read(path);
		
		BSONObject rock = products["rock"] as BSONObject;
		BSONObject tree = products["tree"] as BSONObject;
		BSONObject dino = products["dino"] as BSONObject;
		BSONObject crop = products["crop"] as BSONObject;		
		BSONObject mutation = products["mutation"] as BSONObject;
		
		foreach(string id in rock.Keys)
		{
			BSONObject item = rock[id] as BSONObject;
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			if(!Enum.IsDefined(typeof(ProductionList), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Production Rock => " + item["No"].int32Value);
			ResourceRecipe recipe = new ResourceRecipe(item);
			m_Production.Add((ProductionList)item["No"].int32Value, recipe);
		}
		
		foreach(string id in tree.Keys)
		{
			BSONObject item = tree[id] as BSONObject;
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			if(!Enum.IsDefined(typeof(ProductionList), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Production tree => " + item["No"].int32Value);
			ResourceRecipe recipe = new ResourceRecipe(item);
			m_Production.Add((ProductionList)item["No"].int32Value, recipe);
		}

		foreach(string id in dino.Keys)
		{
			BSONObject item = dino[id] as BSONObject;
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			if(!Enum.IsDefined(typeof(ProductionList), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Production Dino => " + item["No"].int32Value);
			ResourceRecipe recipe = new ResourceRecipe(item);
			m_Production.Add((ProductionList)item["No"].int32Value, recipe);
		}

		foreach(string id in crop.Keys)
		{
			BSONObject item = crop[id] as BSONObject;
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			if(!Enum.IsDefined(typeof(ProductionList), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Production Crop => " + item["No"].int32Value);
			ResourceRecipe recipe = new ResourceRecipe(item);
			m_Production.Add((ProductionList)item["No"].int32Value, recipe);
		}
		
		foreach(string id in mutation.Keys)
		{
			BSONObject item = mutation[id] as BSONObject;
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			if(!Enum.IsDefined(typeof(ProductionList), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Production Mutation => " + item["No"].int32Value);
			ResourceRecipe recipe = new ResourceRecipe(item);
			m_Production.Add((ProductionList)item["No"].int32Value, recipe);
		}
	}
	
	/// <summary>
	/// Reads the opening costs of every building and the per-level upgrade tables of a fixed set of
	/// buildings. The asset's group names do not always match the enum spelling, so "FARM1" is
	/// stored under BuildingNames.FARM_1 and "GOLDMINE" under GOLD_MINE. No version check applies
	/// to any row here.
	/// </summary>
	private void LoadBuildings()
	{
		string sourceName = "MySource_Buildings";
		string path = m_FilePath + sourceName;
		BSONObject root = Read(path);
		
		BSONObject open = root["Open"] as BSONObject;
		BSONObject res_upgrade = root["Upgrade"]["RESOURCE_WAREHOUSE"] as BSONObject;
		BSONObject tool_upgrade = root["Upgrade"]["TOOL_WAREHOUSE"] as BSONObject;
		BSONObject mart_upgrade = root["Upgrade"]["JURASSIC_MART_HALL"] as BSONObject;
		BSONObject mine1_upgrade = root["Upgrade"]["MINE1"] as BSONObject;
		BSONObject mine2_upgrade = root["Upgrade"]["MINE2"] as BSONObject;
		BSONObject forest1_upgrade = root["Upgrade"]["FOREST1"] as BSONObject;
		BSONObject forest2_upgrade = root["Upgrade"]["FOREST2"] as BSONObject;
		BSONObject smithy_upgrade = root["Upgrade"]["SMITHY"] as BSONObject;
		BSONObject workshop_upgrade = root["Upgrade"]["WORKSHOP"] as BSONObject;
		BSONObject woodFactory_upgrade = root["Upgrade"]["WOOD_FACTORY"] as BSONObject;
		BSONObject booth_upgrade = root["Upgrade"]["BOOTH"] as BSONObject;
		BSONObject farm1_upgrade = root["Upgrade"]["FARM1"] as BSONObject;
		BSONObject farm2_upgrade = root["Upgrade"]["FARM2"] as BSONObject;
		BSONObject farm3_upgrade = root["Upgrade"]["FARM3"] as BSONObject;
		BSONObject farm4_upgrade = root["Upgrade"]["FARM4"] as BSONObject;
		BSONObject harbor_upgrade = root["Upgrade"]["HARBOR"] as BSONObject;
		BSONObject goldmine_upgrade = root["Upgrade"]["GOLDMINE"] as BSONObject;
		BSONObject farmTool_upgrade = root["Upgrade"]["FARMTOOL"] as BSONObject;
		
		// 건물 Open시 필요 재료 목록
		foreach(string id in open.Keys)
		{
			BSONObject item = open[id] as BSONObject;
			// Opening costs are keyed by the building number, which must be a defined
			// BuildingNames value.
			if(!Enum.IsDefined(typeof(BuildingNames), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined Building Names => " + item["No"].int32Value);
			
			BuildingRecipe recipe = new BuildingRecipe(item);
			
			m_BuildingOpen.Add((BuildingNames)item["No"].int32Value, recipe);
		}
		
		// 건물 Level업 시 필요 재료 목록
		Dictionary<int, UpgradeRecipe> temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in res_upgrade.Keys)
		{
			BSONObject item = res_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			// Levels come from the row's "Lv" field, not from the row key, and a level repeated
			// within one building throws on Add.
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.RESOURCE_WAREHOUSE, temp);
		
		// Each building gets a fresh dictionary; reusing the previous one would mix two buildings'
		// levels and throw on the first repeated Lv.
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in tool_upgrade.Keys)
		{
			BSONObject item = tool_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.TOOL_WAREHOUSE, temp);
	
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in mart_upgrade.Keys)
		{
			BSONObject item = mart_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.JURASSIC_MART_HALL, temp);
	
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in mine1_upgrade.Keys)
		{
			BSONObject item = mine1_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.MINE1, temp);
	
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in mine2_upgrade.Keys)
		{
			BSONObject item = mine2_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.MINE2, temp);
		
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in forest1_upgrade.Keys)
		{
			BSONObject item = forest1_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.FOREST1, temp);
	
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in forest2_upgrade.Keys)
		{
			BSONObject item = forest2_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.FOREST2, temp);
		
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in smithy_upgrade.Keys)
		{
			BSONObject item = smithy_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.SMITHY, temp);
	
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in workshop_upgrade.Keys)
		{
			BSONObject item = workshop_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.WORKSHOP, temp);
			
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in woodFactory_upgrade.Keys)
		{
			BSONObject item = woodFactory_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.WOOD_FACTORY, temp);
		
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in booth_upgrade.Keys)
		{
			BSONObject item = booth_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.BOOTH, temp);
		
		
		// 건물 Level업 시 필요 재료 목록
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in farm1_upgrade.Keys)
		{
			BSONObject item = farm1_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.FARM_1, temp);
		

		// 건물 Level업 시 필요 재료 목록
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in farm2_upgrade.Keys)
		{
			BSONObject item = farm2_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.FARM_2, temp);

		// 건물 Level업 시 필요 재료 목록
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in farm3_upgrade.Keys)
		{
			BSONObject item = farm3_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.FARM_3, temp);
		
		// 건물 Level업 시 필요 재료 목록
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in farm4_upgrade.Keys)
		{
			BSONObject item = farm4_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.FARM_4, temp);

		// 건물 Level업 시 필요 재료 목록
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in harbor_upgrade.Keys)
		{
			BSONObject item = harbor_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.HARBOR, temp);
		
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in farmTool_upgrade.Keys)
		{
			BSONObject item = farmTool_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.FARMTOOL, temp);
		
		temp = new Dictionary<int, UpgradeRecipe>();
		foreach(string id in goldmine_upgrade.Keys)
		{
			BSONObject item = goldmine_upgrade[id] as BSONObject;
			
			UpgradeRecipe recipe = new UpgradeRecipe(item);
			
			temp.Add(item["Lv"].int32Value, recipe);
		}
		m_BuildingUpgrade.Add(BuildingNames.GOLD_MINE, temp);			
		
	}
	
	/// <summary>
	/// Loads version-gated research recipes for productions and for tools into two tables keyed by
	/// their respective enums, each number checked with Enum.IsDefined before the cast.
	/// </summary>
	private void LoadInstitute()
	{
		string sourceName = "MySource_Institute";
		string path = m_FilePath + sourceName;
		BSONObject root = Read(path);
		
		BSONObject production = root["production"] as BSONObject;
		BSONObject tool = root["tool"] as BSONObject;
		
		foreach(string id in production.Keys)
		{
			BSONObject item = production[id] as BSONObject;
			
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			
			if(!Enum.IsDefined(typeof(ProductionList), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined ResourceItems => " + item["No"].int32Value);
			
			InstituteRecipe recipe = new InstituteRecipe(item);
			
			m_ResourceInstitute.Add((ProductionList)item["No"].int32Value, recipe);
		}
		
		foreach(string id in tool.Keys)
		{
			BSONObject item = tool[id] as BSONObject;
			
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			
			if(!Enum.IsDefined(typeof(ToolItems), item["No"].int32Value))
				 throw new JsonParsingException("UnDefined ToolItems => " + item["No"].int32Value);
			
			InstituteRecipe recipe = new InstituteRecipe(item);
			
			m_ToolInstitute.Add((ToolItems)item["No"].int32Value, recipe);
		}
	}

	/// <summary>
	/// Splits worker huts by number into a base table and an extended table; rows too new for the
	/// client version are skipped.
	/// </summary>
	private void LoadWorkers()
	{
		string sourceName = "MySource_WorkerHut";
		string path = m_FilePath + sourceName;
		BSONObject workers = Read(path);
		
		foreach(string id in workers.Keys)
		{
			BSONObject item = workers[id] as BSONObject;
			
			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}
			
			WorkerHut wh = new WorkerHut(item);
			
			// The split is by value: No 5 goes to m_Workers while No 100 and No 101 go to
			// m_WorkersExtend.
			if(item["No"].int32Value < 100)
			{
				m_Workers.Add(item["No"].int32Value, wh);
			}
			else
			{
				m_WorkersExtend.Add(item["No"].int32Value, wh);
			}
		}
	}
	
	/// <summary>
	/// Keyed by each row's "Lv"; the table has no version check and a repeated level throws on Add.
	/// </summary>
	private void LoadLevelTable()
	{
		string sourceName = "MySource_LevelTable";
		string path = m_FilePath + sourceName;
		BSONObject levels = Read(path);

		Debug.Log("读取level配置文件");
		
		foreach(string id in levels.Keys)
		{
			BSONObject item = levels[id] as BSONObject;
			LevelUpReward level = new LevelUpReward(item);
			m_LevelTable.Add(item["Lv"].int32Value, level);
		}
	}
	
	/// <summary>
	/// Scenario quests come from "require" and repeatable quests from "repeat", both keyed by the
	/// lowercase "no" field rather than the "No" used by most other tables.
	/// </summary>
	private void LoadQuest()
	{
		string sourceName = "MySource_Quest";
		string path = m_FilePath + sourceName;
		BSONObject quests = Read(path);
		
		BSONObject require = quests["require"] as BSONObject;
		BSONObject repeat = quests["repeat"] as BSONObject;
		
		foreach(string id in require.Keys)
		{
			BSONObject item = require[id] as BSONObject;
			
			ScenarioStruct s = new ScenarioStruct(item);
			m_ScenarioQuest.Add(item["no"].int32Value, s);
		}
		
		foreach(string id in repeat.Keys)
		{
			BSONObject item = repeat[id] as BSONObject;
			
			DailyStruct s = new DailyStruct(item);
			m_RePeatQuest.Add(item["no"].int32Value, s);
		}
	}
	
	/// <summary>
	/// Only the subtree named by Extern.GetMarket() converted to a string is read, so other
	/// markets' rows never load. Each row is routed by its Item value; a value other than DIAMOND,
	/// GOLD or TICKET throws NotDefinedProductException, and a ProductNo repeated within one shop
	/// throws on Add.
	/// </summary>
	private void LoadShop()
	{
		string sourceName = "MySource_Shop";
		string path = m_FilePath + sourceName;
		BSONObject products = Read(path);
		
		BSONObject market_rows = products[Extern.GetMarket().ToString()] as BSONObject;		
		
		foreach(string id in market_rows.Keys)
		{
			BSONObject item = market_rows[id] as BSONObject;
			
			ShopStruct s = new ShopStruct(item);
			
			switch(item["Item"].int32Value)
			{
				case (int)PurchasedItem.DIAMOND:
					m_DiamondShop.Add(item["ProductNo"].int32Value, s);
					break;
				case (int)PurchasedItem.GOLD:
					m_GoldShop.Add(item["ProductNo"].int32Value, s);
					break;
				case (int)PurchasedItem.TICKET:
					m_TicketShop.Add(item["ProductNo"].int32Value, s);
					break;
				default:
					throw new NotDefinedProductException("UnDefined ShopData");
			}
		}
	}

	/// <summary>
	/// VIP rewards are keyed by "VIPLv", mail texts by "mailtype" and daily rewards by "day";
	/// GetMailing depends on a mail entry of type 0 existing here.
	/// </summary>
	private void LoadDaily()
	{
		string sourceName = "MySource_Daily";
		string path = m_FilePath + sourceName;
		BSONObject root = Read(path);
	
		BSONObject vip = root["VIP"] as BSONObject;		
		BSONObject mail = root["mailing"] as BSONObject;
		BSONObject daily = root["daily"] as BSONObject;
		
		foreach(string id in vip.Keys)
		{
			BSONObject item = vip[id] as BSONObject;
			
			VipReward v = new VipReward(item);
			
			m_VIP.Add(item["VIPLv"].int32Value, v);
		}
		
		foreach(string id in mail.Keys)
		{
			BSONObject item = mail[id] as BSONObject;
			
			MailingStruct m = new MailingStruct(item);
			
			m_Mailing.Add(item["mailtype"].int32Value, m);
		}
		
		foreach(string id in daily.Keys)
		{
			BSONObject item = daily[id] as BSONObject;
			
			DailyReward d = new DailyReward(item);
			
			m_Daily.Add(item["day"].int32Value, d);
		}
	}

	/// <summary>
	/// Builds the count tables and reward tables first and only then attaches to each achievement
	/// the pair chosen by its "lvcounttype" and "lvrewardtype". Count tables exist for types 0 to 6
	/// and reward tables for types 0 to 5.
	/// </summary>
	private void LoadAchievement()
	{
		string sourceName = "MySource_Achievement";
		string path = m_FilePath + sourceName;
		BSONObject root = Read(path);
		
		BSONObject quest = root["achievement"] as BSONObject;
		BSONObject results = root["count"] as BSONObject;
		BSONObject rewards = root["reward"] as BSONObject;

		// Count type, then level, then required count, filled from the count_0 to count_6 columns
		// of the "count" group.
		Dictionary<int, Dictionary<int, int>> temp1 = new Dictionary<int, Dictionary<int, int>>();
		temp1.Add(0, new Dictionary<int, int>());
		temp1.Add(1, new Dictionary<int, int>());
		temp1.Add(2, new Dictionary<int, int>());
		temp1.Add(3, new Dictionary<int, int>());
        temp1.Add(4, new Dictionary<int, int>());
        temp1.Add(5, new Dictionary<int, int>());
        temp1.Add(6, new Dictionary<int, int>());

		// Reward type, then level, then the reward item and amount, filled from the type_N and
		// count_N columns of the "reward" group.
		Dictionary<int, Dictionary<int, KeyValuePair<DailyRewardItems,int>>> temp2 = new Dictionary<int, Dictionary<int, KeyValuePair<DailyRewardItems, int>>>();
		temp2.Add(0, new Dictionary<int, KeyValuePair<DailyRewardItems, int>>());
		temp2.Add(1, new Dictionary<int, KeyValuePair<DailyRewardItems, int>>());
		temp2.Add(2, new Dictionary<int, KeyValuePair<DailyRewardItems, int>>());
		temp2.Add(3, new Dictionary<int, KeyValuePair<DailyRewardItems, int>>());
        temp2.Add(4, new Dictionary<int, KeyValuePair<DailyRewardItems, int>>());
        temp2.Add(5, new Dictionary<int, KeyValuePair<DailyRewardItems, int>>());


		foreach(string id in results.Keys)
		{
			BSONObject item = results[id] as BSONObject;
			
			// Each row fills the same level in all seven tables: a row with level 2 and count_3 of
			// 50 makes temp1[3][2] equal 50.
			temp1[0].Add(item["level"].int32Value, item["count_0"].int32Value);
			temp1[1].Add(item["level"].int32Value, item["count_1"].int32Value);
			temp1[2].Add(item["level"].int32Value, item["count_2"].int32Value);
			temp1[3].Add(item["level"].int32Value, item["count_3"].int32Value);
            temp1[4].Add(item["level"].int32Value, item["count_4"].int32Value);
            temp1[5].Add(item["level"].int32Value, item["count_5"].int32Value);
            temp1[6].Add(item["level"].int32Value, item["count_6"].int32Value);
		}
		
		foreach(string id in rewards.Keys)
		{
			BSONObject item = rewards[id] as BSONObject;
			
			// All six reward types are checked before any Add, so an undefined type throws before
			// temp2 is partly filled with that row.
			if(!Enum.IsDefined(typeof(DailyRewardItems), item["type_0"].int32Value))
				throw new NotDefinedItemException("UnDefined Achievement Reward => " + item["type_0"].int32Value);
			if(!Enum.IsDefined(typeof(DailyRewardItems), item["type_1"].int32Value))
				throw new NotDefinedItemException("UnDefined Achievement Reward => " + item["type_1"].int32Value);
			if(!Enum.IsDefined(typeof(DailyRewardItems), item["type_2"].int32Value))
				throw new NotDefinedItemException("UnDefined Achievement Reward => " + item["type_2"].int32Value);
			if(!Enum.IsDefined(typeof(DailyRewardItems), item["type_3"].int32Value))
				throw new NotDefinedItemException("UnDefined Achievement Reward => " + item["type_3"].int32Value);
            if (!Enum.IsDefined(typeof(DailyRewardItems), item["type_4"].int32Value))
                throw new NotDefinedItemException("UnDefined Achievement Reward => " + item["type_4"].int32Value);
            if (!Enum.IsDefined(typeof(DailyRewardItems), item["type_5"].int32Value))
                throw new NotDefinedItemException("UnDefined Achievement Reward => " + item["type_5"].int32Value);


			temp2[0].Add(item["level"].int32Value, new KeyValuePair<DailyRewardItems, int>((DailyRewardItems)item["type_0"].int32Value, item["count_0"].int32Value));
			temp2[1].Add(item["level"].int32Value, new KeyValuePair<DailyRewardItems, int>((DailyRewardItems)item["type_1"].int32Value, item["count_1"].int32Value));
			temp2[2].Add(item["level"].int32Value, new KeyValuePair<DailyRewardItems, int>((DailyRewardItems)item["type_2"].int32Value, item["count_2"].int32Value));
			temp2[3].Add(item["level"].int32Value, new KeyValuePair<DailyRewardItems, int>((DailyRewardItems)item["type_3"].int32Value, item["count_3"].int32Value));
		    temp2[4].Add(item["level"].int32Value, new KeyValuePair<DailyRewardItems, int>((DailyRewardItems)item["type_4"].int32Value, item["count_4"].int32Value));
		    temp2[5].Add(item["level"].int32Value, new KeyValuePair<DailyRewardItems, int>((DailyRewardItems)item["type_5"].int32Value, item["count_5"].int32Value));
		}
		
		//각각의 MyAchievement 인스턴스에 리워드를 넣어준다
		foreach(string id in quest.Keys)
		{
			BSONObject item = quest[id] as BSONObject;
			MyAchievement ac = new MyAchievement(item);
			// A count type outside 0 to 6, or a reward type outside 0 to 5, throws
			// KeyNotFoundException. Achievements that share a type receive the same dictionary
			// object.
			ac.SetCount(temp1[item["lvcounttype"].int32Value]);
			ac.SetReward(temp2[item["lvrewardtype"].int32Value]);
			m_Achievement.Add(item["no"].int32Value, ac);
		}
		
		temp1 = null;
		temp2 = null;
	}	
	
	/// <summary>
	/// First collects, per gift box type, the distinct reward item types listed in the "reward"
	/// group, then builds each version-gated pet with the list for its own Giftboxtype. Pets
	/// sharing a gift box type receive the same list object, and a pet whose type has no reward row
	/// throws KeyNotFoundException. Reward types are cast without an Enum.IsDefined check.
	/// </summary>
	public void LoadPets()
	{
		string sourceName = "MySource_Pets";
        string path = m_FilePath + sourceName;
		BSONObject root = Read(path);

		BSONObject pets = root["pet"] as BSONObject;
		BSONObject reward = root["reward"] as BSONObject;
		
		Dictionary<int, List<DailyRewardItems>> temp = new Dictionary<int, List<DailyRewardItems>>();
		
		foreach(string id in reward.Keys)
		{
			BSONObject item = reward[id] as BSONObject;
			
			if(!temp.ContainsKey(item["Giftboxtype"].int32Value))
			{
				temp[item["Giftboxtype"].int32Value] = new List<DailyRewardItems>();
			}
			
			// The Contains check keeps each reward type once per box even when several rows repeat
			// it, at the cost of a linear scan per row.
			if(!temp[item["Giftboxtype"].int32Value].Contains((DailyRewardItems)item["Rewardtype"].int32Value))
			{
				temp[item["Giftboxtype"].int32Value].Add((DailyRewardItems)item["Rewardtype"].int32Value);
			}
		}

		foreach(string id in pets.Keys)
		{
			BSONObject item = pets[id] as BSONObject;

			if(Extern.GetVersion() < item["Ver"].int32Value)
			{
				continue;
			}

			Pets p = new Pets(item, temp[item["Giftboxtype"].int32Value]);
			m_Pets.Add(item["No"].int32Value, p);
		}
	}
	
	/// <summary>
	/// Tips are keyed by "No" with no version check; Tips picks among them at random.
	/// </summary>
	public void LoadTips()
	{
		string sourceName = "MySource_Tips";
        string path = m_FilePath + sourceName;
		BSONObject tips = Read(path);
		
		foreach(string id in tips.Keys)
		{
			BSONObject item = tips[id] as BSONObject;			
			GameTip t = new GameTip(item);
			m_Tips.Add(item["No"].int32Value, t);
		}
	}

    /// <summary>
    /// Buff events are keyed by "No" with no version check, and a repeated number throws on Add.
    /// </summary>
    public void LoadBuff()
    {
        string sourceName = "MySource_BuffEvent";
        string path = m_FilePath + sourceName;
        BSONObject events = Read(path);

        foreach (string id in events.Keys)
        {
            BSONObject item = events[id] as BSONObject;
            BuffEvent t = new BuffEvent(item);
            m_Buff.Add(item["No"].int32Value, t);
        }
    }

	/// <summary>
	/// Copies a fixed set of string settings from the config asset into m_Config. Assignment
	/// through the indexer overwrites any earlier value instead of throwing on a repeated key.
	/// </summary>
	public void LoadGameSetup()
	{
		string sourceName = "MySource_Config";
        string path = m_FilePath + sourceName;
		BSONObject config = Read(path);
		
        m_Config["server_state"]    = config["server_state"].stringValue;
        m_Config["finish_time"]     = config["finish_time"].stringValue;
		m_Config["max_gold"]        = config["max_gold"].stringValue;
        m_Config["google_login"]    = config["google_login"].stringValue;
		m_Config["android_version"] = config["android_version"].stringValue;
		m_Config["android_url"]     = config["android_url"].stringValue;
		m_Config["ios_version"]     = config["ios_version"].stringValue;
        m_Config["ios_coupon"]      = config["ios_coupon"].stringValue;
		m_Config["ios_url"]         = config["ios_url"].stringValue;
        m_Config["ads_cooltime"]    = config["ads_cooltime"].stringValue;
        m_Config["ads_count"]       = config["ads_count"].stringValue;
		// This value is set in code rather than read from the asset, so editing the asset does not
		// change it.
		m_Config["ads_gem"]         = "34";
	}

    /// <summary>
    /// Only the "android" subtree is read, with one banner per language key. A banner is kept when
    /// the current UTC time is at or after its start and before its expire_date, so an expiry equal
    /// to the load time drops it. The check runs only at load, so a banner that expires later stays
    /// cached until Clear and a reload.
    /// </summary>
    public void LoadBanners()
    {
        string sourceName = "MySource_Banners";
        string path = m_FilePath + sourceName;
        BSONObject root = Read(path);
        root = root["android"] as BSONObject;

        foreach (var lang in root.Keys)
        {
            BSONObject banner = root[lang] as BSONObject;

            // Without a start_date the start is the current time, which the later, equal or
            // greater, UtcNow in the comparison always satisfies.
            DateTime tmpStart = DateTime.UtcNow;
            if (banner.ContainsKey("start_date"))
            {
                tmpStart = DateTime.Parse(banner["start_date"].stringValue);
            }
            // Every banner needs an expire_date that DateTime.Parse accepts; otherwise loading
            // throws.
            DateTime tmpEnd = DateTime.Parse(banner["expire_date"].stringValue);
            if (DateTime.UtcNow >= tmpStart && DateTime.UtcNow < tmpEnd)
            {
                Banners banners = new Banners(banner);
                m_Banner.Add(lang, banners);
            }
        }
    }

	/// <summary>
	/// Mission texts come from the column "ment_" plus Extern.GetLanguage(), so a language change
	/// needs a reload. The reward group's keys are reward type numbers stored as strings, and
	/// Convert.ToInt32 throws FormatException on a non-numeric key. Each inner row adds one percent
	/// threshold to both the gem table and the multiplier table.
	/// </summary>
	public void LoadMission()
	{
		string sourceName = "MySource_mission_reward";
        string path = m_FilePath + sourceName;
		BSONObject root = Read(path);
		
		BSONObject mission_id = root["mission_id"] as BSONObject;
		BSONObject mission_reward = root["mission_reward"] as BSONObject;
		
		foreach(var keys in mission_id.Keys)
		{
			BSONObject item = mission_id[keys] as BSONObject;
			
			m_MissionText.Add(item["mission_id"].int32Value,item["ment_"+Extern.GetLanguage()].stringValue);
		}
		
		foreach(var keys in mission_reward.Keys)
		{
			BSONObject item = mission_reward[keys] as BSONObject;	
			int _mission_id = Convert.ToInt32(keys);
			// The outer tables are reset through the indexer, while the inner Add calls throw when
			// one reward type repeats a percent value.
			m_MissionGem[_mission_id] = new Dictionary<int, int>();
            m_MissionMulti[_mission_id] = new Dictionary<int, int>();

			foreach(var _keys in item.Keys)
			{
				BSONObject _item = item[_keys] as BSONObject;
				m_MissionGem[_mission_id].Add(_item["percent"].int32Value,_item["gem"].int32Value);
                m_MissionMulti[_mission_id].Add(_item["percent"].int32Value,_item["multi"].int32Value);
			}
		}
	}
	
	/// <summary>
	/// Logs sample lookups for mission id 1 and reward type 0, and throws if those entries are
	/// absent.
	/// </summary>
	private void Test()
	{
		Debug.Log(GetMissionText(1));
		Debug.Log(GetMissionRewardGem(0, 100));
		Debug.Log(GetMissionRewardMulti(0, 65));
	}
	
	public List<string> GetHashKey()
	{
		// Returns a new list of the ids recorded by LoadConfig.
		return m_StaticHash.Keys.ToList();
	}
	
	public string GetHashValue(string key)
	{
		// An unknown id throws KeyNotFoundException from the indexer.
		return m_StaticHash[key];
	}

	public Dictionary<string, string> GetHash()
	{
		// Returns the live dictionary, so changes made by callers affect every later lookup.
		return m_StaticHash;
	}
	
    // ResourceItems
	public Dictionary<ResourceItems, ItemStruct> GetResource()
	{
		// Returns the live table, not a copy, while the filtering overloads below build new
		// collections.
		return m_ResourceItems;
	}
	
	public ItemStruct GetResource(ResourceItems item)
	{
		// A missing key throws NotDefinedItemException naming the item instead of the indexer's
		// KeyNotFoundException.
		if(m_ResourceItems.ContainsKey(item))
		{
		    return m_ResourceItems[item];	
		}
		throw new NotDefinedItemException("Not Defined ResourceItems at Static Data => " + item);
	}
	
	public Dictionary<ResourceItems, ItemStruct> GetResource(ItemTypes type)
	{
		// Filters by ItemStruct.Type into a new dictionary; a type with no match yields an empty
		// one.
		Dictionary<ResourceItems, ItemStruct> list = new Dictionary<ResourceItems, ItemStruct>();
		
		foreach(KeyValuePair<ResourceItems, ItemStruct> kvp in m_ResourceItems)
		{
			if(kvp.Value.Type == type)
			{
				list.Add(kvp.Key, kvp.Value);
			}
		}
		
		return list;
	}
	
	public List<int> GetResource(int lv)
	{
		// Collects the numeric ids of items whose OpenLv is at most lv, so lv 5 includes an item
		// opening at 5 but not one opening at 6.
		List<int> list = new List<int>();
		
		foreach(KeyValuePair<ResourceItems, ItemStruct> kvp in m_ResourceItems)
		{
			if(kvp.Value.OpenLv <= lv)
			{
				list.Add((int)kvp.Key);
			}
		}
		
		return list;
	}
	
	public Dictionary<ResourceItems, ItemStruct> GetResource(ItemTypes type, int lv)
	{
		// Applies the unlock-level filter and then the type filter, into a new dictionary.
		Dictionary<ResourceItems, ItemStruct> list = new Dictionary<ResourceItems, ItemStruct>();
		
		foreach(KeyValuePair<ResourceItems, ItemStruct> kvp in m_ResourceItems)
		{
			if(kvp.Value.OpenLv <= lv)
			{
				if(kvp.Value.Type == type)
				{
					list.Add(kvp.Key, kvp.Value);
				}
			}
		}
		
		return list;
	}
	
	// TreasureItems
	public Dictionary<TreasureItems, ItemStruct> GetTreasure()
	{
		// The treasure accessors mirror the resource ones: live table, throwing lookup, and type
		// and level filters into new collections.
		return m_TreasureItems;
	}
	
	public ItemStruct GetTreasure(TreasureItems item)
	{
		if(m_TreasureItems.ContainsKey(item))
		{
		    return m_TreasureItems[item];	
		}
		throw new NotDefinedItemException("Not Defined TreasureItems at Static Data => " + item);
	}
	
	public Dictionary<TreasureItems, ItemStruct> GetTreasure(ItemTypes type)
	{
		Dictionary<TreasureItems, ItemStruct> list = new Dictionary<TreasureItems, ItemStruct>();
		
		foreach(KeyValuePair<TreasureItems, ItemStruct> kvp in m_TreasureItems)
		{
			if(kvp.Value.Type == type)
			{
				list.Add(kvp.Key, kvp.Value);
			}
		}
		
		return list;
	}
	
	public List<int> GetTreasure(int lv)
	{
		List<int> list = new List<int>();
		
		foreach(KeyValuePair<TreasureItems, ItemStruct> kvp in m_TreasureItems)
		{
			if(kvp.Value.OpenLv <= lv)
			{
				list.Add((int)kvp.Key);
			}
		}
		
		return list;
	}
	
	public Dictionary<TreasureItems, ItemStruct> GetTreasure(ItemTypes type, int lv)
	{
		Dictionary<TreasureItems, ItemStruct> list = new Dictionary<TreasureItems, ItemStruct>();
		
		foreach(KeyValuePair<TreasureItems, ItemStruct> kvp in m_TreasureItems)
		{
			if(kvp.Value.OpenLv <= lv)
			{
				if(kvp.Value.Type == type)
				{
					list.Add(kvp.Key, kvp.Value);
				}
			}
		}
		
		return list;
	}
	
	// ToolItems
	public Dictionary<ToolItems, ItemStruct> GetTool()
	{
		// The tool accessors follow the same pattern over m_ToolItems.
		return m_ToolItems;
	}
	
	public ItemStruct GetTool(ToolItems item)
	{
		if(m_ToolItems.ContainsKey(item))
		{
		    return m_ToolItems[item];	
		}
		throw new NotDefinedItemException("Not Defined ToolItems at Static Data => " + item);
	}
	
	public Dictionary<ToolItems, ItemStruct> GetTool(ItemTypes type)
	{
		Dictionary<ToolItems, ItemStruct> list = new Dictionary<ToolItems, ItemStruct>();
		
		foreach(KeyValuePair<ToolItems, ItemStruct> kvp in m_ToolItems)
		{
			if(kvp.Value.Type == type)
			{
				list.Add(kvp.Key, kvp.Value);
			}
		}
		
		return list;
	}
	
	public List<int> GetTool(int lv)
	{
		List<int> list = new List<int>();
		
		foreach(KeyValuePair<ToolItems, ItemStruct> kvp in m_ToolItems)
		{
			if(kvp.Value.OpenLv <= lv)
			{
				list.Add((int)kvp.Key);
			}
		}
		
		return list;
	}
	
	public Dictionary<ToolItems, ItemStruct> GetTool(ItemTypes type, int lv)
	{
		Dictionary<ToolItems, ItemStruct> list = new Dictionary<ToolItems, ItemStruct>();
		
		foreach(KeyValuePair<ToolItems, ItemStruct> kvp in m_ToolItems)
		{
			if(kvp.Value.OpenLv <= lv)
			{
				if(kvp.Value.Type == type)
				{
					list.Add(kvp.Key, kvp.Value);
				}
			}
		}
		
		return list;
	}	

    // ToolRecipe
	public Dictionary<ToolItems, ToolRecipe> GetToolRecipe()
	{
		// Returns the live recipe table.
		return m_ToolRecipes;
	}
	
	public ToolRecipe GetToolRecipe(ToolItems item)
	{
		
		if(m_ToolRecipes.ContainsKey(item))
		{
		    return m_ToolRecipes[item];	
		}
		throw new NotDefinedItemException("Not Defined GetToolRecipe at Static Data => " + item);
	}

	public Dictionary<ToolItems, ToolRecipe> GetToolRecipe(ItemTypes type)
	{
		// Collects the recipe of every tool of the given type; a tool whose recipe row was skipped
		// by the version check throws NotDefinedItemException rather than being left out.
		Dictionary<ToolItems, ToolRecipe> temps = new Dictionary<ToolItems, ToolRecipe>();
		Dictionary<ToolItems, ItemStruct> tools = GetTool(type);
		
		foreach(KeyValuePair<ToolItems, ItemStruct> kvp in tools)
		{
			if(!m_ToolRecipes.ContainsKey(kvp.Key))
			{
				throw new NotDefinedItemException("Not Defined GetToolRecipe at Static Data => " + kvp.Key);
			}
			temps.Add(kvp.Key, m_ToolRecipes[kvp.Key]);
		}		
		
		return temps;
	}
	
	public Dictionary<ToolItems, ToolRecipe> GetToolRecipe(ItemTypes type, int lv)
	{
		Dictionary<ToolItems, ToolRecipe> temps = new Dictionary<ToolItems, ToolRecipe>();
		Dictionary<ToolItems, ItemStruct> tools = GetTool(type);
		
		foreach(KeyValuePair<ToolItems, ItemStruct> kvp in tools)
		{
			// The recipe check runs before the level filter, so a missing recipe throws even for a
			// tool that opens above lv.
			if(!m_ToolRecipes.ContainsKey(kvp.Key))
			{
				throw new NotDefinedItemException("Not Defined GetToolRecipe at Static Data => " + kvp.Key);
			}
			
			if(kvp.Value.OpenLv <= lv)
			{
				temps.Add(kvp.Key, m_ToolRecipes[kvp.Key]);
			}			
		}		
		
		return temps;
	}	

    // ResourceRecipe
	public Dictionary<ProductionList, ResourceRecipe> GetProduction()
	{
		return m_Production;
	}
	
	public ResourceRecipe GetProduction(ProductionList item)
	{
		
		// Throws NotDefinedItemException for a production not loaded, including one skipped by the
		// version check.
		if(m_Production.ContainsKey(item))
		{
		    return m_Production[item];	
		}
		throw new NotDefinedItemException("Not Defined GetRockRecipe at Static Data => " + item);
	}
	
	
	public Dictionary<ProductionList, ResourceRecipe> GetProduction(int lv)
	{
		// Filters productions by OpenLv into a new dictionary.
		Dictionary<ProductionList, ResourceRecipe> list = new Dictionary<ProductionList, ResourceRecipe>();
		
		foreach(KeyValuePair<ProductionList, ResourceRecipe> kvp in m_Production)
		{
			if(kvp.Value.OpenLv <= lv)
			{
				list.Add(kvp.Key, kvp.Value);
			}
		}
		
		return list;
	}

    public Dictionary<ProductionList, ResourceRecipe> GetProduction(ProductTypes type)
    {
        // Filters productions by their ProductTypes value into a new dictionary.
        Dictionary<ProductionList, ResourceRecipe> list = new Dictionary<ProductionList, ResourceRecipe>();

        foreach (KeyValuePair<ProductionList, ResourceRecipe> kvp in m_Production)
        {
            if (kvp.Value.Type == type)
            {
                list.Add(kvp.Key, kvp.Value);
            }
        }

        return list;
    }
	
	public Dictionary<ProductionList, ResourceRecipe> GetProduction(ProductTypes type, int lv)
	{
        // Keeps productions that are both open at lv and of the given type.
        Dictionary<ProductionList, ResourceRecipe> list = new Dictionary<ProductionList, ResourceRecipe>();

        foreach (KeyValuePair<ProductionList, ResourceRecipe> kvp in m_Production)
        {
            if (kvp.Value.OpenLv <= lv)
            {
                if (kvp.Value.Type == type)
                {
                    list.Add(kvp.Key, kvp.Value);
                }
            }
        }

        return list;
	}	
	
	// BuildingRecipe
	public Dictionary<BuildingNames, BuildingRecipe> GetBuildingOpen()
	{
        return m_BuildingOpen;
	}
	
	public BuildingRecipe GetBuildingOpen(BuildingNames item)
	{
		if(m_BuildingOpen.ContainsKey(item))
		{
		    return m_BuildingOpen[item];	
		}
		throw new NotDefinedItemException("Not Defined BuildingNames at Static Data => " + item);
	}
	
	public int GetBuildingUpgradeMaxLevel(BuildingNames item)
	{
        // Takes the largest level key of the building's upgrade table; an empty table makes Max
        // throw InvalidOperationException.
        if (m_BuildingUpgrade.ContainsKey(item))
        {
            return m_BuildingUpgrade[item].ToList().Select(x => x.Key).ToList().Max();
        }
        throw new NotDefinedItemException("Not Defined GetUpgradeMaxLevel at Static Data => " + item);
	}
	
	public int GetBuildingUpgradeMaxVolume(BuildingNames item)
	{
        // Returns the Volume of the highest level, so a building with levels 1 to 10 yields level
        // 10's Volume; an unknown building throws inside GetBuildingUpgradeMaxLevel.
        int lv = GetBuildingUpgradeMaxLevel(item);
        return m_BuildingUpgrade[item][lv].Volume;
	}
	
	public Dictionary<int, int> GetUpgradeVolumes(BuildingNames item) 
	{
		if(m_BuildingUpgrade.ContainsKey(item))
		{
            // Builds a new level-to-Volume map, so callers cannot alter the recipes through it.
            Dictionary<int, int> map = new Dictionary<int, int>();
            foreach (var kvp in m_BuildingUpgrade[item])
            {
                map.Add(kvp.Key, kvp.Value.Volume);
            }

            return map;
		}
		throw new NotDefinedItemException("Not Defined GetUpgradeVolumes at Static Data => " + item);
	}

	public int GetUpgradeVolumes(BuildingNames item, int lv)
	{
        // The two checks give different messages for an unknown building and an unknown level.
        if (m_BuildingUpgrade.ContainsKey(item))
        {
            if (m_BuildingUpgrade[item].ContainsKey(lv))
            {
                return m_BuildingUpgrade[item][lv].Volume;
            }
            throw new NotDefinedItemException("Not Defined GetUpgradeVolumes at Static Data => " + item + ", " + lv);
        }
        throw new NotDefinedItemException("Not Defined GetUpgradeVolumes at Static Data => " + item);
	}
	
	public Dictionary<int, UpgradeRecipe> GetBuildingUpgrade(BuildingNames item)
	{
		// Returns the building's live level table.
		if(m_BuildingUpgrade.ContainsKey(item))
		{
		    return m_BuildingUpgrade[item];	
		}
		throw new NotDefinedItemException("Not Defined GetBuildingUpgrade at Static Data => " + item);	
	}
	
	public UpgradeRecipe GetBuildingUpgrade(BuildingNames item, int lv)
	{
		// Checks the building first and then the level, throwing NotDefinedItemException with the
		// matching message for each.
		if(m_BuildingUpgrade.ContainsKey(item))
		{
			if(m_BuildingUpgrade[item].ContainsKey(lv))
			{
		    	return m_BuildingUpgrade[item][lv];
			}	
			throw new NotDefinedItemException("Not Defined GetBuildingUpgrade at Static Data => " + item + ", " + lv);	
		}
		throw new NotDefinedItemException("Not Defined GetBuildingUpgrade at Static Data => " + item);	
	}

   	// Institute
	public Dictionary<ProductionList, InstituteRecipe> GetInstitute(ProductTypes type)
	{
        // Walks every production of the type and looks up its research recipe through the indexer,
        // so a production without a research row throws KeyNotFoundException rather than being
        // skipped.
        Dictionary<ProductionList, InstituteRecipe> temp = new Dictionary<ProductionList, InstituteRecipe>();

		List<ProductionList> keys = GetProduction(type).Select(x=>x.Key).ToList();

		foreach(ProductionList key in keys)
		{
			temp.Add(key, m_ResourceInstitute[key]);
		}

        return temp;
	}
	
	public Dictionary<ProductionList, InstituteRecipe> GetInstitute(ProductTypes type, int lv)
	{
		Dictionary<ProductionList, InstituteRecipe> temp = new Dictionary<ProductionList, InstituteRecipe>();

		List<ProductionList> keys = GetProduction(type).Select(x=>x.Key).ToList();

		foreach(ProductionList key in keys)
		{
			// The level filter uses the research recipe's OpenLv, not the production's own OpenLv.
			if(m_ResourceInstitute[key].OpenLv <= lv)
            {
                temp.Add(key, m_ResourceInstitute[key]);
            }
		}
        return temp;
	}
	
	public InstituteRecipe GetInstitute(ProductionList item)
	{		
		if(m_ResourceInstitute.ContainsKey(item))
		{
		    return m_ResourceInstitute[item];	
		}
		throw new NotDefinedItemException("Not Defined GetInstitute at Static Data => " + item);
	}
	
	public InstituteDetail GetInstituteDetail(ProductionList item, int lv)
	{	
	    // Delegates the per-level lookup to InstituteRecipe.GetLevel; an unknown item throws in
	    // GetInstitute before that call.
	    return GetInstitute(item).GetLevel(lv);
	}
	
   	// Institute
	public Dictionary<ToolItems, InstituteRecipe> GetInstitute(ItemTypes type)
	{
        Dictionary<ToolItems, InstituteRecipe> temp = new Dictionary<ToolItems, InstituteRecipe>();

		// Tool version of the production lookup: every tool of the type must have a research row
		// or the indexer throws.
		List<ToolItems> keys = GetTool(type).Select(x=>x.Key).ToList();

		foreach(ToolItems key in keys)
		{
			temp.Add(key, m_ToolInstitute[key]);
		}

        return temp;
	}
	
	public Dictionary<ToolItems, InstituteRecipe> GetInstitute(ItemTypes type, int lv)
	{
		Dictionary<ToolItems, InstituteRecipe> temp = new Dictionary<ToolItems, InstituteRecipe>();

		List<ToolItems> keys = GetTool(type).Select(x=>x.Key).ToList();

		foreach(ToolItems key in keys)
		{
			// As with productions, the filter uses the research recipe's OpenLv.
			if(m_ToolInstitute[key].OpenLv <= lv)
            {
                temp.Add(key, m_ToolInstitute[key]);
            }
		}
        return temp;
	}
	
	public InstituteRecipe GetInstitute(ToolItems item)
	{		
		if(m_ToolInstitute.ContainsKey(item))
		{
		    return m_ToolInstitute[item];	
		}
		throw new NotDefinedItemException("Not Defined GetInstitute at Static Data => " + item);
	}
	
	public InstituteDetail GetInstituteDetail(ToolItems item, int lv)
	{		
	    return GetInstitute(item).GetLevel(lv);
	}
	
	// Worker
	public int GetWorkerCount()
	{
       // Counts only base workers, those numbered below 100.
       return m_Workers.Count();
	}
	
	public WorkerHut GetWorker(int no)
	{
		// Uses the indexer directly, so an unknown number throws KeyNotFoundException.
		return m_Workers[no];
	}
	
	public Dictionary<int, WorkerHut> GetEnableWorker()
	{
		return m_Workers;
	}
	
	public Dictionary<int, WorkerHut> GetEnableWorker(int lv)
	{
        // Keeps base workers whose OpenLv is at most lv, into a new dictionary.
        Dictionary<int, WorkerHut> list = new Dictionary<int, WorkerHut>();

        foreach (KeyValuePair<int, WorkerHut> kvp in m_Workers)
        {
            if (kvp.Value.OpenLv <= lv)
            {
                list.Add(kvp.Key, kvp.Value);
            }
        }
		return list;
	}
	
	public int GetWorkerExtendCount()
	{
	   // Counts only extended workers, those numbered 100 or above.
	   return m_WorkersExtend.Count();
	}
	
	public WorkerHut GetWorkerExtend(int no)
	{
		return m_WorkersExtend[no];
	}
	
	public Dictionary<int, WorkerHut> GetEnableWorkerExtend()
	{
		return m_WorkersExtend;
	}
	
	public Dictionary<int, WorkerHut> GetEnableWorkerExtend(int lv)
	{
        // Keeps extended workers whose OpenLv is at most lv, into a new dictionary.
        Dictionary<int, WorkerHut> list = new Dictionary<int, WorkerHut>();

        foreach (KeyValuePair<int, WorkerHut> kvp in m_WorkersExtend)
        {
            if (kvp.Value.OpenLv <= lv)
            {
                list.Add(kvp.Key, kvp.Value);
            }
        }
        return list;
	}
	
	public int GetMaxChiefLevel()
	{
        // The largest level key in the table; an empty table makes Max throw
        // InvalidOperationException.
        return m_LevelTable.ToList().Select(x=>x.Key).ToList().Max();
	}
	
	
	// Level
	public LevelUpReward GetChiefLevel(int lv)
	{
		// An unknown level throws NotDefinedItemException.
		if(m_LevelTable.ContainsKey(lv))
		{
			return m_LevelTable[lv];
		}
		throw new NotDefinedItemException("Undefined Level => " + lv);
	}
	
	public int GetChiefCurExp(int lv, int exp)
	{
        // Returns the exp earned inside level lv, treating level lv−1's ExpTotalVolume as the
        // point where lv begins: lv 3 with exp 250 and level 2's total at 200 gives 50. Level 1
        // starts from 0, and lv above the maximum throws.
        int maxLV = GetMaxChiefLevel();

		if(maxLV < lv)
		{
		    throw new NotDefinedItemException("Undefined Level => " + lv);
		}
		
        int lvExp;
        if (lv == 1)
        {
            lvExp = 0;
        }
        else
        {
            lvExp = GetChiefLevel(lv - 1).ExpTotalVolume;
        }
        
        return exp - lvExp;
	}
	
	public int GetChiefRemainExp(int lv, int exp)
	{
        // Returns the exp still needed to leave lv: with level 3's ExpTotalVolume at 400 and exp
        // 250 it gives 150, and at the top level it gives 0.
        int maxLV = GetMaxChiefLevel();

		if(maxLV < lv)
		{
		    throw new NotDefinedItemException("Undefined Level => " + lv);
		}
		
		if(maxLV == lv)
		{
			return 0;
		}
		
		return GetChiefLevel(lv).ExpTotalVolume - exp;
	}
	
	public float GetChiefExpRate(int lv, int exp)
	{
        // Returns 100f at the top level; below it returns the exp earned inside lv divided by lv's
        // ExpVolume, so (250 − 200) / 200 gives 0.25. Float division makes an ExpVolume of 0 give
        // infinity or NaN instead of an exception.
        int maxLV = GetMaxChiefLevel();
        int lvExp = 0;

		if(maxLV < lv)
		{
		    throw new NotDefinedItemException("Undefined Level => " + lv);
		}
		
		if(maxLV == lv)
		{
			return 100f;
		}

        if (lv == 1)
        {
            lvExp = 0;
        }
        else
        {
            lvExp = GetChiefLevel(lv - 1).ExpTotalVolume;
        }

        LevelUpReward level = GetChiefLevel(lv);

        return (float)(exp - lvExp) / (float)level.ExpVolume;
	}
	
	// Quest
	public Dictionary<int, ScenarioStruct> GetScenrioQuest()
	{
		// Returns the live scenario table.
		return m_ScenarioQuest;
	}
	
	public ScenarioStruct GetScenrioQuest(int no)
	{
		// An unknown number throws NotDefinedQuestException.
		if(!m_ScenarioQuest.ContainsKey(no))
		{
			throw new NotDefinedQuestException(no + " 퀘스트가 존재하지 않음.");
		}
		return m_ScenarioQuest[no];
	}
	
	public List<ScenarioStruct> GetScenrioQuest(List<int> lst)
	{
		// The first unknown number throws, so no partial list is returned; results follow lst's
		// order and a repeated number appears twice.
		List<ScenarioStruct> list = new List<ScenarioStruct>();
		foreach(int no in lst)
		{
			if(!m_ScenarioQuest.ContainsKey(no))
			{
				throw new NotDefinedQuestException(no + " 퀘스트가 존재하지 않음.");
			}
			list.Add(m_ScenarioQuest[no]);
		}
		return list;
	}
	
	public Dictionary<int, DailyStruct> GetDailyQuest()
	{
		return m_RePeatQuest;
	}
	
	public DailyStruct GetDailyQuest(int no)
	{
		// Uses the indexer directly, so an unknown number throws KeyNotFoundException.
		return m_RePeatQuest[no];
	}
	
	public List<DailyStruct> GetDailyQuest(List<int> lst)
	{
		List<DailyStruct> list = new List<DailyStruct>();
		foreach(int no in lst)
		{
			if(!m_RePeatQuest.ContainsKey(no))
			{
				throw new NotDefinedQuestException(no + " 퀘스트가 존재하지 않음.");
			}
			list.Add(m_RePeatQuest[no]);
		}
		return list;
	}
	
	// Shop
	public Dictionary<int, ShopStruct> GetShopItemDictionary(PurchasedItem item)
	{
		// Returns the live dictionary of the chosen shop; callers that change it change the shared
		// cache.
		switch (item)
		{
			case PurchasedItem.DIAMOND: 
				return m_DiamondShop;
			case PurchasedItem.GOLD:
				return m_GoldShop;
			case PurchasedItem.TICKET:
				return m_TicketShop;
			default:
				throw new NotDefinedProductException("Invalid PurchasedItem");
		}
	}
	
	public List<ShopStruct> GetShopItemList(PurchasedItem item)
	{
		// Returns a new list of the chosen shop's products in the dictionary's enumeration order.
		switch (item)
		{
			case PurchasedItem.DIAMOND: 
				return m_DiamondShop.Values.ToList();
			case PurchasedItem.GOLD:
				return m_GoldShop.Values.ToList();
			case PurchasedItem.TICKET:
				return m_TicketShop.Values.ToList();
			default:
				throw new NotDefinedProductException("Invalid PurchasedItem");
		}
	}
	
	public ShopStruct GetShopItem(PurchasedItem item, int productNo)
	{
		// Uses the indexer directly, so an unknown productNo throws KeyNotFoundException.
		switch (item)
		{
			case PurchasedItem.DIAMOND: 
				return m_DiamondShop[productNo];
			case PurchasedItem.GOLD:
				return m_GoldShop[productNo];
			case PurchasedItem.TICKET:
				return m_TicketShop[productNo];
			default:
				throw new NotDefinedProductException("Invalid PurchasedItem");
		}			
	}
	
	// Daily
	public int GetVIPMaxLV()
	{
		// Max over the VIP levels; an empty table throws InvalidOperationException.
		return m_VIP.Keys.Max();
	}
	
	public VipReward GetVIPReward(int lv)
	{
		// An unknown VIP level throws a plain Exception.
		if(!m_VIP.ContainsKey(lv))
		{
			throw new Exception("Not Define VIP Level");
		}
		return m_VIP[lv];
	}
	
	public Dictionary<int, VipReward> GetVIPRewardDictionary()
	{
		return m_VIP;
	}
	
	public List<VipReward> GetVIPRewardList()
	{
		return m_VIP.Values.ToList();
	}	
	
	public MailingStruct GetMailing(int no)
	{	
		// Requires a mail entry of type 0 even when no itself is defined, and any other unknown no
		// falls back to that entry instead of throwing.
		if (!m_Mailing.ContainsKey(0))
		{	// unuse id 
			throw new Exception("Not Define Mailing String");
		}
		if(!m_Mailing.ContainsKey(no))
		{
			return m_Mailing[0];
		}
		return m_Mailing[no];
	}
	
	public Dictionary<int, MailingStruct> GetMailingDictionary()
	{
		return m_Mailing;
	}	
	public List<MailingStruct> GetMailingList()
	{
		return m_Mailing.Values.ToList();
	}		
	
	public DailyReward GetDailyReward(int day)
	{
		// An unknown day throws a plain Exception.
		if(!m_Daily.ContainsKey(day))
		{
			throw new Exception("Not Define Daily Reward");
		}
		return m_Daily[day];
	}
	
	public Dictionary<int, DailyReward> GetDailyRewardDictionary()
	{
		return m_Daily;
	}	
	
	public List<DailyReward> GetDailyRewardList()
	{
		return m_Daily.Values.ToList();
	}		
	
	public MyAchievement GetAchievement(int no)
	{
        // Uses the indexer directly, so an unknown number throws KeyNotFoundException.
        return m_Achievement[no];
	}
	
	public List<MyAchievement> GetAchievementList()
	{
		return m_Achievement.Values.ToList();
	}	
	
	public Dictionary<int, MyAchievement> GetAchievementDictionary()
	{
		return m_Achievement;
	}
	
	public Pets GetPet(int no)
	{
        // An unknown pet, including one skipped by the version check, throws a plain Exception.
        if (m_Pets.ContainsKey(no))
        {
            return m_Pets[no];
        }
        throw new Exception("Not Defined Pet: " + no);
	}
	public List<int> GetPetKeys()
	{
		return m_Pets.Keys.ToList();
	}
	
	public List<Pets> GetPetList()
	{
		return m_Pets.Values.ToList();
	}
	
	public Dictionary<int, Pets> GetPetDictionary()
	{
		return m_Pets;
	}
	
	public string Tips(int lv = 0)
	{
		// Picks a random tip among those valid for lv, or among all tips when none is valid. With
		// no tips at all, Next(0, 0) returns 0 and origin[0] throws ArgumentOutOfRangeException.
		System.Random r = new System.Random();
		
		List<string> order = new List<string>();
		List<string> origin = new List<string>();
		
		foreach(GameTip t in m_Tips.Values)
		{
			origin.Add(t.Text);
			if(t.IsVaild(lv))
			{
				order.Add(t.Text);
			}
		}
		
		if(order.Count == 0)
		{
			int rnd = r.Next(0, origin.Count);
			return origin[rnd];
		}
		
		int select = r.Next(0, order.Count);
		return order[select];
	}
    public BuffEvent GetBuffEvent(int no)
    {
        // An unknown buff number throws a plain Exception.
        if (m_Buff.ContainsKey(no))
        {
            return m_Buff[no];
        }
        throw new Exception("Not Defined Buff: " + no);
    }

    public List<int> GetBuffKeys()
    {
        return m_Buff.Keys.ToList();
    }

    public List<BuffEvent> GetBuffList()
    {
        return m_Buff.Values.ToList();
    }

    public Dictionary<int, BuffEvent> GetBuffDictionary()
    {
        return m_Buff;
    }
	
	public string GetConfigAsString(string key)
	{
		// Only the keys set in LoadGameSetup exist; any other key throws.
		if(m_Config.ContainsKey(key))
		    return m_Config[key];
		throw new Exception("Not found config key");
	}

	public int GetConfigAsInt(string key)
	{
		// Convert.ToInt32 turns "120" into 120 but throws FormatException for text such as "abc".
		if(m_Config.ContainsKey(key))
		    return Convert.ToInt32(m_Config[key]);
		throw new Exception("Not found config key");
	}

    public List<string> GetBannerKeys()
    {
        // Returns the language keys of the banners still active at load time.
        return m_Banner.Keys.ToList();
    }

    public Banners GetBanner(string key)
    {
        // Only banners active at load time can be found here; others throw.
        if(m_Banner.ContainsKey(key))
            return m_Banner[key];
        throw new Exception("Not found banner prefabs");
    }

	public string GetMissionText(int mission_id)
	{
		// The text is in the language that was active when the table loaded.
		if(m_MissionText.ContainsKey(mission_id))
		{
		    return m_MissionText[mission_id];
		}
		throw new Exception("Not found Mission Text: " + mission_id );		
	}
	
	public int GetMissionRewardGem(int reward_type,int percents)
	{		
		// Walks the thresholds in the dictionary's enumeration order, keeping the value of each
		// threshold not above percents and stopping at the first one above it, so it yields the
		// highest reached threshold only when thresholds enumerate in ascending order. With
		// thresholds 0→1, 50→3 and 100→5, percents 65 yields 3, and percents below the first
		// threshold yields 0.
		if(!m_MissionGem.ContainsKey(reward_type))
		{
		    throw new Exception("Not found Mission RewardType: " +reward_type );
		}
		int reward_gem = 0;
		foreach(var keys in m_MissionGem[reward_type])
		{
			if(percents >= keys.Key)
			{
				reward_gem = keys.Value;
			}
			else
			{
				break;
			}
		}
		return reward_gem;			
	}	
	
	public int GetMissionRewardMulti(int reward_type,int percents)
	{		
		// Same threshold walk as GetMissionRewardGem, over the multiplier table for the reward
		// type.
		if(!m_MissionMulti.ContainsKey(reward_type))
		{
		    throw new Exception("Not found Mission RewardType: " +reward_type );
		}
		int reward_multi = 0;
		foreach(var keys in m_MissionMulti[reward_type])
		{
			if(percents >= keys.Key)
			{
				reward_multi = keys.Value;
			}
			else
			{
				break;
			}
		}
		return reward_multi;			
	}	
	
}
