// HutBox tabs
public enum TAB
{
	NATIVE = 0,
	ELITE = 1,
	HUT = NATIVE,	// BuyWorkerBox picks the native table with HUT
}
