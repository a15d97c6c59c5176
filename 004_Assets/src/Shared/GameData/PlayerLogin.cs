namespace DalleNia.Shared
{
    using System;
    using Newtonsoft.Json;
    using LoginRewardType = LoginRewardsStatic.LoginRewardType;

    public class PlayerLogin
    {
        [JsonProperty("last_login")]
        public DateTime lastLogin { get; private set; }

        [JsonProperty("reward_type")]
        public LoginRewardType rewardType { get; private set; }

        [JsonProperty("reward_index")]
        public int rewardIndex { get; private set; }

        [JsonProperty("reward_collected")]
        public bool rewardCollected { get; private set; }

        [JsonProperty("num_days")]
        public int numDays { get; private set; }

        // Starts a new game day (they begin NEW_DAY_OFFSET hours after midnight); false when today was already counted
        public bool Login()
        {
            DateTime now = PlayerTime.Now;
            bool firstLogin = lastLogin == default(DateTime);
            if (!firstLogin && GameDay(now) <= GameDay(lastLogin))
            {
                return false;
            }

            if (firstLogin)
            {
                rewardType = LoginRewardType.NEW_LOGIN;
                rewardIndex = 0;
                numDays = 0;
            }
            else if (rewardCollected)
            {
                rewardIndex++;
            }

            LoginRewardsStatic current = GetLoginRewards(StaticData.Instance);
            if (rewardType != LoginRewardType.MONTHLY_LOGIN && (current == null || rewardIndex >= current.rewards.Count))
            {
                rewardType = LoginRewardType.MONTHLY_LOGIN;
                rewardIndex = 0;
                numDays = 0;
            }
            else if (rewardType == LoginRewardType.MONTHLY_LOGIN && (GameDay(now).Month != GameDay(lastLogin).Month || GameDay(now).Year != GameDay(lastLogin).Year))
            {
                rewardIndex = 0;
                numDays = 0;
            }

            numDays++;
            rewardCollected = false;
            lastLogin = now;
            return true;
        }

        static DateTime GameDay(DateTime time)
        {
            return time.AddHours(-GameConstants.NEW_DAY_OFFSET).Date;
        }

        public int GetNumDays()
        {
            return numDays;
        }

        public LoginRewardsStatic GetLoginRewards(StaticData data)
        {
            return data.allLoginRewards.Get(rewardType);
        }

        public CrateStatic GetReward(StaticData data)
        {
            var rewards = GetLoginRewards(data).rewards;
            return rewards[Math.Min(rewardIndex, rewards.Count - 1)];
        }

        public void CollectReward()
        {
            rewardCollected = true;
        }
    }
}
