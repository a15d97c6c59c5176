/*
 * Client command with code 37, registered as update_player_team_value, that carries no data
 * besides its code and time. Validation always returns SUCCESS, and ProcessShared has an empty
 * body, so processing leaves the game context as it was.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "update_player_team_value")]
    public class UpdatePlayerTeamValue : IClientAsyncCommand
    {
        public const int CommandCode = 37;

        public UpdatePlayerTeamValue()
        {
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
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
