/*
 * Client command with code 14 that refills the player's attempts for the event named by the public
 * eventId field. Validate and Process only forward to ValidateShared and ProcessShared, and
 * eventId reaches the player only in ProcessShared.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "refill_event_attempts")]
    public class RefillEventAttempts : IClientAsyncCommand
    {
        public const int CommandCode = 14;

        public int eventId;

        public RefillEventAttempts()
        {
        }

        public RefillEventAttempts(DateTime timestamp, int eventId)
        {
            CommandTime = timestamp;
            this.eventId = eventId;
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
            context.Player.RefillEventAttempts(this.eventId);
        }

        /// <summary>
        /// CanRefillEventAttempts is called without the event id, so the result does not depend on
        /// which event was sent. A false result becomes INSUFFICIENT_CURRENCY.
        /// </summary>
        public ValidationCode ValidateShared(GameContext context)
        {
            if (context.Player.CanRefillEventAttempts())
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
