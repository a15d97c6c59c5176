using System;

namespace DalleNia
{
    [Serializable]
    public class ViewSubscriptionData
    {
    }
}
