/*
 * Arena mission identified only by an integer ID, serialized as "id".
 */
namespace DalleNia.Shared
{
	using Newtonsoft.Json;

	public class ArenaMission
    {
        public ArenaMission(int ID)
        {
            this.ID = ID;
        }

        [JsonProperty("id")]
        public int ID { get; private set; }
    }
}
