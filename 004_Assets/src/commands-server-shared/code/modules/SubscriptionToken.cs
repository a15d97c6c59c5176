using System;
using Newtonsoft.Json;

namespace DalleNia.Shared
{
    public class SubscriptionToken
    {
        public SubscriptionToken()
        {
        }

        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("subscription_expiry")]
        public DateTime expiry { get; private set; }

        [JsonProperty("last_daily_reward")]
        public DateTime lastDailyReward { get; private set; }

        [JsonProperty("subscription_rewards")]
        public SubscriptionRewardData rewards { get; private set; }

        public bool IsActive()
        {
            // Compares today's midnight with expiry. A 30-day subscription started on day 1
            // expires at day 31's midnight, so it is active through day 30.
            return PlayerTime.Now.Date < expiry;
        }

        public bool HadActiveSubscription()
        {
            //this checks if the token has a default DateTime. if yes, they have never
            //had an active subscription. if no, they have had an expired one before.
            var defaultDate = new DateTime();
            return expiry != defaultDate;
        }

        public bool HasReceivedDailyReward()
        {
            var recurringDate = PlayerTime.Now.Date;
            return DaysSinceLastReward(recurringDate) < 1;
        }

        public void Subscribe(SubscriptionRewardData data)
        {
            expiry = PlayerTime.Now.Date;
            expiry = expiry.AddDays(GameConstants.SUBSCRIPTION_LENGTH_IN_DAYS);
            lastDailyReward = PlayerTime.Now.Date;

            //always start with a DT so we can do a reward straight off the bat
            lastDailyReward = lastDailyReward.AddDays(-1);
            rewards = data;
        }

        /// <summary>
        /// Resets to the default DateTime, so both IsActive and HadActiveSubscription return false
        /// afterwards.
        /// </summary>
        public void Expire()
        {
            expiry = new DateTime();
        }

        public void RewardSent()
        {
            lastDailyReward = PlayerTime.Now.Date;
        }

        /// <summary>
        /// Time of day is dropped, so a reward on the 5th and a command late on the 7th give 2. The
        /// result is negative if commandTime is earlier.
        /// </summary>
        public int DaysSinceLastReward(DateTime commandTime)
        {
            DateTime last = lastDailyReward.Date;
            DateTime commandWasSentOn = commandTime.Date;
            TimeSpan diff = commandWasSentOn - last;
            return diff.Days;
        }

        /// <summary>
        /// Counts whole days from the last reward to the expiry date.
        /// </summary>
        public int DaysMissedBeforeExipry()
        {
            return DaysSinceLastReward(expiry);
        }
    }
}
