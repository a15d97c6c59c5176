/*
 * Shows a slow, medium or fast attack-speed label for abilities that are neither spell casts nor
 * character attacks. The rate comes from the ability itself when it spawns nothing. It comes from
 * the spawned unit's ability when that ability does not spawn further units. In any other case it
 * stays zero and the row is invalid.
 */
using UnityEngine;
using FixMath.NET;
using DalleNia.Shared;
using Localization;
namespace DalleNia.UI.Menus
{
  public class ModStatAttackSpeed : ModStatBase
  {
    public ModStatAttackSpeed()
    : base()
    { }


    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      if (!State.GameAbilityData.CastSpell(ability.attackType) && !State.GameAbilityData.CharacterAttack(ability.attackType))
      {
        var spawnedUnitAbility = ModStatBase.GetSpawnedUnitAbility(ability);
        Fix64 attackRate = 0;
        if (spawnedUnitAbility == null || State.GameAbilityData.CharacterAttack(ability.attackType))
        {
          attackRate = ability.AttackRate;
        }
        else if (spawnedUnitAbility != null && !State.GameAbilityData.SpawnUnits(spawnedUnitAbility.attackType))
        {
          attackRate = spawnedUnitAbility.AttackRate;
        }
        string value = string.Empty;
        // The thresholds run from slow down to fast: a rate at or above the slow bound is slow,
        // and one at or below the fast bound is fast.
        if (attackRate >= GameConstants.ATTACK_SPEED_SLOW)
        {
          value = "ABILITY_ATTACK_SPEED_SLOW";
        }
        else if (attackRate < GameConstants.ATTACK_SPEED_SLOW && attackRate > GameConstants.ATTACK_SPEED_FAST)
        {
          value = "ABILITY_ATTACK_SPEED_MED";
        }
        else
        {
          value = "ABILITY_ATTACK_SPEED_FAST";
        }

        info.valid = attackRate > 0;
        info.value = value.Localize_Get();
      }
      return info;
    }
  }
}
