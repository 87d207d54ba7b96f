// server merchant slot state_<i>
public enum MerchantState
{
	/// <summary>
	/// NONE is 0, so a zero-initialized field reads as NONE.
	/// </summary>
	NONE = 0,
	SHOW_ITEM,
	SHOW_ITEM_COUNT,
	COMPLETE,
}
