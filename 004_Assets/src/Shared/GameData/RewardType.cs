namespace DalleNia.Shared
{
  public enum RewardType
  {
    CHARACTER_TOKEN,
    SNAPON_TOKEN,
    DYNORE,
    GOLD,
    CRATE_KEY,
    XP,
    ADVANCEMENT_TOKENS,
    ARENA_CARDS,
    SUBSCRIPTION_TOKEN
  }
}
