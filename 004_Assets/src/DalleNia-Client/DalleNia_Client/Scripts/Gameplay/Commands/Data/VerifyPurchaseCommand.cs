/*
 * Command that grants the contents of a bought product, looked up by its numeric id. Validation
 * decides whether that id may be bought now. An in-app purchase passes, and so does an active sale
 * with the same store item id. A featured pack passes only if it is among the player's active
 * starter packs, or if it is a subscription pack while no subscription is active. Processing
 * grants either the in-app purchase's rewards or the featured pack's rewards, characters, crate
 * contents and subscriptions, then removes that pack from the active starter packs.
 */
using DalleNia.Shared;
using System;
using System.Collections.Generic;
using UnityCommon;

using RentaLia.Server.Commands.Shared;
using RentaLia.Client.Commands;
using Newtonsoft.Json;

namespace DalleNia.Server
{
    [RegisterCommandAttribute(CommandCode, "verify_purchase_command")]
    public class VerifyPurchaseCommand : IClientImmediateCommand<VerifyPurchaseResponse>
    {
        public const int CommandCode = 45;

        public VerifyPurchaseCommand()
        { 
        }

        /// <summary>
        /// id is the catalog id used by every lookup in Validate and Process.
        /// </summary>
        public VerifyPurchaseCommand(int id, string productId, string storeId, string transactionId, string receipt)
        {
            this.id = id;
            this.productId = productId;
            this.storeId = storeId;
            this.transactionId = transactionId;
            this.receipt = receipt;
        }

        public int Code { get { return CommandCode; } }
        public DateTime CommandTime { get; private set; }

        [JsonProperty]
        public int id { get; private set; }
        [JsonProperty]
        public string productId { get; private set; }
        [JsonProperty]
        public string storeId { get; private set; }
        [JsonProperty]
        public string transactionId { get; private set; }
        [JsonProperty]
        public string receipt { get; private set; }

        public void Process(VerifyPurchaseResponse response, GameContext context)
        {
            ProcessShared(response, context);
        }

        /// <summary>
        /// An in-app purchase match takes precedence. If the id resolves to one, featured packs are
        /// not consulted, even if a pack shares the id.
        /// </summary>
        protected void ProcessShared(VerifyPurchaseResponse response, GameContext context)
        {
            InAppPurchaseStatic inAppPurchase = context.Data.allInAppPurchases.GetInAppPurchase(id);

            //Give the player all of the rewards for the in-app purchase
            if (inAppPurchase != null)
            {
                // Each reward item is added with its own amount. This rewards list must be
                // non-null, unlike the featured-pack lists below, which are each null-checked.
                foreach (RewardItem reward in inAppPurchase.gameData.rewards)
                {
                    context.Player.AddReward(context.Data, reward.reward.gameData, new RewardAmount(reward.amount));
                }
            }
            else
            {
                FeaturedPackStatic featurePack = context.Data.allInAppPurchases.GetFeaturedPack(id);
                if(featurePack != null)
                {
                    // Each featured-pack list is optional and checked separately, so a pack may
                    // hold any mix of rewards, characters, crates and subscriptions.
                    if(featurePack.gameData.rewards != null)
                    { 
                        foreach(RewardItem r in featurePack.gameData.rewards)
                        {
                            context.Player.AddReward(context.Data, r.reward.gameData, new RewardAmount(r.amount));
                        }
                    }
                    
                    if (featurePack.gameData.unlockedCharacters != null)
                    {
                        foreach (RewardStatic r in featurePack.gameData.unlockedCharacters)
                        {
                            //auto unlock in starter packs
                            int requiredTokens = GameConstants.GetCharacterTokensRequired(r.gameData.characterId);
                            // Grants exactly the token count GameConstants requires for that
                            // character; for example, a character needing 50 tokens gets a reward
                            // of 50.
                            context.Player.AddReward(context.Data, r.gameData, new RewardAmount(requiredTokens));
                        }
                    }

                    if(featurePack.gameData.crates != null)
                    {
                        // Each crate is opened at once: its rewards are generated for this player
                        // at CommandTime, and each generated reward is added in place of the crate
                        // itself.
                        foreach (CrateStatic c in featurePack.gameData.crates)
                        {
                            //auto unlock in starter packs

                            Dictionary<RewardData, RewardAmount> rewards = context.Player.GenerateRewards(context, CommandTime, c);

                            foreach(KeyValuePair<RewardData, RewardAmount> i in rewards)
                            {
                                context.Player.AddReward(context.Data, i.Key, i.Value, true);
                            }
                        }
                    }

                    if (featurePack.gameData.subscriptions != null)
                    {
                        // Each subscription is started at CommandTime.
                        foreach (SubscriptionRewardStatic r in featurePack.gameData.subscriptions)
                        {
                            //auto unlock in starter packs
                            context.Player.AddSubscription(context.Data, r.gameData, CommandTime);
                        }
                    }

                    { 
                        //remove from active starter packs
                        StarterPackData removedPack = null;
                        // Only the first entry whose id equals the pack's gameData.ID is removed.
                        // If none matches, as for a subscription pack that validation let through
                        // without being active, the list is unchanged.
                        for(int i=0; i < context.Player.activeStarterPacks.Count; i++)
                        {
                            if (context.Player.activeStarterPacks[i].id == featurePack.gameData.ID)
                            {
                                removedPack = context.Player.activeStarterPacks[i];
                                break;
                            }
                        }
                        if (removedPack != null)
                        {
                            context.Player.activeStarterPacks.Remove(removedPack);
                        }
                    }
                }
            }
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidateShared(context);
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            // Checks run in order: in-app purchase, then active sale, then featured pack.
            // INVALID_PURCHASE_ID comes only from the featured-pack branch.
            InAppPurchaseStatic inAppPurchase = context.Data.allInAppPurchases.GetInAppPurchase(id);

            //Verify that the id is for a real purchase
            if (inAppPurchase == null)
            {
                SaleScheduleInstance activeSale = null;
                // Active sales come from the Schedules singleton rather than from context, so this
                // result also depends on that global schedule state.
                List<SaleScheduleInstance> activeSales = UnityCommon.Singleton.SingletonBehaviour<Schedules>.Instance.getActiveSaleSchedules();
                activeSale = activeSales.Find(x => x.store_item_id == id);
                // A sale match returns before the featured-pack checks, so a sale on a
                // subscription pack passes even while a subscription is active.
                if (activeSale != null)
                {
                    // this purhcase is available currently because it is part of the active sales.
                    return ValidationCodes.SUCCESS;
                }

                FeaturedPackStatic featurePack = context.Data.allInAppPurchases.GetFeaturedPack(id);
                if(featurePack != null)
                {
                    // Example: for a pack with one subscription while the player's subscription is
                    // active, the result is INVALID_PURCHASE_ID whether or not the pack is active.
                    if(featurePack.gameData.subscriptions != null && 
                        featurePack.gameData.subscriptions.Count > 0 && 
                        context.Player.subscription.IsActive())
                    {
                        //has active subscription, purchase is not valid since it is currently unavailable
                        return ValidationCodes.INVALID_PURCHASE_ID;
                    }

                    // Membership is matched by gameData.ID, the same key ProcessShared uses to
                    // remove the pack.
                    StarterPackData activePack = context.Player.activeStarterPacks.Find(x => x.id == featurePack.gameData.ID);
                    if (activePack == null)
                    {
                        // Example: a pack with no subscriptions that is not active is rejected. A
                        // subscription pack that is not active passes, because the
                        // active-subscription case was already rejected above.
                        if (featurePack.gameData.subscriptions == null || featurePack.gameData.subscriptions.Count == 0)
                        {
                            //not a subscription pack, was not unlocked - purchase is not valid since it is currently unavailable
                            return ValidationCodes.INVALID_PURCHASE_ID;
                        }
                    }

                }
            }


            return ValidationCodes.SUCCESS;
        }
    }
}
