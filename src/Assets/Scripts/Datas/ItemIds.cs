// Item ids: static data Items No, server item ids, icon_<id>.
public enum ResourceItems
{
	NONE = 0,			// empty recipe slot
	DINO_31_BONE = 1001,
	STONE,
	WOOD,
	GRAIN,
}

public enum TreasureItems
{
	AMBER = 2001,
}

public enum ToolItems
{
	NONE = 0,			// empty Tool1/Tool2 slot
	HUNTING_TOOL_ID01 = 3001,
	MINING_TOOL_ID01,
	LOGGING_TOOL_ID01,
	FARMING_TOOL_ID01,
}

// Items ItemType
public enum ItemTypes
{
	RESOURCE = 1,
	TREASURE,
	HUNTING_EQUIPMENT,
	MINING_EQUIPMENT,
	LOGGING_EQUIPMENT,
	CULTIVATION_EQUIPMENT,
}

// server item kind: sent as type/item_type, cast from mission type
public enum ITEM_TYPE
{
	NONE = 0,
	RESOURCE,
	TOOL,
	TREASURE,
	RESOURCEITEM = RESOURCE,	// CompleteInstituteBox tests it for what InstituteBox opens as RESOURCE
}

// quest item ids that are not items
public enum ResourceItemID
{
	JURASSIC_LOTTO = 11011,
}
