/*
 * Command that upgrades a character card to a given level, with the token and currency costs
 * carried in the command itself. Validate and Process pass the same four values to the player's
 * check and upgrade methods, so both work from identical costs.
 */
using Newtonsoft.Json;
using System;
using UnityCommon;


using RentaLia.Server.Commands.Shared;
using RentaLia.Client.Commands;

namespace DalleNia.Server
{
    [RegisterCommand(UpgradeCharacterCard.CommandCode, "upgrade_character_card")]
    class UpgradeCharacterCard : IClientAsyncCommand
    {
        public const int CommandCode = 3;

        /// <summary>
        /// tokensRequired and currencyRequired are supplied by the sender; they are passed on as
        /// given rather than computed here.
        /// </summary>
        public UpgradeCharacterCard(DateTime timestamp, int abilityId, int level, int tokensRequired, int currencyRequired)
        {
            CommandTime = timestamp;
            
            this.abilityId          = abilityId;
            this.level              = level;
            this.tokensRequired     = tokensRequired;
            this.currencyRequired   = currencyRequired;
        }

        /// <summary>
        /// Leaves all members at their defaults; Newtonsoft.Json fills the [JsonProperty] members
        /// through their private setters.
        /// </summary>
        public UpgradeCharacterCard()
        {
        }

        public int Code
        {
            get { return CommandCode; }
        }

        public DateTime CommandTime
        {
            get; private set;
        }

        [JsonProperty]
        public int abilityId { get; private set; }
        [JsonProperty]
        public int level { get; private set; }
        [JsonProperty]
        public int tokensRequired { get; private set; }
        [JsonProperty]
        public int currencyRequired { get; private set; }

        public void Process(GameContext context)
        {
            ProcessShared(context);
        }

        public void ProcessShared(GameContext context)
        {
            context.Player.UpgradeCharacterCard(abilityId, level, tokensRequired, currencyRequired);
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidateShared(context);
        }

        /// <summary>
        /// Any refusal from CanUpgradeCharacterCard is reported as INSUFFICIENT_CURRENCY, whatever
        /// the reason.
        /// </summary>
        public ValidationCode ValidateShared(GameContext context)
        {
            if (context.Player.CanUpgradeCharacterCard(abilityId, level, tokensRequired, currencyRequired))
                return ValidationCodes.SUCCESS;

            return ValidationCodes.INSUFFICIENT_CURRENCY;
        }
    }
}
