/// <summary>
/// Card entry that holds an ability ID, a rarity, a level and a leader flag, each mapped to a JSON
/// key. The copy constructor copies all four values into a new instance.
/// </summary>
public class CardData
{
    public CardData()
    {
    }

    public CardData(CardData copy)
    {
        this.Id = copy.Id;
        this.Rarity = copy.Rarity;
        this.Level = copy.Level;
        this.Leader = copy.Leader;
    }

    [Newtonsoft.Json.JsonProperty("id")]
    public DalleNia.AbilityId Id { get; set; }

    [Newtonsoft.Json.JsonProperty("rarity")]
    public DalleNia.Rarity Rarity { get; set; }

    [Newtonsoft.Json.JsonProperty("level")]
    public int Level { get; set; }

    [Newtonsoft.Json.JsonProperty("leader")]
    public bool Leader { get; set; }
}
