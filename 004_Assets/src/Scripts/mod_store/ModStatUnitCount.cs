/*
 * Reports an ability's unit count as "xN". Unit-spawning abilities use spawns per salvo, and
 * others use the area target count; the stat is valid only above 1. For example, three spawns per
 * salvo gives a valid "x3".
 */
using FixMath.NET;
using DalleNia.State;

namespace DalleNia.UI.Menus {
	public class ModStatUnitCount : ModStatBase {
		public override ModStatInfo GetInfo(GameAbilityData ability) {
			ModStatInfo info = base.GetInfo(ability);
			int value = 1;
			// Non-spells, and spells that spawn units, count spawns only when they name a spawn
			// unit. The area count applies only when that test fails.
			if ((!GameAbilityData.CastSpell(ability.attackType) || GameAbilityData.SpellSpawnUnits(ability.attackType)) && ability.spawnUnitId != (int)UnitName.NONE) {
				value = ability.spawnsPerSalvo;
			}	else if(ability.aoeNumTargets > Fix64.Zero) {
				value = (int)ability.aoeNumTargets;
			}
			info.valid = value > 1;
			info.value = string.Format("x{0}", value);
			return info;
		}
	}
}
