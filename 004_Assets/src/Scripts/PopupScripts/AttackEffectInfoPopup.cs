/*
 * Info popup for attack effects. Init stores the ability data and builds the stat rows directly,
 * without calling the base Init. PopulateStats adds one row for each stat that is valid for the
 * ability. It then resizes the stat holder, the layout box and the whole popup by the number of
 * rows, counting three stats per row.
 */
using Ninject;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups.States;
using UnityEngine;

namespace DalleNia.UI.Popups
{
    public class AttackEffectInfoPopup : ModInfoPopup
    {
        public override void Init(GameAbilityData abilityData)
        {
            AbilityData = abilityData;
            PopulateStats();
        }

        protected override void PopulateStats()
        {
            float numStats = 0;
            for (int i = 0; i < stats.Length; ++i) {
                ModStatBase.ModStatInfo statInfo = stats[i].GetInfo(AbilityData);

                if (statInfo.valid) {
                    GameObject uiStatInfo = GameObject.Instantiate(modStatPrefab);
                    uiStatInfo.transform.SetParent(statHolderObj.transform, false);
                    uiStatInfo.transform.localScale = Vector3.one;
                    var statScript = uiStatInfo.GetComponent<UIModStat>();
                    statScript.Init(statInfo, upgradeable);
                    ++numStats;
                }
            }

            // With no valid stats the holder is hidden, but the resizing below still runs.
            statHolderObj.SetActive(numStats > 0);

            // resize box
            RectTransform statsRect = statHolderObj.GetComponent<RectTransform>();
            // numStats / 3 is rounded, not floored. For example, 4 stats give 1.33, which rounds
            // to 1, for a height of 190; 5 stats give 1.67, which rounds to 2, for a height of
            // 285.
            statsRect.sizeDelta = new Vector2(statsRect.sizeDelta.x, 95 + 95 * Mathf.RoundToInt(numStats / 3));
            RectTransform boxRect = layoutObj.GetComponent<RectTransform>();
            boxRect.sizeDelta = new Vector2(boxRect.sizeDelta.x, 145 + 95 * Mathf.RoundToInt(numStats / 3));
            RectTransform popupRect = GetComponent<RectTransform>();
            // Example: 5 stats with no minion info give 55 + 95 × 2 = 245 added to the default
            // height. 3 stats add only 55.
            float heightIncrease = (minionInfoObj != null && minionInfoObj.activeSelf ? 50 : 0) + (numStats > 2 ? 55 : 0) + (numStats > 4 ? 95 * Mathf.RoundToInt(numStats / 3) : 0);
            popupRect.sizeDelta = new Vector2(popupRect.sizeDelta.x, defaultRectTransformHeight + heightIncrease);
        }
    }
}
