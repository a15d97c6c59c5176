/*
 * Maps an ability's area-of-effect radius to a large, medium or small label using the shared spell
 * radius thresholds. Abilities with no radius stay invalid.
 */
using UnityEngine;
using DalleNia.Shared;
using Localization;
namespace DalleNia.UI.Menus
{
  public class ModStatAttackRadius : ModStatBase
  {
    public ModStatAttackRadius()
    : base()
    { }



    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      var radius = ability.aoeRadius;
      if (radius > 0)
      {
        // A spell that only spawns units counts only if it also deals damage. Inside this branch
        // the radius is positive, so the ternary yields that test.
        info.valid = !State.GameAbilityData.SpellSpawnUnits(ability.attackType) || ability.damage != 0 ? radius > 0 : false;
        string value = string.Empty;
        if (radius >= GameConstants.SPELL_RADIUS_LARGE)
        {
          value = "ABILITY_SPELL_RADIUS_LARGE";
        }
        else if (radius < GameConstants.SPELL_RADIUS_LARGE && radius > GameConstants.SPELL_RADIUS_SMALL)
        {
          value = "ABILITY_SPELL_RADIUS_MED";
        }
        else
        {
          value = "ABILITY_SPELL_RADIUS_SMALL";
        }

        info.value = value.Localize_Get();
      }

      return info;
    }
  }
}
