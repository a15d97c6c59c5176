using Sirenix.OdinInspector;
using DalleNia;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class TierRewardStatic : FullInspector.BaseScriptableObject, StaticDataItem<TierRewardData, ViewTierRewardData>
    {
        [ShowInInspector]
        public TierRewardData gameData { get; set; }
        [ShowInInspector]
        public ViewTierRewardData viewData { get; set; }
    }
}
