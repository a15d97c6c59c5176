namespace DalleNia
{
    public enum CrateType
    {
        BASIC,
        COMMON,
        AWESOME,
        EPIC,
        MEGA_EPIC,
        SUPPLY,
        WOODEN
    }
}
