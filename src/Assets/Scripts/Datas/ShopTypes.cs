// Shop Item and shop tabs
public enum PurchasedItem
{
	DIAMOND = 0,
	GOLD = 1,
	TICKET = 2,
}

// Shop ContryCurrency
public enum Currencys
{
	USD = 1,
}

// daily, achievement and pet reward types
public enum DailyRewardItems
{
	GEM = 0,		// CHIEF_ADS sends item 0 for gems
	GOLD,
	TICKET,
	EXP,
}
