using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class PurchasableCrateStatic : FullInspector.BaseScriptableObject, StaticDataItem<PurchasableCrateData, ViewPurchasableCrateData>
    {
        [ShowInInspector]
        public PurchasableCrateData gameData { get; set; }
        [ShowInInspector]
        public ViewPurchasableCrateData viewData { get; set; }
    }
}
