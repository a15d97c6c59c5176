/*
 * Grants one or more rewards to the player through a command registered under code 2 as
 * add_reward. Either constructor fills rewardData, which maps each reward to an integer amount.
 * Process and Validate pass straight through to the shared methods. ProcessShared adds every entry
 * to the player as a crate reward, and validation never rejects.
 */
using System;
using System.Collections.Generic;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;
using RentaLia.Server.JsonUtilities;

using Newtonsoft.Json;

using UnityCommon.Singleton;
using DalleNia.Shared;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "add_reward")]
    partial class AddRewardCommand : IClientAsyncCommand {
        public const int CommandCode = 2;

        public AddRewardCommand(DateTime timestamp, RewardData rd, int num) {
            CommandTime = timestamp;
            // The single-reward constructor wraps its pair in a new one-entry dictionary, so
            // ProcessShared handles both constructors the same way.
            rewardData = new Dictionary<RewardData, int>();
            rewardData.Add(rd, num);
        }

        public AddRewardCommand(DateTime timestamp, Dictionary<RewardData, int> data) {
            CommandTime = timestamp;
            // The caller's dictionary is kept as is, not copied, so changes the caller makes to it
            // afterwards show up in the command.
            rewardData = data;
        }

        public AddRewardCommand() {}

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
        /// The dictionary is written and read through DictionaryJsonConverter rather than the
        /// default dictionary handling, and the private setter is filled through the JsonProperty
        /// attribute.
        /// </summary>
        [JsonProperty] 
        [JsonConverter(typeof(DictionaryJsonConverter))]
        public Dictionary<RewardData, int> rewardData { 
            get; private set;}
    }

    //All shared code
    partial class AddRewardCommand {
       
        public void ProcessShared(GameContext context) {
            foreach (KeyValuePair<RewardData, int> reward in rewardData) {
                // Each amount becomes RewardAmount(value, 0) and is always flagged as a crate
                // reward; an entry with value 50 is added as RewardAmount(50, 0).
                context.Player.AddReward(context.Data, reward.Key, new RewardAmount(reward.Value,0), crateReward:true);
            }
        }

        public ValidationCode ValidateShared(GameContext context) {
            //No validation checks are required
            return ValidationCodes.SUCCESS;
        }

    }
}
