using Sirenix.OdinInspector;
using DalleNia;
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class RewardStatic : FullInspector.BaseScriptableObject, StaticDataItem<RewardData, ViewRewardData>
    {
        [ShowInInspector]
        public RewardData gameData { get; set; }
        [ShowInInspector]
        public ViewRewardData viewData { get; set; }
    }
}
