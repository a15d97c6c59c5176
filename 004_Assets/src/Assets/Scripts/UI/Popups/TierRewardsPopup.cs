/*
 * On Init, creates one reward row under tierRewardsList for each tier reward in static data, in
 * list order, and initialises each row with its tier through the prefab's ArenaTierReward
 * component.
 */
using DalleNia.Shared;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups.States;
using UnityEngine;

namespace DalleNia.UI.Popups
{
    public class TierRewardsPopup : PopupBehaviour<TierRewardsPopupState>
    {
        [SerializeField] private Transform tierRewardsList;
        [SerializeField] private GameObject tierRewardPrefab;

        public override void Init(TierRewardsPopupState state)
        {
            base.Init(state);

            var tierRewards = StaticData.Instance.allTierRewards.tierRewards;
            foreach (var tier in tierRewards)
            {
                var tierRewardItem = Instantiate(tierRewardPrefab, tierRewardsList).GetComponent<ArenaTierReward>();
                tierRewardItem.Init(tier);
            }
        }
    }
}
