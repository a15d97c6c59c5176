/*
 * Labels attack range as long, medium, short or melee for abilities that are not spell casts or
 * charge attacks. Character attacks use their own attack radius. Otherwise the spawned unit's base
 * ability supplies the radius, read at basic rarity. The row is valid only if that ability has a
 * radius and does not itself spawn units.
 */
using UnityEngine;
using DalleNia.Shared;
using Localization;
namespace DalleNia.UI.Menus
{
  public class ModStatRange : ModStatBase
  {
    public ModStatRange()
    : base()
    { }


    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);
      if (!State.GameAbilityData.CastSpell(ability.attackType) && !State.GameAbilityData.ChargeAttack(ability.attackType))
      {
        var range = State.GameUnitData.Get(ability.spawnUnitId, ability.level, Rarity.BASIC);
        var attackRange = ability.attackRadius;
        if (attackRange > 0 && State.GameAbilityData.CharacterAttack(ability.attackType))
        {
          info.valid = attackRange > 0;
        }
        else if (range != null && range.ID != 0)
        {
          var spawnedAbility = State.GameAbilityData.Get(range.baseAbilityId, range.level, Rarity.BASIC);
          attackRange = spawnedAbility.attackRadius;
          // attackRange keeps the spawned ability's radius even when this test fails, and that
          // radius still picks the label below.
          if (attackRange > 0 && !State.GameAbilityData.SpawnUnits(spawnedAbility.attackType))
          {
            info.valid = attackRange > 0;
          }
        }

        // The label is assigned whenever this branch runs, even when valid stays false, for
        // example when the spawned ability spawns units.
        string value = string.Empty;
        if (attackRange >= GameConstants.ATTACK_RANGE_LONG)
        {
          value = "ABILITY_RANGE_LONG";
        }
        else if (attackRange < GameConstants.ATTACK_RANGE_LONG && attackRange > GameConstants.ATTACK_RANGE_SHORT)
        {
          value = "ABILITY_RANGE_MEDIUM";
        }
        else if (attackRange < GameConstants.ATTACK_RANGE_MEDIUM && attackRange > GameConstants.ATTACK_RANGE_MELEE)
        {
          value = "ABILITY_RANGE_SHORT";
        }
        else
        {
          value = "ABILITY_RANGE_MELEE";
        }

        info.value = value.Localize_Get();
      }

      return info;
    }
  }
}
