/*
 * Client command with code 44 that changes the player's name to the serialized name value.
 * Processing hands the string straight to ChangeName and validation always succeeds, so nothing in
 * this class checks the name's length or content.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "update_player_name")]
    public class UpdatePlayerNameCommand : IClientAsyncCommand
    {
        public const int CommandCode = 44;

        public UpdatePlayerNameCommand()
        {
        }

        /// <summary>
        /// No time stamp is set here, so CommandTime keeps its default value.
        /// </summary>
        public UpdatePlayerNameCommand(string name)
        {
            this.name = name;
        }

        public void Process(GameContext context)
        {
            ProcessShared(context);
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidateShared(context);
        }

        public int Code { get { return CommandCode; } }

        public DateTime CommandTime { get; private set; }

        [JsonProperty]
        public string name { get; private set; }

        public void ProcessShared(GameContext context)
        {
            context.Player.ChangeName(name);
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
