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
    public class MissionStatic : FullInspector.BaseScriptableObject, ISerializationCallbackReceiver, StaticDataItem<MissionData, ViewMissionData>
    {

        public MissionStatic()
        {
            gameData = new MissionData();
            viewData = new ViewMissionData();
        }


        public MissionStatic(MissionStatic copy)
        {
            gameData = new MissionData(copy.gameData);
            viewData = new ViewMissionData(copy.viewData);
        }

        [ShowInInspector]
        [HideReferenceObjectPicker]
        public MissionData gameData { get; set; }
        [ShowInInspector]
        [HideReferenceObjectPicker]
        public ViewMissionData viewData { get; set; }


#if UNITY_EDITOR
        static int GetHighestMissionID()
        {
            int highestId = 0;

            return highestId;
        }
#endif //UNITY_EDITOR
    }
}
