using Sirenix.OdinInspector;
using DalleNia.Shared;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class FeaturedPackStatic : FullInspector.BaseScriptableObject, StaticDataItem<FeaturedPackData, ViewFeaturedPackData>
    {
        [ShowInInspector]
        public FeaturedPackData gameData { get; set; }
        [ShowInInspector]
        public ViewFeaturedPackData viewData { get; set; }
    }
}
