/*
 * Immediate client command with code 41, typed to a GetLeaderboardResponse. Validation always
 * succeeds, and both Process and ProcessShared have empty bodies. Process does not call
 * ProcessShared.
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
using Random = UnityEngine.Random;

namespace DalleNia.Server
{
	[RegisterCommand(41, "get_leaderboard_command")]
	public class GetLeaderboardCommand : 
		IClientImmediateCommand<GetLeaderboardResponse>,
		ICodedSerializable {
		public const int CommandCode = 41;

		// constructors

		public GetLeaderboardCommand() {
		}

		/// <summary>
		/// The response object and the context are both accepted here, but neither is read or
		/// written.
		/// </summary>
		public void Process(GetLeaderboardResponse response, GameContext context)
		{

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

        public void ProcessShared(GetLeaderboardResponse response, GameContext context) {}

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }

	}
}
