/*
 * Client command with code 31 that asks the player's state to build a new set of daily missions.
 * ValidateShared reports a cheat unless StartTime is later than the player's last mission creation
 * time or the player has no daily missions. ProcessShared then hands CommandTime to the player's
 * generator.
 */
#define UNITY_EDITOR

using System;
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
	[RegisterCommand(31, "generate_daily_missions_command")]
	public class GenerateDailyMissionsCommand :
		IClientAsyncCommand,
		ICodedSerializable {
		public const int CommandCode = 31;

		// constructors

		public GenerateDailyMissionsCommand() {
		}
		
		/// <summary>
		/// CommandTime is what generation uses; StartTime is read only by validation.
		/// </summary>
		public GenerateDailyMissionsCommand(DateTime CommandTime, DateTime StartTime) {
            this.CommandTime = CommandTime;
            this.StartTime = StartTime;
		}

		public void Process(GameContext context)
		{
			ProcessShared(context);
		}

		public ValidationCode Validate(GameContext context)
		{
            return ValidateShared(context);
		}

		public int Code
		{
			get
			{
				return CommandCode;
			}
		}
		
		public DateTime CommandTime { get; private set; }

        [JsonProperty("startTime")]
        public DateTime StartTime { get; protected set; }


        public void ProcessShared(GameContext context)
        {
            context.Player.GenerateDailyMissions(context, CommandTime);
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            // The comparison is strict, so a StartTime equal to lastCreatedDailyMissions fails
            // unless the mission list is empty.
            bool creationValid = StartTime > context.Player.lastCreatedDailyMissions;
            
            if (creationValid || context.Player.dailyMissions.Count == 0)
            {
                return ValidationCodes.SUCCESS;
            }

            return ValidationCodes.CHEAT_FAILURE;
        }
	}
}
