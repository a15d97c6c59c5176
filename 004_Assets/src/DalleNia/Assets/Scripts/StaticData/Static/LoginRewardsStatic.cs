/*
 * Asset for one set of login rewards: which kind of login it serves, the crates it hands out, and
 * its id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using DalleNia;
using UnityEngine;

namespace DalleNia
{
    public class LoginRewardsStatic : ScriptableObject
    {
        public enum LoginRewardType {NEW_LOGIN, RETURNING_LOGIN, MONTHLY_LOGIN}

        [JsonProperty] public LoginRewardType type;

        public List<CrateStatic> rewards;

        [JsonProperty("id")]
        public int ID { get; set; }
    }
}
