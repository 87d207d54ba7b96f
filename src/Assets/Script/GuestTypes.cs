public enum GUEST_MOTION
{
	HIDE,
	WAIT,
	RUN,
	HARVEST_WAIT,
	COUNTER_WAIT,
	HARVEST_RUN,
	COUNTER_RUN,
}

// server guest step
public enum GUEST_STEP
{
	SHOPPING = 0,
	COUNTER,
	SHIP_WAIT,
	WAIT = SHOPPING,	// JurassicMartHall lists guests in WAIT that have not bought, i.e. SHOPPING
}
