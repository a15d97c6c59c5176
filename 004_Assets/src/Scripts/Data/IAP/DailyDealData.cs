namespace DalleNia.Shared
{
    using System;
    using Newtonsoft.Json;
    #if UNITY_2018
    using UnityEngine;
    #elif UNITY_2019 || UNITY_2020
    using UnityEngine.Purchasing;
    #endif

    #if UNITY_2018
    [Serializable]
    public class DailyDealData : PurchasableCrateData
    {
        [JsonProperty("DailyDealKey")]
        public int dailyDealKey;
        [JsonProperty("RewardAmount")]
        public int rewardAmount;
        [JsonProperty("isSpecial")]
        public bool isSpecial;
    }
    #endif

    #if UNITY_2019 || UNITY_2020
    [Serializable]
    public class DailyDealData : PurchasableCrateData
    {
        [JsonProperty("DailyDealKey")]
        public int dailyDealKey;
        [JsonProperty("RewardAmount")]
        public int rewardAmount;
        [JsonProperty("isSpecial")]
        public bool isSpecial;
    }
    #endif
}
