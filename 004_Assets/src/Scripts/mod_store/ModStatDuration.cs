/*
 * Builds the duration stat row, including its label and the rarity and level upgrade deltas.
 * GetDuration keeps the longest status-effect duration. It also rewrites the label and may hide
 * the row through shared fields, so each GetInfo call resets them first. A spawned building or
 * area unit supplies its lifetime instead. For projectiles and minions the spawned ability's
 * effects are read, and minions follow the chain to its end.
 */
using UnityEngine;
using FixMath.NET;
using Localization;

namespace DalleNia.UI.Menus
{
  public class ModStatDuration : ModStatBase
  {
    /// <summary>
    /// Per-call scratch state written by GetDuration. It lives on the shared asset, so GetInfo
    /// resets it before use, and two calls must not run at the same time.
    /// </summary>
    private Fix64 duration = 0;
    Fix64 rarityUpgradeDuration = 0;
    Fix64 levelUpgradeDuration = 0;
    bool show = true;
    string displayName = string.Empty;

    public ModStatDuration()
    : base()
    { }


    public override ModStatInfo GetInfo(State.GameAbilityData ability)
    {
      duration = 0;
      rarityUpgradeDuration = 0;
      levelUpgradeDuration = 0;
      show = true;
      ModStatInfo info = base.GetInfo(ability);

      displayName = (string)info.name;

      // The running value is passed in as a floor, so each call can only raise it. The rarity and
      // level totals each keep their own floor, starting at zero.
      duration = GetDuration(ability, duration);


      var rarityUpgradedLevel = State.GameAbilityData.Get(ability.ID, ability.level, (Rarity)((int)ability.rarity + 1));
      rarityUpgradeDuration = GetDuration(rarityUpgradedLevel, rarityUpgradeDuration);

      var levelUpgradedAbility = State.GameAbilityData.Get(ability.ID, ability.level + 1, ability.rarity);
      levelUpgradeDuration = GetDuration(levelUpgradedAbility, levelUpgradeDuration);



      if (ability.spawnUnitId != 0)
      {
        State.GameUnitData spawnUnitData = GetSpawnedUnit(ability);
        State.GameAbilityData spawnedUnitAbility = null;
        // Building and area units report their lifetime directly, replacing any effect duration,
        // and the label switches to lifetime or duration to match.
        if (spawnUnitData.unitType == State.GameUnitData.UnitType.BUILDING || spawnUnitData.unitType == State.GameUnitData.UnitType.AOE)
        {
          duration = spawnUnitData == null ? duration : spawnUnitData.lifeTime;
          displayName = spawnUnitData.unitType == State.GameUnitData.UnitType.BUILDING ? "STAT_LIFETIME".Localize_Get() : "STAT_ABILITY_DURATION".Localize_Get();
          spawnUnitData = GetSpawnedUnit(rarityUpgradedLevel);
          rarityUpgradeDuration = spawnUnitData == null ? rarityUpgradeDuration : spawnUnitData.lifeTime;
          spawnUnitData = GetSpawnedUnit(levelUpgradedAbility);
          levelUpgradeDuration = spawnUnitData == null ? rarityUpgradeDuration : spawnUnitData.lifeTime;
        }
        else if (spawnUnitData.unitType == State.GameUnitData.UnitType.PROJECTILE)
        {
          spawnedUnitAbility = GetSpawnedUnitAbility(ability);
          duration = GetDuration(spawnedUnitAbility, duration);
          rarityUpgradedLevel = State.GameAbilityData.Get(spawnedUnitAbility.ID, spawnedUnitAbility.level, (Rarity)((int)spawnedUnitAbility.rarity + 1));
          rarityUpgradeDuration = GetDuration(rarityUpgradedLevel, rarityUpgradeDuration);
          levelUpgradedAbility = State.GameAbilityData.Get(spawnedUnitAbility.ID, spawnedUnitAbility.level + 1, spawnedUnitAbility.rarity);
          levelUpgradeDuration = GetDuration(levelUpgradedAbility, levelUpgradeDuration);
          // Reassigning the parameter changes only the local reference, and info.GameData still
          // holds the original ability.
          ability = spawnedUnitAbility;
        }
        else if (spawnUnitData.unitType == State.GameUnitData.UnitType.MINION || (int)(spawnUnitData.unitType) == 0)
        {
          spawnedUnitAbility = GetSpawnedUnitAbility(ability);
          duration = GetDuration(spawnedUnitAbility, duration);
          rarityUpgradedLevel = State.GameAbilityData.Get(spawnedUnitAbility.ID, spawnedUnitAbility.level, (Rarity)((int)spawnedUnitAbility.rarity + 1));
          rarityUpgradeDuration = GetDuration(rarityUpgradedLevel, rarityUpgradeDuration);
          levelUpgradedAbility = State.GameAbilityData.Get(spawnedUnitAbility.ID, spawnedUnitAbility.level + 1, spawnedUnitAbility.rarity);
          levelUpgradeDuration = GetDuration(levelUpgradedAbility, levelUpgradeDuration);

          // Each deeper ability can only raise the three durations, and the label ends up coming
          // from the deepest ability that has effects.
          while (spawnedUnitAbility.spawnUnitId != 0 && GetSpawnedUnitAbility(spawnedUnitAbility) != null)
          {
            spawnedUnitAbility = GetSpawnedUnitAbility(spawnedUnitAbility);
            duration = GetDuration(spawnedUnitAbility, duration);
            rarityUpgradedLevel = State.GameAbilityData.Get(spawnedUnitAbility.ID, spawnedUnitAbility.level, (Rarity)((int)spawnedUnitAbility.rarity + 1));
            rarityUpgradeDuration = GetDuration(rarityUpgradedLevel, rarityUpgradeDuration);
            levelUpgradedAbility = State.GameAbilityData.Get(spawnedUnitAbility.ID, spawnedUnitAbility.level + 1, spawnedUnitAbility.rarity);
            levelUpgradeDuration = GetDuration(levelUpgradedAbility, levelUpgradeDuration);
          }
          ability = spawnedUnitAbility;
        }
      }

      // show is false when an ice-element SLOW effect was seen, which leaves the row without
      // values and invalid.
      if (show)
      {
        info.name = (LocalizedString)displayName;
        info.displayFormat = "ABILITY_DURATION".Localize_Get();
        info.valid = duration > 0;
        // The duration is formatted directly as its Fix64 value.
        info.value = string.Format(info.displayFormat, duration);


        // A delta is written only when it is positive: 3 now and 4 at the next rarity shows 1,
        // while an equal or shorter upgrade leaves the text null.
        if (rarityUpgradeDuration - duration > 0)
        {
          info.rarityUpgradeValue = string.Format("ABILITY_UPGRADE_VALUE".Localize_Get(), (rarityUpgradeDuration - duration).ToString());

        }
        if (levelUpgradeDuration - duration > 0)
        {
          info.levelUpgradeValue = string.Format("ABILITY_UPGRADE_VALUE".Localize_Get(), (levelUpgradeDuration - duration).ToString());

        }


      }
      return info;
    }

    /// <summary>
    /// Returns the larger of the given floor and every effect duration in the ability. The label
    /// follows the last effect. An ice-element stun, slow or root uses an element-specific key, and
    /// any other stun, slow or root uses a generic status key. Any other effect resets the label to
    /// plain duration.
    /// </summary>
    private Fix64 GetDuration(State.GameAbilityData ability, Fix64 duration)
    {
      foreach (State.GameAbilityData.StatusEffectData effect in ability.statusEffectsData)
      {
        if (effect.duration > duration)
        {
          duration = effect.duration;
        }
        if (effect.effect == State.GameAbilityData.StatusEffect.STUN ||
        effect.effect == State.GameAbilityData.StatusEffect.SLOW ||
        effect.effect == State.GameAbilityData.StatusEffect.ROOT)
        {
          if ((ability.abilityElements & State.GameAbilityData.AbilityElement.ICE) != 0)
          {
            displayName = string.Format("MOD_STATUS_{0}_{1}", ability.abilityElements.ToString(), effect.effect.ToString()).Localize_Get() + " " + "STAT_ABILITY_DURATION".Localize_Get();
            if (effect.effect == State.GameAbilityData.StatusEffect.SLOW)
            {
              show = false;
            }
          }
          else
          {
            displayName = string.Format("MOD_STATUS_{0}", effect.effect.ToString()).Localize_Get() + " " + "STAT_ABILITY_DURATION".Localize_Get();
          }
        }
        else
        {
          displayName = "STAT_ABILITY_DURATION".Localize_Get();
        }
      }

      return duration;
    }
  }
}
