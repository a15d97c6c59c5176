/*
 * Client command with code -1 that accepts or rejects an ExternalState through the context. The
 * state-based constructor stamps the current PlayerTime and copies the state's code and id into
 * serialized fields, while the state object itself is marked [JsonIgnore]. Process passes the
 * state and context to Accept or Reject according to accepted. Validation always succeeds.
 */
using System;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using RentaLia.Server;
using RentaLia.Client.Commands;
using DalleNia;
using DalleNia.Shared;
using UnityCommon.Diagnostics;

namespace RentaLia.Client.Commands
{
    [RegisterCommand(CommandCode, "process_external_state")]
    public class ProcessExternalStateCommand : IClientAsyncCommand
    {
        public const int CommandCode = -1;

        public int Code { get { return CommandCode; } }

        public DateTime CommandTime { get; private set; }

        [JsonProperty]
        public int externalStateCode { get; private set; }

        [JsonProperty]
        public ulong externalStateID { get; private set; }

        [JsonProperty]
        public bool accepted { get; private set; }

        /// <summary>
        /// Not serialized, so a command rebuilt from JSON has only externalStateCode,
        /// externalStateID and accepted. This field is set only by the state-based constructor.
        /// </summary>
        [JsonIgnore]
        private ExternalState state;

        public ProcessExternalStateCommand()
        {
        }

        public ProcessExternalStateCommand(ExternalState state, bool accepted)
        {
            this.state = state;
            CommandTime = PlayerTime.Now;
            this.accepted = accepted;
            externalStateCode = state.Code;
            externalStateID = state.id;
        }

        public void Process(GameContext context)
        {
            if (accepted)
            {
                context.ExternalState.Accept(state, context);
            }
            else
            {
                context.ExternalState.Reject(state, context);
            }
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
