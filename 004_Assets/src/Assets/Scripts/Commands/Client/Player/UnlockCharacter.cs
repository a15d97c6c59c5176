/*
 * Client command with code 5 that unlocks the character named by unitId for the player and then
 * updates an achievement amount. Validation asks CanUnlockCharacter with the unit id and reports a
 * refusal as INSUFFICIENT_CURRENCY.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "unlock_character")]
    class UnlockCharacter : IClientAsyncCommand
    {
        public const int CommandCode = 5;

        public UnlockCharacter(DateTime timestamp, UnitName unitId)
        {
            CommandTime = timestamp;
            this.unitId = unitId;
        }

        public UnlockCharacter()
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

        [JsonProperty]
        public UnitName unitId { get; private set; }

        public void ProcessShared(GameContext context)
        {
            // The unlock comes first. The achievement update, with the arguments 1000 and 1,
            // follows it in the same call, so the update runs once for each processed unlock.
            context.Player.UnlockCharacter(context, unitId);
            context.Player.UpdateAchievementAmount(context.Data, 1000, 1);
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            if (context.Player.CanUnlockCharacter(unitId))
            {
                return ValidationCodes.SUCCESS;
            }
            else
            {
                return ValidationCodes.INSUFFICIENT_CURRENCY;
            }
        }
    }
}
