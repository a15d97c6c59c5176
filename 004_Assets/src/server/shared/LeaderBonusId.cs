namespace DalleNia
{
	public enum LeaderBonusId
	{
		NONE = 0
	}
}
