/*
 * Drives the team-building menu: it mirrors the current loadout into the team slots, shows one of
 * two character lists filtered by class, and turns drag-and-drop from those lists into EquipUnit
 * commands. Start puts a button under every slot, hooks both lists' drag events, then calls Init,
 * which subscribes to popup-close events and selects team 0. While a card is dragged,
 * SwapCharactersTriggered marks the hovered slot valid or invalid through the two background
 * images. SwapCharactersFinished reads that same image state to decide whether to send the
 * command. After a successful equip, or after a details popup closes, the slots and the visible
 * list are reloaded.
 */
using System.Collections;
using UnityEngine;
using DalleNia.UI.Popups.States;
using UnityCommon.Singleton;
using System;
using DalleNia.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using RentaLia.Client.Commands;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups;

namespace DalleNia.UI.Menus
{
    /// <summary>
    /// Team creation screen which allows players to select their team and "equip" mods.
    /// </summary>
    public class TeamSelectMenu : MenuBehaviour<TeamSelectMenuState>
    {
        private const int NUM_TEAM_SLOTS = 3;
        /// <summary>
        /// Maximum amount of mods that can be equipped to 1 character. (3 total, eqiupping the base unit, so 2 mods)
        /// </summary>
        private const int NUM_MODS_SLOTS = 3;

        [SerializeField] private CharacterList condensedList = default;
        [SerializeField] private CharacterList expandedList = default;

        [SerializeField] private GameObject modButtonPrefab = default;  // button to equip mods onto the team slots
        public RectTransform teamListObj = null;                            // holder for the currently equipped unit team slots

        // Background indicators for when the player is trying to equip 2 of the same unit
        public Image backgroundTabInvalid = null;
        public Image backgroundTabValid = null;

        // 'feels'
        public AudioClip beginCardDragSound = null;
        public AudioClip dropCardSound = null;

        // classification filter
        private ClassificationToggle[] classificationToggles;
        /// <summary>
        /// Starts at -1 and is passed unchanged to list reloads until a classification toggle picks
        /// a class.
        /// </summary>
        private int currentClassification = -1;

        public void OnClassificationSelected(ClassificationToggle toggle)
        {
            // Ignores toggles turning off and re-selection of the class already active, so each
            // real change filters once; only the visible list is filtered.
            if (toggle.m_Toggle.isOn && (currentClassification != toggle.GetClassType()))
            {
                currentClassification = toggle.GetClassType();
                if (showSupportCards)
                {
                    StartCoroutine(expandedList.FilterCards<CharacterButtonListItem>(currentClassification));
                }
                else
                {
                    StartCoroutine(condensedList.FilterCards<ModButtonCondensed>(currentClassification));
                }
            }
        }

        /// <summary>
        /// True shows the expanded list of CharacterButtonListItem entries, false the condensed
        /// list of ModButtonCondensed entries; every list call in this class branches on it.
        /// </summary>
        [SerializeField] private bool showSupportCards = true;
        /// <summary>
        /// Loadout index, cast to PLAYER_TEAM_LOADOUTS when reading the account's teams and sent as
        /// the team in EquipUnit.
        /// </summary>
        private int currentTeam = 0;

        public void OnExpandCardsToggled(Toggle toggle)
        {
            // Only acts on an actual change, so a repeated toggle event does not restart the list
            // reload.
            if (showSupportCards != toggle.isOn)
            {
                showSupportCards = toggle.isOn;
                ShowCharacterList();
            }
        }

        /// <summary>
        /// Activates exactly one of the two lists and fully reloads it with the current class
        /// filter.
        /// </summary>
        private void ShowCharacterList()
        {
            condensedList.gameObject.SetActive(!showSupportCards);
            expandedList.gameObject.SetActive(showSupportCards);

            if (showSupportCards)
            {
                StartCoroutine(expandedList.ReloadCharacters<CharacterButtonListItem>(currentClassification));
            }
            else
            {
                StartCoroutine(condensedList.ReloadCharacters<ModButtonCondensed>(currentClassification));
            }
        }

        /// <summary>
        /// Unlike ShowCharacterList, leaves visibility and the filter untouched and only refreshes
        /// the visible list's entries, such as after an equip or after a details popup closes.
        /// </summary>
        private void RefreshCharacterList()
        {
            if (showSupportCards)
            {
                StartCoroutine(expandedList.RefreshCharactersCo<CharacterButtonListItem>());

            }
            else
            {
                StartCoroutine(condensedList.RefreshCharactersCo<ModButtonCondensed>());
            }
        }

        private void Start()
        {
            // Does nothing outside play mode, so no slot buttons are created and no events are
            // hooked.
            if (!Application.isPlaying)
            {
                return;
            }

            // Passing true includes inactive slots, so hidden slots also get a button.
            EmptyCardSlot[] modBtns = teamListObj.GetComponentsInChildren<EmptyCardSlot>(true);
            foreach (EmptyCardSlot btn in modBtns)
            {
                GameObject newModButton = Instantiate(modButtonPrefab);
                newModButton.transform.SetParent(btn.transform);
                // SetParent keeps the world transform by default, so scale and position are reset
                // to sit the button exactly on its slot.
                newModButton.transform.localScale = Vector3.one;
                newModButton.transform.localPosition = Vector3.zero;
            }

            // Both lists feed the same handlers, so dragging behaves the same in either view.
            condensedList.OnBeginDrag += BeginDrag;
            condensedList.OnDrag += SwapCharactersTriggered;
            condensedList.OnDrop += SwapCharactersFinished;
            expandedList.OnBeginDrag += BeginDrag;
            expandedList.OnDrag += SwapCharactersTriggered;
            expandedList.OnDrop += SwapCharactersFinished;

            // Runs last, after the slot buttons exist, because ReloadTeamCo fills those buttons.
            Init();
        }

        private void OnDestroy()
        {
            // The manager may already be gone during scene teardown, in which case unsubscribing
            // is skipped.
            if (UnityCommon.Singleton.SingletonBehaviour<EventManager>.Instance != null)
            {
                UnityCommon.Singleton.SingletonBehaviour<EventManager>.Instance.Unsubscribe<PopupCloseEvent>(HandlePopCloseEvent);
            }
        }

        /// <summary>
        /// Initializes the compnent
        /// </summary>
        public void Init(int teamId = 0)
        {
            UnityCommon.Singleton.SingletonBehaviour<EventManager>.Instance.Subscribe<PopupCloseEvent>(HandlePopCloseEvent);
            SelectTeam(teamId);
        }

        public void triggerDetailsPopup(ModButton modBtnListItm)
        {
            // The details popup is opened with -1 as the mod index.
            ShowDetailsPopup(modBtnListItm.GameData.unitId, -1);
        }

        private void ShowDetailsPopup(int unitId, int modIndex, Action onClose = null)
        {
            DetailsPopupState state = new DetailsPopupState(SingletonScriptableObjectWithPath<StaticData>.Instance.unit(unitId), modIndex);

            if (onClose != null)
            {
                // Both the caller's callback and a list refresh are attached, so the list
                // refreshes on close whether or not onClose is given.
                state.OnClose += (x) => { onClose(); };
            }
            state.OnClose += (x => RefreshCharacterList());
            UnityCommon.Singleton.SingletonBehaviour<PopupManager>.Instance.PushPopup(state);
        }

        /// <summary>
        /// Refreshes the state of team, in use, selected team.  Should be called as little as possible.
        /// </summary>
        public IEnumerator ReloadTeamCo()
        {
            // Static units whose ID is in the current loadout; the per-slot lookup below searches
            // only this set.
            UnitStatic[] playerUnits = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.units.Where(x => AccountManager.Current.teams[(DalleNia.Shared.GameConstants.PLAYER_TEAM_LOADOUTS)currentTeam].Contains((UnitName)x.gameData.ID)).ToArray();

            // Loadout order decides which slot each unit lands in.
            UnitName[] unitIds = AccountManager.Current.teams[(DalleNia.Shared.GameConstants.PLAYER_TEAM_LOADOUTS)currentTeam].ToArray();

            int idx = 0;
            // Slot buttons are paired with loadout entries by hierarchy order, and only active
            // buttons are found; buttons past the end of the loadout keep their old contents.
            foreach (ModButtonCondensed go in teamListObj.GetComponentsInChildren<ModButtonCondensed>())
            {
                if (idx < unitIds.Length)
                {
                    int unitId = (int)unitIds[idx];
                    // Null when the loadout ID has no entry in allUnits.
                    UnitStatic playerUnit = playerUnits.FirstOrDefault(x => x.gameData.ID == unitId);
                    
                    // idx doubles as the slot index; the button's own Locked value is passed back
                    // unchanged.
                    go.Init(playerUnit, 0, idx, go.Locked);
                    go.SetInUse(true, false);
                }
                idx++;
            }
            // All work happens before this single yield, so the slots are already updated when
            // StartCoroutine returns.
            yield return null;
        }

        public void SelectTeam(int team)
        {
            currentTeam = team;

            // reset the mod buttons that are displayed
            StartCoroutine(ReloadTeamCo());
            ShowCharacterList();
        }
        
        /// <summary>
        /// Update External character availability colors.
        /// </summary>
        public void RefreshMenu()
        {
            StartCoroutine(ReloadTeamCo());
            ShowCharacterList();
        }

        private void BeginDrag(ModButton card)
        {
            UnityCommon.Singleton.SingletonBehaviour<SFXManager>.Instance.PlayOneShot(beginCardDragSound);
        }

        /// <summary>
        /// Called repeatedly while a card is dragged. The first pass sets hasMatch if any slot
        /// already holds a unit whose name contains the dragged card's base name.
        /// </summary>
        private void SwapCharactersTriggered(ModButton card)
        {
            backgroundTabInvalid.gameObject.SetActive(false);
            backgroundTabValid.gameObject.SetActive(false);

            bool hasMatch = false;
            foreach (EmptyCardSlot btn in teamListObj.GetComponentsInChildren<EmptyCardSlot>())
            {
                ModButton go = btn.GetComponentInChildren<ModButton>(true);
                if (go != null)
                {
                    // The base name is the enum name up to the first "_A"; for example, a card
                    // named Foo_A2 gives Foo, which matches slot units named Foo or Foo_A1.
                    string ownerName = ((UnitName)card.GameData.unitId).ToString().Split(new string[] { "_A" }, StringSplitOptions.None)[0];
                    string btnOwnerName = ((UnitName)go.GameData.unitId).ToString();
                    hasMatch = btnOwnerName.Contains(ownerName);

                    if (hasMatch)
                    {
                        break;
                    }
                }
            }

            // check for matched characters
            foreach (EmptyCardSlot btn in teamListObj.GetComponentsInChildren<EmptyCardSlot>())
            {
                ModButton go = btn.GetComponentInChildren<ModButton>(true);
                if (go != null)
                {
                    string ownerName = ((UnitName)card.GameData.unitId).ToString().Split(new string[] { "_A" }, StringSplitOptions.None)[0];
                    string btnOwnerName = ((UnitName)go.GameData.unitId).ToString();
                    bool valid = true;
                    bool isSelected = btn == card.selectedBtn;
                    if (isSelected)
                    {
                        // The hovered slot accepts the card if it already holds the same base
                        // character (a swap) or if no slot holds it; otherwise the invalid tab
                        // shows.
                        valid = btnOwnerName.Contains(ownerName) || !hasMatch;
                        backgroundTabInvalid.gameObject.SetActive(!valid);
                        backgroundTabValid.gameObject.SetActive(valid);
                    }
                    
                    // Hides the hovered slot's button when the drop would be valid; other slots'
                    // buttons, and an invalid hovered one, stay visible.
                    go.gameObject.SetActive(!valid || !isSelected || !isSelected);
                }
            }
        }

        private void SwapCharactersFinished(ModButton card)
        {
            bool update = false;
            // Validity comes from the tab state left by the last SwapCharactersTriggered call, so
            // it must be read before both tabs are cleared.
            bool valid = !backgroundTabInvalid.gameObject.activeSelf;
            backgroundTabInvalid.gameObject.SetActive(false);
            backgroundTabValid.gameObject.SetActive(false);

            if (valid)
            {
                int i = 0;
                // i counts slots in hierarchy order and is sent as the slot index, so it lines up
                // with the order ReloadTeamCo fills.
                foreach (EmptyCardSlot btn in teamListObj.GetComponentsInChildren<EmptyCardSlot>())
                {
                    if (btn == card.selectedBtn)
                    {
                        UnityCommon.Singleton.SingletonBehaviour<SFXManager>.Instance.PlayOneShot(dropCardSound);

                        ModButton go = btn.GetComponentInChildren<ModButton>(true);
                        ExecutionResult res = AccountManager.CommandQueue.Execute(new DalleNia.Server.EquipUnit(PlayerTime.Now, currentTeam, i, card.GameData.unitId), true, false, false);

                        // Only a SUCCESS result re-shows the slot button and triggers the reload
                        // below.
                        if (res.ValidationCode == ValidationCodes.SUCCESS)
                        {
                            go.gameObject.SetActive(true);
                            update = true;
                        }
                    }
                    i++;
                }
            }

            if (update)
            {
                StartCoroutine(ReloadTeamCo());
                RefreshCharacterList();
            }
        }

        /// <summary>
        /// Callback when a popup is closed.  Raised every time a popup is closed so we need to check if its
        /// the right one.
        /// </summary>
        /// <param name="e">Event state associated with the callback.</param>
        public void HandlePopCloseEvent(PopupCloseEvent e)
        {
            // Every popup close raises this event, so it filters on the popup's type name.
            if (e.popupTypeName == "DetailsPopup")
            {
                RefreshMenu();
            }
        }

        public void FocusOnCard(AbilityId id)
        {
            if (showSupportCards)
            {
                StartCoroutine(expandedList.FocusToCard<CharacterButtonListItem>(id));

            }
            else
            {
                StartCoroutine(condensedList.FocusToCard<ModButtonCondensed>(id));
            }
        }

        public override void Close()
        {
            base.Close();

            // The team value is only pushed when the account level is strictly above
            // ARENA_TAB_UNLOCK.
            if (AccountManager.Current.level > DalleNia.Shared.GameConstants.ARENA_TAB_UNLOCK)
            {
                AccountManager.CommandQueue.Execute(new DalleNia.Server.UpdatePlayerTeamValue(), false, false, false);
            }
        }
    }
}
