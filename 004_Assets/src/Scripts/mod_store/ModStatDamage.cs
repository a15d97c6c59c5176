/*
 * Computes the damage stat and its level and rarity upgrade deltas. A linked ability's base damage
 * replaces the shown value when it is higher. Otherwise, unless the ability is a spell that spawns
 * units, the damage of each ability along the spawn chain is summed. When that sum is positive, it
 * replaces the ability's own damage and changes the upgrade deltas. Values are rounded to whole
 * numbers for display.
 */
using UnityEngine;
using FixMath.NET;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatDamage : ModStatBase
  {
    public ModStatDamage()
    : base()
    { }


    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      Fix64 damage = ability.damage;
      Fix64 levelUpgradeValue = 0;
      Fix64 rarityUpgradeValue = 0;
      Fix64 spawnedUnitDamage = 0;
      Fix64 spawnedLevelUpgradeValue = 0;
      Fix64 spawnedRarityUpgradeValue = 0;

      var levelUpgradedAbility = State.GameAbilityData.Get(ability.ID, ability.level + 1, ability.rarity);
      // Each delta rounds the upgraded damage plus the current damage, then subtracts the rounded
      // current damage: a current 10.4 and an upgraded 12.3 give 23 - 10 = 13.
      levelUpgradeValue = UnityEngine.Mathf.RoundToInt((float)(levelUpgradedAbility.damage + damage)) - UnityEngine.Mathf.RoundToInt((float)damage);

      var rarityUpgradedAbility = State.GameAbilityData.Get(ability.ID, ability.level, (Rarity)((int)ability.rarity + 1));
      rarityUpgradeValue = UnityEngine.Mathf.RoundToInt((float)(rarityUpgradedAbility.damage + damage)) - UnityEngine.Mathf.RoundToInt((float)damage);



      if ((int)ability.linkedAbilityId != 0)
      {
        // The linked ability is read at level 1 and basic rarity, whatever this ability's level
        // is.
        State.GameAbilityData linkedAbility = State.GameAbilityData.Get((int)ability.linkedAbilityId, 1, Rarity.BASIC);
        if (linkedAbility.damage > damage)
        {
          damage = linkedAbility.damage;
        }
      }
      else
      {
        State.GameAbilityData spawnedUnitBaseAbility = GetSpawnedUnitAbility(ability);
        State.GameAbilityData lastUnitBaseAbility = null;
        while (spawnedUnitBaseAbility != null)
        {
          // This test uses the root ability, so a spell that spawns units skips the summing at
          // every link while the chain is still walked.
          if (!State.GameAbilityData.SpellSpawnUnits(ability.attackType))
          {
            if (spawnedUnitBaseAbility != null)
            {
              spawnedUnitDamage += spawnedUnitBaseAbility.damage;

              rarityUpgradedAbility = State.GameAbilityData.Get(spawnedUnitBaseAbility.ID, spawnedUnitBaseAbility.level, (Rarity)((int)spawnedUnitBaseAbility.rarity + 1));
              spawnedRarityUpgradeValue += UnityEngine.Mathf.RoundToInt((float)(rarityUpgradedAbility.damage + spawnedUnitDamage)) - UnityEngine.Mathf.RoundToInt((float)spawnedUnitDamage);

              levelUpgradedAbility = State.GameAbilityData.Get(spawnedUnitBaseAbility.ID, spawnedUnitBaseAbility.level + 1, spawnedUnitBaseAbility.rarity);
              spawnedLevelUpgradeValue += UnityEngine.Mathf.RoundToInt((float)(levelUpgradedAbility.damage + spawnedUnitDamage)) - UnityEngine.Mathf.RoundToInt((float)spawnedUnitDamage);
            }
          }
          // The walk also stops after an ability whose attack type spawns units, not only when no
          // base ability is found.
          lastUnitBaseAbility = !State.GameAbilityData.SpawnUnits(spawnedUnitBaseAbility.attackType) ? GetSpawnedUnitAbility(spawnedUnitBaseAbility) : null;
          spawnedUnitBaseAbility = lastUnitBaseAbility;
        }

        if (spawnedUnitDamage > 0)
        {
          damage = spawnedUnitDamage;
        }


        if (spawnedLevelUpgradeValue > 0)
        {
          // With a single spawned ability of damage 5 whose next level has 7, the summed delta is
          // 12 - 5 = 7, and this line yields 7 - 5 = 2.
          levelUpgradeValue = spawnedLevelUpgradeValue - damage;
        }

        if (spawnedRarityUpgradeValue > 0)
        {
          rarityUpgradeValue = spawnedRarityUpgradeValue - damage;
        }
      }

      info.displayFormat = "ABILITY_ATTACK_DAMAGE".Localize_Get();
      info.valid = damage > 0;
      info.value = string.Format(info.displayFormat, ClientUtils.Format(UnityEngine.Mathf.RoundToInt((float)(damage))));

      info.levelUpgradeValue = (string)new LocalizedString("ABILITY_UPGRADE_VALUE", ClientUtils.Format(UnityEngine.Mathf.RoundToInt((float)(levelUpgradeValue))));
      info.rarityUpgradeValue = (string)new LocalizedString("ABILITY_UPGRADE_VALUE", ClientUtils.Format(UnityEngine.Mathf.RoundToInt((float)(rarityUpgradeValue))));


      return info;
    }
  }
}
