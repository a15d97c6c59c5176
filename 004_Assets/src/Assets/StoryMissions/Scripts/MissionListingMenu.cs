/*
 * Builds the story mission list for one mission chain and tracks which mission is selected. Init
 * makes one button per mission and marks it available or completed from the account's last
 * completed story mission at the given difficulty. It pre-selects one button and plays a staggered
 * entrance animation. A click on a button raises its event, which reaches MissionSelected. That
 * method updates the title and description labels, stores the mission and chain on the account and
 * sets the mission up. AnimateButtons runs on every enable as well as at the end of Init.
 */
using RentaLia.Client;
using DG.Tweening;
using DalleNia.Shared;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Localization;

namespace DalleNia.UI.Menus
{
    public class MissionListingMenu : MonoBehaviour
    {
        public GameObject missionItemPrefab;

        public RectTransform missionItemHolder;


        public TMP_Text titleLabel;

        public TMP_Text descriptionLabel;


        public MissionStatic SelectedMission { get; private set; }

        public MissionButton SelectedMissionButton { get; private set; }

        public MissionChainData GameData { get; private set; }

        public int NumComplete { get; private set; }

        private List<MissionButton> missionButtons = new List<MissionButton>();


        public void Init(MissionChainData chainData, GameConstants.DifficultySetting difficulty, int lastMissionID = -1)
        {
            // Old buttons are cleared and destroyed first, so calling Init again rebuilds the list
            // instead of adding to it.
            missionButtons.Clear();
            ClientUtils.DestroyChildren(missionItemHolder);

            NumComplete = 0;
            GameData = chainData;

            MissionButton scriptMission = null;
            for (int i = 0; i < chainData.missionStatics.Length; ++i)
            {
                MissionStatic mission = chainData.missionStatics[i];
                // Example: if the last completed mission is 3, then mission 4 is just available,
                // missions up to 4 are available, and missions up to 3 are completed.
                bool justAvailable = mission.gameData.ID == AccountManager.Current.GetLastCompletedStoryMission(difficulty) + 1;
                bool available = mission.gameData.ID <= AccountManager.Current.GetLastCompletedStoryMission(difficulty) + 1;
                bool completed = available && !justAvailable;

                MissionButton missionButton = GameObject.Instantiate(missionItemPrefab, missionItemHolder).GetComponent<MissionButton>();
                missionButton.Init(mission, i + 1, available, completed);
                missionButton.OnMissionSelected += MissionButton_OnMissionSelected;

                if (completed)
                {
                    ++NumComplete;
                }

                // The loop keeps overwriting scriptMission, so the last matching button in chain
                // order wins. With lastMissionID -1, that is the last available mission. A
                // just-available mission later in the list overrides a lastMissionID match that
                // comes earlier.
                if (((lastMissionID == -1) && available) || (mission.gameData.ID == lastMissionID) || justAvailable)
                {
                    scriptMission = missionButton;
                }

                missionButtons.Add(missionButton);
            }

            if (scriptMission != null)
            {
                MissionSelected(scriptMission);
            }

            AnimateButtons();
        }

        void OnEnable()
        {
            AnimateButtons();
        }

        public void AnimateButtons()
        {
            for (int i = 0; i < missionButtons.Count; ++i)
            {
                MissionButton button = missionButtons[i];

                CanvasGroup group = button.gameObject.GetComponent<CanvasGroup>();
                // Each button starts invisible at 1.15 scale. It grows back to 1 and fades in over
                // 0.25s, with a 0.05s delay per index; for example, the fifth button (i = 4)
                // starts after 0.2s.
                group.alpha = 0;

                button.transform.localScale = new Vector3(1.15f, 1.15f, 1f);
                button.transform.DOScale(1, 0.25f).SetDelay(i * 0.05f).SetEase(Ease.OutCubic);
                group.DOFade(1, 0.25f).SetDelay(i * 0.05f);
            }
        }

        void MissionButton_OnMissionSelected(MissionButton mission)
        {
            MissionSelected(mission);
        }

        /// <summary>
        /// Walks every button, so exactly one ends up selected and the rest are deselected. If
        /// selectedBtn is not in the list, all buttons are deselected and no account state changes.
        /// </summary>
        public void MissionSelected(MissionButton selectedBtn)
        {
            foreach (MissionButton missionButton in missionButtons)
            {
                if (missionButton == selectedBtn)
                {
                    SelectedMission = selectedBtn.StaticData;
                    SelectedMissionButton = selectedBtn;
                    titleLabel.text = missionButton.Title;
                    descriptionLabel.text = missionButton.Description;
                    AccountManager.Current.CurrentMission = missionButton.StaticData;
                    AccountManager.Current.CurrentMissionChain = GameData;
                    missionButton.Select(true);
                    AccountManager.Current.SetupMission(selectedBtn.GameData, true);
                }
                else
                {
                    missionButton.Select(false);
                }
            }
        }
    }
}
