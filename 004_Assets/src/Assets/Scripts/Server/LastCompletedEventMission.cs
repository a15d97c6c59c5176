/*
 * Records a finished event mission for the player and raises achievement counts. It adds one
 * generic battle completion and one count chosen by battle mode. It also adds counts for heroes,
 * sidekicks, strikes, supers and each deployed ability. Process only runs ProcessShared, and
 * validation accepts every command, so the fields are applied as sent. Unlike the story mission
 * command, no rewards are cleared and no mission or chain checks are made.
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
	[RegisterCommand(12, "last_completed_event_mission")]
	public class LastCompletedEventMission :
		IClientAsyncCommand,
		ICodedSerializable {
		public const int CommandCode = 12;

		/// <summary>
		/// CommandTime takes the timestamp and is later passed to SetLastCompletedEventMission as
		/// the completion time.
		/// </summary>
		public LastCompletedEventMission(DateTime timestamp, int eventId, int missionId, int battleMode, int deployHeroes, int deploySidekicks, int deployStrikes, int deploySupers, Dictionary<int, int> deployAbilities)
		{
			CommandTime = timestamp;
			this.eventId = eventId;
		    this.battleMode = battleMode;
		    this.deployHeroes = deployHeroes;
		    this.deploySidekicks = deploySidekicks;
		    this.deployStrikes = deployStrikes;
		    this.deploySupers = deploySupers;
			this.deployAbilities = deployAbilities;

            this.missionId = missionId;
		}

		/// <summary>
		/// Parameterless constructor for creation without arguments; the JsonProperty attributes
		/// let the private setters be filled.
		/// </summary>
		public LastCompletedEventMission() {}
		
		public void Process(GameContext context)
		{
			ProcessShared(context);
		}

		public ValidationCode Validate(GameContext context)
		{
			return ValidateShared(context);
		}

		public int Code { get { return CommandCode; } }
		
		public DateTime CommandTime { get; private set; }

        [JsonProperty]
        public int eventId { get; private set; }

        [JsonProperty]
        public int missionId { get; private set; }

        [JsonProperty]
        public int   battleMode { get; private set; }

        [JsonProperty]
        public int   deployHeroes { get; private set; }
        
        [JsonProperty]
        public int   deploySidekicks { get; private set; }
        
        [JsonProperty]
        public int   deployStrikes { get; private set; }
        
        [JsonProperty]
        public int   deploySupers { get; private set; }

		[JsonProperty]
		public Dictionary<int, int> deployAbilities { get; private set; }

		public void ProcessShared(GameContext context)
		{
			// The completion is recorded before any achievement is raised, using the command's own
			// timestamp.
			context.Player.SetLastCompletedEventMission(context, CommandTime, eventId, missionId);
		
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.AnyBattleCompleted, 1);
		    // Modes 0, 1, 2 and 4 raise the basic, outpost, patrol and elite patrol counts. Modes
		    // 3 and 5 both raise StoryMissionBossCompleted, and 6 raises
		    // EventMissionBossCompleted. Any other value raises no mode count, leaving only the
		    // generic count above.
		    switch (this.battleMode)
		    {
		        case 3: { context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.StoryMissionBossCompleted, 1);
		                break; }
                    
                case 4: { context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.StoryMissionElitePatrolCompleted, 1);
		                break; }

		        case 0: { context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.StoryMissionBasicCompleted, 1);
		                break; }
    
                case 2: { context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.StoryMissionPatrolCompleted, 1);
		                break; }

                case 1: { context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.StoryMissionOutpostCompleted, 1);
		                break; }

                case 5: { context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.StoryMissionBossCompleted, 1);
		            break;}
                
                case 6: { context.Player.UpdateAchievementAmount(context.Data,AchievementLogic.EventMissionBossCompleted, 1);
		            break; }

		    }
			
			// Update deployment achievements
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeployHero, deployHeroes);
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeployStrike, deployStrikes);
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeploySidekick, deploySidekicks);
			context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.DeploySuper, deploySupers);

			// Update ability achievements
			if (deployAbilities != null)
			{
				foreach (KeyValuePair<int, int> ability in deployAbilities)
				{
					context.Player.UpdateAbilityAchievement(ability.Key, (int)AchievementData.AchievementType.DEPLOY_ABILITY, ability.Value);
				}
			}
		}

		public ValidationCode ValidateShared(GameContext context)
		{
			// No checks are made here; every event mission completion is accepted.
			return ValidationCodes.SUCCESS;
		}
	}
}
