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
    public class EventMissionChainStatic : FullInspector.BaseScriptableObject, ISerializationCallbackReceiver, StaticDataItem<EventMissionChainData, ViewMissionChainData>
    {
        public EventMissionChainStatic()
        {
            gameData = new EventMissionChainData();
            viewData = new ViewMissionChainData();
        }

        [JsonProperty]
        [ShowInInspector]
        public EventMissionChainData gameData { get; set; }
        [ShowInInspector]
        public ViewMissionChainData viewData { get; set; }
    }
}
