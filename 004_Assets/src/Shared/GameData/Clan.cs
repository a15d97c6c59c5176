/*
 * Clan record mapped both to JSON keys and to database columns. The ID is an auto-incrementing
 * primary key. Every property has a protected setter, so only the class, its subclasses or the
 * serializers assign values.
 */
namespace DalleNia.Shared
{
	using Newtonsoft.Json;

	public class Clan
	{
        public Clan()
        {
        }

        [JsonProperty("id")]
        [Database.Column("id", PrimaryKey = true, AutoIncrement = true)]
        public long ID { get; protected set; }

        [JsonProperty("invite_only")]
        [Database.Column("invite_only")]
        public bool inviteOnly { get; protected set; }

        [JsonProperty("min_trophies")]
        [Database.Column("min_trophies")]
        public int minimumTrophiesToJoin { get; protected set; }

        [JsonProperty("min_level")]
        [Database.Column("min_level")]
        public int minimumLevelToJoin { get; protected set; }

       [JsonProperty("name")]
        [Database.Column("name")]
        public string name { get; protected set; }
    }
}
