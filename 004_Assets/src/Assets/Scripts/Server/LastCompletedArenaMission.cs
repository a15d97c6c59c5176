/*
 * Records the outcome of a finished arena mission on the server. ProcessShared derives a score
 * from the result and the defense activations, stores it on the player with the mission index and
 * result, and raises battle, win and deployment achievement counts. Process runs that shared step
 * and then adds one to the player's arena win total on a win. Validation accepts every command.
 * The mission's opponents are read to build the score and are cleared at the end of ProcessShared,
 * so the scoring has to happen before that clear.
 */
#define UNITY_EDITOR
#define LOGMEDIUM
#define LOGFILE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GameConstants = DalleNia.Shared.GameConstants;
using Random = UnityEngine.Random;

namespace DalleNia.Server
{
	[RegisterCommand(8, "last_completed_arena_mission")]
	class LastCompletedArenaMission :
		IClientAsyncCommand,
		ICodedSerializable {
		public const int CommandCode = 8;

		/// <summary>
		/// Score is not a parameter; ProcessShared derives it from these values and the player's
		/// mission data.
		/// </summary>
		public LastCompletedArenaMission(DateTime timestamp, int missionIndex, int result, int numUserDefenseActivated, int numOpponentDefenseActivated, int deployHeroes, int deploySidekicks, int deployStrikes, int deploySupers, Dictionary<int, int> deployAbilities)
		{
			CommandTime = timestamp;
			this.missionIndex = missionIndex;
			this.numOpponentDefenseActivated = numOpponentDefenseActivated;
			this.numUserDefenseActivated = numUserDefenseActivated;

			this.result = result;
			this.deployHeroes = deployHeroes;
			this.deploySidekicks = deploySidekicks;
			this.deployStrikes = deployStrikes;
			this.deploySupers = deploySupers;
			this.deployAbilities = deployAbilities;
		}

		/// <summary>
		/// Parameterless constructor for building the command without arguments; the JsonProperty
		/// attributes let the private setters be filled.
		/// </summary>
		public LastCompletedArenaMission() {}
		
		public void Process(GameContext context)
		{
			ProcessShared(context);

			// The win total is raised only here, after the shared scoring and achievements have
			// run.
			if (result == GameConstants.WIN)
			{
			    context.Player.TotalArenaWins += 1;
			}
		}

		public ValidationCode Validate(GameContext context)
		{
			return ValidateShared(context);
		}

		public int Code { get { return CommandCode; } }
		
		public DateTime CommandTime { get; private set; }

        [JsonProperty]
        public int missionIndex { get; private set; }

        [JsonProperty]
        public int result { get; private set; }

        [JsonProperty]
        public int score { get; private set; }

        [JsonProperty]
        public int deployHeroes { get; private set; }

        [JsonProperty]
        public int deploySidekicks { get; private set; }

        [JsonProperty]
        public int deployStrikes { get; private set; }

        [JsonProperty]
        public int deploySupers { get; private set; }

        [JsonProperty]
        public int numUserDefenseActivated { get; private set; }

        [JsonProperty]
        public int numOpponentDefenseActivated { get; private set; }

        [JsonProperty]
        public Dictionary<int, int> deployAbilities { get; private set; }

        public void ProcessShared(GameContext context)
		{
			// Reset on each run, so processing the same command again gives the same score instead
			// of adding to the old one.
			score = 0;

			if (result == GameConstants.WIN)
			{
			    // The winner's base score is the team value of the opponent that opponentId
			    // selects among this mission's opponents.
			    score += context.Player.arenaMissions[missionIndex].opponents[context.Player.arenaMissions[missionIndex].opponentId].TeamValue;

			    // With P as POINTS_PER_DEFENSE_ACTIVATED, 0 own activations add
			    // POINTS_NO_DEFENSE_ACTIVATED, 1 adds 2P, 2 adds P, and any other count adds
			    // nothing. Example: team value 100, one own activation and two opponent
			    // activations give 100 + 2P + 2P.
			    switch (numUserDefenseActivated)
			    {
			        case 0:
			            score += GameConstants.POINTS_NO_DEFENSE_ACTIVATED;
			            break;
			        case 1:
			            score += GameConstants.POINTS_PER_DEFENSE_ACTIVATED * 2;
			            break;
			        case 2:
			            score += GameConstants.POINTS_PER_DEFENSE_ACTIVATED;
			            break;
			    }

			    // reward per defense activated by the AI team as well for the winning team
			    score += numOpponentDefenseActivated * GameConstants.POINTS_PER_DEFENSE_ACTIVATED;
			}
			else
			{
			    // each opposing defensive skill should count toward the score of the losing team
			    score += numOpponentDefenseActivated * GameConstants.POINTS_PER_DEFENSE_ACTIVATED;
			}

			// On a loss the stored score is only numOpponentDefenseActivated times P, so a loss
			// with no opponent activations stores 0.
			context.Player.SetLastCompletedArenaMission(missionIndex, result, score);

			// Update achievements
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.AnyBattleCompleted, 1);
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.ArenaMissionCompleted, 1);
			
		    if (result == GameConstants.WIN)
		    {
		        context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.AnyBattleCompletedSucc, 1);
		        context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.ArenaMissionWon, 1);
		    }

			// Update deployment achievements
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeployHero, deployHeroes);
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeployStrike, deployStrikes);
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeploySidekick, deploySidekicks);
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeploySuper, deploySupers);

			// A null dictionary skips ability achievements; otherwise each key is passed as the
			// ability and its value as the amount.
			if (deployAbilities != null)
			{
				foreach (KeyValuePair<int, int> ability in deployAbilities)
				{
					context.Player.UpdateAbilityAchievement(ability.Key, (int)AchievementData.AchievementType.DEPLOY_ABILITY, ability.Value);
				}
			}
			
			// Reset AI states
            context.Player.arenaMissions[missionIndex].opponents.Clear();
		}

		public ValidationCode ValidateShared(GameContext context)
		{
			return ValidationCodes.SUCCESS;
		}
	}
}
