// server result codes
public enum NETWORK_SUCCESS
{
	SUCCESS = 0,
}

public enum SERVER_ERROR_CODE
{
	SUCCESS = 0,
}

public enum RESULT_TYPE
{
	/// <summary>
	/// 0 is success here, as in the two enums above.
	/// </summary>
	RES_SUCC = 0,
	/// <summary>
	/// The only named error code in these enums.
	/// </summary>
	RES_ERR_ALREADY_MERCHANT = 3001,
}
