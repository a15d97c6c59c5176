/*
 * Shows whether an ability hits air, ground or both. Non-spell character attacks with a radius use
 * their own legal targets. Otherwise the spawned unit's base ability is used, at basic rarity, if
 * it has a radius and spawns nothing further. The row is valid only when the targets include
 * ground or air.
 */
using UnityEngine;
using DalleNia.Shared;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatTargetType : ModStatBase
  {
    public ModStatTargetType()
    : base()
    { }


    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      State.GameUnitData spawnedUnit = State.GameUnitData.Get(ability.spawnUnitId, ability.level, Rarity.BASIC);

      if (!State.GameAbilityData.CastSpell(ability.attackType))
      {
        var attackRange = ability.attackRadius;
        if (attackRange > 0 && State.GameAbilityData.CharacterAttack(ability.attackType))
        {
          // Valid needs a nonzero target mask that contains GROUND or AIR, so a mask holding only
          // other flags stays invalid.
          info.valid = !(ability.legalTargets == 0 || (((ability.legalTargets & State.GameAbilityData.Targets.GROUND) == 0) && ((ability.legalTargets & State.GameAbilityData.Targets.AIR) == 0)));
          info.value = GetTargetText(ability);
        }
        else if (spawnedUnit != null && spawnedUnit.ID != 0)
        {
          State.GameAbilityData spawnedAbility = State.GameAbilityData.Get(spawnedUnit.baseAbilityId, spawnedUnit.level, Rarity.BASIC);
          if (spawnedAbility.attackRadius > 0 && !State.GameAbilityData.SpawnUnits(spawnedAbility.attackType))
          {
            info.valid = !(spawnedAbility.legalTargets == 0 || (((spawnedAbility.legalTargets & State.GameAbilityData.Targets.GROUND) == 0) && ((spawnedAbility.legalTargets & State.GameAbilityData.Targets.AIR) == 0)));
            info.value = GetTargetText(spawnedAbility);
          }
        }
      }
      return info;
    }

    /// <summary>
    /// Both flags give both, AIR alone gives air, and anything else, including a mask with neither
    /// flag, falls back to ground.
    /// </summary>
    string GetTargetText(State.GameAbilityData abilityData)
    {

      if ((abilityData.legalTargets & State.GameAbilityData.Targets.AIR) != 0 && (abilityData.legalTargets & State.GameAbilityData.Targets.GROUND) != 0)
      {
        return "ABILITY_TARGET_BOTH".Localize_Get();
      }
      else if ((abilityData.legalTargets & State.GameAbilityData.Targets.AIR) != 0)
      {
        return "ABILITY_TARGET_AIR".Localize_Get();
      }
      else
      {
        return "ABILITY_TARGET_GROUND".Localize_Get();
      }
    }
  }
}
