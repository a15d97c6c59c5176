using Sirenix.OdinInspector;
using System;
using DalleNia.State;

namespace DalleNia
{
#if UNITY_EDITOR
    [HideMonoScript]
#endif
    public class ProfileAvatarStatic : FullInspector.BaseScriptableObject, StaticDataItem<GameProfileAvatarData, ViewProfileAvatarData>, IComparable<ProfileAvatarStatic>
    {
        [ShowInInspector]
        public GameProfileAvatarData gameData { get; set; }
        [ShowInInspector]
        public ViewProfileAvatarData viewData { get; set; }

        public int CompareTo(ProfileAvatarStatic compare)
        {
            if (compare == null) return 1;

            return gameData.rarity.CompareTo(compare.gameData.rarity);
        }

    }
}
