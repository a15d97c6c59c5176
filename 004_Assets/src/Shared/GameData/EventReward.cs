/*
 * Event reward with an ID, a reward type and an amount.
 */
namespace DalleNia.Shared
{
	using Newtonsoft.Json;

    public class EventReward
    {
        [JsonProperty("id")]
        public int id;
        [JsonProperty("type")]
        public RewardType type;
        [JsonProperty("amount")]
        public int amount;

        public EventReward()
        {
        }

        /// <summary>
        /// Two rewards are equal when the other is non-null and all three fields match. Because
        /// this is an overload rather than an override, object.Equals does not use it.
        /// </summary>
        public bool Equals (EventReward other)
        {
            return other != null && other.amount == amount && other.type == type && other.id == id;
        }
    }
}
