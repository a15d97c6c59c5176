/*
 * Shows one stat row (name, value and icon) from a ModStatBase.ModStatInfo, can preview a "+N"
 * level or rarity upgrade, and can animate the value counting up to its upgraded number. Init must
 * run first, because GetUpgradeValue, Upgrade and ShowUpgradeStats all read the statInfo it
 * stores. Upgrade amounts come from the first space-separated token of the info's string values.
 * Empty swaps the row for its placeholder, and clicks on the info button are passed on through
 * infoButtonClicked with the row itself as the argument.
 */
using System.Collections;
using DalleNia.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus {
    public class UIModStat : MonoBehaviour {
        /// <summary>
        /// Colour for upgrade highlights; no code in this class reads it.
        /// </summary>
        private Color UPGRADE = new Color32(156, 255, 177, 255);

        [SerializeField] private GameObject upgradeObj;
        [SerializeField] private GameObject activeObj;
        [SerializeField] private GameObject emptyObj;
        [SerializeField] private Image icon;
        [SerializeField] private Image imageBacking;
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private TextMeshProUGUI valueLabel;
        [SerializeField] private TextMeshProUGUI upgradeLabel;

        public System.Action<UIModStat> infoButtonClicked;

        public Button infoButton;
        /// <summary>
        /// Follows showMoreInfo, since Init sets the info button's active state from that flag.
        /// </summary>
        public bool ShowInfoButton => infoButton.gameObject.activeSelf;

        public ModStatBase.ModStatInfo statInfo;
        public Transform popupPosition;

        public GameUnitData SpawnedUnitData { get; private set; }

        public void Init(ModStatBase.ModStatInfo info, bool showUpgrade = false) {
            statInfo = info;
            titleLabel.text = info.name;
            valueLabel.text = info.value;
            icon.sprite = info.stat.icon;

            infoButton.gameObject.SetActive(info.showMoreInfo);
            if (info.showMoreInfo) {
                // When showMoreInfo is false, this is skipped and SpawnedUnitData keeps whatever
                // value it held before.
                SpawnedUnitData = info.spawnedUnitData;
            }

            // The level upgrade is shown only if the caller asks for it and the info has a
            // non-empty levelUpgradeValue.
            if (showUpgrade && !string.IsNullOrEmpty(info.levelUpgradeValue)) {
                upgradeLabel.text = string.Format("+{0}", info.levelUpgradeValue);
                upgradeLabel.gameObject.SetActive(true);
                
                // upgradeObj is only switched on here; the else branch leaves it as it is.
                upgradeObj.SetActive(showUpgrade);
            } else {
                upgradeLabel.text = string.Empty;
                upgradeLabel.gameObject.SetActive(false);
            }
        }

        public void Empty() {
            activeObj.SetActive(false);
            emptyObj.SetActive(true);
        }

        public void OnInfoButtonClick() {
            infoButtonClicked?.Invoke(this);
        }

        /// <summary>
        /// Reads the number at the start of the level or rarity upgrade string, for example "5 dmg"
        /// gives 5. It returns 0 when that string is null or its first token does not parse.
        /// </summary>
        public float GetUpgradeValue(bool upgradeRarity) {
            float value = 0.0f;

            if (!upgradeRarity && statInfo.levelUpgradeValue != null) {
                float.TryParse(statInfo.levelUpgradeValue.Split(' ')[0], out value);
            }
            else if (upgradeRarity && statInfo.rarityUpgradeValue != null) {
                float.TryParse(statInfo.rarityUpgradeValue.Split(' ')[0], out value);
            }

            return value;
        }
        
        /// <summary>
        /// Coroutine that counts valueLabel up from the current value to current plus upgrade. Each
        /// frame, time grows by deltaTime up to 1, and the value is lerped toward the target by
        /// that fraction. Once time reaches 1, Lerp returns the target exactly and the loop ends.
        /// For example, a value of 10 with an upgrade of 5 counts up to 15.
        /// </summary>
        public IEnumerator Upgrade(bool upgradeRarity) {
            float value = 0.0f;
            float upgradeValue = 0.0f;
            float.TryParse(statInfo.value.Split(' ')[0], out value);

            float time = 0.0f;

            upgradeValue = GetUpgradeValue(upgradeRarity);
            // The "+N" label is hidden before counting starts, whether or not there is an upgrade.
            upgradeLabel.gameObject.SetActive(false);
            if (upgradeValue != 0) {
                upgradeValue += value;
                while (value != upgradeValue) {
                    time = Mathf.Min(time + Time.deltaTime, 1.0f);
                    value = Mathf.Lerp(value, upgradeValue, time);
                    valueLabel.text = string.Format(statInfo.displayFormat, Mathf.RoundToInt(value).Format());
                    yield return null;
                }
            
                // Writes the exact target one last time, using the same rounding and displayFormat
                // as the loop.
                valueLabel.text = string.Format(statInfo.displayFormat, Mathf.RoundToInt(upgradeValue).Format());
            } else {
                // With no upgrade, the coroutine yields once and ends with the label unchanged.
                yield return false;
            }
        }

        public void ShowUpgradeStats(bool show, bool rarity = false) {
            var upgradeValue = !rarity ? statInfo.levelUpgradeValue : statInfo.rarityUpgradeValue;
            
            upgradeLabel.gameObject.SetActive(string.IsNullOrEmpty(upgradeValue) ? false : show);
            // The label needs a non-empty upgrade value, but upgradeObj also stays eligible when
            // showMoreInfo is set.
            upgradeObj.SetActive((string.IsNullOrEmpty(upgradeValue) && !statInfo.showMoreInfo) ? false : show);
            
            // Runs after the active state is set, so the text is cleared whenever the label ended
            // up hidden.
            upgradeLabel.text = !upgradeLabel.gameObject.activeSelf ? string.Empty : string.Format("+{0}", upgradeValue);
        }
    }
}
