namespace DalleNia.Shared
{
    using Newtonsoft.Json;

    public class SnapOn
    {
        [JsonProperty("snapon_id")]
        public int snapOnID { get; private set; }

        [JsonProperty("level")]
        public int level { get; private set; }

        [JsonProperty("rarity")]
        public Rarity rarity { get; private set; }

        [JsonProperty("tokens_collected")]
        public int tokensCollected { get; private set; }

        [JsonIgnore]
        public int ID { get { return snapOnID; } }

        public SnapOn(int snapOnID, int tokensCollected)
        {
            this.snapOnID = snapOnID;
            this.tokensCollected = tokensCollected;
            this.level = 1;
            this.rarity = Rarity.BASIC;
        }

        [JsonConstructor]
        public SnapOn(int snapOnID, int level, Rarity rarity, int tokensCollected)
        {
            this.snapOnID = snapOnID;
            this.level = level;
            this.rarity = rarity;
            this.tokensCollected = tokensCollected;
        }

        public void SetTokens(int numTokens)
        {
            tokensCollected = numTokens;
        }

        public void UpgradeLevel(int level, int tokensRequired)
        {
            this.level = level;
            tokensCollected -= tokensRequired;
        }

        public void UpgradeRarity(Rarity rarity)
        {
            this.rarity = rarity;
        }
    }
}
