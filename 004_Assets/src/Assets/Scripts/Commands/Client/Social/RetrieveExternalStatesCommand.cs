/*
 * Client command with code -2 that carries the time of the last received external state. Process
 * has an empty body and validation always succeeds, so only the serialized lastReceivedTime
 * carries information.
 */
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using RentaLia.Server;
using RentaLia.Client.Commands;
using DalleNia;
using System;

namespace RentaLia.Client.Commands
{
    [RegisterCommand(CommandCode, "retrieve_external_state")]
    public class RetrieveExternalStatesCommand : IClientAsyncCommand
    {
        public const int CommandCode = -2;

        public int Code { get { return CommandCode; } }
        public DateTime CommandTime { get; private set; }

        [JsonProperty]
        [JsonConverter(typeof(RentaLia.Server.JsonUtilities.MillisecondsToDateTimeConverter))]
        public DateTime lastReceivedTime { get; private set; }

        public RetrieveExternalStatesCommand(DateTime lastReceivedTime)
        {
            // CommandTime is fixed at DateTime.MinValue rather than the current time.
            // lastReceivedTime is written through MillisecondsToDateTimeConverter when serialized.
            CommandTime = DateTime.MinValue;
            this.lastReceivedTime = lastReceivedTime;
        }

        public RetrieveExternalStatesCommand()
        {
        }

        public void Process(GameContext context)
        {
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
