using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class AllProfileAvatars : ScriptableObject
    {
        [ShowInInspector][ListDrawerSettings(DraggableItems = false)]
        public List<ProfileAvatarStatic> avatars = new List<ProfileAvatarStatic>();
    }
}
