/*
 * Debug command, code 9991, that adds a chosen amount of one reward to the player and then
 * refreshes parts of the player bar. The constructor stamps the time from PlayerTime.Now, and the
 * reward and amount are the two serialized fields. ProcessShared does the grant, Process adds the
 * UI refresh, and Validate always returns CHEAT_FAILURE.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;

using Newtonsoft.Json;

using UnityEngine;

using UnityCommon.Singleton;
using DalleNia.Shared;
using DalleNia.UI;
    
namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "cheat_reward_command")]
    public partial class CheatRewardCommand : IClientAsyncCommand {
        public const int CommandCode = 9991;

        //Json Reader construction
        [JsonProperty]
        private RewardData rewardData;
        [JsonProperty]
        private int amount;

        public CheatRewardCommand() {}

        public CheatRewardCommand(RewardData reward, int value){
            CommandTime = (DateTime)PlayerTime.Now;
            rewardData = reward;
            amount = value;
        }

        public void Process(GameContext context) {
            ProcessShared(context);

            // After the grant, only Dynore, Circuit and advancement-token rewards refresh the
            // currency display, and only XP refreshes the XP bar; the checks run in order, so the
            // first matching kind decides.
            if (rewardData.IsCharacterToken()) {
            } else if (rewardData.IsTech() || rewardData.IsCrateKey()) {
            } else if (rewardData.IsDynore() || rewardData.IsCircuit() || rewardData.IsAdvancementTokens()) {
                UIManager.Instance.playerBar.UpdateAllCurrencies();
            } else if (rewardData.IsArenaCards()) {
            } else if (rewardData.IsXP()) {
                UIManager.Instance.playerBar.UpdateXPBar();
            }
        }

        public ValidationCode Validate(GameContext context) {
            return ValidationCodes.CHEAT_FAILURE;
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
    }

    //All shared code
    partial class CheatRewardCommand {

        public void ProcessShared(GameContext context) {
            // Unlike the other reward commands, this call passes no crateReward argument, and the
            // amount goes in as RewardAmount(amount, 0).
            context.Player.AddReward(context.Data, rewardData, new RewardAmount(amount,0));
        }

    }
}
