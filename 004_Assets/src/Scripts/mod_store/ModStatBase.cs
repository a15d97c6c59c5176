/*
 * Base asset for one stat row on an ability card, holding the row's name key, format, icon and
 * colour. Subclasses override GetInfo, start from the invalid default it returns, and fill in the
 * value and upgrade text. The static helpers find the unit an ability spawns and that unit's base
 * ability, which subclasses use to follow spawn chains.
 */
using UnityEngine;
using FixMath.NET;
using Localization;
using Sirenix.OdinInspector;

namespace DalleNia.UI.Menus
{
  public class ModStatBase : ScriptableObject
  {
    [ShowInInspector, MTFKey(typeof(string))]
    public string name;
    public string format;
    public Sprite icon;
    public Color color = Color.black;




    public virtual ModStatInfo GetInfo(State.GameAbilityData data)
    {
      return new ModStatInfo { valid = false, stat = this, GameData = data, showMoreInfo = false, name = (LocalizedString)name };
    }

    public static State.GameUnitData GetSpawnedUnit(State.GameAbilityData data)
    {
      State.GameUnitData unit = State.GameUnitData.Get(data.spawnUnitId, data.level, data.rarity);
      return unit;
    }

    public static State.GameAbilityData GetSpawnedUnitAbility(State.GameAbilityData data)
    {
      State.GameUnitData unit = GetSpawnedUnit(data);
      // Returns null when there is no unit or the unit has no base ability, which is what ends the
      // spawn-chain loops in the subclasses.
      if (unit == null || unit.baseAbilityId == 0) return null;
      return State.GameAbilityData.Get(unit.baseAbilityId, unit.level, unit.rarity);
    }

    public struct ModStatInfo
    {
      public ModStatBase stat;
      public LocalizedString name;
      public State.GameAbilityData GameData;
      public bool valid;
      public string value;
      public string levelUpgradeValue;
      public string rarityUpgradeValue;

      public bool showMoreInfo;

      public State.GameUnitData spawnedUnitData;

      public string displayFormat;

    }
  }
}
