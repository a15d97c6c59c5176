/*
 * Renders one achievement row and lets the player collect its reward. Init fills in the localized
 * title, description, reward and progress. It then picks one of three states from the current
 * tier's progress and the collected flag. SetState turns that state into button text and
 * visibility. OnClicked_Collect sends a collect command through the account command queue, and
 * only on success does it refresh the player bar, move to the collected state and raise OnCollect.
 */
using Localization;
using System;
using RentaLia.Client.Commands;
using TMPro;
using DalleNia.Shared;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Server;

namespace DalleNia.UI.Menus
{
  public class AchievementListItem : MonoBehaviour
  {
    /// <summary>
    /// Parallel tables ordered from largest to smallest, including the subtractive pairs, so
    /// ToRoman can consume them greedily.
    /// </summary>
    static int[] ROMAN_VALUES = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
    static string[] ROMAN_NUMERALS = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

    public event Action OnCollect;
    public Achievement Achievement { get; private set; }

    enum State
    {
      IN_PROGRESS,
      COMPLETE,
      COLLECTED,
    }

    [SerializeField]
    GameObject rewardCollectedObj;
    [SerializeField]
    GameObject rewardAmountObj;
    [SerializeField]
    GameObject progressObj;
    [SerializeField]
    Button collectButton;
    [SerializeField]
    Image rewardIcon;
    [SerializeField]
    Image progressFill;
    [SerializeField]
    TMP_Text titleLabel;
    [SerializeField]
    TMP_Text descriptionLabel;
    [SerializeField]
    TMP_Text rewardAmountLabel;
    [SerializeField]
    TMP_Text progressLabel;

    protected RewardData rewardData;
    protected int rewardvalue;
    State state;

    public void Init(Achievement achievement, ViewAchievementData achievementData, bool permanent, Sprite rewardIcon, int rewardValue, RewardData rd = null)
    {
      Achievement = achievement;
      this.rewardData = rd;
      rewardvalue = rewardValue;
      // More than one tier marks a tiered achievement; tier is zero-based, so tier 2 gets the
      // numeral for 3, III.
      if (achievement.amountTotal.Length > 1)
      {
        titleLabel.text = $"{achievementData.AchievementTitle.Localize_Get()} {ToRoman(achievement.tier + 1)}";
      }
      else
      {
        titleLabel.text = achievementData.AchievementTitle.Localize_Get();
      }
      descriptionLabel.text = achievementData.AchievementDescription.Localize_Get();
      rewardAmountLabel.text = rewardValue.ToString();
      this.rewardIcon.sprite = rewardIcon;

      // Progress is measured against the current tier's target; with 3 completed of 10 the bar
      // fills to 0.3 and the label reads 3/10.
      var maxProgress = achievement.amountTotal[achievement.tier];
      if (achievement.amountCompleted < maxProgress)
      {
        progressFill.fillAmount = Mathf.Min((float)achievement.amountCompleted / (float)maxProgress, 1f);
        progressLabel.text = $"{achievement.amountCompleted}/{maxProgress}";
        SetState(State.IN_PROGRESS);
      }
      else
      {
        SetState(achievement.collected ? State.COLLECTED : State.COMPLETE);
      }
    }

    string ToRoman(int val)
    {
      var sb = new System.Text.StringBuilder();
      for (int i = 0; i < ROMAN_VALUES.Length; ++i)
      {
        for (; val % ROMAN_VALUES[i] < val; val -= ROMAN_VALUES[i]) 
        {
          sb.Append(ROMAN_NUMERALS[i]);
        }
      }
      return sb.ToString();
    }

    public void OnClicked_Collect()
    {
      var result = AccountManager.CommandQueue.Execute(new CollectAchievementReward(PlayerTime.Now, rewardData, rewardvalue, Achievement.achievementID));
      // On any other validation code nothing changes, so the row stays complete and can be clicked
      // again.
      if (result.ValidationCode == ValidationCodes.SUCCESS)
      {
        UIManager.Instance.playerBar.UpdateAllCurrencies();
        UIManager.Instance.playerBar.UpdateAchievementNotifications();
        SetState(State.COLLECTED);

        if (OnCollect != null)
        {
          OnCollect();
        }
      }
    }

    void SetState(State newState)
    {
      state = newState;
      // The button is hidden while in progress, shown with its Button component disabled once
      // collected, and clickable only when complete.
      collectButton.GetComponentInChildren<TMP_Text>().text = state == State.COLLECTED ? "BUTTON_COLLECTED".Localize_Get() : "BUTTON_COLLECT".Localize_Get();
      collectButton.gameObject.SetActive(state != State.IN_PROGRESS);
      collectButton.enabled = state == State.COMPLETE;

      rewardCollectedObj.SetActive(state == State.COLLECTED);
      rewardAmountObj.SetActive(state != State.COLLECTED);
      progressObj.SetActive(state == State.IN_PROGRESS);
      SelectableUIHelper.SetSelected(this, state == State.COMPLETE);
      SelectableUIHelper.SetActivated(this, state != State.COLLECTED);
    }
  }
}
