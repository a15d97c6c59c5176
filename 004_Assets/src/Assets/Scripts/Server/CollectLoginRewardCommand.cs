/*
 * Claims the daily login reward through command code 35. Validate succeeds only while
 * playerLogin.rewardCollected is false and otherwise returns ALREADY_COLLECTED. ProcessShared
 * takes the reward crate from playerLogin, generates its contents for CommandTime and adds each
 * item. Only after that does it call CollectReward.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;

using Newtonsoft.Json;

using UnityCommon.Singleton;
using DalleNia.Shared;
using DalleNia.UI;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "collect_login_reward")]
    public partial class CollectLoginRewardCommand : IClientAsyncCommand {
        public const int CommandCode = 35;

        public CollectLoginRewardCommand() {}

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
    }

    //All shared code
    partial class CollectLoginRewardCommand {

        public void ProcessShared(GameContext context) {
            var crate = context.Player.playerLogin.GetReward(context.Data);
            var rewards = context.Player.GenerateRewards(context, CommandTime, crate);

            foreach(var r in rewards) {
                // Items count as crate rewards only when the login crate is locked.
                context.Player.AddReward(context.Data, r.Key, r.Value, crateReward: crate.IsLockedCrate());
            }
            // Validate relies on rewardCollected to refuse a repeat claim, and this call comes
            // only after every item has been added.
            context.Player.playerLogin.CollectReward();
        }

        public ValidationCode ValidateShared(GameContext context) {
            if(!context.Player.playerLogin.rewardCollected) {
                return ValidationCodes.SUCCESS;
            } else {
                return ValidationCodes.ALREADY_COLLECTED;
            }
        }

    }
}
