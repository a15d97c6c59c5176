/*
 * Client command with code 30 that spends keys to open the player's current locked crate and
 * grants its rewards. Validate must run first on the same instance, because it looks up the crate
 * for lockedCrateIndex and stores it in cs, which ProcessShared reads. Processing deducts the
 * crate's key cost, advances the player to the next locked crate, then generates rewards from the
 * stored crate and adds each one.
 */
#define UNITY_EDITOR
#define LOGMEDIUM
#define LOGFILE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GameConstants = DalleNia.Shared.GameConstants;
using Random = UnityEngine.Random;

namespace DalleNia.Server
{
	[RegisterCommand(30, "open_locked_crate")]
	public class OpenLockedCrateCommand :
		IClientAsyncCommand,
		ICodedSerializable {
		public const int CommandCode = 30;

		/// <summary>
		/// Only ValidateShared assigns this. Processing an instance that was never validated leaves
		/// it null.
		/// </summary>
		protected CrateStatic cs;

		// constructors

		public OpenLockedCrateCommand()
		{
		}

		public OpenLockedCrateCommand(DateTime timestamp) {
			CommandTime = timestamp;
		}

		public void Process(GameContext context)
		{
            ProcessShared(context);
		}

		public ValidationCode Validate(GameContext context)
		{
            return ValidateShared(context);
		}

		public int Code
		{
			get
			{
				return CommandCode;
			}
		}
		
		public DateTime CommandTime { get; private set; }

        public void ProcessShared(GameContext context)
        {
            // The balance is overwritten with the current count minus the cost. For example, 7
            // keys and a cost of 5 store 2.
            context.Player.currencies[Currency.Key] = (long)(context.Player.KeyCount() - cs.NumKeysRequired);

            // cs still refers to the crate that was validated, so the rewards below come from the
            // crate being opened, not the next one.
            context.Player.NextLockedCrate();

            // determine what rewards to give out
            Dictionary<RewardData, RewardAmount> rewards = context.Player.GenerateRewards(context, CommandTime, cs, UnitName.NONE, -1);

            foreach (KeyValuePair<RewardData, RewardAmount> reward in rewards)
            {
                context.Player.AddReward(context.Data, reward.Key, reward.Value, true);
            }
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            // The player's index selects a crate ID from lockedCrates, and that ID is resolved
            // against the static crate data.
            cs = context.Data.allCrates.Get(GameConstants.lockedCrates[context.Player.lockedCrateIndex]);

            // A crate that is not found and a shortage of keys both return INSUFFICIENT_CURRENCY.
            // An exact match, such as 5 keys for a cost of 5, passes.
            if (cs != null
                && cs.NumKeysRequired <= context.Player.KeyCount())
            {
                return ValidationCodes.SUCCESS;
            }

            return ValidationCodes.INSUFFICIENT_CURRENCY;
        }
	}
}
