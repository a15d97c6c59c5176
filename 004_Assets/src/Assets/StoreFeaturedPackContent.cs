/*
 * Renders one bullet line of a featured pack's contents: either a text-only line with no icon, or
 * a formatted reward amount with the reward's icon when it has one. Labels are prefixed with "- ".
 */
using UnityEngine;
using DalleNia;
using DalleNia.Shared;
using UnityEngine.UI;

public class StoreFeaturedPackContent : MonoBehaviour
{
    public TMPro.TMP_Text label;

    public Image icon;

    public GameObject iconRoot;

    public void Init(string data)
    {
        SetLabel(data);
        iconRoot.SetActive(false);
    }

    public void Init(RewardItem reward)
    {
        SetLabel(ClientUtils.Format(reward.amount));

        if (reward.reward.viewData.icon != null)
        {
            icon.sprite = reward.reward.viewData.icon;
            iconRoot.SetActive(true);
        }
        else
        {
            iconRoot.SetActive(false);
        }
    }

    void SetLabel(object value)
    {
        label.text = $"- {value}";
    }
}
