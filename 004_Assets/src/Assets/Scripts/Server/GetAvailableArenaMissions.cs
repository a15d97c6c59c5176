/*
 * Client command with code 38 that carries no data. Its validation always succeeds, and its
 * processing leaves player state unchanged in these methods.
 */
#define UNITY_EDITOR
#define LOGMEDIUM
#define LOGFILE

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
	[RegisterCommand(38, "get_arena_missions")]
	public class GetArenaMissions :
		IClientAsyncCommand,
		ICodedSerializable {
		/// <summary>
		/// Same number as the RegisterCommand attribute above; Code returns it.
		/// </summary>
		public const int CommandCode = 38;

		// constructors

		public GetArenaMissions() {}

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
		
		/// <summary>
		/// No constructor here assigns CommandTime, so a new instance holds default(DateTime).
		/// </summary>
		public DateTime CommandTime { get; private set; }

		public void ProcessShared(GameContext context)
        {
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
	}
}
