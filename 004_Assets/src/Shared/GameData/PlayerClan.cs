namespace DalleNia.Shared
{
    using System;

    [Serializable]
    public class PlayerClan
    {
    }
}
