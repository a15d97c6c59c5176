/*
 * Names the unit an ability ends up putting on the field and flags the row for more info. If the
 * spawned unit's own ability spawns buildings or units, the unit that ability spawns is named.
 * Otherwise a spell that spawns units names its direct spawn.
 */
using UnityEngine;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatSpawnUnitLevel : ModStatBase
  {
    public ModStatSpawnUnitLevel()
    : base()
    { }

    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      if (ability.spawnUnitId != 0)
      {
        var spawnedUnitAbility = ModStatBase.GetSpawnedUnitAbility(ability);
        if (spawnedUnitAbility != null && (State.GameAbilityData.SpawnBuilding(spawnedUnitAbility.attackType) || State.GameAbilityData.SpawnUnits(spawnedUnitAbility.attackType)))
        {
          info.spawnedUnitData = GetSpawnedUnit(spawnedUnitAbility);
          info.valid = true;
          // The unit ID is cast to the UnitName enum, and the enum name is used as the
          // localization key.
          UnitName urtname = (UnitName)info.spawnedUnitData.ID;
          info.value = urtname.ToString().Localize_Get();
          info.showMoreInfo = true;
        }
        else if (State.GameAbilityData.SpawnUnits(ability.attackType) && State.GameAbilityData.SpellSpawnUnits(ability.attackType))
        {
          info.spawnedUnitData = GetSpawnedUnit(ability);
          info.valid = true;
          info.value = ((UnitName)info.spawnedUnitData.ID).ToString().Localize_Get();
          info.showMoreInfo = true;
        }
      }


      return info;
    }
  }
}
