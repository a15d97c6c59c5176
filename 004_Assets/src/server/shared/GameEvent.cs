/*
 * One player action, which is an ability used by a team at a fixed-point target at a given time.
 * It has field-by-field value equality and a matching hash, so events can be compared and used as
 * keys.
 */
using System;
using FixMath.NET;

namespace DalleNia.State
{

	[Serializable]
	public class GameEvent : IEquatable<GameEvent>
	{
		public int time;
		public int team;
		public int abilityId;
		public Fix64 targetX;
		public Fix64 targetY;

		public GameEvent() { }

		public GameEvent(GameEvent copy)
		{
			this.time = copy.time;
			this.team = copy.team;
			this.abilityId = copy.abilityId;
			this.targetX = copy.targetX;
			this.targetY = copy.targetY;
		}

		public bool Equals(GameEvent other)
		{
			return this.time == other.time
				&& this.team == other.team
				&& this.abilityId == other.abilityId
				&& this.targetX == other.targetX
				&& this.targetY == other.targetY;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The runtime types must match exactly, so an instance of a subclass never equals a
			// GameEvent.
			if (obj.GetType() != this.GetType()) return false;
			return Equals(obj as GameEvent);
		}

		/// <summary>
		/// Adds 13 times each field to a seed of 71, with each Fix64 first truncated to the low 32
		/// bits of its raw value. For example, time 1, team 0, ability 2 and zero targets give 71 +
		/// 13 + 0 + 26 = 110.
		/// </summary>
		public override int GetHashCode()
		{
			const int factor = 13;
			unchecked
			{
				var hash = 71;
				hash += factor * this.time;
				hash += factor * this.team;
				hash += factor * this.abilityId;
				hash += factor * (int)this.targetX.RawValue;
				hash += factor * (int)this.targetY.RawValue;
				return hash.GetHashCode();
			}
		}
	}
}
