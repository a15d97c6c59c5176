/*
 * Tracks one player's progress in a timed event: its remaining daily attempts, points, furthest
 * mission completed and any crate waiting to be collected, with JSON names used for saving and
 * loading. SetLastMissionCompleted is the main entry point. Character events add points and record
 * milestone crates. Daily-mission events instead grant the chain's crate at once, together with
 * day-of-week bonus rolls. Reset, RefillDailyAttempts, UseDailyAttempt and Collected adjust the
 * same fields, and HasAttemptsRemaining reads the attempt count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Server.Commands.Shared;
using DalleNia;
using UnityEngine;

namespace DalleNia.Shared
{
    public class EventInfoData : IGameData
    {
        /// <summary>
        /// Highest milestone already rewarded, compared against in SetLastMissionCompleted. Reset
        /// does not clear it, so milestones are not granted again after a reset.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("last_point_threshold_reached")]
        public int lastPointThresholdReached;
        public int lastPoints { get; set; } = -1;

        /// <summary>
        /// Starts a fresh event with full attempts, zero points, and -1 for mission and loot set
        /// meaning none yet.
        /// </summary>
        public EventInfoData(int eventId, MissionChainData.MissionType type, DateTime endDate)
        {
            this.ID = eventId;
            this.attemptsRemaining = GameConstants.MAX_DAILY_EVENT_ATTEMPTS;
            this.points = 0;
            this.lastMissionCompletd = -1;
            this.lootSetId = -1;
            this.type = type;
            this.rewardsToCollect = false;
            this.endDate = endDate;
        }
        
        /// <summary>
        /// Json.NET uses this constructor to load saved data, then fills lastPointThresholdReached
        /// from its own JSON property because it is not a parameter here.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public EventInfoData(int id, 
            int attemptsRemaining, int points, int lastMissionCompletd, MissionChainData.MissionType type, 
            Dictionary<RewardData, RewardAmount> rewards, int lootSetId, bool rewardsToCollect, DateTime endDate)
        {
            this.ID = id;
            this.attemptsRemaining = attemptsRemaining;
            this.points = points;
            this.lastMissionCompletd = lastMissionCompletd;
            this.type = type;
            this.lootSetId = lootSetId;
            this.rewardsToCollect = rewardsToCollect;
            this.endDate = endDate;
        }

        public int lastNumKeys { get; set; }

        public void UpdateAttemptRemaining(int val)
        {
            // Keeps the count within 0..MAX_DAILY_EVENT_ATTEMPTS; for example, 2 attempts plus a
            // val of -5 gives 0, not -3.
            this.attemptsRemaining = Mathf.Clamp((this.attemptsRemaining + val), 0, GameConstants.MAX_DAILY_EVENT_ATTEMPTS);
        }
        
        [Newtonsoft.Json.JsonProperty("id")]
        public int ID { get; protected set; }

        [Newtonsoft.Json.JsonProperty("event_type")]
        public MissionChainData.MissionType type { get; protected set; }
        
        [Newtonsoft.Json.JsonProperty("end_date")]
        public DateTime endDate { get; protected set; }

        [Newtonsoft.Json.JsonProperty("attempts_remaining")]
        public int attemptsRemaining { get; protected set; }
        
        [Newtonsoft.Json.JsonProperty("points")]
        public int points { get; protected set; }

        [Newtonsoft.Json.JsonProperty("loot_set_id")]
        public int lootSetId { get; protected set; }
        
        [Newtonsoft.Json.JsonProperty("last_mission_completed")]
        public int lastMissionCompletd { get; protected set; }
        
        /// <summary>
        /// True while a crate, identified by lootSetId, waits to be collected; Collected and Reset
        /// set it back to false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("collected")]
        public bool rewardsToCollect { get; protected set; }

        public void SetLastMissionCompleted(GameContext context, DateTime commandTime, int eid, int mid)
        {
            // Only ever moves forward, so replaying an earlier mission keeps the furthest one;
            // points below are still added on every call.
            if (mid > this.lastMissionCompletd)
            {
                lastMissionCompletd = mid;
            }
            EventMissionChainData gameData = context.Data.allEventMissionChains.missionchain[eid].gameData;
            
            context.Player.ClearRewards();
            
            //normal events get the traditional crate rewards
            //for character events, we add points for the completed mission
            //and give them a chance to get any milestone rewards
            if (this.type == MissionChainData.MissionType.CHARACTER_EVENT)
            {
                int pointsBefore = points;
                // Points are added on every call, even if mid was completed before.
                this.points += GameConstants.GetCharacterEventPoints(mid);

                // Counts how many full cycles of CHARACTER_EVENT_MAX_POINTS were finished before
                // this mission, less one. If the max were 100 and pointsBefore 250, this gives
                // 250/100-1 = 1, so each milestone key is raised by 100; any pointsBefore under
                // 200 gives 0.
                int highestMultiplierReached = Math.Max((pointsBefore / GameConstants.CHARACTER_EVENT_MAX_POINTS) - 1, 0);

                int rewardsChecked = 0;
                //just check if we've hit a milestone and reward any new one
                foreach (KeyValuePair<int, List<CrateStatic>> crateList in gameData.rewards)
                {
                    rewardsChecked++;
                    //multiply by how many times we've reached the max amount
                    int pointThreshold = crateList.Key + (GameConstants.CHARACTER_EVENT_MAX_POINTS * highestMultiplierReached);
                    // A milestone is granted when the new total reaches it and it is above the
                    // last one granted. Keys are walked in dictionary order, so if one call
                    // crosses several milestones, the last one visited sets lootSetId.
                    if (this.points >= pointThreshold && this.lastPointThresholdReached < pointThreshold)
                    {
                        this.lastPointThresholdReached = pointThreshold;
                        //actual reward
                        CrateStatic crate = null;
                        // Every crate in the list is visited, so lootSetId ends as the last
                        // crate's ID.
                        foreach(CrateStatic cs in crateList.Value)
                        {
                            crate = cs;
                            CrateData gameData2 = crate.getGameData(context.Player.level);

                            this.lootSetId = crate.ID;
                            this.rewardsToCollect = true;
                        }
                    }
                }
            }
            else if(this.type == MissionChainData.MissionType.DAILY_MISSIONS)
            {
                // Daily missions use the first crate of the first reward entry; with no crate
                // nothing is granted.
                CrateStatic crate = gameData.rewards.FirstOrDefault().Value.FirstOrDefault();
                if (crate != null)
                {
                    CrateData crateGameData = crate.getGameData(context.Player.level);
                    this.lootSetId = crate.ID;

                    // Seeding from the command time makes the rolls repeatable for the same
                    // command timestamp.
                    var rand = new System.Random((int)commandTime.EpochMilliseconds());
                    var comRewards = context.Player.GenerateRewards(context, rand, crate, UnitName.NONE, -1);

                    DayOfWeek today = PlayerTime.Now.Date.Date.DayOfWeek;
                    // DayOfWeek casts to 0 for Sunday through 6 for Saturday, so dailyBonuses
                    // needs seven entries in that order.
                    var dailyBonus = GameConstants.dailyBonuses[(int)today];

                    double probCheck;
                    RewardStatic bonusReward = null;
                    int totalAmount = 0;
                    
                    foreach (var bonus in dailyBonus)
                    {
                        // Cleared on each pass so a bonus that fails its roll or finds no reward
                        // does not add the previous bonus again.
                        bonusReward = null;
                        probCheck = rand.NextDouble();
                        // bonusPct acts as a probability from 0 to 1: 0.25 passes about a quarter
                        // of the time.
                        if (probCheck <= bonus.bonusPct)
                        {
                            switch (bonus.type)
                            {
                                case RewardType.ADVANCEMENT_TOKENS:
                                    bonusReward = context.Data.allRewards.rewards.FirstOrDefault(x => x.gameData.IsAdvancementTokens());
                                    totalAmount = bonus.amount;
                                    break;
                                case RewardType.GOLD:
                                    bonusReward = context.Data.allRewards.rewards.FirstOrDefault(x => x.gameData.IsCircuit());
                                    // If the crate already gave this reward, the bonus equals the
                                    // base total, doubling it; for example, base 40 adds 40 to
                                    // bonusAmount.
                                    if (comRewards.ContainsKey(bonusReward.gameData))
                                    {
                                        totalAmount = comRewards[bonusReward.gameData].totalRewards();
                                    }
                                    else
                                    {
                                        totalAmount = bonus.amount;
                                    }
                                    break;
                                case RewardType.CHARACTER_TOKEN:
                                    Dictionary<RewardData, RewardAmount> tokenRewards = new Dictionary<RewardData, RewardAmount>();
                                    //characters don't necessarily map isomorphically
                                    var charToken = comRewards.FirstOrDefault(x => x.Key.type == RewardType.CHARACTER_TOKEN).Key;
                                    if (charToken != null)
                                    {
                                        var tokens = context.Data.allRewards.rewards.Where(x => x.gameData.IsCharacterToken()).ToArray();
                                        bonusReward = tokens.FirstOrDefault(x => x.gameData.characterId == charToken.characterId);
                                    }
                                    totalAmount = bonus.amount;
                                    // A new Random with the same seed as rand, so this call's
                                    // sequence starts where rand's started.
                                    tokenRewards = context.Player.GetCharacterTokenRewards(context, new System.Random((int)commandTime.EpochMilliseconds()), totalAmount, bonusReward, tokenRewards, UnitName.NONE, 0f);
                                    foreach (var reward in tokenRewards)
                                    {
                                        if (comRewards.ContainsKey(reward.Key))
                                        {
                                            comRewards[reward.Key].bonusAmount += reward.Value.totalRewards();
                                        }
                                        else
                                        {
                                            comRewards.Add(reward.Key, new RewardAmount(reward.Value.totalRewards(), 0));
                                        }
                                    }
                                    // Token rewards are merged above, so the shared merge below is
                                    // skipped.
                                    continue;
                            }
                            if (bonusReward != null)
                            {
                                // Existing rewards get the bonus added to bonusAmount, and new
                                // ones become entries with totalAmount as the first amount.
                                if (comRewards.ContainsKey(bonusReward.gameData))
                                {
                                    comRewards[bonusReward.gameData].bonusAmount += totalAmount;
                                }
                                else
                                {
                                    comRewards.Add(bonusReward.gameData, new RewardAmount(totalAmount, 0));
                                }
                            }
                        }
                    }

                    foreach (var reward in comRewards)
                    {
                        // The generated and bonus rewards are applied to the player only after all
                        // rolls are done.
                        context.Player.AddReward(context.Data, reward.Key, reward.Value, true);
                    }
                }
            }
        }

        public void RefillDailyAttempts()
        {
            this.attemptsRemaining = GameConstants.MAX_DAILY_EVENT_ATTEMPTS;
        }

        public void UseDailyAttempt()
        {
            // No lower bound here; callers can check HasAttemptsRemaining first.
            this.attemptsRemaining -= 1;
            
        }

        public bool HasAttemptsRemaining()
        {
            return this.attemptsRemaining > 0;
        }
        
        /// <summary>
        /// Restores the per-run fields to the fresh-event values; ID, type, endDate and
        /// lastPointThresholdReached stay as they are.
        /// </summary>
        public void Reset()
        {
            this.RefillDailyAttempts();
            this.lastMissionCompletd = -1;
            this.points = 0;
            this.lootSetId = -1;
            this.rewardsToCollect = false;
        }

        public void Collected()
        {
            this.rewardsToCollect = false;
        }
    }
}
