/*
 * Builds the damage-debuff stat row the same way as the buff stat, but with doubles rounded to two
 * decimals. Each DAMAGE_DEBUFF modifier it reads overwrites the running value, so the last one
 * found is the one shown. Modifiers come from the ability, its next level and every ability down
 * the spawn chain. The row is valid only when that value is negative.
 */
using UnityEngine;
using FixMath.NET;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatAttackDebuff : ModStatBase
  {
    public ModStatAttackDebuff()
    : base()
    {
    }


    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      double debuff = 0;
      double upgradeBonus = 0;



      foreach (State.GameAbilityData.StatusEffectData effect in ability.statusEffectsData)
      {
        if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_DEBUFF)
          debuff = System.Math.Round((double)effect.modifier, 2);
      }

      var levelUpgradedAbility = State.GameAbilityData.Get(ability.ID, ability.level + 1, ability.rarity);

      foreach (State.GameAbilityData.StatusEffectData effect in levelUpgradedAbility.statusEffectsData)

      {
        if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_DEBUFF)
          upgradeBonus = System.Math.Round((double)effect.modifier, 2);
      }


      if (ability.spawnUnitId != 0)
      {
        State.GameAbilityData spawnUnitAbility;

        // Walks the spawn chain like the buff stat and ends when a spawned unit has no base
        // ability.
        for (spawnUnitAbility = ModStatBase.GetSpawnedUnitAbility(ability); spawnUnitAbility != null; spawnUnitAbility = ModStatBase.GetSpawnedUnitAbility(spawnUnitAbility))
        {
          foreach (State.GameAbilityData.StatusEffectData effect in spawnUnitAbility.statusEffectsData)
          {
            if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_DEBUFF)
              debuff = System.Math.Round((double)effect.modifier, 2);
          }

          levelUpgradedAbility = State.GameAbilityData.Get(spawnUnitAbility.ID, spawnUnitAbility.level + 1, spawnUnitAbility.rarity);

          foreach (State.GameAbilityData.StatusEffectData effect in levelUpgradedAbility.statusEffectsData)

          {
            if (effect.effect == State.GameAbilityData.StatusEffect.DAMAGE_DEBUFF)
              upgradeBonus = System.Math.Round((double)effect.modifier, 2);
          }

        }
      }

      info.displayFormat = "ABILITY_DAMAGE_DEBUFF".Localize_Get();
      info.valid = debuff < 0;
      // The int cast truncates toward zero, so -0.15 gives -15.
      int s = (int)(debuff * 100);
      info.value = string.Format(info.displayFormat, ClientUtils.Format(s));
      // Shows the change from the current debuff: -0.15 now and -0.2 at the next level display -5.
      info.levelUpgradeValue = string.Format(info.displayFormat, ClientUtils.Format(UnityEngine.Mathf.RoundToInt((float)(upgradeBonus - debuff) * 100)));

      return info;
    }
  }
}
