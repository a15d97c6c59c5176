using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class DailyDealStatic : FullInspector.BaseScriptableObject, StaticDataItem<DailyDealData, ViewPurchasableCrateData>
    {
        [ShowInInspector]
        public DailyDealData gameData { get; set; }
        [ShowInInspector]
        public ViewPurchasableCrateData viewData { get; set; }
    }
}
