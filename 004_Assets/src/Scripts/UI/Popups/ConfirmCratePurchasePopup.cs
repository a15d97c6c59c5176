/*
 * Shows a confirmation popup for buying a crate and, once confirmed, sends the purchase command.
 * Init takes the crate from the popup state and fills the two entry grids from the crate's data
 * for the player's current level. It also sets the price, the icons, the name and a
 * guaranteed-or-chance heading. Each grid row is a clone of entryTemplate made through
 * templateHelper, which Awake sets up before Init runs. PurchaseCrate reads the crateData that
 * Init stored, so Init must be called first.
 */
using RentaLia.Client.Commands;
using Localization;
using System.Linq;
using DalleNia.Server;
using DalleNia.UI.Popups.States;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityCommon.Singleton;

namespace DalleNia.UI.Popups
{
    public class ConfirmCratePurchasePopup : PopupBehaviour<ConfirmCratePurchasePopupState>
    {
        public GameObject entryTemplate;
        public TextMeshProUGUI crateNameText;
        public TextMeshProUGUI chanceText;
        public TextMeshProUGUI priceText;
        public Image costIcon;
        public Image crateIcon;
        public RectTransform contains;
        public RectTransform chance;
        public Sprite techFrame;
        public Sprite currencyIcon;
        public Sprite heroIcon;
        public Sprite advancementIcon;

        /// <summary>
        /// Set by Init from the state and read by the grid fillers and PurchaseCrate, so it is null
        /// until Init runs.
        /// </summary>
        private PurchasableCrateStatic crateData;
        private TemplateHelper templateHelper;

        private void Awake()
        {
            // Registering the template in Awake means it is ready before Init clones it for each
            // grid row.
            templateHelper = new TemplateHelper(transform);
            templateHelper.Register(entryTemplate);
        }

        public override void Init(ConfirmCratePurchasePopupState state)
        {
            base.Init(state);

            crateData = state.Crate;

            PopulateGrids();

            priceText.text = crateData.gameData.amount.ToString();
            crateIcon.sprite = crateData.gameData.crate.viewData.icon;

            crateNameText.text = crateData.viewData.name.Localize_Get();

            // The heading reads GUARANTEED only when one of the two token rates equals exactly 1f,
            // so a rate of 0.99 falls through to CHANCE. The level-specific data is looked up once
            // for each rate.
            if (crateData.gameData.crate.getGameData(AccountManager.Current.level).CharacterTokenRate == 1f ||
                crateData.gameData.crate.getGameData(AccountManager.Current.level).NewCharacterTokenRate == 1f)
            {
                chanceText.text = "GUARANTEED".Localize_Get();
            }
            else
            {
                chanceText.text = "CHANCE".Localize_Get();
            }
        }

        /// <summary>
        /// The layout depends on the level's guaranteed rewards. With none, it adds a currency row
        /// and a tech row to contains and a character token row to chance. Otherwise it adds one
        /// row per guaranteed reward to contains and leaves chance empty, so three guaranteed
        /// rewards give three rows, each showing the level's SoftCurrency amount.
        /// </summary>
        private void PopulateGrids()
        {
            var data = crateData.gameData.crate.getGameData(AccountManager.Current.level);

            if (data.GuaranteedRewards.Count == 0)
            {
                AddContainingItems(data, contains);
                AddChanceItems(data, chance);
            }
            else
            {
                for (int i = 0; i < data.GuaranteedRewards.Count; i++)
                {
                    AddContainedItem(data, contains);
                }
            }
        }

        private void AddChanceItems(DalleNia.Shared.CrateData data, Transform parent)
        {
            var newEntry = templateHelper.Instantiate(entryTemplate, parent);

            var listitem = newEntry.GetComponent<StoreListItem>();

            // A row is filled only when the clone carries a StoreListItem; otherwise the clone
            // stays in the grid as the template left it.
            if (listitem != null)
            {
                listitem.itemName.text= "CHARACTER_TOKEN".Localize_Get();
                listitem.amount.text = ClientUtils.Format(data.TotalPossibleCharacterToken);
                listitem.icon.sprite = heroIcon;
            }
        }

        private void AddContainingItems(DalleNia.Shared.CrateData data, Transform parent)
        {
            var newEntry = templateHelper.Instantiate(entryTemplate, parent);
            var listitem = newEntry.GetComponent<StoreListItem>();

            if (listitem != null)
            {
                // The row's name comes from the first reward entry whose game data is a circuit,
                // and First throws if no such entry exists.
                listitem.itemName.text = StaticData.Instance.allRewards.rewards.First(x => x.gameData.IsCircuit()).viewData.name.Localize_Get();
                listitem.amount.text = ClientUtils.Format(data.SoftCurrency);
                listitem.icon.sprite = currencyIcon;
            }

            newEntry = templateHelper.Instantiate(entryTemplate, parent);
            listitem = newEntry.GetComponent<StoreListItem>();

            if (listitem != null)
            {
                listitem.itemName.text = "TECH".Localize_Get();
                listitem.amount.text = ClientUtils.Format(data.TotalSnapOns);
                listitem.icon.sprite = techFrame;
            }
        }

        /// <summary>
        /// Only the amount text is set, so the name and icon keep whatever the template holds.
        /// </summary>
        private void AddContainedItem(DalleNia.Shared.CrateData data, Transform parent)
        {
            var newEntry = templateHelper.Instantiate(entryTemplate, parent);

            var listitem = newEntry.GetComponent<StoreListItem>();

            if (listitem != null)
            {
                listitem.amount.text = ClientUtils.Format(data.SoftCurrency);
            }
        }

        public void PurchaseCrate()
        {
            // The command is stamped with the current player time and the ID of the purchasable
            // entry.
            ExecutionResult result = AccountManager.CommandQueue.Execute(new Server.PurchaseCommand(PlayerTime.Now, crateData.gameData.ID));
            if (result.ValidationCode == ValidationCodes.SUCCESS)
            {
                // The currency bar refresh and the loot scene load happen only when the purchase
                // left pending rewards on the account.
                if (AccountManager.Current.RewardsExist())
                {
                    UIManager.Instance.playerBar.UpdateSingleCurrency(crateData.gameData.payment);
                    UIManager.Instance.LoadScene("AwesomeLootScene");
                }
            }
            else if (result.ValidationCode == ValidationCodes.INSUFFICIENT_CURRENCY)
            {
                PopupManager.ShowInsufficientCurrencyPopup(crateData.gameData.payment);
            }

            // Reached for every result code, so the popup closes whether the purchase succeeded,
            // lacked currency or was refused for another reason.
            Close();
        }
    }
}
