public enum PetMotion
{
	WAIT_0,
	WAIT_1,
	WAIT_2,
	RUN,
	LOVE,
	HARVEST,
}

/// <summary>
/// FREE and DOING share PLAY's value, so all three compare equal.
/// </summary>
public enum PetState
{
	PLAY,
	REWARD,
	FREE = PLAY,	// PetStateBox offers play while the egg grows
	DOING = PLAY,	// PetManager turns it into REWARD when the egg is ready
}
