using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class SubscriptionRewardStatic : FullInspector.BaseScriptableObject, StaticDataItem<SubscriptionRewardData, ViewSubscriptionData>
    {
        [ShowInInspector]
        public SubscriptionRewardData gameData { get; set; }
        [ShowInInspector]
        public ViewSubscriptionData viewData { get; set; }
    }
}
