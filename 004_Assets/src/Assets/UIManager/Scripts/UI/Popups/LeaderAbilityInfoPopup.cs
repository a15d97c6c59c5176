/*
 * Fills in and places a tooltip-style popup for an ability, built either from a trigger ability
 * button or from a unit's base ability. Both Init overloads set AbilityData, write the name and
 * description texts, call PopulateStats to add one stat row per valid stat under statHolderObj,
 * and finish with UpdatePosition. UpdatePosition turns a screen-pixel point into canvas units and
 * offsets the popup beside and above it. It then clamps the popup inside the canvas and slides the
 * arrow down when the popup had to be raised.
 */
using UnityCommon.Singleton;
using SOLVEDEX;
using DG.Tweening;
using DalleNia.Assets.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization;
using DalleNia.UI.Menus;
using Game.Util;
using DalleNia.State;

namespace DalleNia.UI.Popups
{
    public class LeaderAbilityInfoPopup : ModInfoPopup
    {
        protected float defaultPopupHeight;

        /// <summary>
        /// Unlocked buttons show the ability's own text and stats; locked ones only get fixed
        /// localized title and description keys.
        /// </summary>
        public void Init(TriggerAbilityButton button, Vector2 position)
        {
            defaultPopupHeight = layoutObj.GetComponent<RectTransform>().rect.height;

            // The stat holder is hidden first; PopulateStats shows it again only if at least one
            // row is created.
            statHolderObj.SetActive(false);
            if (button.Unlocked)
            {
                // Deploy and super abilities take both name and description from the button's
                // ability data.
                if (button.type == TriggerAbilityButton.TriggerAbilityType.DEPLOY_BONUS || button.type == TriggerAbilityButton.TriggerAbilityType.SUPER_ABILITY)
                {
                    AbilityData = button.GameData;
                    if (abilityName != null)
                    {
                        abilityName.text = AbilityData.Name;
                    }
                    if (abilityDesc != null)
                    {

                        // A minion line appears only when the ability spawns a unit (non-zero
                        // spawnUnitId) and GameAbilityData.Attack rejects its attack type; AOE
                        // spawns keep the line hidden.
                        if (AbilityData.spawnUnitId != 0 && !GameAbilityData.Attack(AbilityData.attackType))
                        {
                            var unitData = ModStatBase.GetSpawnedUnit(AbilityData);
                            minionInfoObj.SetActive(unitData.unitType != GameUnitData.UnitType.AOE);

                            if (unitData.unitType != GameUnitData.UnitType.AOE)
                            {
                                minionName.text = ((UnitName)unitData.ID).ToString().Localize_Get();

                            }
                        }
                        else
                        {
                            minionInfoObj.SetActive(false);
                        }

                        // The description is a localized template filled with the localized button
                        // type name and the ability description.
                        abilityDesc.text = (string)new LocalizedString("LEADER_ABILITY_DESC", new object[] { button.type.ToString().Localize_Get(), AbilityData.Description });
                    }

                    PopulateStats();
                }
                else if (button.type == TriggerAbilityButton.TriggerAbilityType.LEADER_BONUS)
                {
                    if (abilityName != null)
                    {
                        abilityName.text = button.leaderStatic.Name;
                    }

                    AbilityData = button.GameData;

                    if (abilityDesc != null)
                    {
                        if (AbilityData != null && AbilityData.spawnUnitId != 0 && !GameAbilityData.Attack(AbilityData.attackType))
                        {
                            var unitData = ModStatBase.GetSpawnedUnit(AbilityData);
                            minionInfoObj.SetActive(unitData.unitType != GameUnitData.UnitType.AOE);

                            if (unitData.unitType != GameUnitData.UnitType.AOE)
                            {
                                minionName.text = ((UnitName)unitData.ID).ToString().Localize_Get();

                            }
                        }
                        else
                        {
                            minionInfoObj.SetActive(false);
                        }

                        abilityDesc.text = (string)new LocalizedString("LEADER_ABILITY_DESC", new object[] { button.type.ToString().Localize_Get(), button.leaderStatic.Description });
                    }

                    if (AbilityData != null)
                    {
                        PopulateStats();
                    }
                }
            }
            else
            {
                // Only deploy and leader types have locked texts; for a locked super ability the
                // texts are left unchanged.
                if (button.type == TriggerAbilityButton.TriggerAbilityType.DEPLOY_BONUS)
                {
                    abilityName.text = (string)new LocalizedString("DEPLOY_ABILITY_LOCKED");
                    abilityDesc.text = (string)new LocalizedString("DEPLOY_ABILITY_LOCKED_DESC");
                }
                else if (button.type == TriggerAbilityButton.TriggerAbilityType.LEADER_BONUS)
                {
                    abilityName.text = (string)new LocalizedString("LEADER_ABILITY_LOCKED");
                    abilityDesc.text = (string)new LocalizedString("LEADER_ABILITY_LOCKED_DESC");
                }
            }

            // Positioning runs after the texts are set because UpdatePosition rebuilds the layout
            // to measure the popup's final size.
            UpdatePosition(position);
        }

        /// <summary>
        /// The ability is looked up by the unit's base ability id, level and rarity. With a null
        /// unit nothing is filled in and only the position is updated.
        /// </summary>
        public void Init(GameUnitData unitData, Vector2 position)
        {
            defaultPopupHeight = layoutObj.GetComponent<RectTransform>().rect.height;

            UnitData = unitData;
            AbilityData = UnitData != null ? GameAbilityData.Get(UnitData.baseAbilityId, UnitData.level, UnitData.rarity) : null;
            statHolderObj.SetActive(false);
            if (UnitData != null)
            {
                if (abilityName != null)
                {
                    abilityName.text = AbilityData.Name;
                }
                if (abilityDesc != null)
                {
                    abilityDesc.text = AbilityData.Description;
                }
                PopulateStats();
            }

            UpdatePosition(position);
        }

        protected override void PopulateStats()
        {
            float visibleStats = 0;
            for (int i = 0; i < stats.Length; i++)
            {
                // Each stat object decides from the ability data whether it applies; invalid stats
                // produce no row.
                ModStatBase.ModStatInfo info = stats[i].GetInfo(AbilityData);

                if (info.valid)
                {
                    GameObject obj = Instantiate(modStatPrefab);
                    obj.transform.SetParent(statHolderObj.transform, false);
                    obj.transform.localScale = Vector3.one;
                    UIModStat modStat = obj.GetComponent<UIModStat>();
                    modStat.Init(info, upgradeable);

                    //Show the stats box if you're showing at least 1 stat
                    visibleStats += 1;
                }
            }
            statHolderObj.SetActive(visibleStats > 0);
        }

        /// <summary>
        /// position arrives in screen pixels and leaves as an anchored position inside this
        /// object's rect.
        /// </summary>
        private void UpdatePosition(Vector2 position)
        {
            //compensate for pixel density
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutObj.transform as RectTransform);
            RectTransform canvasRect = GetComponent<RectTransform>();
            RectTransform popupRect = layoutObj.GetComponent<RectTransform>();

            // This converts screen pixels to canvas units: with a 1920-wide canvas on a 960-pixel
            // screen, x = 240 becomes 480.
            position = new Vector2((canvasRect.rect.width * position.x) / Screen.width, (canvasRect.rect.height * position.y) / Screen.height);

            //margin offset
            Vector2 offsetAsWaste = new Vector2(0, 128.0f);

            //make position relative to anchored corner
            Vector2 localPos = position;
            // Subtracting half the canvas size makes the point relative to the canvas centre, so
            // 480 becomes -480 in that example.
            localPos.x -= canvasRect.rect.width / 2;
            localPos.y -= canvasRect.rect.height / 2;

            //if in the left half, position on right side
            if (position.x < canvasRect.rect.width / 2)
            {
                // Points in the left half push the popup right by half its width so it opens
                // beside the point rather than centred on it; the x margin is zero.
                localPos.x = localPos.x + (popupRect.rect.width / 2 + offsetAsWaste.x);
            }

            // The 128-unit margin lifts the popup above the point.
            localPos.y = localPos.y + offsetAsWaste.y;
            // This is applied once before clamping so that localPosition below reflects the new
            // placement.
            popupRect.anchoredPosition = localPos;

            // The limits are the canvas rect minus the popup rect's own min and max corners, which
            // keeps every edge of the popup inside the canvas.
            localPos.x = Mathf.Clamp(popupRect.localPosition.x, (canvasRect.rect.min - popupRect.rect.min).x, (canvasRect.rect.max - popupRect.rect.max).x);
            localPos.y = Mathf.Clamp(popupRect.localPosition.y, (canvasRect.rect.min - popupRect.rect.min).y, (canvasRect.rect.max - popupRect.rect.max).y);
            // If the popup sat below the bottom limit, the clamp raises it. shift is that negative
            // distance, and moving the arrow down by it and half its height keeps the arrow near
            // the original point.
            if (popupRect.localPosition.y < (canvasRect.rect.min - popupRect.rect.min).y)
            {
                float shift = popupRect.localPosition.y - (canvasRect.rect.min - popupRect.rect.min).y;
                arrowObj.transform.localPosition = new Vector3(arrowObj.transform.localPosition.x, arrowObj.transform.localPosition.y + shift - (arrowObj.GetComponent<RectTransform>().rect.height / 2));
            }
            // The second assignment applies the clamped position.
            popupRect.anchoredPosition = localPos;
        }
    }
}
