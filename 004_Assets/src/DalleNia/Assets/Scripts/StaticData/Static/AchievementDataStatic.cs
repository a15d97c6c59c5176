using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AchievementDataStatic : FullInspector.BaseScriptableObject, StaticDataItem<AchievementData, ViewAchievementData>
    {
        [ShowInInspector]
        public AchievementData gameData { get; set; }
        [ShowInInspector]
        public ViewAchievementData viewData { get; set; }

        public KeyValuePair<RewardStatic, int> getReward(int tier)
        {
            CrateStatic crate = tier >= 0 && tier < gameData.TierReward.Length ? gameData.TierReward[tier] : null;
            CrateData data = crate != null && crate.crateRewards != null ? crate.crateRewards.Values.FirstOrDefault() : null;
            return data != null ? data.GuaranteedRewards.FirstOrDefault() : default(KeyValuePair<RewardStatic, int>);
        }
    }
}
