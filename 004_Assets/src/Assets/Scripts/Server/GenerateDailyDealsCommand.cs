/*
 * Creates a new set of daily deals for the player when needed, through command code 36.
 * ProcessShared compares CommandTime against the stored dailyDeals expiry. It regenerates through
 * Player.GenerateDailyDeals only if the deals have expired or the list is empty, and otherwise
 * leaves them alone. Validation always succeeds.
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
    [RegisterCommand(CommandCode, "generate_daily_deals_command")]
    public partial class GenerateDailyDealsCommand : IClientAsyncCommand {
        public const int CommandCode = 36;

        public GenerateDailyDealsCommand(DateTime commandTime) {
            CommandTime = commandTime;
        }
        public GenerateDailyDealsCommand() {}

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
    partial class GenerateDailyDealsCommand {

        public void ProcessShared(GameContext context) {
            var timestamp = CommandTime;
            var playerExpiry = context.Player.dailyDeals.expiry;
            // Only a strictly later time counts as expired. With expiry at 12:00, a command at
            // 12:00 keeps the current deals unless none exist, while one at 12:01 regenerates
            // them.
            var timeExpired = timestamp > playerExpiry;
            if(timeExpired || context.Player.dailyDeals.dailies.Count == 0) {
                context.Player.GenerateDailyDeals(context, CommandTime);
            }
        }

        public ValidationCode ValidateShared(GameContext context) {
            return ValidationCodes.SUCCESS;
        }

    }
}
