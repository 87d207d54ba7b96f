// TabBtn_<n>; sent as item_type
public enum BOOTHSELL_TAB
{
	RESOURCE = 0,
	TOOL,
	TREASURE,
}
