using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AllTierRewards : ScriptableObject
    {
        public const string ASSET_NAME = "AllTierRewards";

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<TierRewardStatic> tierRewards = new List<TierRewardStatic>();

        [ReadOnly][SerializeField] int autoIncrementId;

        public TierRewardStatic Get(int id)
        {
            return tierRewards.FirstOrDefault(x => x.gameData.ID == id);
        }

        public static string AssetPath
        {
            get
            {
                return "Assets/StaticData/TierRewards";
            }
        }


        int GetNextId()
        {
            return ++autoIncrementId;
        }

        [ShowInInspector]
        public void UpdateTierRewards()
        {
        }
    }
}
