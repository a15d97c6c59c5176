using System;
using FixMath.NET;
using DalleNia.Shared;

namespace DalleNia.State
{
	[Serializable]
	public class GameUnitProjectile : GameUnit
	{
		public int attackerId;
		public int defenderId;
		bool fired;

		public GameUnitProjectile(AbilityInfo ability, int attackerId, int defenderId, int uid, int level = 1, Rarity rarity = Rarity.BASIC)
			: base(ability.data.spawnUnitId, uid, level, rarity)
		{
			this.attackerId = attackerId;
			this.defenderId = defenderId;
			targetPosition = new Fix64Vec2(ability.PlacementPosX, ability.PlacementPosY);
			state = State.IDLE;
		}

		protected GameUnitProjectile(GameUnitProjectile copy) : base(copy)
		{
			attackerId = copy.attackerId;
			defenderId = copy.defenderId;
			fired = copy.fired;
		}

		public bool Fired()
		{
			return fired;
		}

		public void Fire(GameState gameState)
		{
			fired = true;
			GameUnit attacker = gameState.GetUnitWithID(attackerId);
			GameUnit defender = gameState.GetUnitWithID(defenderId);
			if (attacker != null)
			{
				position = attacker.position;
				if (defender == null)
				{
					targetPosition = new Fix64Vec2(attacker.currentAbility.PlacementPosX, attacker.currentAbility.PlacementPosY);
				}
			}
			else
			{
				position = targetPosition;
			}
			if (defender != null)
			{
				targetPosition = defender.position;
				targetId = defender.id;
			}
			startPosition = position;
			desiredPosition = targetPosition;
			moving = true;
		}

		public override void ProcessLogic(GameState gameState)
		{
			if (!fired)
			{
				return;
			}
			if (state == State.ATTACKING || state == State.DEATH)
			{
				stateTimeRemaining -= GameConstants.LOGIC_TICK_DELAY_SECONDS;
				if (stateTimeRemaining > 0)
				{
					return;
				}
				if (state == State.ATTACKING)
				{
					gameState.ChangeUnitState(this, State.DEATH, GameConstants.LOGIC_TICK_DELAY_SECONDS);
				}
				else
				{
					gameState.RemoveUnit(this);
				}
				return;
			}

			GameUnit defender = gameState.GetUnitWithID(defenderId);
			if (defender != null && defender.state != State.DEATH)
			{
				targetPosition = defender.position;
			}
			else
			{
				defender = null;
			}

			Fix64Vec2 diff = targetPosition - position;
			Fix64 dist = diff.length();
			if (dist > 0)
			{
				facingAngle = Fix64.Atan2(diff.x, diff.y) * 180 / Math.PI;
				if (facingAngle < 0)
				{
					facingAngle += 360;
				}
			}
			Fix64 speed = CurrentAbility.MovementSpeed * speedMod;
			if (speed > 0 && dist > speed)
			{
				position += diff * (speed / dist);
				desiredPosition = targetPosition;
				return;
			}

			position = targetPosition;
			moving = false;
			currentAbility.PlacementPosX = position.x;
			currentAbility.PlacementPosY = position.y;
			attacks.Clear();
			gameState.ProcessAttack(this, defender);
			if (gameState.gameStateEventHandler != null && gameState.GetUnitWithID(attackerId) != null)
			{
				gameState.gameStateEventHandler.UnitAttacked(id, attacks);
			}
			gameState.ChangeUnitState(this, State.ATTACKING, CurrentAbility.AttackTime);
		}

		public override object Clone()
		{
			return new GameUnitProjectile(this);
		}
	}
}
