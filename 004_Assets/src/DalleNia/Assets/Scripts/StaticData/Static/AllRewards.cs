using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Sirenix.OdinInspector;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AllRewards : ScriptableObject
    {
        public const string ASSET_NAME = "AllRewards";

        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<RewardStatic> rewards = new List<RewardStatic>();

        [ReadOnly][SerializeField] int autoIncrementId;

        public RewardStatic Get(int id)
        {
            return rewards.FirstOrDefault(x => x.gameData.ID == id);
        }

        public static string AssetPath
        {
            get
            {
                return "Assets/StaticData/";
            }
        }


        int GetNextId()
        {
            return ++autoIncrementId;
        }

        [ShowInInspector]
        public void UpdateRewards()
        {
        }
    }
}
