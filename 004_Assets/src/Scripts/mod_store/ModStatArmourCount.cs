/*
 * Builds the armour line for an ability's stats: the highest ARMOR_BUFF modifier among its status
 * effects. When the ability spawns a unit, the spawned chain is walked, and any ability with a
 * higher count becomes the source. The upgrade deltas come from that source at the next rarity and
 * the next level, and are shown only when positive.
 */
using DalleNia.State;
using FixMath.NET;
using Localization;
using UnityEngine;

namespace DalleNia.UI.Menus
{
    public class ModStatArmourCount : ModStatBase
    {
        /// <summary>
        /// Hold the last computed upgrade counts on the instance between calls.
        /// </summary>
        private int rarityUpgradeArmourCount;
        private int levelUpgradeArmourCount;

        public override ModStatInfo GetInfo(GameAbilityData ability)
        {	
            ModStatInfo info = base.GetInfo(ability);

            int count = 0;
            count = this.GetArmorCount(ability , count);

            if(ability.spawnUnitId != 0)
            {
                GameAbilityData spawnAbility = ModStatBase.GetSpawnedUnitAbility(ability);
                int spawnStatusEffectHP = count;
                while (spawnAbility != null)
                {
                    spawnStatusEffectHP = GetArmorCount(spawnAbility, spawnStatusEffectHP);
                    // GetArmorCount never returns less than the count passed in, so this is true
                    // only for a strictly higher armour. For example, count 2 and a spawned
                    // modifier 5 give count 5 and switch the source ability.
                    if (spawnStatusEffectHP > count)
                    {
                        count = spawnStatusEffectHP;
                        ability = spawnAbility;
                    }
                    spawnAbility = ModStatBase.GetSpawnedUnitAbility(spawnAbility);
                }
            }

            GameAbilityData rarityUp = GameAbilityData.Get(ability.ID, ability.level, ability.rarity + 1);
            // Starts from 0, so only the upgraded ability's own modifiers count.
            rarityUpgradeArmourCount = GetArmorCount(rarityUp , 0);

            rarityUp = GameAbilityData.Get(ability.ID, ability.level + 1, ability.rarity);
            levelUpgradeArmourCount = GetArmorCount(rarityUp , 0);

            info.valid = count > 0;
            info.value = count.ToString();

            // For example, a count of 3 and a rarity-upgrade count of 4 show a delta of 1.
            if(rarityUpgradeArmourCount - count > 0)
            {
                info.rarityUpgradeValue = string.Format("ABILITY_UPGRADE_VALUE".Localize_Get(), (rarityUpgradeArmourCount - count).ToString());
            }

            if(levelUpgradeArmourCount - count > 0)
            {
                info.levelUpgradeValue = string.Format("ABILITY_UPGRADE_VALUE".Localize_Get(), (levelUpgradeArmourCount - count).ToString());
            }

            return info;
        }

        /// <summary>
        /// Returns the larger of count and each ARMOR_BUFF modifier, truncated to an integer.
        /// Modifiers 2.7 and 2.5 from a start of 0 give 2, because 2.5 is not above 2.
        /// </summary>
        private int GetArmorCount(GameAbilityData ability , int count)
        {
            foreach(var e in ability.statusEffectsData)
            {
                if (e.effect == GameAbilityData.StatusEffect.ARMOR_BUFF)
                    if (e.modifier > (Fix64)count)
                        count = (int)(long)e.modifier;
            }
            
            return count;
        }
    }
}
