using System.Collections.Generic;
using FixMath.NET;

namespace DalleNia.State
{
    public abstract class IGameStateEventHandler
    {
        public abstract void UnitSpawned(GameUnit unit, bool fromSuper);
        public abstract void ProjectileSpawned(GameUnitProjectile projectile);
        public abstract void UnitSetTarget(GameUnit attacker, GameUnit defender);
        public abstract void UnitAttacked(int unitId, List<GameUnit.AttackData> attacks);
        public abstract void UnitStateChanged(GameUnit unit, GameUnit.State oldstate, GameUnit.State newstate, Fix64 stateTime);
        public abstract void UnitDeath(GameUnit unit);
        public abstract void UnitAbilityChanged(GameUnit unit, GameAbilityData newAbility);
        public abstract void UnitActivateSpecialAttack(GameUnit unit, float pct);
        public abstract void UnitUpdateLeaderBonusTimer(GameUnitCaptain unit, float pct);
    }
}
