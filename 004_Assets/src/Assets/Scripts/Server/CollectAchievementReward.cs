/*
 * Defines a client command that claims the reward for one achievement. Validation finds the
 * achievement's static definition and the player's own record of it. It accepts the command only
 * when the command carries exactly one reward, equal in amount and in serialized form to the
 * reward for the player's tier. Processing grants the carried rewards only when the player's
 * achievement collection succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;
using RentaLia.Server.JsonUtilities;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RentaLia.Server.Database;

using UnityEngine;
using UnityCommon.Singleton;

using DalleNia.Shared;
using DalleNia.Events;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "collect_achievement_reward")]
    public partial class CollectAchievementReward : IClientAsyncCommand {
        public const int CommandCode = 43;
        public int achievementId;

        /// <summary>
        /// Builds the single-entry reward map that ValidateShared requires; a second entry would
        /// make validation fail.
        /// </summary>
        public CollectAchievementReward(DateTime timestamp, RewardData rd, int num, int achievementid) {
            CommandTime = timestamp;
            rewardData = new Dictionary<RewardData, int>();
            rewardData.Add(rd, num);
            achievementId = achievementid;
        }

        public CollectAchievementReward() {}

        public void Process(GameContext context) {
            ProcessShared(context);
        }

        public ValidationCode Validate(GameContext context) {
            return ValidateShared(context);
        }

        public int Code {
            get {
                return CommandCode;
            }
        }

        public DateTime CommandTime {
            get;
            private set;
        } = default(DateTime);
       
        /// <summary>
        /// RewardData keys are objects, while JSON object keys can only be strings, so the custom
        /// converter serializes this dictionary.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(DictionaryJsonConverter))]
        public Dictionary<RewardData, int> rewardData { 
            get; private set;}
    }

    //All shared code
    partial class CollectAchievementReward {

        public void ProcessShared(GameContext context) {
            // Rewards are granted only when CollectAchievement returns true, so a rejected collect
            // adds nothing. Each amount is wrapped in a RewardAmount whose second argument is
            // zero.
            if (context.Player.CollectAchievement(achievementId)) {
                foreach (KeyValuePair<RewardData, int> reward in rewardData) {
                    context.Player.AddReward(context.Data, reward.Key, new RewardAmount(reward.Value,0), crateReward:true);
                }
            }
        }

        public ValidationCode ValidateShared(GameContext context) {
            //The reward must be the one the achievement gives at the player's tier
            Achievement achievement;
            var achievementStatic = context.Data.allAchievements.achievements.FirstOrDefault(x => x.gameData.ID == achievementId);
            if (achievementStatic != null && context.Player.Achievements.TryGetValue(achievementId, out achievement)) {
                var reward = achievementStatic.getReward(achievement.tier);
                // Keys are compared by JSON content, not by reference: the client's RewardData is
                // serialized and deep-compared with the tier reward's gameData, and the amount
                // must match as well.
                if (reward.Key != null && rewardData.Count == 1 && rewardData.All(x => x.Value == reward.Value && JToken.DeepEquals(JToken.FromObject(x.Key), JToken.FromObject(reward.Key.gameData)))) {
                    return ValidationCodes.SUCCESS;
                }
            }
            return ValidationCodes.CHEAT_FAILURE;
        }

    }    
}
