// server cart state
public enum CART_STATE
{
	/// <summary>
	/// Members start at 0 and count up by one, so reordering or inserting one shifts every later
	/// value.
	/// </summary>
	NOT_OPEN = 0,
	CLOSE,
	SELLING,
	SOLD_OUT,
}
