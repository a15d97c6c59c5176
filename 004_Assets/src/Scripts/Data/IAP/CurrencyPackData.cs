namespace DalleNia.Shared
{
    using System.Collections.Generic;
    using System;
    using Newtonsoft.Json;
    #if UNITY_2018
    using UnityEngine;
    #elif UNITY_2019 || UNITY_2020
    using UnityEngine.Purchasing;
    #endif

    #if UNITY_2018
    [Serializable]
    public class CurrencyPackData : PurchasableData
    {
        [JsonProperty("rewards")]
        public List<RewardItem> rewards;
    }
    #endif

    #if UNITY_2019 || UNITY_2020
    [Serializable]
    public class CurrencyPackData : PurchasableData
    {
        [JsonProperty("rewards")]
        public List<RewardItem> rewards;
    }
    #endif
}
