/*
 * Shows one daily reward crate: its icon, amount, tooltip, selected frame and collected check
 * mark. Collected tints the listed graphics with the collected color.
 */
using DLC;
using DalleNia.Shared;
using DalleNia.Tooltips;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
    public class DailyReward : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI amountLabel;

        [SerializeField]
        private Image checkMark;

        [SerializeField]
        private Image selected;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private GameObject amountObj;

        [SerializeField]
        private Graphic[] fadeGraphics;

        public CrateStatic Crate { get; private set; }

        public bool Selected { get; private set; }

        public void Init(CrateStatic crate, bool selected, bool collected)
        {
            Crate = crate;
            this.selected.gameObject.SetActive(selected);
            Selected = selected;
            checkMark.gameObject.SetActive(collected);

            CrateData gameData = crate.getGameData(AccountManager.Current.level);

            // Without a crate icon, the existing sprite is kept.
            if (crate.viewData.icon != null)
            {
                this.icon.sprite = crate.viewData.icon;
            }
            // Locked crates show no amount.
            amountObj.SetActive(!crate.IsLockedCrate());
            // Tests the label's own active flag, not whether it is visible in the hierarchy.
            if(amountLabel.gameObject.activeSelf)
                amountLabel.text = crate.Amount.ToString();
            DalleNiaTooltip.AddTooltip(gameObject, crate.GetToolTipText(), null);

            if (collected) Collected();
        }

        public void Collected()
        {
            foreach (var graphic in fadeGraphics)
            {
                // A duration of zero applies the tint at once. useAlpha set to false leaves each
                // graphic's alpha unchanged.
                graphic.CrossFadeColor(GameConstants.COLOR_COLLECTED, 0, true, false);
            }
            checkMark.gameObject.SetActive(true);
        }
    }
}
