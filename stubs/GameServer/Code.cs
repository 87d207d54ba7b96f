// Stands in for the game server's codes: its result codes and the values of the game's enums (src/) that it sends or reads.
// They must agree with BuildingNames, QUEST_STATE, CART_STATE, GUEST_STEP, MerchantState, DailyRewardItems, ITEM_TYPE,
// BOOTHSELL_TAB and EVENT_FLAG in src/.
namespace GameServer
{
	static class Code
	{
		// results: 0 success; the others as the client's handlers name them
		public const int OK = 0, SESSION = 1000, REQUEST = 1001, GOLD = 1002, ITEM = 1004, TICKET = 1005,
			NEW_USER_DONE = 2001, DAILY_DONE = 3002, DIA = 3303,
			MART_SHIP = 3303 /* Network.CMD_RESULT.MART_SHIP: no ship, the mart is not open (ignored by the client) */, CART_GONE = 4200, NAME_TAKEN = 6000, WRONG_LOGIN = 6001;
		public const int RESOURCE_FULL = 1006, TOOL_FULL = 1007;	// a warehouse has no room for what the command brings

		// BuildingNames
		public const int TOWN_HALL = 101, RESOURCE_WAREHOUSE = 102, TOOL_WAREHOUSE = 103, HUNTERS_HUT = 104, PICKAXE = 105, SAW = 106,
			HUNTING_GROUND = 107, TASK_BOARD = 115, BOOTH = 117, NEST_OF_PTEROSAURS = 119, JURASSIC_MART_HALL = 121,
			JURASSIC_MART_CASHIER = 122, HARBOR = 123, HUT = 128, PET = 129, MERCHANT = 130, BONEFIRE = 131, GOLD_MINE = 133;

		// the Buildings Upgrade sub-document of each building id
		public static string UpgradeName(int building)
		{
			switch (building)
			{
				case 102: return "RESOURCE_WAREHOUSE";
				case 103: return "TOOL_WAREHOUSE";
				case 108: return "MINE1";
				case 109: return "MINE2";
				case 110: return "FOREST1";
				case 111: return "FOREST2";
				case 112: return "SMITHY";
				case 113: return "WORKSHOP";
				case 114: return "WOOD_FACTORY";
				case 117: return "BOOTH";
				case 120: return "FARM1";
				case 121: return "JURASSIC_MART_HALL";
				case 123: return "HARBOR";
				case 124: return "FARM2";
				case 125: return "FARM3";
				case 126: return "FARM4";
				case 132: return "FARMTOOL";
				case 133: return "GOLDMINE";
			}
			return null;
		}

		// QUEST_STATE, CART_STATE, GUEST_STEP, MerchantState
		public const int Q_NEW = 0, Q_RUNNING = 1, Q_COMPLETE = 2, Q_REWARD = 3;
		public const int CART_NOT_OPEN = 0, CART_CLOSE = 1, CART_SELLING = 2, CART_SOLD_OUT = 3;
		public const int SHOPPING = 0, COUNTER = 1, SHIP_WAIT = 2;
		public const int M_NONE = 0, M_SHOW_ITEM_COUNT = 2, M_COMPLETE = 3;

		// DailyRewardItems
		public const int GEM = 0, GOLD_ITEM = 1, TICKET_ITEM = 2, EXP = 3;

		// ITEM_TYPE (institute type, mission type) and BOOTHSELL_TAB (booth and nest item_type)
		public const int ITEM_RESOURCE = 1, ITEM_TOOL = 2, ITEM_TREASURE = 3;
		public static readonly string[] TAB = { "resource", "tool", "treasure" };

		// EVENT_FLAG bits
		public const int FLAG_CART_SELL = 1, FLAG_POST = 2;
	}
}
