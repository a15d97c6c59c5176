/*
 * Daily mission entry that holds its own ID, the mission chain ID, the mission ID and a level. All
 * four are set once through the constructor and exposed under snake_case JSON keys.
 */
namespace DalleNia.Shared
{
	using Newtonsoft.Json;

    public class DailyMission
    {
        public DailyMission(int ID, int missionChainID, int missionID, int level)
        {
            this.ID = ID;
            this.missionChainID = missionChainID;
            this.missionID = missionID;
            this.level = level;
        }

        [JsonProperty("id")]
        public int ID { get; private set; }

        [JsonProperty("mission_chain_id")]
        public int missionChainID { get; private set; }

        [JsonProperty("mission_id")]
        public int missionID { get; private set; }

        [JsonProperty("level")]
        public int level { get; private set; }
    }
}
