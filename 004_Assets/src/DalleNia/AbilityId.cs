namespace DalleNia
{
	public enum AbilityId
	{
		NONE = 0,
		CAPTAIN_BASE = 70000
	}
}
