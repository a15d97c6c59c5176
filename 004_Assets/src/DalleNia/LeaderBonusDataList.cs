/*
 * Holds leader bonus entries deserialized from the JSON key leaderbonuses and serves two lookups:
 * Get scans the list for the entry whose gameData ID matches, and GetLeaderBonusDataList copies
 * every entry's gameData into a new array.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using DalleNia.State;

namespace DalleNia.State
{
    public class LeaderBonusDataList : ScriptableObject
    {
        [JsonProperty("leaderbonuses")]
        public List<LeaderBonusStatic> leaderBonuses;

        /// <summary>
        /// Retrieves the Leader Bonus for the given ID.
        /// </summary>
        /// <returns>The Leader Bonus or null if not found.</returns>
        public LeaderBonusStatic Get(int leaderBonusId)
        {
            for (int i = 0; i < leaderBonuses.Count; i++)
            {
                // The first match wins, so a duplicate ID hides any later entries with that ID.
                if (leaderBonuses[i].gameData.ID == leaderBonusId)
                {
                    return leaderBonuses[i];
                }
            }
            return null;
        }

        public GameLeaderBonusData[] GetLeaderBonusDataList()
        {
            // Index i in the array holds the gameData of entry i in the list.
            GameLeaderBonusData[] leaderBonusDataArray = new GameLeaderBonusData[leaderBonuses.Count];
            for (int i = 0; i < leaderBonuses.Count; i++)
            {
                leaderBonusDataArray[i] = leaderBonuses[i].gameData;
            }
            return leaderBonusDataArray;
        }
    }
}
