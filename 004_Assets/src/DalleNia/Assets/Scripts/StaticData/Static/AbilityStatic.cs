using Sirenix.OdinInspector;
using DalleNia.State;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AbilityStatic : FullInspector.BaseScriptableObject, StaticDataItem<GameAbilityData, ViewAbilityData>
    {
        [BoxGroup("Ability ID")]
        public AbilityId abilityId;

        [BoxGroup("Unit ID")]
        public UnitName unitId;

        [ShowInInspector]
        public GameAbilityData gameData { get; set; }
        [ShowInInspector]
        public ViewAbilityData viewData { get; set; }
    }
}
