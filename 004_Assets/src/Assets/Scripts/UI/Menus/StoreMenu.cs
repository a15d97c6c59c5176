/*
 * Builds and runs the store screen. Init fills four pages (featured offers, daily deals, loot
 * crates and currency packs) from static purchase data filtered by account state, then opens the
 * currency page or the first tab. Each page's container comes from storePageData, indexed by the
 * StorePage enum, and selecting a tab shows one container and points the scroll view at it. Every
 * frame, Update refreshes the subscription and daily-reset countdowns; when the daily deals run
 * out, the current items are disabled and the list is reloaded asynchronously. The loader, the
 * countdown and the tab handler all share the dailyDealsExpired flag and the expiry time.
 */
using RentaLia.BI;
using RentaLia.Extensions;
using Crosstales.Common.Util;
using Localization;
using Newtonsoft.Json.Linq;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.UI.Menus.States;
using System;
using System.Linq;
using UnityCommon.EventSystem;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
    public class StoreMenu : MenuBehaviour<StoreMenuState>
    {
        /// <summary>
        /// Scroll view whose content is reassigned to the visible page's container on every tab
        /// change.
        /// </summary>
        public ScrollRect scrollRect;

        /// <summary>
        /// Shown only while a daily deal request is pending and the daily page is visible; hidden
        /// when the results arrive.
        /// </summary>
        public GameObject loadingIndicator;

        public GameObject featuredItemPrefab;
        public GameObject dailyDealPrefab;
        public GameObject crateItemPrefab;
        public GameObject specialDailyDealPrefab;

        public GameObject currencyCategoryPrefab;
        public GameObject currencyItemPrefab;

        /// <summary>
        /// Inspector-serializable description of one purchasable item: its name, id and icon, the
        /// payment currency and cost, and the reward with its count.
        /// </summary>
        [Serializable]
        public struct PurchasableData
        {
            public string itemName;
            public string id;
            public Sprite icon;

            public Currency payment;
            public int cost;

            public RewardStatic reward;
            public int count;
        }

        public TMPro.TMP_Text subscriptionExpiry;
        public TMPro.TMP_Text dailyReset;

        public UITabGroup storeTabs;
        /// <summary>
        /// These values double as indexes into storePageData, so the inspector array must list
        /// pages in this order: featured 0, daily 1, crate 2, currency 3.
        /// </summary>
        private enum StorePage
        {
            FEATURED,
            DAILY,
            CRATE,
            CURRENCY
        }

        [Serializable]
        public struct StorePageData
        {
            public StoreTab tab;
            public RectTransform content;
        }

        public StorePageData[] storePageData;

        /// <summary>
        /// True while the daily deal list is stale; it pauses the countdown and makes selecting the
        /// daily tab trigger a reload.
        /// </summary>
        bool dailyDealsExpired = false;

        /// <summary>
        /// End time of the loaded daily deals; zero means none have loaded yet, and
        /// UpdateDailyDeals does nothing until it is set.
        /// </summary>
        private UDateTime expiry = 0;

        void Awake()
        {
            storeTabs.OnTabSelected += StoreTabs_OnTabSelected;
        }

        /// <summary>
        /// Searches storePageData in order for the entry whose tab is the given one and returns
        /// null when none matches.
        /// </summary>
        private RectTransform GetTabContent(UITab tab)
        {
            foreach (var data in storePageData)
            {
                if (data.tab == tab)
                {
                    return data.content;
                }
            }

            return null;
        }

        /// <summary>
        /// Hides every page container, then shows the selected one and makes it the scroll content.
        /// Daily deals that were already expired when the store opened are loaded only here, the
        /// first time the daily tab is chosen while the flag is still set.
        /// </summary>
        private void StoreTabs_OnTabSelected(UITab tab)
        {
            foreach (var data in storePageData)
            {
                data.content.gameObject.SetActive(false);
            }

            var tabContent = GetTabContent(tab);
            tabContent.gameObject.SetActive(true);

            scrollRect.content = tabContent;

            if (tab == storePageData[(int)StorePage.DAILY].tab)
            {
                if (dailyDealsExpired)
                {
                    PopulateDailyDeal();
                }
            }
        }

        /// <summary>
        /// Pages are filled before a tab is selected, so the selection handler shows a populated
        /// container and can trigger the daily reload. Daily deals are requested here only when the
        /// account reports them still valid; otherwise the request waits for the daily tab.
        /// </summary>
        public override void Init(StoreMenuState state)
        {
            base.Init(state);

            PopulateFeatured();
            PopulateDailyCrate();
            PopulateCurrencyPacks();
            dailyDealsExpired = AccountManager.Current.DidDailyDealsExpire();
            if (!dailyDealsExpired)
            {
                PopulateDailyDeal();
            }

            if (state.HasTargetCurrency)
            {
                SelectCurrency(state.TargetCurrency);
            }
            else
            {
                storeTabs.SelectTab(storeTabs.GetTabs().FirstOrDefault());
            }

            // Each open sends a NewDayEvent and logs a store_open metric with an empty payload.
            EventManager.Instance.Send(new NewDayEvent());

            var emptyData = new JObject();
            RentaLia.BI.Metrics.LogEvent("store_open", emptyData, RentaLia.BI.MetricsPriority.Normal);
        }

        /// <summary>
        /// Selects the currency tab, whose page holds both the gold and the dynore categories.
        /// </summary>
        public void SelectCurrency(Currency currency)
        {
            storeTabs.SelectTab(storePageData[(int)StorePage.CURRENCY].tab);
        }

        /// <summary>
        /// Fills the featured page in four passes, so items appear in this order: sale deals, sale
        /// heroes, subscriptions, starter packs. Deals and heroes need an active sale schedule
        /// whose store_item_id equals the pack ID.
        /// </summary>
        private void PopulateFeatured()
        {
            var activeSales = SingletonBehaviour<Schedules>.Instance.getActiveSaleSchedules();

            for (int i = 0; i < SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.featuredDeals.Count; i++)
            {
                FeaturedPackStatic staticFeature = SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.featuredDeals[i];
                if (activeSales.Find(x => x.store_item_id == staticFeature.gameData.ID) != null)
                {
                    AddFeatureItem(staticFeature);
                }
            }

            for (int i = 0; i < SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.featuredHeroes.Count; i++)
            {
                FeaturedPackStatic featuredHero = SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.featuredHeroes[i];
                if (activeSales.Find(x => x.store_item_id == featuredHero.gameData.ID) != null)
                {
                    // A hero pack is shown once if any of its characters is missing from the
                    // account, or is present, locked and not unlockable; the break stops a pack
                    // with several such characters from being added twice.
                    for (int j = 0; j < featuredHero.gameData.unlockedCharacters.Count; j++)
                    {
                        var characterId = featuredHero.gameData.unlockedCharacters[j].gameData.characterId;
                        if (!AccountManager.Current.Characters.ContainsKey(characterId) || 
                            (AccountManager.Current.Characters.ContainsKey(characterId) && !AccountManager.Current.Characters[characterId].unlocked && !AccountManager.Current.CanUnlockCharacter(characterId)))
                        {
                            AddFeatureItem(featuredHero);
                            break;
                        }
                    }
                }
            }

            // Subscriptions are always listed, with no sale or ownership check.
            for (int i = 0; i < SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.subscriptions.Count; i++)
            {
                AddFeatureItem(SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.subscriptions[i]);
            }

            for (int i = 0; i < SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.starterPacks.Count; i++)
            {
                var starterPackId = SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.starterPacks[i].gameData.ID;
                var starterPack = AccountManager.Current.activeStarterPacks.Find(x => x.id == starterPackId);
                // A starter pack needs an account entry with the same ID that has not reached its
                // end time and has not been bought.
                if (starterPack != null && (starterPack.endTime > PlayerTime.Now) && !starterPack.purchased)
                {
                    AddFeatureItem(SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.starterPacks[i]);
                }
            }
        }

        /// <summary>
        /// Instantiates the featured prefab under the featured container and initialises it when
        /// the prefab carries a StoreFeatureItem.
        /// </summary>
        private void AddFeatureItem(FeaturedPackStatic featureStatic)
        {
            var featuredPanel = storePageData[(int)StorePage.FEATURED].content;

            var item = Instantiate(featuredItemPrefab, featuredPanel);
            var storeItem = item.GetComponent<StoreFeatureItem>();
            if (storeItem != null)
            {
                storeItem.InitFeature(featureStatic);
            }
        }

        /// <summary>
        /// Clears the daily container, re-reads the expiry state and asks the account for the daily
        /// deal list. The callback creates one item per deal that has matching static data, picking
        /// the special prefab when the deal is flagged. It then records the list's expiry and
        /// clears the stale flag, which restarts the countdown in UpdateDailyDeals.
        /// </summary>
        private void PopulateDailyDeal()
        {
            var dailyPanel = storePageData[(int)StorePage.DAILY].content;
            // Removing the old children first keeps repeated reloads from stacking duplicate
            // items.
            ClientUtils.DestroyChildren(dailyPanel);
            dailyDealsExpired = AccountManager.Current.DidDailyDealsExpire();

            if (dailyPanel.gameObject.activeInHierarchy)
            {
                loadingIndicator.SetActive(true);
            }

            AccountManager.Current.GetDailyDeals()
                .Then(dailyDealList =>
                {
                    GameObject dailyItem = null;
                    for (int i = 0; i < dailyDealList.dailies.Count; i++)
                    {
                        DailyDealStatic data = SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.dailyDeals.Find(x => x.gameData.ID == dailyDealList.dailies[i].dailyDealID);
                        // Deals with no static entry are skipped but still use up an index, so if
                        // deal 1 is skipped, the next item animates with index 2.
                        if (data == null)
                            continue;

                        if (data.gameData.isSpecial)
                            dailyItem = Instantiate(specialDailyDealPrefab, dailyPanel);
                        else
                            dailyItem = Instantiate(dailyDealPrefab, dailyPanel);
                        var storeItem = dailyItem.GetComponent<StoreListItem>();
                        if (storeItem != null)
                        {
                            storeItem.InitDailyDeal(dailyDealList.dailies[i]);
                            // Items animate only when the list arrives while the stale flag is
                            // set, each receiving its list index; for example, the third deal gets
                            // 2.
                            if (dailyDealsExpired)
                            {
                                storeItem.Animate(i);
                            }
                        }
                    }

                    expiry = dailyDealList.expiry;
                    dailyDealsExpired = false;

                    loadingIndicator.SetActive(false);
                });
        }

        /// <summary>
        /// Creates one crate item per loot crate, in static data order, with no account filtering.
        /// </summary>
        private void PopulateDailyCrate()
        {
            var cratePanel = storePageData[(int)StorePage.CRATE].content;

            GameObject cratePackItem = null;

            for (int i = 0; i < SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.lootCrates.Count; i++)
            {
                cratePackItem = Instantiate(crateItemPrefab, cratePanel);
                var storeItem = cratePackItem.GetComponent<StoreListItem>();
                if (storeItem != null)
                {
                    storeItem.InitCrateItem(SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.lootCrates[i]);
                }
            }
        }

        /// <summary>
        /// Builds two category blocks on the currency page: gold, holding the currencyPacks
        /// entries, then dynore, holding the inAppPurchases entries. Items go into each category's
        /// grid rather than straight into the page.
        /// </summary>
        private void PopulateCurrencyPacks()
        {
            var currencyPanel = storePageData[(int)StorePage.CURRENCY].content;

            var goldTab = Instantiate(currencyCategoryPrefab, currencyPanel).GetComponent<StoreCurrencyCategory>();
            goldTab.Init(Currency.Gold);

            GameObject currencyPackObject = null;

            for (int i = 0; i < SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.currencyPacks.Count; i++)
            {
                currencyPackObject = Instantiate(currencyItemPrefab, goldTab.GetComponent<StoreCurrencyCategory>().grid.transform);
                var storeItem = currencyPackObject.GetComponent<StoreListItem>();
                if (storeItem != null)
                {
                    storeItem.InitCurrencyPack(SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.currencyPacks[i]);
                }
            }

            var dynoreTab = Instantiate(currencyCategoryPrefab, currencyPanel).GetComponent<StoreCurrencyCategory>();
            dynoreTab.Init(Currency.Dynore);

            // Dynore entries go through the real-money initialiser, while gold entries use the
            // currency pack one.
            for (int i = 0; i < SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.inAppPurchases.Count; i++)
            {
                currencyPackObject = Instantiate(currencyItemPrefab, dynoreTab.GetComponent<StoreCurrencyCategory>().grid.transform);
                var storeItem = currencyPackObject.GetComponent<StoreListItem>();
                if (storeItem != null)
                {
                    storeItem.InitRealMoneyPack(SingletonScriptableObjectWithPath<StaticData>.Instance.allInAppPurchases.inAppPurchases[i]);
                }
            }
        }

        /// <summary>
        /// Runs the daily countdown before the subscription label, once per frame.
        /// </summary>
        void Update()
        {
            UpdateDailyDeals();
            UpdateSubscription();
        }

        /// <summary>
        /// Hides the expiry label and stops when no subscription is active; otherwise shows the
        /// label and writes the remaining time. The local expiry here is the subscription's end
        /// time, separate from the daily deal field.
        /// </summary>
        private void UpdateSubscription()
        {
            if (!AccountManager.Current.subscription.IsActive())
            {
                if (subscriptionExpiry.gameObject.activeInHierarchy)
                {
                    subscriptionExpiry.gameObject.SetActive(false);
                }
                return;
            }
            else
            {
                if (!subscriptionExpiry.gameObject.activeInHierarchy)
                {
                    subscriptionExpiry.gameObject.SetActive(true);
                }
            }

            string expirationText = string.Empty;
            UDateTime now = PlayerTime.Now;
            UDateTime expiry = AccountManager.Current.subscription.expiry;
            // The format depends on the time left. Above four days, "dd" gives zero-padded whole
            // days (5 days becomes "05"); from one to four days it gives text such as "2d 3h";
            // under a day it gives "05:07:09". Once now passes the end, the text is set empty
            // while the label stays visible.
            if (now < expiry)
            {
                TimeSpan timeRemaining = TimeSpan.FromMilliseconds(expiry.Milliseconds - now.Milliseconds);
                if (timeRemaining.Days > 4)
                {
                    expirationText = "SUBSCRIPTION_EXPIRES".Localize_Get() + " " + timeRemaining.ToString("dd") + " " + "DAYS".Localize_Get();
                }
                else if (timeRemaining.Days >= 1)
                {
                    expirationText = String.Format("{0} {1:%d}d {2:%h}h", "SUBSCRIPTION_EXPIRES".Localize_Get(), timeRemaining, timeRemaining);
                }
                else
                {
                    expirationText = String.Format("{0} {1}", "SUBSCRIPTION_EXPIRES".Localize_Get(), timeRemaining.ToString(@"hh\:mm\:ss"));
                }
            }
            subscriptionExpiry.text = expirationText;
        }

        private void UpdateDailyDeals()
        {
            // Skipped until deals have loaded, and while they are stale.
            if (expiry == 0 || dailyDealsExpired)
                return;

            UDateTime now = PlayerTime.Now;
            string dealExpiry = "EXPIRED".Localize_Get();
            if (now.Milliseconds < expiry.Milliseconds)
            {
                TimeSpan timeRemaining = TimeSpan.FromMilliseconds(expiry.Milliseconds - now.Milliseconds);

                // One day or more shows, for example, "1d 4h" for 28 hours; less than a day shows
                // hh:mm:ss.
                if (timeRemaining.Days >= 1)
                {
                    dealExpiry = String.Format("{0} {1:%d}d {2:%h}h", "RESETS_IN".Localize_Get(), timeRemaining, timeRemaining);
                }
                else
                {
                    dealExpiry = String.Format("{0} {1}", "RESETS_IN".Localize_Get(), timeRemaining.ToString(@"hh\:mm\:ss"));
                }
            }
            else
            {
                // Reaching expiry leaves the label at the localized EXPIRED text and marks the
                // list stale, which stops this countdown until the reload finishes.
                dailyDealsExpired = true;
            }

            dailyReset.text = dealExpiry;

            // Purchases on the current daily items are disabled before the reload requests a new
            // list.
            if (dailyDealsExpired)
            {
                var featuredPanel = storePageData[(int)StorePage.DAILY].content;
                for (int i = 0; i < featuredPanel.childCount; i++)
                {
                    var storeItem = featuredPanel.GetChild(i).GetComponent<StoreListItem>();
                    if (storeItem != null)
                    {
                        storeItem.DisablePurchase();
                    }
                }
                PopulateDailyDeal();
            }
        }

        /// <summary>
        /// When the page is reported as viewed, logs the account's current daily deals, serialized
        /// as a JSON array under daily_deals; false does nothing.
        /// </summary>
        public void DailyDealViewed(bool isViewed)
        {
            if (isViewed)
            {
                var dailyDealsList = AccountManager.Current.dailyDeals.dailies;
                JArray dailyDealsJSON = JArray.FromObject(dailyDealsList);
                JObject analyticsData = new JObject();
                analyticsData.Add("daily_deals", dailyDealsJSON);
                RentaLia.BI.Metrics.LogEvent("store_view_daily_deal", analyticsData, RentaLia.BI.MetricsPriority.Normal);
            }
        }
    }
}
