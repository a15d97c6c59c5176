/*
 * Client command with code 34 that starts the player's session. Login reports whether a daily
 * refill is due, and only then does the daily reset run. The reset first sweeps completed,
 * uncollected, non-permanent achievements and turns each one's tier reward crate into mail
 * attachments collected in attachments. It then regenerates daily goals, sets arena cards to the
 * maximum, refills event attempts and zeroes wooden crates. Validation always succeeds.
 */
#define UNITY_EDITOR
#define LOGMEDIUM
#define LOGFILE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using DalleNia.Server;
using DalleNia.Shared;
using Newtonsoft.Json;
using DalleNia;
using GameConstants = DalleNia.Shared.GameConstants;
using Random = UnityEngine.Random;

namespace DalleNia.Server
{
    /// <summary>
    /// Command for initiating the session for the account
    /// </summary>
    [RegisterCommand(34, "player_login_command")]
	public class PlayerLoginCommand :
		IClientAsyncCommand, // Is able to be sent from the client to the server
		ICodedSerializable {
		public const int CommandCode = 34;

            /// <summary>
            /// Filled during ProcessShared and never cleared here, so processing the same instance
            /// twice appends its attachments again.
            /// </summary>
            private List<MailContentsRewardInfo> attachments = new List<MailContentsRewardInfo>();

        // constructors

        public PlayerLoginCommand()
		{
		}

		public void Process(GameContext context)
		{
			ProcessShared(context);
		}

		public ValidationCode Validate(GameContext context)
		{
			return ValidateShared(context);
		}

		public int Code { get { return CommandCode; } }
		
		public DateTime CommandTime { get; private set; }
		
		public void ProcessShared(GameContext context)
		{
            // do normal login
            bool requireDailyRefill = context.Player.playerLogin.Login();

		    // When Login returns false, nothing else in this method runs.
		    if (requireDailyRefill)
		    {
                // to award rewards for complex achievements (multiple tiers, counting types)
                List<AchievementDataStatic> achievementDataList = context.Data.allAchievements.achievements.Where(x => !x.gameData.permanent).ToList();
                // An entry qualifies only if it is active, completed, waiting for collection and
                // present in the non-permanent list. The original dictionary keys are kept.
                Dictionary<int, Achievement> completedAchievements = context.Player.Achievements
                        .Where(x => x.Value.active && x.Value.completed && x.Value.WaitingForCollection() && achievementDataList.Find(y => y.gameData.ID == x.Value.achievementID) != null)
                        .ToDictionary(x => x.Key, x => x.Value);

                foreach (Achievement goal in completedAchievements.Values)
                {
                    // If several static entries share an ID, the first one wins.
                    AchievementDataStatic achievement    = achievementDataList.FirstOrDefault(x => x.gameData.ID == goal.achievementID);
                    if( achievement != null ){
                        // The reward is chosen by the achievement's current tier. A null entry
                        // skips the achievement.
                        CrateStatic      staticCrateData = achievement.gameData.TierReward[goal.tier];
                        if( staticCrateData != null ){
                            // The crate's contents are resolved for the player's current level.
                            CrateData        crateData       = staticCrateData.getGameData(context.Player.level);

                            bool HasCharacterToken = false;
                            bool HasCurrency       = false;

                            // Because of the else-if, a guaranteed reward that counts as currency
                            // is never tested as a character token or tech item.
                            foreach (RewardStatic reward in crateData.GuaranteedRewards.Keys)
                            {
                                if (reward.gameData.IsCurrency())
                                {
                                    HasCurrency = true;
                                }
                                else if (reward.gameData.IsCharacterToken() || reward.gameData.IsTech())
                                {
                                    HasCharacterToken = true;
                                }
                            }

                            // Possible character tokens or snap-ons also count as character-token
                            // content, even when there are no guaranteed token rewards.
                            if (crateData.TotalPossibleCharacterToken > 0 || crateData.TotalSnapOns > 0)
                            {
                                HasCharacterToken = true;
                            }

                            // Soft or hard currency amounts on the crate mark it as holding
                            // currency, even when there are no guaranteed currency rewards.
                            if (crateData.SoftCurrency > 0 || crateData.HardCurrency > 0)
                            {
                                HasCurrency = true;
                            }

                            // If the crate has both kinds of content, one attachment carries the
                            // whole crate ID. With currency only, rewards are rolled now and each
                            // becomes its own attachment. Token-only or empty crates attach
                            // nothing.
                            bool MakeMail = HasCharacterToken && HasCurrency;

                            if( MakeMail )
                            {
                                MailContentsRewardInfo mailAttachment = new MailContentsRewardInfo(staticCrateData.ID);
                                attachments.Add(mailAttachment);
                            }
                            else if (HasCurrency)
                            {
                                // For example, a currency-only crate that rolls two rewards yields
                                // two attachments, each holding a reward ID and its total amount.
                                Dictionary<RewardData, RewardAmount> rewards = context.Player.GenerateRewards(context, CommandTime, staticCrateData, UnitName.NONE, -1);
                                
                                foreach (KeyValuePair<RewardData, RewardAmount> reward in rewards)
                                {
                                    MailContentsRewardInfo mailAttachment = new MailContentsRewardInfo(reward.Key.ID, reward.Value.totalRewards());
                                    attachments.Add(mailAttachment);
                                }
                            }
                        }
                    }

                }
                
                // This runs only after the sweep above has read the achievements.
                context.Player.GenerateDailyGoals(context, CommandTime);

                // The count is assigned, not added, so any leftover arena cards are replaced by
                // the maximum.
                context.Player.currencies[Currency.ArenaCards] = GameConstants.MAX_ARENA_CARDS;

                foreach (EventInfoData eventInfo in context.Player.eventMissionInfo.Values)
                {
                    // Each event's daily attempts are refilled in turn.
                    eventInfo.RefillDailyAttempts();
                }
                // The wooden crate count restarts at zero on each daily refill.
                context.Player.numWoodenCrates = 0;
            }
		}

		/// <summary>
		/// Login is never refused by validation.
		/// </summary>
		public ValidationCode ValidateShared(GameContext context)
		{
			return ValidationCodes.SUCCESS;
		}

	}
}
