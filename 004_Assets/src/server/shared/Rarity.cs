namespace DalleNia
{
	public enum Rarity
	{
		BASIC,
		AWESOME,
		EPIC,
		MEGA_EPIC
	}
}
