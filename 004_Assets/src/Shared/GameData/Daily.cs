/*
 * Daily deal entries with a claim flag, and a list of such deals with an expiry time.
 */
namespace DalleNia.Shared
{
    using Newtonsoft.Json;
    using System;

    public class DailyDeal
    {
        [JsonProperty("id")]
        public int ID { get; private set; }

        [JsonProperty("daily_deal_id")]
        public int dailyDealID { get; private set; }

        [JsonProperty("reward_data_id")]
        public int rewardDataID { get; private set; }

        [JsonProperty("reward_amount")]
        public int rewardAmount { get; private set; }

        [JsonProperty("claimed")]
        public bool claimed { get; private set; }

        /// <summary>
        /// The rewardData argument is stored as rewardDataID.
        /// </summary>
        public DailyDeal(int ID, int dailyDealID, int rewardData, int rewardAmount, bool claimed)
        {
            this.ID = ID;
            this.dailyDealID = dailyDealID;
            this.rewardDataID = rewardData;
            this.rewardAmount = rewardAmount;
            this.claimed = claimed;
        }

        public void Claim()
        {
            claimed = true;
        }
    }

    public class DailyDealList
    {
        [JsonProperty("daily_list")]
        public System.Collections.Generic.List<DailyDeal> dailies { get; private set; }

        [JsonProperty("expiry_time")]
        public DateTime expiry { get; private set; }

        public DailyDealList()
        {
            dailies = new System.Collections.Generic.List<DailyDeal>();
            // A default DateTime is DateTime.MinValue, which is earlier than any real time.
            expiry = new DateTime();
        }

        public void resetExpiry(DateTime commandTime)
        {
            // Expiry becomes midnight at the start of the following day. A command time of 14:30
            // gives 00:00 the next day, and a command time of exactly 00:00 still gives the next
            // day's midnight.
            expiry = commandTime.Date.AddDays(1);
        }
    }
}
