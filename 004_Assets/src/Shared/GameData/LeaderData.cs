/*
 * Arena team data: a leader with its cards, an opponent with a team of leaders and profile fields,
 * and a mission with its opponents and outcome. An opponent's team is stored in one database
 * column as a JSON string through teamString. The copy constructors build new card and leader
 * objects, while AddLeader stores the reference it is given. ArenaMissionData uses -1 in result
 * and opponentId to mean unset.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[Database.Table("arena_leader_data")]
public class ArenaLeaderData
{
    public ArenaLeaderData()
    {
        this.Cards = new List<CardData>();
    }

    /// <summary>
    /// Copies each card into a new CardData, so edits to the copy's cards leave the source
    /// untouched.
    /// </summary>
    public ArenaLeaderData(ArenaLeaderData copy) : this()
    {
        this.LeaderId = copy.LeaderId;
        foreach (var card in copy.Cards)
        {
            this.Cards.Add(new CardData(card));
        }
    }

    [JsonProperty("leader")]
    public int LeaderId { get; set; }
    [JsonProperty("cards")]
    public List<CardData> Cards { get; set; }
}

[Database.Table("arena_opponent_data")]
public class ArenaOpponentData
{
    public ArenaOpponentData()
    {
        this.team = new List<ArenaLeaderData>();
    }

    /// <summary>
    /// Leaves the team empty, TeamValue at 0 and the leader bonus at its default.
    /// </summary>
    public ArenaOpponentData(int id, string playerID, string name, int tier, int level, int avatarId, int avatarBorderId) : this()
    {
        Id = id; 
        this.playerID = playerID;
        Name = name;
        Tier = tier;
        this.avatarId = avatarId;
        this.avatarBorderId = avatarBorderId;
        this.level = level;
    }

    public ArenaOpponentData(int id, string playerID, string name, int tier, int level, int teamValue, DalleNia.LeaderBonusId leaderBonus, int avatarId, int avatarBorderId, List<ArenaLeaderData> team) : this()
    {
        Id = id; 
        this.playerID = playerID;
        Name = name;
        Tier = tier;
        TeamValue = teamValue;
        this.level = level;
        this.avatarBorderId = avatarBorderId;
        this.avatarId = avatarId;
        this.leaderBonus = leaderBonus;
        // Each member is deep-copied, so the caller's list and leaders stay independent of this
        // opponent. A null team throws here.
        foreach(var member in team)
        {
            this.team.Add(new ArenaLeaderData(member));
        }
    }

    [JsonProperty("id")]
    public int Id { get; private set; }
    [JsonProperty("player_id")]
    public string playerID { get; set; } = string.Empty;
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;
    [JsonProperty("tier")]
    public int Tier { get; set; }
    [JsonProperty("level")]
    public int level { get; set; } = 1;
    [JsonProperty("team_value")]
    public int TeamValue { get; private set; }
    [JsonProperty("team_members")]
    public List<ArenaLeaderData> team { get; protected set; }

    /// <summary>
    /// Serializes the whole team list to JSON for the team_members column. Assigning a value
    /// deserializes a new list that replaces the current team.
    /// </summary>
    [Database.Column("team_members")]
    private string teamString
    {
        get
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this.team);
        }
        set
        {
            this.team = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ArenaLeaderData>>(value);
        }
    }

    [JsonProperty("leader_bonus_id")]
    public DalleNia.LeaderBonusId leaderBonus { get; protected set; }
    [JsonProperty("avatar_id")]
    public int avatarId { get; protected set; }
    [JsonProperty("avatar_border_id")]
    public int avatarBorderId { get; protected set; }

    public void ClearTeam()
    {
        this.team.Clear();
    }

    /// <summary>
    /// Adds the leader by reference, unlike the copying constructor.
    /// </summary>
    public void AddLeader(ArenaLeaderData leader)
    {
        this.team.Add(leader);
    }

    public void SetTeamValue(int teamValue)
    {
        TeamValue = teamValue;
    }

    internal void SetLeaderBonusId(DalleNia.LeaderBonusId lbid)
    {
        leaderBonus = lbid;
    }
}

[Database.Table("arena_mission_data")]
public class ArenaMissionData
{
    public ArenaMissionData() { }
    [JsonProperty("id")]
    public int ID { get; set; }
    [JsonProperty("result")]
    public int result { get; set; } = -1;
    [JsonProperty("score")]
    public int score { get; set; }
    [JsonProperty("opponent_defense_activated")]
    public int numOpponentDefenseActivated { get; set; }
    [JsonProperty("opponentId")]
    public int opponentId { get; set; } = -1;
    [JsonProperty("opponents")]
    public List<ArenaOpponentData> opponents { get; set; }

    /// <summary>
    /// True once opponentId holds any value other than -1.
    /// </summary>
    public bool Started()
    {
        return opponentId != -1;
    }

    public void Reset()
    {
        result = -1;
        score = 0;
        numOpponentDefenseActivated = 0;
        opponentId = -1;
        // opponents becomes null, as it is in a new instance, so code that reads it must handle a
        // missing list.
        opponents = null;
    }
}
