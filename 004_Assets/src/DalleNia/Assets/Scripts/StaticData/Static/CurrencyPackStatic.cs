using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class CurrencyPackStatic : FullInspector.BaseScriptableObject, StaticDataItem<CurrencyPackData, ViewCurrencyPackData>
    {
        [ShowInInspector]
        public CurrencyPackData gameData { get; set; }
        [ShowInInspector]
        public ViewCurrencyPackData viewData { get; set; }
    }
}
