/*
 * Shows a deploy rate for non-spell abilities. The rate is the ability's own attack rate when its
 * unit is a building. It is replaced by the spawned ability's rate when the spawned unit is a
 * building whose ability spawns units. The row is valid only for a positive rate.
 */
using UnityEngine;
using FixMath.NET;

namespace DalleNia.UI.Menus
{
  public class ModStatDeploySpeed : ModStatBase
  {
    public ModStatDeploySpeed()
    : base()
    { }


    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      if (!State.GameAbilityData.CastSpell(ability.attackType))
      {
        Fix64 deployRate = 0;
        // Only the unit type is read, so the lookups use level 1 and basic rarity.
        State.GameUnitData unitToCheck = State.GameUnitData.Get(ability.unitId, 1, Rarity.BASIC);
        if (unitToCheck.unitType == State.GameUnitData.UnitType.BUILDING)
        {
          deployRate = ability.AttackRate;
        }
        State.GameAbilityData spawnedUnitAbility = GetSpawnedUnitAbility(ability);
        State.GameUnitData spawnedUnitData = spawnedUnitAbility == null ? null : State.GameUnitData.Get(spawnedUnitAbility.unitId, 1, Rarity.BASIC);
        if (spawnedUnitAbility != null && spawnedUnitData.unitType == State.GameUnitData.UnitType.BUILDING && State.GameAbilityData.SpawnUnits(spawnedUnitAbility.attackType))
        {
          deployRate = spawnedUnitAbility.AttackRate;
        }

        info.valid = deployRate > 0;
        info.value = (string)new LocalizedString("ABILITY_DEPLOY_SPEED", deployRate);
      }
      return info;
    }
  }
}
