/*
 * Client command with code 11 that refills the player's arena cards. Validate runs ValidateShared,
 * which asks the player whether a refill is possible and turns a refusal into
 * INSUFFICIENT_CURRENCY. Process runs ProcessShared, which performs the refill. The command
 * carries no payload beyond its time stamp.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "refill_arena_cards")]
    class RefillArenaCards : IClientAsyncCommand
    {
        public const int CommandCode = 11;

        public RefillArenaCards(DateTime timestamp)
        {
            CommandTime = timestamp;
        }

        public RefillArenaCards()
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
            context.Player.RefillArenaCards();
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            // Every false answer from CanRefillArenaCards is reported as a currency shortage,
            // because no other failure code is returned here.
            if (context.Player.CanRefillArenaCards())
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
