/*
 * Records that the player's current team has been deployed, through command code 49. ProcessShared
 * walks the unit IDs of CurrentTeam and updates the deployment count of each matching character.
 * Process then clears the in-memory card texture cache, and validation always succeeds.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;
using DalleNia.Shared;
using RentaLia.Server.Database;
using Newtonsoft.Json;
using UnityCommon.Singleton;
using DalleNia.UI;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "enter_mission_command")]
    public partial class EnterMission : IClientAsyncCommand {
        public const int CommandCode = 49;

        public EnterMission() {}

        public void Process(GameContext context) {
            ProcessShared(context);
            //Clear Memory caching of cardTextures
            DalleNiaCaching.cardTextures.ClearCache();
        }

        public ValidationCode Validate (GameContext context) {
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
    partial class EnterMission {

        public void ProcessShared(GameContext context) {
            // Team slots hold ints that are cast to UnitName; an ID with no entry in Characters
            // leaves chr null and is skipped.
            foreach (int x in context.Player.CurrentTeam.Units) {
                Character chr = null;
                context.Player.Characters.TryGetValue((UnitName)x, out chr);
                if (chr != null) {
                    chr.UpdateDeploymentCount();
                }
            }
        }

        public ValidationCode ValidateShared(GameContext context) {
            return ValidationCodes.SUCCESS;
        }

    }
}
