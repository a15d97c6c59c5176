/*
 * State for the event reward popup that holds the finished mission chain and the loot set id. It
 * raises OnCollectReward when the popup calls CollectReward.
 */
using System;

namespace DalleNia.UI.Popups.States
{
    [RegisterPopup("event_reward_popup")]
    public class EventRewardPopupState : PopupState
    {

        public DalleNia.Shared.EventMissionChainData EventData {get; private set;}
        public int LootSetId { get; private set; }

        public EventRewardPopupState(DalleNia.Shared.EventMissionChainData data, int lootSetId)
        {
            EventData = data;
            LootSetId = lootSetId;
        }

        public event Action OnCollectReward;
        /// <summary>
        /// With no subscribers, the call does nothing.
        /// </summary>
        public void CollectReward() => OnCollectReward?.Invoke();
    }
}
