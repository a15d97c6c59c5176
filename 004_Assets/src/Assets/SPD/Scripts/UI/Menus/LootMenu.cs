/*
 * Backs the loot screen with public button handlers. Each sends a named ButtonClickedEvent and
 * raises one flag, which is exposed through a read-only property except skipStep. Nothing here
 * resets crateOpened, lootCollected or collectAll, so once raised they stay true for the menu's
 * lifetime. The back button is locked in Awake and unlocked in OnDestroy. Init hides the crate,
 * summary and collect-all groups, while SetSummary shows only the summary and broadcasts a summary
 * event.
 */
using SOLVEDEXGraphics;
using UnityEngine;
using UnityCommon;
using UnityCommon.Singleton;
using DalleNia.Shared;
using DalleNia.Services;
using Analytics;
using Localization;
using GameLogic;
using DalleNia.Events;
using RentaLia.Extensions;
using DalleNia.UI;
using RentaLia.EasyUI;



namespace DalleNia
{
    public class LootMenu : MonoBehaviour
    {

        bool _crateOpened = false;
        bool _lootCollected = false;
        bool _skipStep = false;
        bool _collectAll = false;

        public GameObject CrateGroup;
        public GameObject SummaryGroup;
        public GameObject SkipGroup;
        public GameObject CollectAllButton;

        public bool crateOpened
        {
            get
            {
                return _crateOpened;
            }
        }
        public bool lootCollected
        {
            get
            {
                return _lootCollected;
            }
        }
        /// <summary>
        /// The only flag with a public setter, so callers can clear it and detect a later skip.
        /// </summary>
        public bool skipStep
        {
            get { return _skipStep; }
            set { _skipStep = value; }
        }

        public bool collectAll
        {
            get
            {
                return _collectAll;
            }
        }

        /// <summary>
        /// Looks up the Animator on every access instead of caching it.
        /// </summary>
        public Animator animator
        {
            get { return gameObject.GetComponent<Animator>(); }
        }

        void Awake() {
            UIManager.BackButtonHelper.Lock();
        }

        void OnDestroy() {
            // Guarded because the UIManager singleton may already be gone when this menu is
            // destroyed during teardown.
            if (SingletonBehaviour<UIManager>.Exists) {
                UIManager.BackButtonHelper.Unlock();
            }
        }

        void GoBack() {

        }
        #region Public Methods
        public void Init()
        {
            SummaryGroup.gameObject.SetActive(false);
            CrateGroup.gameObject.SetActive(false);
            CollectAllButton.gameObject.SetActive(false);
        }
        public void SetCrateGroup(bool show)
        {

            CrateGroup.gameObject.SetActive(show);
        }

        public void SetSummary() {
            EventManager.Instance.Send(new LootMenuSummaryEvent());
            SummaryGroup.gameObject.SetActive(true);

            CrateGroup.gameObject.SetActive(false);
            CollectAllButton.gameObject.SetActive(false);
        }

        public void OpenCrate()
        {
            EventManager.Instance.Send(new ButtonClickedEvent("LootMenu_OpenCrate"));
            _crateOpened = true;
        }

        public void FinishLootCollection()
        {
            EventManager.Instance.Send(new ButtonClickedEvent("LootMenu_Continue"));
            _lootCollected = true;

        }

        public void CollectAllLoot()
        {
            EventManager.Instance.Send(new ButtonClickedEvent("LootMenu_CollectAll"));
            _collectAll = true;
        }

        public void SkipLootStep()
        {
            EventManager.Instance.Send(new ButtonClickedEvent("LootMenu_SkipLoot"));
            _skipStep = true;
        }
        #endregion
    }
}
