// server buff ids; 0 is no buff
public enum BUFF_TYPE
{
	MINE_DAY = 1,
	HUNTING_DAY,
	FOREST_DAY,
	PET_DAY,
	GUEST_DAY,
	GOLD_DAY,
	TASKBOARD_DAY,
}
