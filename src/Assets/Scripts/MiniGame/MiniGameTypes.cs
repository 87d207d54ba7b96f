public enum MiniGameTypes
{
	HUNTING,
	CASHIER,
	MINING,
	WOODCUTTING,
	PET_TRAINNING,
	MAX,			// no mini-game
}

// sent as grade; a failed game sends 0
public enum MiniGameBonusGrade
{
	C = 0,
	B,
	A,
	S,
}
