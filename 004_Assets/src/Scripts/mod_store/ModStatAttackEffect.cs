/*
 * Picks a status-effect label for attacking abilities. An attack ability with its own effects is
 * labelled from those effects. Otherwise, for attack or spawn abilities that spawn a unit, the
 * spawn chain is searched. The label, the ability kept for more info and the cleared unit data
 * then come from the last effect found. The row becomes valid once any effect includes SLOW on an
 * ability without the PHYSICAL element.
 */
using UnityEngine;
using FixMath.NET;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatAttackEffect : ModStatBase
  {
    public ModStatAttackEffect()
    : base() { }



    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      ModStatInfo info = base.GetInfo(ability);

      if (ability.statusEffectsData.Count > 0 && State.GameAbilityData.Attack(ability.attackType))
      {
        foreach (State.GameAbilityData.StatusEffectData effect in ability.statusEffectsData)
        {
          // Validity is OR-ed across all effects, but the label text is overwritten on each pass,
          // so the last effect names the row.
          info.valid = info.valid || ((effect.effect & State.GameAbilityData.StatusEffect.SLOW) != 0 && (ability.abilityElements & State.GameAbilityData.AbilityElement.PHYSICAL) == 0);
          info.value = string.Format("MOD_STATUS_{0}_{1}", ability.abilityElements.ToString(), effect.effect.ToString()).Localize_Get();
          info.showMoreInfo = true;
        }
      }
      else if (ability.spawnUnitId != 0)
      {
        if (State.GameAbilityData.Attack(ability.attackType) || State.GameAbilityData.SpawnUnits(ability.attackType))
        {
          State.GameAbilityData spawnUnitAbility;

          // Stops as soon as an ability spawns nothing, so GetSpawnedUnitAbility is never called
          // with a zero spawn id.
          for (spawnUnitAbility = ModStatBase.GetSpawnedUnitAbility(ability); spawnUnitAbility != null; spawnUnitAbility = spawnUnitAbility.spawnUnitId == 0 ? null : ModStatBase.GetSpawnedUnitAbility(spawnUnitAbility))
          {
            if (spawnUnitAbility.statusEffectsData.Count > 0)
            {

              foreach (State.GameAbilityData.StatusEffectData effect in spawnUnitAbility.statusEffectsData)
              {
                info.valid = info.valid || ((effect.effect & State.GameAbilityData.StatusEffect.SLOW) != 0 && (spawnUnitAbility.abilityElements & State.GameAbilityData.AbilityElement.PHYSICAL) == 0);
                info.value = string.Format("MOD_STATUS_{0}_{1}", spawnUnitAbility.abilityElements.ToString(), effect.effect.ToString()).Localize_Get();
                info.showMoreInfo = true;
                info.spawnedUnitData = null;
                info.GameData = spawnUnitAbility;
              }
            }
          }
        }
      }

      return info;
    }
  }
}
