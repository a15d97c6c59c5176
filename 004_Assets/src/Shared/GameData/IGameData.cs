/*
 * Static game data records read from JSON through Newtonsoft attributes and shown in the Unity
 * editor through Odin and Unity inspector attributes. Most top-level classes implement IGameData,
 * so each record carries an integer ID. Subclasses add JSON fields to a base record: event mission
 * chains add characters and crate rewards, featured packs add crates, unlocked characters and
 * subscriptions, crate offers add a crate, and subscription rewards add daily, passive and mail
 * data. Behaviour is limited to type tests on enum fields and two linear lookups, one for a store
 * price and one for a mission.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DalleNia.Shared
{
  /// <summary>
  /// A mission chain with event content. It keeps the base type field and splits the two types that
  /// EventMission accepts into separate checks.
  /// </summary>
  public class EventMissionChainData : MissionChainData
  {
    /// <summary>
    /// Odin hides this list in the inspector whenever the member named hideCharacters evaluates
    /// true.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("characters")]
    [Sirenix.OdinInspector.HideIfAttribute("hideCharacters", true)]
    [UnityEngine.Space]
    public List<UnitName> characters;

    /// <summary>
    /// Each integer key maps to its own list of crates. ShowInInspector makes Odin draw the
    /// dictionary, which Unity's own inspector does not draw.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("rewards")]
    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    [UnityEngine.Space]
    public Dictionary<int, List<CrateStatic>> rewards;

    public EventMissionChainData() : base() { }

    public bool IsDailyMission()
    {
      return this.type == MissionChainData.MissionType.DAILY_MISSIONS;
    }

    public bool IsCharacterEvent()
    {
      return this.type == MissionChainData.MissionType.CHARACTER_EVENT;
    }
  }

  [System.Serializable]
  public class FeaturedPackData : InAppPurchaseData
  {
    [Newtonsoft.Json.JsonProperty("crates")]
    public List<CrateStatic> crates;

    [Newtonsoft.Json.JsonProperty("unlockedCharacters")]
    public List<RewardStatic> unlockedCharacters;

    [Newtonsoft.Json.JsonProperty("subscriptions")]
    public List<SubscriptionRewardStatic> subscriptions;

    public FeaturedPackData() : base() { }
  }

  /// <summary>
  /// A store purchase: one StoreInfo entry per storefront, a product identifier and a list of
  /// reward items with amounts.
  /// </summary>
  public class InAppPurchaseData : IGameData
  {
    public enum StoreTypes
    {
      AppleAppStore,
      GooglePlay,
      AmazonApps
    };
    /// <summary>
    /// The setters of id and storePrice are private, but Json.NET still fills them because they
    /// carry JsonProperty.
    /// </summary>
    public class StoreInfo
    {
      [Newtonsoft.Json.JsonProperty("storeType")]
      public StoreTypes storeType;
      [Newtonsoft.Json.JsonProperty("id")]
      public string id { get; private set; }
      [Newtonsoft.Json.JsonProperty("storePrice")]
      public double storePrice { get; private set; }
    }

    [Newtonsoft.Json.JsonProperty("storeInfo")]
    public List<StoreInfo> storeInfo;

    [Newtonsoft.Json.JsonProperty("id")]
    public int ID { get; set; }
    [Newtonsoft.Json.JsonProperty("product_id")]
    public string productId { get; internal set; }

    [Newtonsoft.Json.JsonProperty("rewards")]
    public List<RewardItem> rewards;

    public InAppPurchaseData() { }

    /// <summary>
    /// Matches storeId against the enum member name as an ordinal, case-sensitive comparison, so
    /// "GooglePlay" matches a GooglePlay entry and "googleplay" does not. When two entries share a
    /// store type, the first one wins. storeId must not be null while storeInfo has entries,
    /// because Equals is called on it.
    /// </summary>
    public double getStorePrice(string storeId)
    {
      foreach (StoreInfo si in storeInfo)
      {
        if (storeId.Equals(si.storeType.ToString()))
        {
          return si.storePrice;
        }
      }

      // Return 0 if not found.
      return 0;
    }
  }

  public class MissionChainData : IGameData
  {
    /// <summary>
    /// The values are explicit, and no string converter is applied to the type field, so Newtonsoft
    /// reads and writes them as these numbers. Renumbering a member changes how stored data maps to
    /// it.
    /// </summary>
    public enum MissionType
    {
      CAMPAIGN = -1,
      DAILY_MISSIONS = 0,
      CHARACTER_EVENT = 1,
      ARENA = 2,
      TUTORIAL = 3,
    }

    [Newtonsoft.Json.JsonProperty("id")]
    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    public int ID { get; protected set; }

    [Newtonsoft.Json.JsonProperty("type")]
    public MissionType type;

    /// <summary>
    /// With Ignore, a JSON null leaves the array at whatever value it already had instead of
    /// assigning null.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("missions", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    [Sirenix.OdinInspector.ShowInInspectorAttribute]
    public MissionStatic[] missionStatics;

    public MissionChainData() { }

    /// <summary>
    /// Scans in array order, skipping null slots, and returns the first mission whose gameData.ID
    /// equals id. It returns null when nothing matches.
    /// </summary>
    public MissionStatic GetMission(int id)
    {
      for (int i = 0; i < this.missionStatics.Length; i++)
      {
        if (this.missionStatics[i] != null && this.missionStatics[i].gameData.ID == id)
          return this.missionStatics[i];
      }
      return null;
    }

    /// <summary>
    /// True for both event kinds, daily missions and character events, and false for campaign,
    /// arena and tutorial.
    /// </summary>
    public bool EventMission()
    {
      return this.type == MissionType.DAILY_MISSIONS || this.type == MissionType.CHARACTER_EVENT;
    }
  }

  [System.Serializable]
  public class PurchasableCrateData : PurchasableData
  {
    [Newtonsoft.Json.JsonProperty("crate")]
    public CrateStatic crate;

    public PurchasableCrateData() : base() { }
  }

  // Content of IAPs or other paid for things. Kept separate from MTX Data for 
  // flexibility.
  [System.Serializable]
  public class PurchasableData : IGameData
  {

    [Newtonsoft.Json.JsonProperty("id")]
    public int ID { get; set; }

    [Newtonsoft.Json.JsonProperty("payment")]
    public Currency payment;

    [Newtonsoft.Json.JsonProperty("amount")]
    public int amount;

    public PurchasableData() { }
  }

  /// <summary>
  /// A reward definition. Its enum fields go through the project's string converter, so the JSON
  /// holds member names rather than numbers, and renaming a member changes which JSON values it
  /// accepts.
  /// </summary>
  public class RewardData : IGameData
  {
    [Newtonsoft.Json.JsonProperty("id")]
    public int ID { get; set; }

    [Newtonsoft.Json.JsonProperty("reward_type")]
    [Newtonsoft.Json.JsonConverter(typeof(DalleNia.StringEnumConverter))]
    public RewardType type { get; set; }

    [Newtonsoft.Json.JsonProperty("character_id")]
    [Newtonsoft.Json.JsonConverter(typeof(DalleNia.StringEnumConverter))]
    public UnitName characterId { get; set; }

    [Newtonsoft.Json.JsonProperty("ability_id")]
    [Newtonsoft.Json.JsonConverter(typeof(DalleNia.StringEnumConverter))]
    public AbilityId abilityId { get; set; }

    [Newtonsoft.Json.JsonProperty("rarity")]
    [Newtonsoft.Json.JsonConverter(typeof(DalleNia.StringEnumConverter))]
    public Rarity rarity { get; set; }

    public bool IsCharacterToken()
    {
      return this.type == RewardType.CHARACTER_TOKEN;
    }

    public bool IsTech()
    {
      return this.type == RewardType.SNAPON_TOKEN;
    }

    /// <summary>
    /// The union of IsTech and IsCharacterToken.
    /// </summary>
    public bool IsToken()
    {
      return this.type == RewardType.SNAPON_TOKEN || this.type == RewardType.CHARACTER_TOKEN;
    }

    public bool IsDynore()
    {
      return this.type == RewardType.DYNORE;
    }

    /// <summary>
    /// Tests for RewardType.GOLD.
    /// </summary>
    public bool IsCircuit()
    {
      return this.type == RewardType.GOLD;
    }

    public bool IsCrateKey()
    {
      return this.type == RewardType.CRATE_KEY;
    }

    public bool IsXP()
    {
      return this.type == RewardType.XP;
    }

    public bool IsAdvancementTokens()
    {
      return this.type == RewardType.ADVANCEMENT_TOKENS;
    }

    public bool IsArenaCards()
    {
      return this.type == RewardType.ARENA_CARDS;
    }

    /// <summary>
    /// Counts four types as currency: GOLD, DYNORE, ADVANCEMENT_TOKENS and ARENA_CARDS. XP, crate
    /// keys, tokens and subscriptions are not included.
    /// </summary>
    public bool IsCurrency()
    {
      return this.type == RewardType.GOLD || this.type == RewardType.DYNORE || this.type == RewardType.ADVANCEMENT_TOKENS || this.type == RewardType.ARENA_CARDS;
    }

    public bool IsSubscription()
    {
      return this.type == RewardType.SUBSCRIPTION_TOKEN;
    }
  }

  /// <summary>
  /// Pairs a reward with a count. With no JsonProperty attributes, Json.NET uses the field names
  /// "reward" and "amount" as keys.
  /// </summary>
  public class RewardItem
  {
    public RewardStatic reward;
    public int amount;
  }

  public class StarterPackData
  {
    [Newtonsoft.Json.JsonProperty("id")]
    public int id;
    [Newtonsoft.Json.JsonProperty("end_time")]
    public System.DateTime endTime;
    [Newtonsoft.Json.JsonProperty("purchased")]
    public bool purchased;

    /// <summary>
    /// The only constructor. Every pack built through it starts with purchased set to false.
    /// </summary>
    public StarterPackData(int id, System.DateTime endTime)
    {
      this.id = id;
      this.endTime = endTime;
      this.purchased = false;
    }
  }

  /// <summary>
  /// A reward of subscription type that adds a daily grant, a passive scalar on one reward type,
  /// and the text of a mail message.
  /// </summary>
  public class SubscriptionRewardData : RewardData
  {
    public class SubscriptionDailyReward
    {
      [Newtonsoft.Json.JsonProperty("reward")]
      public RewardStatic rewardItem;

      [Newtonsoft.Json.JsonProperty("amount")]
      public int amount;
    }

    public class SubscriptionPassiveReward
    {
      [Newtonsoft.Json.JsonProperty("reward_type")]
      public RewardType rewardType;

      [Newtonsoft.Json.JsonProperty("scalar")]
      public float scalar; // Multiplies percent chance of receiving reward
    }

    [Newtonsoft.Json.JsonProperty("daily_reward")]
    public SubscriptionDailyReward dailyReward;

    [Newtonsoft.Json.JsonProperty("passive_reward")]
    public SubscriptionPassiveReward passiveReward;

    [Newtonsoft.Json.JsonProperty("mail_title")]
    public string mailTitle;
    [Newtonsoft.Json.JsonProperty("mail_subject")]
    public string mailSubject;
    [Newtonsoft.Json.JsonProperty("mail_description")]
    public string mailDescription;
  }

  public class TierRewardData : IGameData
  {
    /// <summary>
    /// Each value is the number of tiers moved, so moving down one tier is -1.
    /// </summary>
    public enum TierMovement
    {
      TIER_UP_3 = 3,
      TIER_UP_2 = 2,
      TIER_UP_1 = 1,
      TIER_STAY = 0,
      TIER_DOWN_1 = -1
    }

    public struct TierPercentages
    {
      public float min;
      public float max;
    }

    [Newtonsoft.Json.JsonProperty("id")]
    public int ID { get; set; }

    [Newtonsoft.Json.JsonProperty("circuits")]
    public RewardStatic circuits;

    [Newtonsoft.Json.JsonProperty("circuit_amount")]
    public int circuitAmount;

    [Newtonsoft.Json.JsonProperty("dynore")]
    public RewardStatic dynore;

    [Newtonsoft.Json.JsonProperty("dynore_amount")]
    public int dynoreAmount;

    [Newtonsoft.Json.JsonProperty("crate_reward")]
    public CrateStatic crateReward;

    [Newtonsoft.Json.JsonProperty("avatar_frame_reward")]
    public ProfileAvatarStatic profileReward;

    [Newtonsoft.Json.JsonProperty("tier_data")]
    [Newtonsoft.Json.JsonConverter(typeof(RentaLia.Server.JsonUtilities.DictionaryJsonConverter))]
    public Dictionary<TierMovement, TierPercentages> tierData = new Dictionary<TierMovement, TierPercentages>()
    {
      {TierMovement.TIER_UP_3, new TierPercentages()},
      {TierMovement.TIER_UP_2, new TierPercentages()},
      {TierMovement.TIER_UP_1, new TierPercentages()},
      {TierMovement.TIER_STAY, new TierPercentages()},
      {TierMovement.TIER_DOWN_1, new TierPercentages()}
    };
  }

  /// <summary>
  /// The single integer ID that registries such as GameUnitData and GameLeaderBonusData use as a
  /// dictionary key.
  /// </summary>
  public interface IGameData
  {
    int ID { get; }
  }
}
