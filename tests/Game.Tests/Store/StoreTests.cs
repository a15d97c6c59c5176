using System;
using System.Linq;
using System.Text.RegularExpressions;
using DalleNia;
using DalleNia.Events;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using Game.Tests.Menus;
using Game.Tests.Startup;
using Localization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Store
{
    // The store, from the main menu as the player opens it (the player bar's "buy more"), against the game-server
    // stand-in: its tabs, buying with in-game currency through the confirm popups, and in-app purchases through the
    // billing stand-in, which answers unpaid unless the test itself approves one purchase.
    [Collection("Game")]
    public class StoreTests
    {
        readonly GameStart game;

        public StoreTests(GameStart game)
        {
            this.game = game;
            Assert.True(game.started, game.Log);
        }

        static DalleNia.StaticData Data { get { return DalleNia.StaticData.Instance; } }

        static bool Run(Func<bool> until, float seconds = 10f) { return PlayerLoop.RunUntil(until, seconds); }

        // The crate popup's purchase button.
        static Button Buy(ConfirmCratePurchasePopup popup)
        {
            return popup.transform.Find("purchaseButton").GetComponent<Button>();
        }

        // The store as the player bar's "buy more" opens it from the menu the player is on (the main menu after the
        // start), once the popups in front are dismissed (the back button closes each once it has opened); its
        // transition done.
        static StoreMenu OpenStore()
        {
            var popups = PopupManager.Instance.popupContentRoot;
            Assert.True(Run(() =>
            {
                var open = popups.GetComponentsInChildren<PopupBehaviourBase>();
                foreach (var popup in open.Where(p => p.CanClose)) popup.Close();
                return open.Length == 0;
            }), string.Join(", ", popups.GetComponentsInChildren<PopupBehaviourBase>().Select(p => p.name)));
            Ui.Click(Ui.Bar("BuyCircuits"));
            return Ui.Menu<StoreMenu>();
        }

        static RectTransform Page(StoreMenu store, int page)
        {
            Ui.Click(store.storePageData[page].tab.Button);
            Assert.Same(store.storePageData[page].tab, store.storeTabs.SelectedTab);
            Assert.True(store.storePageData[page].content.gameObject.activeSelf);
            return store.storePageData[page].content;
        }

        static string[] Names<T>(Component page, Func<T, TMPro.TMP_Text> name) where T : Component
        {
            return page.GetComponentsInChildren<T>().Select(i => name(i).text).ToArray();
        }

        // The server's record once it holds what the client did (read five times a second).
        PlayerConfig Agreed(Func<PlayerConfig, bool> done)
        {
            PlayerConfig record = null;
            float next = 0f;
            Assert.True(Run(() =>
            {
                if (Time.unscaledTime < next) return false;
                next = Time.unscaledTime + 0.2f;
                return done(record = Ui.Record(game));
            }, 15f), game.Log);
            return record;
        }

        static void Done(RSG.IPromise promise)
        {
            bool done = false;
            promise.Then(() => done = true);
            Assert.True(Run(() => done, 15f));
        }

        // The game's operators send the player a reward by mail (the server holds it); the player collects it.
        void Gift(int rewardId, int amount)
        {
            ulong id = Ui.Mail(game, "Gift", rewardId, amount);
            var mail = AccountManager.Current.mailbox.mailMessages.Where(m => m.ID == id).ToList();
            Assert.Single(mail);
            Done(AccountManager.CommandQueue.Execute(new CollectMailCommand(mail, PlayerTime.Now), true).Promise);
        }

        // A popup once it has opened (its animation done) and the player has read it (the popup manager shows no new
        // popup within half a second of the last).
        T Popup<T>() where T : PopupBehaviourBase
        {
            T popup = null;
            Assert.True(Run(() => (popup = PopupManager.Instance.popupContentRoot.GetComponentInChildren<T>()) != null && popup.CanClose), game.Log);
            Run(() => false, 0.5f);
            return popup;
        }

        [Fact]
        public void TheStoreShowsTheShippedItemsOnItsTabs()
        {
            var store = OpenStore();
            var iap = Data.allInAppPurchases;

            var currency = store.storePageData[3].content;
            Assert.Same(store.storePageData[3].tab, store.storeTabs.SelectedTab);
            Assert.True(currency.gameObject.activeSelf);
            var categories = currency.GetComponentsInChildren<StoreCurrencyCategory>();
            Assert.Equal(new[] { true, false }, categories.Select(c => c.goldHeader.activeSelf));
            Assert.Equal(iap.currencyPacks.Select(p => p.viewData.name.Localize_Get()), Names<StoreListItem>(categories[0], i => i.itemName));
            Assert.Equal(iap.currencyPacks.Select(p => p.gameData.amount.ToString()), Names<StoreListItem>(categories[0], i => i.costAmount));
            Assert.Equal(iap.inAppPurchases.Select(p => p.viewData.name.Localize_Get()), Names<StoreListItem>(categories[1], i => i.itemName));

            var featured = Page(store, 0);
            Assert.Equal(iap.subscriptions.Concat(iap.starterPacks).Select(p => p.viewData.name.Localize_Get()), Names<StoreFeatureItem>(featured, i => i.packName));

            var crates = Page(store, 2);
            Assert.Equal(iap.lootCrates.Select(c => c.viewData.name.Localize_Get()), Names<StoreListItem>(crates, i => i.itemName));
            Assert.Equal(iap.lootCrates.Select(c => c.gameData.amount.ToString()), Names<StoreListItem>(crates, i => i.costAmount));

            var daily = Page(store, 1);
            Assert.True(Run(() => daily.GetComponentsInChildren<StoreListItem>().Length > 0));
            var deals = AccountManager.Current.dailyDeals.dailies;
            Assert.NotEmpty(deals);
            Assert.Equal(deals.Count, daily.GetComponentsInChildren<StoreListItem>().Length);
            Assert.True(Run(() => store.dailyReset.text != ""));
            Assert.Matches("^" + Regex.Escape("RESETS_IN".Localize_Get()) + @" \d\d:\d\d:\d\d$", store.dailyReset.text);
        }

        // No store is reached, so no product has a store's price: each real-money pack shows the static data's.
        [Fact]
        public void TheCurrencyTabsRealMoneyPacksShowTheirStaticDataPrices()
        {
            var store = OpenStore();
            var packs = store.storePageData[3].content.GetComponentsInChildren<StoreCurrencyCategory>()[1];
            Assert.Equal(Data.allInAppPurchases.inAppPurchases.Select(p => "$" + p.gameData.storeInfo[0].storePrice), Names<StoreListItem>(packs, i => i.costAmount));
            Assert.All(Names<StoreListItem>(packs, i => i.costAmount), price => Assert.Matches(@"^\$\d+\.\d\d$", price));
        }

        [Fact]
        public void ACrateBoughtWithDynoreIsChargedAndItsLootShown()
        {
            var crate = Data.allInAppPurchases.lootCrates[0];
            Gift(2, crate.gameData.amount);
            var player = AccountManager.Current;
            long dynore = player.currencies[Currency.Dynore], gold = player.currencies[Currency.Gold];
            var item = Page(OpenStore(), 2).GetComponentsInChildren<StoreListItem>()[0];
            string loaded = null;
            EventManager.EventDelegate<SceneLoadedEvent> load = e => loaded = e.sceneName;
            EventManager.Instance.Subscribe(load);

            Ui.Click(item.purchaseButton);
            var popup = Popup<ConfirmCratePurchasePopup>();
            Assert.Equal(crate.viewData.name.Localize_Get(), popup.crateNameText.text);
            Ui.Click(Buy(popup));

            Assert.Equal(dynore - crate.gameData.amount, player.currencies[Currency.Dynore]);
            Assert.True(player.currencies[Currency.Gold] > gold);
            Assert.True(player.RewardsExist());
            Assert.True(Run(() => loaded != null), game.Log);
            Assert.Equal("AwesomeLootScene", loaded);
            var record = Agreed(r => r.currencies[Currency.Dynore] == player.currencies[Currency.Dynore]);
            Assert.Equal(player.currencies[Currency.Gold], record.currencies[Currency.Gold]);

            // The loot room's own scene is not in the project: back to the menus as after a battle.
            UIManager.Instance.LoadScene("Empty");
            Assert.True(Run(() => loaded == "Empty" && UIManager.MenuManager.ActiveMenuBehaviour is StoreMenu), game.Log);
            EventManager.Instance.Unsubscribe(load);
        }

        [Fact]
        public void ADailyDealBoughtWithGoldIsChargedGrantedAndShownCollected()
        {
            var daily = Page(OpenStore(), 1);
            Assert.True(Run(() => daily.GetComponentsInChildren<StoreDailyDealItem>().Length > 0, 15f));
            var player = AccountManager.Current;
            int i = player.dailyDeals.dailies.FindIndex(d => !d.claimed && Data.allInAppPurchases.GetDailyDeal(d.dailyDealID).gameData.payment == Currency.Gold);
            var deal = player.dailyDeals.dailies[i];
            int cost = Data.allInAppPurchases.GetDailyDeal(deal.dailyDealID).gameData.amount;
            Gift(1, cost);
            var item = daily.GetComponentsInChildren<StoreDailyDealItem>()[i];
            long gold = player.currencies[Currency.Gold];

            Ui.Click(item.purchaseButton);
            var popup = Popup<StoreConfirmTechPurchase>();
            Ui.Click(popup.purchaseButton);

            Assert.True(popup.Collected);
            Assert.True(player.dailyDeals.dailies[i].claimed);
            Assert.Equal(gold - cost + (Data.allRewards.Get(deal.rewardDataID).gameData.IsCircuit() ? deal.rewardAmount : 0), player.currencies[Currency.Gold]);
            Assert.True(Run(() => popup == null, 5f));
            Assert.Equal("BUTTON_COLLECTED".Localize_Get(), item.costAmount.text);
            Assert.False(item.purchaseButton.interactable);
            var record = Agreed(r => r.dailyDeals.dailies[i].claimed);
            Assert.Equal(player.currencies[Currency.Gold], record.currencies[Currency.Gold]);
            Assert.Equal(player.snapOns.Values.Sum(t => t.tokensCollected), record.snapOns.Values.Sum(t => t.tokensCollected));
        }

        [Fact]
        public void ACurrencyPackBoughtWithDynoreThroughItsConfirmPopupGivesItsGold()
        {
            var pack = Data.allInAppPurchases.currencyPacks[0].gameData;
            Gift(2, pack.amount);
            var player = AccountManager.Current;
            long dynore = player.currencies[pack.payment], gold = player.currencies[Currency.Gold];
            var item = Page(OpenStore(), 3).GetComponentsInChildren<StoreCurrencyCategory>()[0].GetComponentInChildren<StoreListItem>();

            Ui.Click(item.purchaseButton);
            var popup = Popup<StoreConfirmCurrencyPurchase>();
            Ui.Click(popup.purchaseButton);

            Assert.Equal(dynore - pack.amount, player.currencies[pack.payment]);
            Assert.Equal(gold + pack.rewards[0].amount, player.currencies[Currency.Gold]);
            Assert.True(Run(() => popup == null));
            var record = Agreed(r => r.currencies[pack.payment] == player.currencies[pack.payment]);
            Assert.Equal(player.currencies[Currency.Gold], record.currencies[Currency.Gold]);
        }

        // Each confirm popup (daily deal, crate, currency pack) closed with its close button buys nothing.
        [Fact]
        public void TheConfirmPopupsCloseWithTheirCloseButtonsAndBuyNothing()
        {
            var player = AccountManager.Current;
            var pack = Data.allInAppPurchases.currencyPacks[0].gameData;
            Gift(2, pack.amount);
            var store = OpenStore();
            var daily = Page(store, 1);
            Assert.True(Run(() => daily.GetComponentsInChildren<StoreDailyDealItem>().Length > 0, 15f));
            int i = player.dailyDeals.dailies.FindIndex(d => !d.claimed && Data.allInAppPurchases.GetDailyDeal(d.dailyDealID).gameData.payment == Currency.Gold);
            Gift(1, Data.allInAppPurchases.GetDailyDeal(player.dailyDeals.dailies[i].dailyDealID).gameData.amount);
            string before = Newtonsoft.Json.JsonConvert.SerializeObject(player.currencies);

            Ui.Click(daily.GetComponentsInChildren<StoreDailyDealItem>()[i].purchaseButton);
            Ui.Close(Popup<StoreConfirmTechPurchase>());
            Ui.Click(Page(store, 2).GetComponentsInChildren<StoreListItem>()[0].purchaseButton);
            var crate = Popup<ConfirmCratePurchasePopup>();
            Assert.Empty(crate.GetComponentsInChildren<StoreListItem>(true).SelectMany(row => row.GetComponentsInChildren<Button>(true))); // its rows only show
            Ui.Close(crate);
            Ui.Click(Page(store, 3).GetComponentsInChildren<StoreCurrencyCategory>()[0].GetComponentInChildren<StoreListItem>().purchaseButton);
            Ui.Close(Popup<StoreConfirmCurrencyPurchase>());

            Assert.False(player.dailyDeals.dailies[i].claimed);
            Assert.Equal(before, Newtonsoft.Json.JsonConvert.SerializeObject(player.currencies));
            Assert.Equal(before, Newtonsoft.Json.JsonConvert.SerializeObject(Ui.Record(game).currencies));
        }

        [Fact]
        public void APurchaseThePlayerCannotAffordIsRefusedWithTheStoresOffer()
        {
            var player = AccountManager.Current;
            var crate = Data.allInAppPurchases.lootCrates.Last();
            Assert.False(player.CanAfford(crate.gameData.payment, crate.gameData.amount));
            long dynore = player.currencies[Currency.Dynore];
            var store = OpenStore();
            var item = Page(store, 2).GetComponentsInChildren<StoreListItem>().Last();

            Ui.Click(item.purchaseButton);
            Ui.Click(Buy(Popup<ConfirmCratePurchasePopup>()));

            var refusal = Popup<ConfirmationPopup>();
            Assert.Equal("MENU_NOT_ENOUGH_DYNORE_TITLE", refusal.State.Title.TextId);
            Assert.Equal("Not enough Dynore", Ui.Get<TMPro.TMP_Text>(refusal, "titleText").text);
            Assert.Equal("You need more Dynore for this. Get more in the store?", Ui.Get<TMPro.TMP_Text>(refusal, "descriptionText").text);
            Assert.Equal(dynore, player.currencies[Currency.Dynore]);
            Assert.Equal(dynore, Ui.Record(game).currencies[Currency.Dynore]);
            Ui.Click(Ui.Get<Button>(refusal, "okBtn"));
            Assert.Same(store.storePageData[3].tab, store.storeTabs.SelectedTab);
        }

        // Rules.

        [Fact]
        public void ADailyDealIsSoldOnce()
        {
            var daily = Page(OpenStore(), 1);
            Assert.True(Run(() => daily.GetComponentsInChildren<StoreDailyDealItem>().Length > 0, 15f));
            var player = AccountManager.Current;
            var deal = player.dailyDeals.dailies.FirstOrDefault(d => !d.claimed && Data.allInAppPurchases.GetDailyDeal(d.dailyDealID).gameData.payment == Currency.Gold)
                ?? player.dailyDeals.dailies.First(d => d.claimed);
            int cost = Data.allInAppPurchases.GetDailyDeal(deal.dailyDealID).gameData.amount;
            Gift(1, 2 * cost);
            // StoreConfirmTechPurchase.Purchase, once and again.
            Func<PurchaseCommand> buy = () => new PurchaseCommand(PlayerTime.Now, deal.dailyDealID, deal.rewardDataID);
            if (!deal.claimed) Done(AccountManager.CommandQueue.Execute(buy(), false, false).Promise);
            long gold = player.currencies[Currency.Gold];

            Assert.Equal(ValidationCodes.INVALID_PURCHASE_ID, AccountManager.CommandQueue.Execute(buy(), false, false).ValidationCode);
            Assert.Equal(gold, player.currencies[Currency.Gold]);
        }

        [Fact]
        public void AnInAppPurchaseIsAnsweredUnpaidAndGrantsNothing()
        {
            var player = AccountManager.Current;
            var before = Newtonsoft.Json.JsonConvert.SerializeObject(player.currencies);
            var store = OpenStore();
            var failed = new System.Collections.Generic.List<string>();
            IAPStoreManager.Instance.PurchaseFail += failed.Add;

            Ui.Click(Page(store, 3).GetComponentsInChildren<StoreCurrencyCategory>()[1].GetComponentInChildren<StoreListItem>().purchaseButton);
            var starter = Page(store, 0).GetComponentsInChildren<StoreFeatureItem>().Last();
            Ui.Click(starter.purchaseButton);
            var confirm = Popup<ConfirmationPopup>();
            Ui.Click(Ui.Get<Button>(confirm, "purchaseBtn"));

            IAPStoreManager.Instance.PurchaseFail -= failed.Add;
            Assert.True(Run(() => confirm == null));
            Assert.Equal(new[] { Data.allInAppPurchases.inAppPurchases[0].gameData.productId, Data.allInAppPurchases.starterPacks[0].gameData.productId }, failed);
            Assert.Equal(before, Newtonsoft.Json.JsonConvert.SerializeObject(player.currencies));
            Assert.True(starter.purchaseButton.interactable);
        }

        [Fact]
        public void AnApprovedPurchaseTheServerCannotVerifyGrantsNothing()
        {
            var player = AccountManager.Current;
            var before = Newtonsoft.Json.JsonConvert.SerializeObject(player.currencies);
            var iap = Data.allInAppPurchases.inAppPurchases[0].gameData;
            var pack = Page(OpenStore(), 3).GetComponentsInChildren<StoreCurrencyCategory>()[1].GetComponentInChildren<StoreListItem>();
            string failed = null;
            Action<string> fail = id => failed = id;
            IAPStoreManager.Instance.PurchaseFail += fail;

            UnityPurchasing.TestApprovePurchase(iap.productId);
            Ui.Click(pack.purchaseButton);

            Assert.True(Run(() => failed != null, 15f), game.Log);
            Assert.Equal(iap.productId, failed);
            var desync = Popup<NotificationPopup>();
            Assert.Equal("SERVER_DESYNC", ((NotificationPopupState)desync.PopupState).Title.TextId);
            Assert.Equal(before, Newtonsoft.Json.JsonConvert.SerializeObject(player.currencies));
            Assert.Equal(before, Newtonsoft.Json.JsonConvert.SerializeObject(Ui.Record(game).currencies));

            // The popup's OK reloads the player and restarts the game (ResetHelper: the scenes "Empty" and "startup"),
            // which the stand-in player cannot do: the popup goes the popup manager's way, the error handler as before.
            PopupManager.Instance.PopPopup(desync);
            typeof(ServerErrorHandler).GetProperty("ShowingErrorPopup").SetValue(ServerErrorHandler.Instance, false);
            Assert.True(Run(() => desync == null));
            failed = null;
            Ui.Click(pack.purchaseButton);
            IAPStoreManager.Instance.PurchaseFail -= fail;
            Assert.Equal(iap.productId, failed);
        }
    }
}
