/*
 * Shows a crate's localized name, icon and key progress. Refresh chooses between a key-count bar
 * and an unlock button.
 */
using Localization;
using DalleNia;
using DalleNia.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CrateButton : MonoBehaviour
{
    public Text NameLabel;
    public Text TimerLabel;
    public Text KeyLabel;
    public GameObject UnlockButton;
    public Image crateImg;
    public CrateStatic StaticData { get; private set; }

    public void Init(CrateStatic crateStatic)
    {
        // A null crate is stored, but the labels stay as they were and Refresh is skipped.
        StaticData = crateStatic;
        if (StaticData != null)
        {
            NameLabel.text = string.Format("CRATE_{0}", StaticData.Type).Localize_Get();
            crateImg.sprite = StaticData.viewData.icon;

            CrateData Game_data = StaticData.getGameData(AccountManager.Current.level);

            Refresh();
        }
    }
    public void Refresh()
    {
        // The crate counts as locked only when it needs keys and the account has fewer than
        // required. StaticData must be set before this runs.
        bool locked = StaticData.IsLockedCrate() && AccountManager.Current.KeyCount() < StaticData.NumKeysRequired;

        if (locked)
        {
            KeyLabel.text = new LocalizedString("MENU_KEY_COUNT", AccountManager.Current.KeyCount(), StaticData.NumKeysRequired);
            KeyLabel.gameObject.SetActive(true);
            // For example, 2 of 5 keys fills the slider to 0.4. The first Slider found among the
            // children is used.
            GetComponentInChildren<Slider>().value = (float)AccountManager.Current.KeyCount() / StaticData.NumKeysRequired;
            UnlockButton.gameObject.SetActive(false);
        }
        else
        {
            GetComponentInChildren<Slider>().value = 1;

            UnlockButton.SetActive(true);
            KeyLabel.gameObject.SetActive(false);
        }
    }

    public void Open()
    {

    }
}
