/// <summary>
/// Motions a dinosaur can play, from two waits to death.
/// </summary>
public enum DINO_MOTION
{
	WAIT_1,
	WAIT_2,
	RUN,
	FIGHT,
	DIE,
}
