/*
 * Client command with code 39 that picks an opponent for one arena mission. mId selects the entry
 * in the player's arena missions, and oId is written to that entry as its opponent id. Both values
 * are serialized through their [JsonProperty] private setters.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "select_arena_opponet")]
    public class SelectArenaOpponent : IClientAsyncCommand
    {
        public const int CommandCode = 39;

        [JsonProperty]
        public int oId { get; private set; }

        [JsonProperty]
        public int mId { get; private set; }

        public SelectArenaOpponent()
        {
        }

        public SelectArenaOpponent(DateTime CommandTime, int mId, int oId)
        {
            this.CommandTime = CommandTime;
            this.oId = oId;
            this.mId = mId;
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

        public void ProcessShared(GameContext context)
        {
            // mId is used directly as the index into arenaMissions. ValidateShared returns SUCCESS
            // without reading either value.
            context.Player.arenaMissions[mId].opponentId = oId;
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
