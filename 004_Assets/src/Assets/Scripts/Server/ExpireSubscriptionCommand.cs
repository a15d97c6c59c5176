/*
 * Ends the player's subscription through command code 48, by calling subscription.Expire in
 * ProcessShared. The timestamp comes from the constructor, and validation always succeeds.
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
    [RegisterCommand(CommandCode, "expire_subscription_command")]
    public partial class ExpireSubscriptionCommand : IClientAsyncCommand {
        public const int CommandCode = 48;

        public ExpireSubscriptionCommand() {}
        public ExpireSubscriptionCommand(DateTime timestamp) {
            CommandTime = timestamp;
        }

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

    public partial class ExpireSubscriptionCommand {
        public void ProcessShared(GameContext context) {
            // The subscription's current state is not checked before this call, because Validate
            // never rejects.
            context.Player.subscription.Expire();
        }

        public ValidationCode ValidateShared(GameContext context) {
            return ValidationCodes.SUCCESS;
        }
    }
}
