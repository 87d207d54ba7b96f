// server event flag bits
public enum EVENT_FLAG
{
	CART_SELL = 1,
	POST = 2,
}

// local push kinds for the Android plug-in
public enum LOCAL_PUSH
{
	GOLD_MINE = 0,
	MART_SHIP,
	MERCHANT_DINO,
}

// the name is the Shop table key; the number is sent as market
public enum MARKET
{
	GLOBAL_ANDROID = 0,
}

// Config server_state
public enum SERVER_STATE
{
	NORMAL = 0,
	RESTART,
}
