using DalleNia.Shared;

namespace DalleNia.Server
{
	public static class AchievementLogic
	{
		public const int AnyBattleCompleted = (int)AchievementData.AchievementId.COMPLETE_TOTAL_MISSIONS;
		public const int AnyBattleCompletedSucc = (int)AchievementData.AchievementId.NONE;
		public const int ArenaMissionCompleted = (int)AchievementData.AchievementId.GOAL_PLAY_ARENA_MISSIONS;
		public const int ArenaMissionWon = (int)AchievementData.AchievementId.COMPLETE_ARENA_MISSIONS;
		public const int DeployHero = (int)AchievementData.AchievementId.GOAL_DEPLOY_HEROES;
		public const int DeployStrike = (int)AchievementData.AchievementId.GOAL_DEPLOY_STRIKES;
		public const int DeploySidekick = (int)AchievementData.AchievementId.GOAL_DEPLOY_SIDEKICKS;
		public const int DeploySuper = (int)AchievementData.AchievementId.GOAL_DEPLOY_SUPERS;
		public const int StoryMissionBasicCompleted = (int)AchievementData.AchievementId.GOAL_COMPLETE_OVERPOWER_MISSION;
		public const int StoryMissionOutpostCompleted = (int)AchievementData.AchievementId.GOAL_COMPLETE_STRIKETEAM_MISSION;
		public const int StoryMissionPatrolCompleted = (int)AchievementData.AchievementId.GOAL_COMPLETE_TIMESENSITIVE_MISSION;
		public const int StoryMissionElitePatrolCompleted = (int)AchievementData.AchievementId.GOAL_COMPLETE_PAYLOAD_MISSION;
		public const int StoryMissionBossCompleted = (int)AchievementData.AchievementId.GOAL_COMPLETE_PROTECT_MISSION;
		public const int EventMissionBossCompleted = (int)AchievementData.AchievementId.GOAL_COMPLETE_FIELDCOMMANDER_MISSION;
	}
}
