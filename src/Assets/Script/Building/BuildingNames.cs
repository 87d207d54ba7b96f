// Building ids: server building_id, static data No, prefab Building_<id>. WorldManager creates one building per id 101..MAX-1.
public enum BuildingNames
{
	TOWN_HALL = 101,
	RESOURCE_WAREHOUSE,
	TOOL_WAREHOUSE,
	HUNTERS_HUT,
	PICKAXE,
	SAW,
	HUNTING_GROUND,				// 107: AskHuntingBox sends 107
	MINE1,
	MINE2,
	FOREST1,
	FOREST2,
	SMITHY,
	WORKSHOP,
	WOOD_FACTORY,
	TASK_BOARD,					// 115: TaskBoardBox building tutorial 115
	PRODUCTION_INSTITUTE,
	BOOTH,						// 117: BoothBox building tutorial 117, quest item 10117
	BULLOCK_CART,				// 118: quest item 10118
	NEST_OF_PTEROSAURS,			// 119: alert 10119
	FARM_1,						// 120: RockBuildingBox "lock_120" for every farm
	JURASSIC_MART_HALL,			// 121: quest item 10121
	JURASSIC_MART_CASHIER,
	HARBOR,						// 123: HarborBox building tutorial 123, alert 10123
	FARM_2,
	FARM_3,
	FARM_4,
	EQUIPMENT_INSTITUTE,
	HUT,
	PET,
	MERCHANT,					// 130: MerchantOnBox building tutorial 130, alert 10130
	BONEFIRE,
	FARMTOOL,
	GOLD_MINE,
	MAX,
}
