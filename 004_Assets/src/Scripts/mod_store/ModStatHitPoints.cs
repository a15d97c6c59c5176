/*
 * Shows a unit's health and the health gained at the next level and rarity. It applies to
 * abilities that are not spell casts, charge, deploy or leader attacks. The unit is the spawned
 * one when the ability spawns units, and otherwise the ability's own unit.
 */
using UnityEngine;
using FixMath.NET;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatHitPoints : ModStatBase
  {
    public ModStatHitPoints()
    : base()
    { }

    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);
      if (!State.GameAbilityData.CastSpell(ability.attackType) && !State.GameAbilityData.ChargeAttack(ability.attackType) && !State.GameAbilityData.DeployAttack(ability.attackType) && !State.GameAbilityData.LeaderAttack(ability.attackType))
      {
        int unitId = !State.GameAbilityData.SpawnUnits(ability.attackType) ? ability.unitId : ability.spawnUnitId;
        State.GameUnitData data = State.GameUnitData.Get(unitId, ability.level, ability.rarity);
        // A missing unit gives 0 hit points, which makes the row invalid.
        int hitPoints = data == null ? 0 : (int)data.health;
        int levelUpgradeValue = 0;
        int rarityUpgradeValue = 0;

        State.GameUnitData levelUpgradedData = State.GameUnitData.Get(unitId, ability.level + 1, ability.rarity);
        // A missing upgraded unit gives a delta of 0. Otherwise health of 500 now and 550 at the
        // next level shows 50. Health is cut to an int before subtracting.
        levelUpgradeValue = levelUpgradedData == null ? 0 : (int)levelUpgradedData.health - hitPoints;
        State.GameUnitData rarityUpgradedData = State.GameUnitData.Get(unitId, ability.level, (Rarity)((int)ability.rarity + 1));
        rarityUpgradeValue = rarityUpgradedData == null ? 0 : (int)rarityUpgradedData.health - hitPoints;


        info.displayFormat = "STAT_HITPOINTS_VALUE".Localize_Get();
        info.valid = hitPoints > 0;
        info.value = string.Format(info.displayFormat, ClientUtils.Format(hitPoints));
        info.levelUpgradeValue = string.Format("ABILITY_UPGRADE_VALUE".Localize_Get(), ClientUtils.Format(levelUpgradeValue));
        info.rarityUpgradeValue = string.Format("ABILITY_UPGRADE_VALUE".Localize_Get(), ClientUtils.Format(rarityUpgradeValue));
      }

      return info;
    }
  }
}
