/*
 * Debug command, code 9992, that adds amount of the snap-on with the given ability ID to the
 * player through Player.AddSnapOn. The constructor stamps CommandTime from PlayerTime.Now, and
 * Validate always returns CHEAT_FAILURE.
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
    [RegisterCommand(CommandCode, "cheat_snapon_command")]
    public partial class CheatSnaponCommand : IClientAsyncCommand {
        public const int CommandCode = 9992;

        //Json Reader construction
        [JsonProperty]
        private int abilityId;
        [JsonProperty]
        private int amount;

        public CheatSnaponCommand() {}

        public CheatSnaponCommand(int abilityId, int value){
            // The time is taken from the player clock when the command is created, not passed in
            // by the caller.
            CommandTime = (DateTime)PlayerTime.Now;
            this.abilityId = abilityId;
            amount = value;
        }

        public void Process(GameContext context) {
            ProcessShared(context);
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
    partial class CheatSnaponCommand {

        public void ProcessShared(GameContext context) {
            // Both serialized fields reach the player unchanged; nothing here checks either value
            // before the call.
            context.Player.AddSnapOn(abilityId, amount);
        }

    }
}
