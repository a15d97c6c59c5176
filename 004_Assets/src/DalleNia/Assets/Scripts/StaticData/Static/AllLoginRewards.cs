using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AllLoginRewards : ScriptableObject
    {
        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<LoginRewardsStatic> loginRewards = new List<LoginRewardsStatic>();

        public LoginRewardsStatic Get(LoginRewardsStatic.LoginRewardType type)
        {
            return loginRewards.FirstOrDefault(x => x.type == type);
        }
    }
}
