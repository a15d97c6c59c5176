/*
 * Client command with code 32 that buys the shop item named by PurchaseId, with RewardId naming
 * the chosen reward for a daily deal. ValidateShared must run before ProcessShared on the same
 * instance. It looks the id up as a currency pack, then as a purchasable crate, then among the
 * player's daily deals, and stores what it finds in protected fields. ProcessShared clears pending
 * rewards and dispatches on whichever field is set, charging the price and granting rewards. If no
 * lookup matches, validation returns INVALID_PURCHASE_ID and all three looked-up fields are null.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using DalleNia.Shared;
using UnityCommon.Diagnostics;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "purchase")]
    public class PurchaseCommand : IClientAsyncCommand
    {
        public const int CommandCode = 32;

        /// <summary>
        /// The two-argument constructor leaves this at -1. A daily deal purchase built that way
        /// then fails with INVALID_DAILY_DEAL_REWARD unless the deal's rewardDataID is also -1.
        /// </summary>
        [JsonProperty("rewardId")]
        public int RewardId { get; private set; } = -1;

        public PurchaseCommand(DateTime timestamp, int purchaseId)
        {
            CommandTime = timestamp;
            PurchaseId = purchaseId;
        }

        public PurchaseCommand(DateTime timestamp, int purchaseId, int rewardId)
        {
            CommandTime = timestamp;
            PurchaseId = purchaseId;
            RewardId = rewardId;
        }

        public PurchaseCommand()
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

        [JsonProperty("purchaseId")]
        public int PurchaseId { get; private set; }

        /// <summary>
        /// Lookup results stored by ValidateShared and read by ProcessShared. On a fresh instance,
        /// at most one of currencyPack, purchasableCrate and dailyDeal is non-null after
        /// validation, because each successful lookup returns before the next one runs.
        /// </summary>
        protected CurrencyPackStatic currencyPack;
        protected InAppPurchaseStatic inAppPurchase;
        protected PurchasableCrateStatic purchasableCrate;
        /// <summary>
        /// This holds the player's own daily deal entry rather than static data. Its claimed flag
        /// and rewardDataID are checked during validation, and Claim is called on it after
        /// purchase.
        /// </summary>
        protected DailyDeal dailyDeal;

        protected FeaturedPackStatic featuredPack;

        public void ProcessShared(GameContext context)
        {
            context.Player.ClearRewards();

            // The first non-null field in this order wins. ClearRewards above runs even when no
            // field is set.
            if (currencyPack != null)
            {
                ProcessCurrencyPack(context);
            }
            else if (inAppPurchase != null)
            {
                ProcessInAppPurchase(context);
            }
            else if (purchasableCrate != null)
            {
                ProcessPurchasableCrate(context);
            }
            else if (dailyDeal != null)
            {
                ProcessDailyDeal(context);
            }
            else if (featuredPack != null)
            {
                ProcessFeaturedPack(context);
            }
        }

        private void ProcessCurrencyPack(GameContext context)
        {
            // The price is subtracted directly from the currency entry, and the CanAfford check in
            // ValidateShared is the only balance check. Example: a price of 100 against a balance
            // of 250 leaves 150.
            context.Player.currencies[currencyPack.gameData.payment] -= currencyPack.gameData.amount;

            for (int i = 0; i < currencyPack.gameData.rewards.Count; ++i)
            {
                context.Player.AddReward(
                    context.Data,
                    currencyPack.gameData.rewards[i].reward.gameData,
                    new RewardAmount(currencyPack.gameData.rewards[i].amount));
            }
        }

        private void ProcessInAppPurchase(GameContext context)
        {
        }

        private void ProcessPurchasableCrate(GameContext context)
        {
            context.Player.currencies[purchasableCrate.gameData.payment] -= purchasableCrate.gameData.amount;
            // The crate contents are rolled at CommandTime with no unit given, and each generated
            // reward is added from its generated data.
            var crateGenerationData = context.Player.GenerateRewards(context, CommandTime, purchasableCrate.gameData.crate, UnitName.NONE);

            foreach (var reward in crateGenerationData)
            {
                context.Player.AddReward(context.Data, reward.Key, reward.Value, true);
            }
        }

        private void ProcessDailyDeal(GameContext context)
        {
            // The static deal is read again by PurchaseId to get its price. The reward id and
            // amount come from the player's dailyDeal entry stored during validation.
            DailyDealStatic deal = context.Data.allInAppPurchases.GetDailyDeal(PurchaseId);
            if (deal != null)
            {
                RewardStatic reward = context.Data.allRewards.Get(dailyDeal.rewardDataID);
                // If either lookup returns null, nothing is charged, granted or claimed.
                if (reward != null)
                {
                    context.Player.currencies[deal.gameData.payment] -= deal.gameData.amount;

                    context.Player.AddReward(context.Data, reward.gameData, new RewardAmount(dailyDeal.rewardAmount), false);

                    // Claim runs after the charge and the grant. ValidateShared rejects a deal
                    // whose claimed flag is set.
                    dailyDeal.Claim();
                }
            }
        }

        private void ProcessFeaturedPack(GameContext context)
        {
            for (int i = 0; i < featuredPack.gameData.rewards.Count; ++i)
            {
                context.Player.AddReward(
                    context.Data,
                    featuredPack.gameData.rewards[i].reward.gameData,
                    new RewardAmount(featuredPack.gameData.rewards[i].amount),
                    false);
            }

            for (int i = 0; i < featuredPack.gameData.crates.Count; ++i)
            {
                var crateGenerationData = context.Player.GenerateRewards(context, CommandTime, featuredPack.gameData.crates[i], UnitName.NONE);

                foreach (var reward in crateGenerationData)
                {
                    context.Player.AddReward(context.Data, reward.Key, reward.Value);
                }
            }
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            currencyPack = context.Data.allInAppPurchases.GetCurrencyPack(PurchaseId);
            if (currencyPack != null)
            {
                if (!context.Player.CanAfford(currencyPack.gameData.payment, currencyPack.gameData.amount))
                {
                    return ValidationCodes.INSUFFICIENT_CURRENCY;
                }

                return ValidationCodes.SUCCESS;
            }

            purchasableCrate = context.Data.allInAppPurchases.GetPurchasableCrate(PurchaseId);
            if (purchasableCrate != null)
            {
                if (!context.Player.CanAfford(purchasableCrate.gameData.payment, purchasableCrate.gameData.amount))
                {
                    return ValidationCodes.INSUFFICIENT_CURRENCY;
                }

                return ValidationCodes.SUCCESS;
            }

            // Daily deals are matched in the player's own dailies list. An id not in that list
            // falls through to INVALID_PURCHASE_ID.
            dailyDeal = context.Player.dailyDeals.dailies.Find(x => x.dailyDealID == PurchaseId);
            if (dailyDeal != null)
            {
                DailyDealStatic deal = context.Data.allInAppPurchases.GetDailyDeal(PurchaseId);
                if (deal == null)
                {
                    return ValidationCodes.INVALID_PURCHASE_ID;
                }
                else if (!context.Player.CanAfford(deal.gameData.payment, deal.gameData.amount))
                {
                    return ValidationCodes.INSUFFICIENT_CURRENCY;
                }
                else if (PlayerTime.Now.Date > context.Player.dailyDeals.expiry || dailyDeal.claimed)
                {
                    return ValidationCodes.INVALID_PURCHASE_ID;
                }
                else if (dailyDeal.rewardDataID != RewardId)
                {
                    return ValidationCodes.INVALID_DAILY_DEAL_REWARD;
                }

                return ValidationCodes.SUCCESS;
            }

            return ValidationCodes.INVALID_PURCHASE_ID;
        }
    }
}
