using FullInspector;
using Sirenix.OdinInspector;
using Newtonsoft.Json;
using DalleNia;
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class MissionChainStatic : FullInspector.BaseScriptableObject, ISerializationCallbackReceiver, StaticDataItem<MissionChainData, ViewMissionChainData>
    {
        public MissionChainStatic()
        {
            gameData = new MissionChainData();
            viewData = new ViewMissionChainData();
        }

        [ShowInInspector]
        public MissionChainData gameData { get; set; }
        [ShowInInspector]
        public ViewMissionChainData viewData { get; set; }
    }
}
