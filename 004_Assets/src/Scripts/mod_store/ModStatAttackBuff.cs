/*
 * Builds the damage-buff stat row for an ability card. It reads the DAMAGE_BUFF modifier from the
 * ability and from the same ability one level higher. It then walks the chain of spawned-unit
 * abilities and adds each one's buff to both totals. The totals are shown as whole percentages
 * through the localized format, and the row counts as valid only when the summed buff is positive.
 */
using UnityEngine;
using FixMath.NET;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatAttackBuff : ModStatBase

  {
    public ModStatAttackBuff()
    : base()
    {
    }



    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      Fix64 buff = 0;
      Fix64 upgradeBonus = 0;



      // If several DAMAGE_BUFF effects are listed, the last one wins here, while the spawn-chain
      // loop below adds instead of replacing.
      foreach (State.GameAbilityData.StatusEffectData effect in ability.statusEffectsData)
      {
        if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_BUFF)
          buff = effect.modifier;
      }

      var levelUpgradedAbility = State.GameAbilityData.Get(ability.ID, ability.level + 1, ability.rarity);

      foreach (State.GameAbilityData.StatusEffectData effect in levelUpgradedAbility.statusEffectsData)

      {
        if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_BUFF)
          upgradeBonus = effect.modifier;
      }


      if (ability.spawnUnitId != 0)
      {
        State.GameAbilityData spawnUnitAbility;

        // Follows spawn links one unit at a time and stops at the first spawned unit that has no
        // base ability.
        for (spawnUnitAbility = ModStatBase.GetSpawnedUnitAbility(ability); spawnUnitAbility != null; spawnUnitAbility = ModStatBase.GetSpawnedUnitAbility(spawnUnitAbility))
        {
          foreach (State.GameAbilityData.StatusEffectData effect in spawnUnitAbility.statusEffectsData)
          {
            if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_BUFF)
              buff += effect.modifier;
          }

          levelUpgradedAbility = State.GameAbilityData.Get(spawnUnitAbility.ID, spawnUnitAbility.level + 1, spawnUnitAbility.rarity);

          foreach (State.GameAbilityData.StatusEffectData effect in levelUpgradedAbility.statusEffectsData)

          {
            if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_BUFF)
              upgradeBonus += effect.modifier;
          }

        }
      }



      info.displayFormat = "ABILITY_DAMAGE_BUFF".Localize_Get();
      info.valid = buff > 0;
      // Converts to a whole percent and drops the fraction, so a buff of 0.255 gives 25.
      int s = (int)(buff * 100);
      info.value = string.Format(info.displayFormat, ClientUtils.Format(s));
      // The upgrade text shows the rounded difference in percent: a buff of 0.2 now and 0.25 at
      // the next level displays 5.
      info.levelUpgradeValue = string.Format(info.displayFormat, ClientUtils.Format(UnityEngine.Mathf.RoundToInt((float)(upgradeBonus - buff) * 100)));




      return info;
    }
  }
}
