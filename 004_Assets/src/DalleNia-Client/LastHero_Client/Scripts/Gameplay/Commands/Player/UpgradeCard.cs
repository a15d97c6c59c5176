/*
 * Command that upgrades one ability card either by level or by rarity, chosen by the upgradeRarity
 * flag. Validate asks the player whether that upgrade is possible. Process applies it and adds one
 * step toward the matching achievement type for that ability.
 */
using Newtonsoft.Json;
using DalleNia.State;
using System;
using UnityCommon;

using RentaLia.Server.Commands.Shared;
using RentaLia.Client.Commands;

namespace DalleNia.Server
{
    [RegisterCommand(UpgradeCard.CommandCode, "upgrade_card")]
    class UpgradeCard : IClientAsyncCommand
    {
        public const int CommandCode = 4;

        /// <summary>
        /// One constructor serves both modes: level is read only when upgradeRarity is false, and
        /// rarity only when it is true.
        /// </summary>
        public UpgradeCard(DateTime timestamp, GameAbilityData ability, int level, Rarity rarity, bool isCharacterCard, bool upgradeRarity)
        {
            CommandTime = timestamp;
            
            this.ability          = ability;
            this.level            = level;
            this.rarity           = rarity;
            this.isCharacterCard  = isCharacterCard;
            this.upgradeRarity    = upgradeRarity;
        }

        /// <summary>
        /// Leaves all members at their defaults; Newtonsoft.Json fills the [JsonProperty] members
        /// through their private setters.
        /// </summary>
        public UpgradeCard()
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
        public GameAbilityData ability { get; private set; }
        [JsonProperty]
        public int             level { get; private set; }
        [JsonProperty]
        public Rarity          rarity { get; private set; }
        [JsonProperty]
        public bool            isCharacterCard { get; private set; }
        [JsonProperty]
        public bool            upgradeRarity { get; private set; }

        public void Process(GameContext context)
        {
            ProcessShared(context);
        }

        /// <summary>
        /// Example: with upgradeRarity false and level 3, the card is upgraded to level 3 and
        /// UPGRADE_CARD_LEVEL progress for ability.ID rises by 1. With it true, the rarity upgrade
        /// and UPGRADE_CARD_RARITY are used instead.
        /// </summary>
        public void ProcessShared(GameContext context)
        {
            if (!upgradeRarity)
            {
                context.Player.UpgradeCardLevel(ability, level);
                context.Player.UpdateAbilityAchievement(ability.ID, (int)DalleNia.Shared.AchievementData.AchievementType.UPGRADE_CARD_LEVEL, 1);
            }
            else
            {
                context.Player.UpgradeCardRarity(ability, rarity);
                context.Player.UpdateAbilityAchievement(ability.ID, (int)DalleNia.Shared.AchievementData.AchievementType.UPGRADE_CARD_RARITY, 1);
            }
            
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidateShared(context);
        }

        /// <summary>
        /// Only the check for the chosen mode runs. Any refusal is reported as
        /// INSUFFICIENT_CURRENCY, whatever the player-side check rejected.
        /// </summary>
        public ValidationCode ValidateShared(GameContext context)
        {
            if (upgradeRarity && context.Player.CanUpgradeRarity(ability, rarity))
                return ValidationCodes.SUCCESS;
            else if (!upgradeRarity && context.Player.CanUpgradeLevel(ability, level))
                return ValidationCodes.SUCCESS;

            return ValidationCodes.INSUFFICIENT_CURRENCY;
        }
    }
}
