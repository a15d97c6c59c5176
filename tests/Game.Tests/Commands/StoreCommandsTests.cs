using System.Linq;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Game.Tests.Server;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests.Commands
{
    // The store's, the rewards' and the subscription's commands, each executed as its caller executes it, after the
    // game's start.
    public class StoreCommandsTests : ServerClient
    {
        public StoreCommandsTests(ServerProcess server) : base(server, true)
        {
        }

        static AllInAppPurchases Store { get { return DalleNia.StaticData.Instance.allInAppPurchases; } }

        static RewardData Reward(System.Func<RewardData, bool> kind) { return DalleNia.StaticData.Instance.allRewards.rewards.Select(r => r.gameData).First(kind); }

        // StoreConfirmTechPurchase.Purchase of the day's last deal.
        static RentaLia.Client.Commands.ExecutionResult BuyDeal(int rewardId)
        {
            var daily = Player.dailyDeals.dailies.Last();
            return AccountManager.CommandQueue.Execute(new PurchaseCommand(PlayerTime.Now, daily.dailyDealID, rewardId), false, false);
        }

        // AchievementListItem.OnClicked_Collect on the first achievement, its reward as AchievementsPopup reads it.
        static RentaLia.Client.Commands.ExecutionResult CollectAchievement()
        {
            var goal = DalleNia.StaticData.Instance.allAchievements.achievements[0];
            var reward = goal.getReward(Player.Achievements[goal.gameData.ID].tier);
            return AccountManager.CommandQueue.Execute(new CollectAchievementReward(PlayerTime.Now, reward.Key.gameData, reward.Value, goal.gameData.ID));
        }

        void CompleteFirstAchievement()
        {
            var goal = DalleNia.StaticData.Instance.allAchievements.achievements[0].gameData;
            Grant(p => p.Achievements[goal.ID].SetAmountCompleted(goal.TierAmount[0]));
        }

        // StoreListItem's purchase of the first currency pack.
        [Fact]
        public void PurchaseBuysACurrencyPack()
        {
            var pack = Store.currencyPacks[0].gameData;
            Grant(p => p.currencies[pack.payment] = pack.amount);

            Done(AccountManager.CommandQueue.Execute(new PurchaseCommand(PlayerTime.Now, pack.ID)));

            Assert.Equal(0, Same(p => p.currencies[pack.payment]));
            Assert.Equal(pack.rewards[0].amount, Same(p => p.currencies[Currency.Gold]));
        }

        // ConfirmCratePurchasePopup.PurchaseCrate.
        [Fact]
        public void PurchaseBuysACrate()
        {
            var crate = Store.lootCrates[0].gameData;
            Grant(p => p.currencies[crate.payment] = crate.amount);

            Done(AccountManager.CommandQueue.Execute(new PurchaseCommand(PlayerTime.Now, crate.ID)));

            Assert.Equal(0, Same(p => p.currencies[crate.payment]));
            Same(p => p.currencies);
            Same(p => p.snapOns);
            Same(p => p.Characters);
        }

        // StoreMenu, opened: PlayerConfig.GetDailyDeals.
        [Fact]
        public void GenerateDailyDealsMakesTheDaysDeals()
        {
            var deals = Settle(Player.GetDailyDeals());

            Assert.Equal(GameConstants.NUM_DAILY_DEALS, deals.dailies.Count);
            Same(p => p.dailyDeals);
        }

        [Fact]
        public void PurchaseBuysADailyDeal()
        {
            Settle(Player.GetDailyDeals());
            var daily = Player.dailyDeals.dailies.Last();
            var deal = Store.GetDailyDeal(daily.dailyDealID).gameData;
            Grant(p => p.currencies[deal.payment] = deal.amount);

            Done(BuyDeal(daily.rewardDataID));

            Assert.True(Same(p => p.dailyDeals.dailies.Last()).claimed);
            Assert.Equal(0, Same(p => p.currencies[deal.payment]));
            Same(p => p.snapOns);
        }

        // IAPStoreManager: a purchase the store was paid for goes to the server, which verifies no purchase.
        [Fact]
        public void VerifyPurchaseOfAnUnpaidPurchaseGivesNothing()
        {
            var iap = Store.inAppPurchases[0].gameData;
            IAPStoreManager.Instance.Init();
            string failed = null;
            IAPStoreManager.Instance.PurchaseFail += id => failed = id;
            UnityPurchasing.TestApprovePurchase(iap.productId);

            IAPStoreManager.Instance.Purchase(iap.productId);

            Assert.True(PlayerLoop.RunUntil(() => failed != null, 20));
            Assert.Equal(iap.productId, failed);
            Assert.Equal(0, Same(p => p.currencies[Currency.Dynore]));
        }

        [Fact]
        public void AddRewardGivesTheReward()
        {
            Done(AccountManager.CommandQueue.Execute(new AddRewardCommand(PlayerTime.Now, Reward(r => r.IsDynore()), 10)));

            Assert.Equal(10, Same(p => p.currencies[Currency.Dynore]));
        }

        // A card's tech collected counts towards the card's achievement of collecting its tech, not towards the one of
        // upgrading it. The DLC ships neither; the player has them as GenerateAllAchievements makes them from their data.
        [Fact]
        public void CollectedTechCountsTowardsTheAchievementOfCollectingIt()
        {
            var tech = Reward(r => r.IsTech());
            Grant(p =>
            {
                p.AddAchievement(1, new[] { 20 }, (int)AchievementData.AchievementType.OBTAIN_LOOT, (int)tech.abilityId);
                p.AddAchievement(2, new[] { 20 }, (int)AchievementData.AchievementType.UPGRADE_CARD_LEVEL, (int)tech.abilityId);
            });

            Done(AccountManager.CommandQueue.Execute(new AddRewardCommand(PlayerTime.Now, tech, 10)));

            Assert.Equal(10, Same(p => p.Achievements[1]).amountCompleted);
            Assert.Equal(0, Same(p => p.Achievements[2]).amountCompleted);
        }

        // DailyRewardsPopup.OnClicked_Collect on the day of the start's login.
        [Fact]
        public void CollectLoginRewardGivesTheDaysLoginReward()
        {
            Done(AccountManager.CommandQueue.Execute(new CollectLoginRewardCommand()));

            Assert.True(Same(p => p.playerLogin.rewardCollected));
            Assert.True(Same(p => p.currencies[Currency.Gold]) > 0);
        }

        [Fact]
        public void CollectAchievementRewardGivesTheTiersReward()
        {
            CompleteFirstAchievement();

            Done(CollectAchievement());

            Assert.Equal(1, Same(p => p.Achievements[1001]).tier);
            Assert.True(Same(p => p.currencies[Currency.Gold]) > 0);
        }

        // MainMenu.DisplaySubscriptionExpiryCo once a subscription has run out.
        [Fact]
        public void ExpireSubscriptionForgetsTheSubscription()
        {
            Grant(p => JsonConvert.PopulateObject("{\"subscription\": {\"subscription_expiry\": \"2020-01-02T00:00:00Z\"}}", p));
            Assert.True(Player.subscription.HadActiveSubscription() && !Player.subscription.IsActive());

            Done(AccountManager.CommandQueue.Execute(new ExpireSubscriptionCommand(PlayerTime.Now), false, false, false));

            Assert.False(Same(p => p.subscription).HadActiveSubscription());
        }

        // Rules.

        [Fact]
        public void ACrateThePlayerCannotAffordIsRefused()
        {
            var crate = Store.lootCrates[0].gameData;

            var result = AccountManager.CommandQueue.Execute(new PurchaseCommand(PlayerTime.Now, crate.ID));

            Assert.Equal(ValidationCodes.INSUFFICIENT_CURRENCY, result.ValidationCode);
            Assert.Equal(0, Same(p => p.currencies[crate.payment]));
            Assert.Empty(Player.rewards);
        }

        [Fact]
        public void ADailyDealIsSoldOnlyWithTheRewardOnOffer()
        {
            Settle(Player.GetDailyDeals());
            Grant(p => p.currencies[Currency.Gold] = p.currencies[Currency.Dynore] = 1000);

            Assert.Equal(ValidationCodes.INVALID_DAILY_DEAL_REWARD, BuyDeal(Reward(r => r.IsDynore()).ID).ValidationCode);
            Assert.Equal(1000, Same(p => p.currencies[Currency.Gold]));
        }

        [Fact]
        public void TheLoginRewardIsCollectedOnceADay()
        {
            Done(AccountManager.CommandQueue.Execute(new CollectLoginRewardCommand()));
            var gold = Player.currencies[Currency.Gold];

            Assert.Equal(ValidationCodes.ALREADY_COLLECTED, AccountManager.CommandQueue.Execute(new CollectLoginRewardCommand()).ValidationCode);
            Assert.Equal(gold, Same(p => p.currencies[Currency.Gold]));
        }

        // Once per tier, and only as the achievement's data gives it.
        [Fact]
        public void AnAchievementsRewardIsGivenOncePerTier()
        {
            CompleteFirstAchievement();
            var goal = DalleNia.StaticData.Instance.allAchievements.achievements[0];
            var reward = goal.getReward(0);
            Assert.Equal(ValidationCodes.CHEAT_FAILURE, AccountManager.CommandQueue.Execute(new CollectAchievementReward(PlayerTime.Now, reward.Key.gameData, reward.Value * 100, goal.gameData.ID)).ValidationCode);
            Done(CollectAchievement());
            var gold = Player.currencies[Currency.Gold];

            Done(CollectAchievement());

            Assert.Equal(gold, Same(p => p.currencies[Currency.Gold]));
        }
    }
}
