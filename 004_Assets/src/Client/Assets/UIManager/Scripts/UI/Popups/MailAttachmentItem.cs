using DalleNia.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class MailAttachmentItem : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text amountLabel;
        [SerializeField] private GameObject collectedObj;

        public void Init(MailContentsRewardInfo item, bool collected)
        {
            if (item.rewardId >= 0)
            {
                RewardStatic reward = StaticData.Instance.allRewards.Get(item.rewardId);
                icon.sprite = reward.viewData.icon;
                amountLabel.text = ClientUtils.Format(item.stack);
            }
            else if (item.crateId >= 0)
            {
                CrateStatic crate = StaticData.Instance.allCrates.Get(item.crateId);
                icon.sprite = crate.viewData.icon;
                amountLabel.text = ClientUtils.Format(crate.Amount);
            }

            collectedObj.SetActive(false);
            if (collected)
            {
                SetCollected();
            }
        }

        public void SetCollected()
        {
            icon.color = GameConstants.COLOR_COLLECTED;
            collectedObj.SetActive(true);
        }
    }
}
