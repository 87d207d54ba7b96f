public enum WorkerState
{
	IDLE = 0,		// a bought worker is never given a state and must count as idle
	WAIT,
	EMPLOY,
	RESERVEATION,
	HARVEST,
}

public enum WorkerMotion
{
	NONE,
	HIDE,
	WAIT,
	RUN,
	WORKSHOP,
	SMITHY,
	WOODFACTORY,
	FARM_TOOL,
	MINING_0,
	MINING_1,
	WOODCUTTING,
	HARVEST_MOVE,
	HARVEST_WAIT,
	HUNTING,
	FARM_0,			// FARM_0..FARM_4 last: Farm tests m_CurMotion >= FARM_0
	FARM_1,
	FARM_2,
	FARM_3,
	FARM_4,
}

/// <summary>
/// NONE plays no harvest animation and counts toward no quest.
/// </summary>
public enum HarvestType
{
	NONE,
	MEAT,
	MINERAL,
	TOOLKIT,
	WOOD,
	FARM,
}
