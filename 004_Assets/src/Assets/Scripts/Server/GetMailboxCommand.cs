/*
 * Client command with code 27 that sends the server the IDs of the mail the client already holds,
 * serialized as currentIDs. If those IDs cannot be read, the constructor clears the local mailbox
 * and sends an empty list instead. Processing does nothing, and validation always succeeds.
 */
#define UNITY_EDITOR

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GameConstants = DalleNia.Shared.GameConstants;
using Random = UnityEngine.Random;

namespace DalleNia.Server {
	[RegisterCommand(27, "get_mailbox_command")]
	public class GetMailboxCommand :
		IClientAsyncCommand, // Is able to be sent from the client to the server
		ICodedSerializable {
		public const int CommandCode = 27;
		// constructors

		public GetMailboxCommand() {
		}
		
		public GetMailboxCommand(List<DalleNiaMail> currentMail, DateTime commandTime)
		{
			CommandTime = commandTime;

			try
			{
				// ToList runs the projection at once, so a null list or a null mail element throws
				// here and lands in the catch, not later during serialization.
				currentIDs = currentMail.Select(x => x.ID).ToList();
			}
			catch(Exception)
			{
				// there's a problem with mail.... just clear everything
				AccountManager.Current.mailbox.mailMessages.Clear();
				// After the clear, the client holds no mail, and the empty list tells the server
				// exactly that.
				currentIDs = new List<ulong>();
			}
		}

		public void Process(GameContext context) {}

		public ValidationCode Validate(GameContext context)
		{
			return ValidateShared(context);
		}

		public int Code { get { return CommandCode; } }
		
		public DateTime CommandTime { get; private set; }

        [JsonProperty]
        public List<ulong> currentIDs { get; private set; }

		public ValidationCode ValidateShared(GameContext context)
		{
			return ValidationCodes.SUCCESS;
		}
    }
}
