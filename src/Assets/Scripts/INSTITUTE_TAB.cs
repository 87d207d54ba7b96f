// TabBtn_<n>
public enum INSTITUTE_TAB
{
	/// <summary>
	/// The tabs count up from 0, so FARM is 3 and matches TabBtn_3.
	/// </summary>
	HUNTING = 0,
	MINE,
	FOREST,
	FARM,
}
