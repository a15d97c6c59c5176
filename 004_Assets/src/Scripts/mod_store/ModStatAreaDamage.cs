/*
 * Builds the area-damage line for an ability's stats: the current value and the gains from the
 * next level and the next rarity. It first uses the ability's own aoeDamage, then walks the
 * spawned-unit chain and sums the chain's damage. Any positive chain total replaces the ability's
 * own figure. The upgrade text is the rounded upgrade value minus the current damage.
 */
using DalleNia.State;
using FixMath.NET;
using Localization;
using UnityEngine;

namespace DalleNia.UI.Menus
{
    public class ModStatAreaDamage : ModStatBase
    {
        public override ModStatInfo GetInfo(GameAbilityData ability)
        {
            ModStatInfo info = base.GetInfo(ability);

            Fix64 spawnUnitAreaDamage = ability.aoeDamage;
            Fix64 levelUpgradeAreaDamage = (Fix64)0;
            Fix64 rarityUpgradeAreaDamage = (Fix64)0;
            
            Fix64 spawnDamage = (Fix64)0;
            Fix64 spawnLevelUpgradeAreaDamage = (Fix64)0;
            Fix64 spawnRarityUpgradeAreaDamage = (Fix64)0;
																		 
            GameAbilityData nextlevel = GameAbilityData.Get(ability.ID , ability.level + 1 , ability.rarity);
            // Rounds current plus next and subtracts the rounded current. With 10 now and 12 at
            // the next level, this gives 22 − 10 = 12, and the text later shows 12 − 10 = +2.
            levelUpgradeAreaDamage = ((Fix64)(Mathf.RoundToInt((float)(spawnUnitAreaDamage + nextlevel.aoeDamage)) - Mathf.RoundToInt((float)spawnUnitAreaDamage)));

            nextlevel = GameAbilityData.Get(ability.ID , ability.level , ability.rarity + 1);
            rarityUpgradeAreaDamage = ((Fix64)(Mathf.RoundToInt((float)(spawnUnitAreaDamage + nextlevel.aoeDamage)) - Mathf.RoundToInt((float)spawnUnitAreaDamage)));

            GameAbilityData spawnAbility = ModStatBase.GetSpawnedUnitAbility(ability);
            // The walk stops at the end of the chain or at the first ability whose attack type
            // spawns units; that ability is not added.
            while (spawnAbility != null && !GameAbilityData.SpawnUnits(spawnAbility.attackType))
            {
                if(spawnAbility != null)
                {
                    spawnDamage += spawnAbility.aoeDamage;

                    nextlevel = GameAbilityData.Get(spawnAbility.ID, spawnAbility.level + 1, spawnAbility.rarity);
                    spawnLevelUpgradeAreaDamage += nextlevel.aoeDamage;

                    // The rarity is stepped through its integer value.
                    nextlevel = GameAbilityData.Get(spawnAbility.ID, spawnAbility.level, (Rarity)((int)spawnAbility.rarity + 1));
                    spawnRarityUpgradeAreaDamage += nextlevel.aoeDamage;
                }

                spawnAbility = ModStatBase.GetSpawnedUnitAbility(spawnAbility);
            }

            // A positive chain total replaces the ability's own damage and upgrade values.
            if(spawnDamage > (Fix64)0)
            {
                spawnUnitAreaDamage = spawnDamage;
            }

            if(spawnLevelUpgradeAreaDamage > (Fix64)0)
            {
                levelUpgradeAreaDamage = ((Fix64)(Mathf.RoundToInt((float)(spawnUnitAreaDamage + spawnLevelUpgradeAreaDamage)) - Mathf.RoundToInt((float)spawnUnitAreaDamage)));
            }

            if(spawnRarityUpgradeAreaDamage > (Fix64)0)
            {
                rarityUpgradeAreaDamage = ((Fix64)(Mathf.RoundToInt((float)(spawnUnitAreaDamage + spawnRarityUpgradeAreaDamage)) - Mathf.RoundToInt((float)spawnUnitAreaDamage)));
            }

            info.displayFormat = "ABILITY_ATTACK_DAMAGE".Localize_Get();
            // The stat is shown only for positive damage.
            info.valid = spawnUnitAreaDamage > (Fix64)0;
            info.value = string.Format(info.displayFormat, ClientUtils.Format(Mathf.RoundToInt((float)spawnUnitAreaDamage)));
            info.levelUpgradeValue = new LocalizedString("ABILITY_UPGRADE_VALUE", ClientUtils.Format(Mathf.RoundToInt((float)(levelUpgradeAreaDamage - spawnUnitAreaDamage))));
            info.rarityUpgradeValue = new LocalizedString("ABILITY_UPGRADE_VALUE", ClientUtils.Format(Mathf.RoundToInt((float)(rarityUpgradeAreaDamage - spawnUnitAreaDamage))));
            return info;
        }
    }
}
