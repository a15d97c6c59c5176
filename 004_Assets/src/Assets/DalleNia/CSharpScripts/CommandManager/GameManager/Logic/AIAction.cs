using UnityEngine;
using DalleNia.State;

namespace DalleNia
{
	/// <summary>
	/// One candidate card play for the AI. An index and score of -1 mean nothing has been filled in
	/// yet.
	/// </summary>
	public class AIAction
	{
		public int currCardIndex = -1;
		public int score = -1;
		public int numOfTargets = 0;    // number of units in the area of effect
		public int targetUnitID = 0;    // targeted unit id. Use this to find the unit from unitlookup
		public int hpSpawned = 0;   // Health points of units that are supposed to be spawned in the area of effect. Help determine allied support
		public int hpPotential = 0; // total hp points of all units within the area of effect, including spawned one from this action
		public int damage = 0;  // damage that the action could deal, counting units if suspected such
		public float crowdCntrlDur = 0; // duration of crowd control in terms of game logical tick
		public Vector3 attackPos = Vector3.zero;    // attacking position
		public float timeSinceCalculated = 0;   // timer counting time passed since calculated. Mainly used to select cards just freshly calculated
		public GameAbility ability = new GameAbility();
		public AIAction()
		{
			ability = new GameAbility();
		}

		/// <summary>
		/// ability keeps the instance from its field initializer, and timeSinceCalculated starts at
		/// 0.
		/// </summary>
		public AIAction(int currCardIndex_, int score_, int numOfTargets_, int targetUnitID_, int hpSpawned_, int hpPotential_, int damage_, float crowdCntrlDur_, Vector3 attackPos_)
		{
			currCardIndex = currCardIndex_;
			score = score_;
			numOfTargets = numOfTargets_;
			targetUnitID = targetUnitID_;
			damage = damage_;
			crowdCntrlDur = crowdCntrlDur_;
			hpSpawned = hpSpawned_;
			hpPotential = hpPotential_;
			attackPos = attackPos_;
		}
	}

}
