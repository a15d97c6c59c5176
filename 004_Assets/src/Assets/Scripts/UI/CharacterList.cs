/*
 * Builds and maintains a scrollable list of leader characters that have a spawn ability. Each
 * entry is either a condensed mod button inside an empty card slot or a character list item, as
 * showSupportCards selects. ReloadCharacters is the entry point: it filters and sorts the units,
 * rebuilds the children when their count no longer matches, initializes or refreshes each button,
 * then applies a class filter. The account's character dictionary, cached in Awake, decides
 * locked, new and in-use states. Drag callbacks from the buttons are relayed through the public
 * actions, and touch-blocker events switch scrolling off and on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.UI.Menus;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
    public class CharacterList : MonoBehaviour
    {
        [SerializeField]
        private GameObject characterListItemPrefab;

        [SerializeField]
        private GameObject modButtonPrefab;

        [SerializeField]
        private GameObject characterButtonPrefab;

        [SerializeField]
        private GameObject emptySlotPrefab;

        [SerializeField]
        private RectTransform characterListObj;

        /// <summary>
        /// Filtered and sorted unit list from the last ReloadCharacters call.
        /// </summary>
        UnitStatic[] units;
        /// <summary>
        /// Reference to the account's character dictionary, taken in Awake. A unit with no entry
        /// here is treated as locked and not new.
        /// </summary>
        Dictionary<UnitName, Character> unlockedCharacters;
        ScrollRect scrollRect;

        /// <summary>
        /// Chooses the layout: true builds character list items, false builds condensed mod buttons
        /// inside empty card slots. Refresh, filter and focus pick their casts from this flag, so
        /// the generic type argument must match it.
        /// </summary>
        [SerializeField]
        private bool showSupportCards;

        /// <summary>
        /// Team loadout index. It is used to look up which units are already in use and is passed
        /// to each button's Init.
        /// </summary>
        private int currentTeam;
        #region Properties

        #endregion

        #region Actions
        /// <summary>
        /// Drag callbacks relayed from unlocked buttons to whoever owns the list.
        /// </summary>
        public System.Action<ModButton> OnBeginDrag;
        public System.Action<ModButton> OnDrag;
        public System.Action<ModButton> OnDrop;
        #endregion

        #region MonoBehaviors

        /// <summary>
        /// Expects a ScrollRect on the same object, because ReloadCharacters and FocusToCard use
        /// the cached one.
        /// </summary>
        private void Awake()
        {
            unlockedCharacters = AccountManager.Current.Characters;
            scrollRect = gameObject.GetComponent<ScrollRect>();

            // A blocker-up event turns scrolling off, and a blocker-down event turns it back on.
            SingletonBehaviour<EventManager>.Instance.Subscribe<TargetTouchBlockerUpEvent>(disableScroll);
            SingletonBehaviour<EventManager>.Instance.Subscribe<TargetTouchBlockerDownEvent>(enableScroll);
        }

        private void OnDestroy()
        {
            // Checks Exists before each unsubscribe, so nothing is done when the event manager is
            // already gone during teardown.
            if (SingletonBehaviour<EventManager>.Exists)
            {
                SingletonBehaviour<EventManager>.Instance.Unsubscribe<TargetTouchBlockerUpEvent>(disableScroll);
            }
            if (SingletonBehaviour<EventManager>.Exists)
            {
                SingletonBehaviour<EventManager>.Instance.Unsubscribe<TargetTouchBlockerDownEvent>(enableScroll);
            }
        }

        private void disableScroll(TargetTouchBlockerUpEvent e)
        {
            scrollRect.enabled = false;
        }

        private void enableScroll(TargetTouchBlockerDownEvent e)
        {
            scrollRect.enabled = true;
        }
        #endregion

        /// <summary>
        /// Coroutine, where T is the button component that matches showSupportCards. Example: with
        /// three filtered units and five existing buttons, the counts differ, so the list is
        /// rebuilt and the scroll is reset to the top. With three existing buttons, each one is
        /// refreshed in place instead. classification goes on to FilterCards, where -1 shows every
        /// card.
        /// </summary>
        public IEnumerator ReloadCharacters<T>(int classification)
        {
            //Filter to characters that have a spawn ability
            units = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.units.Where(x => x.gameData.unitType == GameUnitData.UnitType.LEADER && x.spawnAbilityId != AbilityId.NONE).ToArray();

            //Sort to get unlocked first, locked ones seconds, then order by tokens collected
            units = units.OrderByDescending(x => (unlockedCharacters.ContainsKey((UnitName)x.gameData.ID) && unlockedCharacters[(UnitName)x.gameData.ID].unlocked) ? 1 : 0)
                            .ThenByDescending(x => (unlockedCharacters.ContainsKey((UnitName)x.gameData.ID) ? (float)unlockedCharacters[(UnitName)x.gameData.ID].tokensCollected / (float)GameConstants.GetCharacterTokensRequired((UnitName)x.gameData.ID) : 0)).ToArray();

            // Where keeps the sorted order. Units with an account entry, locked or not, come first
            // and units without one follow, each group still in sort order.
            var uc = units.Where(x => unlockedCharacters.ContainsKey((UnitName)x.gameData.ID)).ToArray();
            var lc = units.Where(x => !unlockedCharacters.ContainsKey((UnitName)x.gameData.ID)).ToArray();

            var allUnits = uc.Concat(lc).ToArray();

            T[] characterButtons = characterListObj.GetComponentsInChildren<T>(true);
            // A count mismatch means the existing children no longer line up one-to-one with the
            // units.
            if (characterButtons.Length != allUnits.Length)
            {
                // A value of 1 is the top of a vertical scroll.
                scrollRect.verticalNormalizedPosition = 1f;
                constructCharacterArray(characterListObj, allUnits.Length);
                // Waits one frame so the rebuilt children are in place before the buttons are
                // collected again.
                yield return null;
                characterButtons = characterListObj.GetComponentsInChildren<T>(true);
                InitCharacterList(characterButtons, allUnits);
            }
            else
            {
                yield return RefreshCharactersCo<T>();
            }
            yield return FilterCards<T>(classification);
            yield return true;
        }

        public void constructCharacterArray(RectTransform listObj, int numCharSlots)
        {
            // Clears every existing child first, so each call leaves exactly numCharSlots entries.
            listObj.DestroyChildren();
            for (int i = 0; i < numCharSlots; i++)
            {
                // In condensed mode each entry is an empty slot, with its collider off, holding a
                // mod button. FilterCards later hides the button through this slot.
                if(!showSupportCards)
                {
                    GameObject slotsObj = GameObject.Instantiate(emptySlotPrefab);
                    slotsObj.transform.SetParent(listObj.transform);
                    slotsObj.transform.localScale = Vector3.one;
                    slotsObj.transform.localPosition = Vector3.zero;
                    slotsObj.GetComponent<BoxCollider2D>().enabled = false;

                    GameObject characterButtonObj = GameObject.Instantiate(modButtonPrefab);
                    characterButtonObj.transform.SetParent(slotsObj.transform);
                    characterButtonObj.transform.localScale = Vector3.one;
                    characterButtonObj.transform.localPosition = Vector3.zero;
                }
                else
                {
                    GameObject characterListObject = GameObject.Instantiate(characterListItemPrefab);
                    characterListObject.transform.SetParent(listObj.transform);
                    characterListObject.transform.localScale = Vector3.one;
                    characterListObject.transform.localPosition = Vector3.zero;
                    CharacterButtonListItem button = characterListObject.GetComponent<CharacterButtonListItem>();
                    button.OnSelect += OnCharacterAvatarClicked;
                }
            }
        }

        /// <summary>
        /// Pairs the i-th found component with the i-th unit. characterList must therefore hold one
        /// T per unit in creation order. Here units is the parameter, not the field.
        /// </summary>
        void InitCharacterList<T>(T[] characterList, UnitStatic[] units)
        {
            // Units in the current team loadout are marked as in use.
            List<UnitName> inUse = AccountManager.Current.teams[(GameConstants.PLAYER_TEAM_LOADOUTS)currentTeam].ToList();
            for (int i = 0; i < characterList.Length; i++)
            {
                 if (typeof(T) == typeof(ModButtonCondensed))
                {
                    var temp = characterList[i] as ModButtonCondensed;
                    // A unit counts as unlocked when an account entry exists and its unlocked flag
                    // is set. Init receives the inverse as its locked argument.
                    var lockCheck = (unlockedCharacters.ContainsKey((UnitName)units[i].gameData.ID) && unlockedCharacters[(UnitName)units[i].gameData.ID].unlocked);
                    temp.Init(units[i], currentTeam, i, !lockCheck);
                    temp.transform.localPosition = Vector3.zero;
                    var rect = temp.GetComponent<RectTransform>();
                    temp.OnBeginDrag += OnBeginDrag;
                    temp.OnDrag += OnDrag;
                    temp.OnDrop += OnDrop;
                    if (unlockedCharacters.ContainsKey((UnitName)units[i].gameData.ID) && lockCheck == true)
                    {
                        temp.gameObject.SetActive(true);
                        // Only characters flagged as new get the unlock treatment.
                        if (unlockedCharacters[(UnitName)temp.GameData.unitId].IsNew)
                            temp.Unlock(true);
                        temp.SetInUse(inUse.Contains(units[i].unitId));
                        if (unlockedCharacters[(UnitName)units[i].gameData.ID].unlocked && rect != null)
                        {
                            // Reorders within the button's own parent. Locked buttons go to the
                            // end instead.
                            rect.SetAsFirstSibling();
                        }
                    }
                    else
                    {
                        temp.Lock();
                        if (rect != null)
                        {
                            rect.SetAsLastSibling();
                        }
                    }
                } else if (typeof(T) == typeof(CharacterButtonListItem))
                {
                    var characterBtn = characterList[i] as CharacterButtonListItem;
                    var lockCheck = (unlockedCharacters.ContainsKey((UnitName)units[i].gameData.ID) && unlockedCharacters[(UnitName)units[i].gameData.ID].unlocked);
                    characterBtn.Init(units[i], currentTeam, i, inUse.Contains(units[i].unitId), !lockCheck);
                    if(lockCheck) {
                        characterBtn.SetIsNew(unlockedCharacters[(UnitName)characterBtn.LeaderId].IsNew);
                    }
                    characterBtn.SetInUse(inUse.Contains(units[i].unitId));
                    var rect = characterBtn.GetComponent<RectTransform>();
                    if (unlockedCharacters.ContainsKey((UnitName)units[i].gameData.ID) && lockCheck == true)
                    {
                        characterBtn.gameObject.SetActive(true);
                        // Removing before adding keeps repeated initialization from doubling the
                        // drag handlers. OnDrop is wrapped so that the item's leader button is
                        // reported rather than the sender.
                        characterBtn.OnBeginDrag -= OnBeginDrag;
                        characterBtn.OnDrag -= OnDrag;
                        characterBtn.OnBeginDrag += OnBeginDrag;
                        characterBtn.OnDrag += OnDrag;
                        characterBtn.OnDrop += (ModButton x) =>
                        {
                            OnDrop?.Invoke(characterBtn.leaderButton);
                        };
                        // Each unlocked item is moved to the front in sorted order, which reverses
                        // their sequence. Sorted A and B (unlocked) and C (locked) end up as B, A,
                        // C.
                        if (unlockedCharacters[(UnitName)units[i].gameData.ID].unlocked)
                        {
                            if (rect != null)
                            {
                                rect.SetAsFirstSibling();
                            }
                        }
                    }
                    else
                    {
                        // Locked items are disabled and only get drag handlers once they raise
                        // OnUnlock.
                        characterBtn.Disable();
                        if (rect != null)
                        {
                            rect.SetAsLastSibling();
                        }
                        characterBtn.OnUnlock += (m =>
                        {
                            characterBtn.OnBeginDrag += OnBeginDrag;
                            characterBtn.OnDrag += OnDrag;
                            characterBtn.OnDrop += (ModButton x) =>
                            {
                                OnDrop?.Invoke(characterBtn.leaderButton);
                            };
                        });
                    }
                }
            }
        }

        private void OnCharacterAvatarClicked(CharacterButtonListItem button)
        {
        }

        /// <summary>
        /// Reuses the existing buttons: it updates in-use marks and new-unlock state, then lets
        /// each button refresh itself. The cast follows showSupportCards, not T.
        /// </summary>
        public IEnumerator RefreshCharactersCo<T>()
        {
            T[] characterButtons = characterListObj.GetComponentsInChildren<T>(true);
            List<UnitName> unitIds = AccountManager.Current.teams[(GameConstants.PLAYER_TEAM_LOADOUTS)currentTeam].ToList();
            for (int i = 0; i < characterButtons.Length; i++)
            {
                if(showSupportCards)
                {
                    var temp = characterButtons[i] as CharacterButtonListItem;
                    var unitId = (UnitName)temp.LeaderId;
                    // Only units with an account entry flagged as new trigger Unlock.
                    var unitNew = (unlockedCharacters.ContainsKey((UnitName)temp.LeaderId) && unlockedCharacters[(UnitName)temp.LeaderId].IsNew);
                    if(unitNew)
                    {
                        temp.leaderButton.Unlock(unitNew);
                    }
                    temp.Refresh(unitIds.Contains((UnitName)temp.LeaderId));
                }
                else
                {
                    var temp = characterButtons[i] as ModButtonCondensed;
                    temp.SetInUse(unitIds.Contains((UnitName)temp.GameData.unitId));
                    var unitNew = (unlockedCharacters.ContainsKey((UnitName)temp.GameData.unitId) && unlockedCharacters[(UnitName)temp.GameData.unitId].IsNew);
                    if(unitNew)
                    {
                        temp.Unlock(unitNew);
                    }
                    temp.Refresh();
                }
                
            }
            yield return null;
        }

        /// <summary>
        /// A classification of -1 shows every card. Any other value shows only unlocked cards whose
        /// class type casts to that number. With classification 2, an unlocked class-2 card shows,
        /// while a locked card or a class-3 card hides.
        /// </summary>
        public IEnumerator FilterCards<T>(int classification)
        {
            T[] characterButtons = characterListObj.GetComponentsInChildren<T>(true);
            foreach (var temp in characterButtons)
            {
                var active = classification == -1 ? true : false;
                if (showSupportCards)
                {
                    var character = temp as CharacterButtonListItem;
                    active = classification == -1 || ((int)character.leaderButton.GameData.classType == classification && !character.Locked);
                    character.gameObject.SetActive(active);
                }
                else
                {
                    var character = temp as ModButtonCondensed;
                    active = classification == -1 || ((int)character.GameData.classType == classification && !character.Locked);
                    // Hides the nearest enclosing EmptyCardSlot, so the slot and its button
                    // disappear together.
                    character.GetComponentsInParent<EmptyCardSlot>(true)[0].gameObject.SetActive(active);
                }
            }
            yield return null;
        }

        /// <summary>
        /// Uses the local position of the first card whose game data ID equals the given id. If no
        /// card matches, the position stays at zero.
        /// </summary>
        public IEnumerator FocusToCard<T>(AbilityId id)
        {
            Vector2 cardPos = new Vector2();
            T[] characterButtons = characterListObj.GetComponentsInChildren<T>(true);
            foreach (var temp in characterButtons)
            {
                if (showSupportCards)
                {
                    var character = temp as CharacterButtonListItem;
                    if (character.leaderButton.GameData.ID == (int)id)
                    {
                        cardPos = character.transform.localPosition;
                        break;
                    }
                }
                else
                {
                    var character = temp as ModButtonCondensed;
                    if (character.GameData.ID == (int)id)
                    {
                        cardPos = character.transform.localPosition;
                        break;
                    }
                }
            }
            // Waits a frame before moving the scroll content.
            yield return null;
            scrollRect.content.transform.localPosition = new Vector2(
                scrollRect.content.transform.localPosition.x, 
                -scrollRect.content.transform.localPosition.x - cardPos.y);
        }
    }
}
