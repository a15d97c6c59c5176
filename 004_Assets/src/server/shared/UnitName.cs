namespace DalleNia
{
	// Values are the unit data IDs; the characters follow the per-character blocks of AchievementData.AchievementId.
	public enum UnitName
	{
		NONE = 0,
		DALLENIA_A1 = 10000,
		DALLENIA_A2 = 11000,
		DEREK_A1 = 12000,
		DEREK_A2 = 13000,
		DR_DYNAMO_A1 = 14000,
		TRICERACHOPS_A1 = 15000,
		GENERAL_CASEY_A1 = 16000,
		DREADASAURUS_A1 = 17000,
		MAX_MAXIMUS_A1 = 18000,
		ERIN_KINGSTON_A1 = 19000,
		TERROROPTERX_A1 = 20000,
		SQUIDIOUS_A1 = 21000,
		BOOMER = 22000,
		CAPTAIN = 70000
	}
}
