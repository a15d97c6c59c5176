using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AllInAppPurchases : ScriptableObject
    {
        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<InAppPurchaseStatic> inAppPurchases = new List<InAppPurchaseStatic>();

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<CurrencyPackStatic> currencyPacks = new List<CurrencyPackStatic>();

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<PurchasableCrateStatic> lootCrates = new List<PurchasableCrateStatic>();

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<DailyDealStatic> dailyDeals = new List<DailyDealStatic>();

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<FeaturedPackStatic> featuredDeals = new List<FeaturedPackStatic>();

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<FeaturedPackStatic> featuredHeroes = new List<FeaturedPackStatic>();

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<FeaturedPackStatic> subscriptions = new List<FeaturedPackStatic>();

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<FeaturedPackStatic> starterPacks = new List<FeaturedPackStatic>();

        IEnumerable<FeaturedPackStatic> featuredPacks
        {
            get { return featuredDeals.Concat(featuredHeroes).Concat(subscriptions).Concat(starterPacks); }
        }

        public InAppPurchaseStatic GetInAppPurchase(int id)
        {
            return inAppPurchases.FirstOrDefault(x => x.gameData.ID == id);
        }

        public CurrencyPackStatic GetCurrencyPack(int id)
        {
            return currencyPacks.FirstOrDefault(x => x.gameData.ID == id);
        }

        public PurchasableCrateStatic GetPurchasableCrate(int id)
        {
            return lootCrates.FirstOrDefault(x => x.gameData.ID == id);
        }

        public DailyDealStatic GetDailyDeal(int id)
        {
            return dailyDeals.FirstOrDefault(x => x.gameData.ID == id);
        }

        public FeaturedPackStatic GetFeaturedPack(int id)
        {
            return featuredPacks.FirstOrDefault(x => x.gameData.ID == id);
        }

        public InAppPurchaseStatic FindByProductId(string productId)
        {
            return inAppPurchases.FirstOrDefault(x => x.gameData.productId == productId);
        }

        public FeaturedPackStatic FindFeatureByProductId(string productId)
        {
            return featuredPacks.FirstOrDefault(x => x.gameData.productId == productId);
        }
    }
}
