/*
 * Collects a set of mail items through command code 28. The constructor reduces the mail objects
 * to their IDs, which are the only serialized payload. ProcessShared hands those IDs, the context
 * and CommandTime to the player's mailbox, and validation always succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Database;
using RentaLia.Server.Utilities;
using Newtonsoft.Json;
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia.Server {
    [RegisterCommand(CommandCode, "collect_mail_command")]
    public partial class CollectMailCommand : IClientAsyncCommand {
        public const int CommandCode = 28;

        public CollectMailCommand() { }

        public CollectMailCommand(List<DalleNiaMail> mailToCollect, DateTime commandTime) {
            // Projects each mail to its ID and keeps the list order; an empty input gives an empty
            // list.
            mailIDs = mailToCollect.Select(x => x.ID).ToList();
            CommandTime = commandTime;
        }

        public void Process(GameContext context) {
            ProcessShared(context);
        }

        public ValidationCode Validate(GameContext context) {
            return ValidateShared(context);
        }

        public int Code {
            get { return CommandCode; }
        }

        public DateTime CommandTime {
            get;
            private set;
        } = default(DateTime);

        /// <summary>
        /// Stays null when the parameterless constructor is used and no JSON value fills it.
        /// </summary>
        [JsonProperty]
        public List<ulong> mailIDs {
            get;
            private set;
        } = default(List<ulong>);
    }

    public partial class CollectMailCommand {

        public void ProcessShared(GameContext context) {
            context.Player.mailbox.Collect(mailIDs, context, CommandTime);
        }

        public ValidationCode ValidateShared(GameContext context) {
            return ValidationCodes.SUCCESS;
        }
    }
}
