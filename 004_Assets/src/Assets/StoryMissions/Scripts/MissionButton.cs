using System;
using DalleNia.Shared;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    public class MissionButton : MonoBehaviour
    {
        public enum MissionState
        {
            LOCKED,
            UNLOCKED,
            WIN,
            LOSS
        }

        [SerializeField] private Button button;
        [SerializeField] private TMP_Text numberLabel;
        [SerializeField] private GameObject lockedObj;
        [SerializeField] private GameObject unlockedObj;
        [SerializeField] private GameObject winObj;
        [SerializeField] private GameObject lossObj;
        [SerializeField] private GameObject selectedObj;

        public event Action<MissionButton> OnMissionSelected;

        public MissionState state { get; private set; }
        public MissionStatic StaticData { get; private set; }
        public int MissionIndex { get; private set; }
        public MissionData GameData { get { return StaticData.gameData; } }
        public ViewMissionData ViewData { get { return StaticData.viewData; } }
        public string Title { get { return ViewData.name.Localize_Get(); } }
        public string Description { get { return ViewData.description.Localize_Get(); } }

        private void Awake()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    if (state != MissionState.LOCKED)
                    {
                        OnMissionSelected?.Invoke(this);
                    }
                });
            }
        }

        public void Init(MissionStatic mission, int number, bool available, bool completed)
        {
            StaticData = mission;
            MissionIndex = number;
            if (numberLabel != null)
            {
                numberLabel.text = number.ToString();
            }
            ShowState(completed ? MissionState.WIN : available ? MissionState.UNLOCKED : MissionState.LOCKED);
            Select(false);
        }

        public void SetState(bool unlocked)
        {
            ShowState(unlocked ? MissionState.UNLOCKED : MissionState.LOCKED);
        }

        public void SetArenaResult(int result)
        {
            ShowState(result == GameConstants.WIN ? MissionState.WIN : MissionState.LOSS);
        }

        public void Select(bool selected)
        {
            Show(selectedObj, selected);
        }

        private void ShowState(MissionState newState)
        {
            state = newState;
            Show(lockedObj, state == MissionState.LOCKED);
            Show(unlockedObj, state == MissionState.UNLOCKED);
            Show(winObj, state == MissionState.WIN);
            Show(lossObj, state == MissionState.LOSS);
        }

        private static void Show(GameObject obj, bool active)
        {
            if (obj != null)
            {
                obj.SetActive(active);
            }
        }
    }
}
