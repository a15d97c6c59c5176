/*
 * Records a finished story mission after checking that the player could have played it.
 * ValidateShared looks the mission up in the static mission chain data. It returns CHEAT_FAILURE
 * unless the chain, the last mission, the battle mode and the player's progress for the difficulty
 * all match. ProcessShared clears the player's rewards, records the mission, chain, difficulty and
 * last mission of the chain, and raises the same generic, battle-mode and deployment achievements
 * as the event mission command. Process only calls ProcessShared, so the order of Validate and
 * Process is left to the caller.
 */
#define UNITY_EDITOR
#define LOGMEDIUM
#define LOGFILE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
	[RegisterCommand(7, "last_completed_story_mission")]
	class LastCompletedStoryMission :
		IClientAsyncCommand,
		ICodedSerializable {
		public const int CommandCode = 7;

        /// <summary>
        /// lastMissionIdInCurrentMissionChain comes from the caller and is checked against the
        /// chain's final entry during validation.
        /// </summary>
        public LastCompletedStoryMission(DateTime timestamp, int currentMissionId, int currentMissionChainId, GameConstants.DifficultySetting difficulty,
            int lastMissionIdInCurrentMissionChain, int battleMode, int deployHeroes, int deploySidekicks, int deployStrikes, int deploySupers, Dictionary<int, int> deployAbilities)
		{
			CommandTime = timestamp;

            this.currentMissionId = currentMissionId;
            this.currentMissionChainId = currentMissionChainId;
            this.difficulty = difficulty;
		    this.battleMode = battleMode;
		    this.deployHeroes = deployHeroes;
		    this.deploySidekicks = deploySidekicks;
		    this.deployStrikes = deployStrikes;
		    this.deploySupers = deploySupers;
			this.deployAbilities = deployAbilities;

            this.lastMissionIdInCurrentMissionChain = lastMissionIdInCurrentMissionChain;
		}

		/// <summary>
		/// Parameterless constructor for creation without arguments; the JsonProperty attributes
		/// let the private setters be filled.
		/// </summary>
		public LastCompletedStoryMission() {}
		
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
        public int currentMissionId { get; private set; }
        
        [JsonProperty]
        public int currentMissionChainId { get; private set; }
        
        [JsonProperty]
        public GameConstants.DifficultySetting difficulty { get; private set; }

        [JsonProperty]
        public int lastMissionIdInCurrentMissionChain { get; private set; }

        [JsonProperty]
        public int battleMode { get; private set; }

        [JsonProperty]
        public int deployHeroes { get; private set; }
        
        [JsonProperty]
        public int deploySidekicks { get; private set; }
        
        [JsonProperty]
        public int deployStrikes { get; private set; }
        
        [JsonProperty]
        public int deploySupers { get; private set; }

		[JsonProperty]
		public Dictionary<int, int> deployAbilities { get; private set; }

		public void ProcessShared(GameContext context)
		{
			context.Player.ClearRewards();
			context.Player.SetLastCompletedStoryMission(context, CommandTime, currentMissionId, currentMissionChainId, difficulty, lastMissionIdInCurrentMissionChain);

		    context.Player.UpdateAchievementAmount(context.Data, AchievementLogic.AnyBattleCompleted, 1);
		    // Same mapping as the event mission command: 3 and 5 raise StoryMissionBossCompleted,
		    // 6 raises EventMissionBossCompleted, and unlisted values raise no mode count.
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
			//The mission must be one of its chain, which ends with the mission given as its last, in the mission's battle mode, and open to the
			//player: its chain no further than the player's chain of that difficulty, and the mission before it in the chain completed
			int chainIndex = context.Data.allMissionChains.missionchain.FindIndex(x => x.gameData.ID == currentMissionChainId);
			var missionChain = chainIndex < 0 ? null : context.Data.allMissionChains.missionchain[chainIndex].gameData;
			// Null entries are skipped in the search, and missionIndex stays -1 when either the
			// chain or the mission is missing.
			int missionIndex = missionChain == null ? -1 : Array.FindIndex(missionChain.missionStatics, x => x != null && x.gameData.ID == currentMissionId);
			// missionIndex < 0 is tested first, so short-circuiting keeps a null chain or an empty
			// mission array away from Last() and the indexers. Example: a mission at index 2 whose
			// preceding mission has ID 105 fails if the player's last completed story mission for
			// this difficulty is 104, and passes at 105 or more. The first mission of a chain
			// skips this test.
			if (missionIndex < 0 || missionChain.missionStatics.Last().gameData.ID != lastMissionIdInCurrentMissionChain
				|| (int)missionChain.missionStatics[missionIndex].gameData.battleMode != battleMode
				|| chainIndex > context.Player.GetLastCompletedStoryMissionChain(difficulty)
				|| (missionIndex > 0 && context.Player.GetLastCompletedStoryMission(difficulty) < missionChain.missionStatics[missionIndex - 1].gameData.ID))
			{
				return ValidationCodes.CHEAT_FAILURE;
			}
			return ValidationCodes.SUCCESS;
		}
	}
}
