namespace DalleNia.Shared
{
  public enum Currency
  {
    Gold,
    Dynore,
    AdvancementTokens,
    ArenaCards,
    Key
  }
}
