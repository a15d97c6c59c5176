/*
 * Holds one character's JSON-mapped record: its id, the unit it belongs to, and its job type ids.
 * The job list starts empty rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleNia.Shared
{
    public class CharacterData : IGameData
    {
        [JsonProperty("id")]
        public int ID { get; private set; }

        [JsonProperty("unit_id")]
        public int unitID { get; private set; }

        [JsonProperty("job_types")]
        public List<int> compatibleJobTypes { get; private set; }

        public CharacterData()
        {
            compatibleJobTypes = new List<int>();
        }
    }
}
