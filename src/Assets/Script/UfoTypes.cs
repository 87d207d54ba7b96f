/// <summary>
/// Motion, movement and idle-animation states for the UFO and its alien.
/// </summary>
public enum UFO_MOTION
{
	MOVE,
	DEPART,
	LANDING,
	WAIT,
}

public enum UFO_MOVE_TYPE
{
	STRAIGHT,
	GO_TARGET,
	ROTATION,
	STOP,
}

public enum ALIEN_MOTION
{
	WAIT_0 = 0,		// UfoBox picks Random.Range(0, 4)
	WAIT_1,
	WAIT_2,
	WAIT_3,
}
