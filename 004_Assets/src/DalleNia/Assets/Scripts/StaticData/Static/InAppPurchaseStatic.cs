using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class InAppPurchaseStatic : FullInspector.BaseScriptableObject, StaticDataItem<InAppPurchaseData, ViewInAppPurchaseData>
    {
        [ShowInInspector]
        public InAppPurchaseData gameData { get; set; }
        [ShowInInspector]
        public ViewInAppPurchaseData viewData { get; set; }
    }
}
