/*
 * Runs the local player's card hand during a battle. m_AvailableAbilities is the pool of
 * abilities, and AvailableAbilities filters it into draw candidates. InitializeDeck queues a
 * shuffled batch into m_GeneratedList and fills the panel slots. GetNextCard moves the front of
 * that queue into m_NextCardData and the preview slot. Playing a card goes through RefreshCard,
 * which ages the recently played counters, puts the queued next card into the freed slot and draws
 * another. Energy reaches the card fills and the energy bar through one reusable tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using DalleNia.Commands.Common;
using DalleNia.Commands.Util;
using DalleNia.Renririx;
using DalleNia.State;
using DalleNia.State.Game;
using DalleNia.State.Multiplayer;
using DalleNia.Stores;
using DalleNia.Stores.Persistent;
using DalleNia.Stores.Transient;
using DalleNia.Tooltips;
using DalleNia.Tutorial;
using UnityCommon;
using UnityCommon.Audio;
using UnityCommon.Components;
using UnityCommon.Flux.Operation;
using UnityCommon.Models;
using UnityCommon.Singleton;
using UnityCommon.Util;
using DalleNia.UI;
using DalleNia.Shared;
using DG.Tweening;
using IAmATeapot;
using DalleNia.State.Log;
using UnityEngine;

namespace DalleNia
{
    public class PlayerUI : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before InitializeDeck, because its team is read without a null check
        /// for the arena setup and the preview card.
        /// </summary>
        [NonSerialized]
        public Player_Local player;

        public EnergyBar energyBar;
        public TMPro.TMP_Text timerLabel;

        private bool autoPlay = false;
        [SerializeField]
        private GameObject autoPlayBtn;

        public CardPanel m_Panel;

        public CardSlot m_PreviewSlot;
        public CardSlot m_OpponentMoveSlot;

        //for online
        //if start turn send the card, the opposite player would get the same set
        [NonSerialized]
        [ReadOnly]
        [ShowInInspector]
        public GameAbilityData m_NextCardData;
        /// <summary>
        /// The card last played through RefreshCard. AvailableAbilities drops it from the
        /// candidates whenever more than one remains, and always when it spawns a leader.
        /// </summary>
        GameAbilityData m_LastCardData = null;

        public LeaderBonusHud leaderBonusHud;

        [SerializeField]
        private GameObject arenaHudHolder;
        /// <summary>
        /// Index 0 is set up as the local player and index 1 as the arena opponent.
        /// SetHealthDisplay and RemoveHealthSegment index it by team number.
        /// </summary>
        public ArenaPlayerHud[] arenaPlayerHuds;

        /// <summary>
        /// Pool the hand draws from. CleanupCards replaces it with a copy that leaves out one
        /// unit's abilities, and GetNextCard draws nothing while it is empty.
        /// </summary>
        [NonSerialized]
        [ReadOnly]
        [ShowInInspector]
        public Dictionary<int, GameAbilityData> m_AvailableAbilities = new Dictionary<int, GameAbilityData>();

        /// <summary>
        /// -1 means nothing has been shown yet, so the next UpdateEnergy call sets the value
        /// instantly instead of animating.
        /// </summary>
        private float displayEnergy = -1f;

        public GameObject m_CardPrefab;

        [SerializeField]
        public MissionModeHud missionHud;
        [SerializeField]
        private GameObject navBar;

        /// <summary>
        /// Queue of upcoming cards. New candidates are appended at the back and GetNextCard takes
        /// the front one. Queued IDs are kept out of new candidates.
        /// </summary>
        [NonSerialized]
        [ShowInInspector]
        [ReadOnly]
        public List<GameAbilityData> m_GeneratedList = new List<GameAbilityData>();
        /// <summary>
        /// Countdown per played ability. Playing A gives {A:2}. Playing B ages A to 1 and adds B:2.
        /// Playing C drops A at 0, leaving {B:1, C:2}, so A can be filtered from the two draws that
        /// follow.
        /// </summary>
        public Dictionary<AbilityId, int> m_RecentlyPlayedAbilities = new Dictionary<AbilityId, int>();

        private Animator animator;

        private void Awake()
        {
            // Cached here, so ToggleAutoPlay and ToggleShow need Awake to have run.
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Hides the autoplay button during a tutorial or an arena battle. If the button is shown
        /// while the current mission is not completed, it stays visible but cannot be pressed and
        /// carries the locked tooltip.
        /// </summary>
        public void Init()
        {
            if (autoPlayBtn != null)
            {
                autoPlayBtn.SetActive(!TutorialManager.Instance.TutorialActive() && GameManager_Local.Instance.GetCurrentGameState().battleMode != GameState.BattleMode.ARENA);
                if (autoPlayBtn.activeSelf == true && !AccountManager.Current.HasMissionCompleted(AccountManager.Current.CurrentMission))
                {
                    autoPlayBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
                    DalleNiaTooltip.AddTooltip(autoPlayBtn, "AUTOPLAY_LOCKED_TOOLTIP");
                }
            }
        }

        /// <summary>
        /// Shuffles the list in place and returns that same list. Each forcedCards[i] is then
        /// swapped to index i in order. With forced [X, Y] and shuffled [A, X, B, Y], X moves to
        /// index 0 giving [X, A, B, Y], then Y moves to index 1 giving [X, Y, B, A].
        /// </summary>
        List<GameAbilityData> ShuffleCards(List<GameAbilityData> cards, List<AbilityId> forcedCards = null)
        {
            // shuffle the array
            for (int i = 0; i < cards.Count; i++)
            {
                GameAbilityData temp = cards[i];
                // Next(i, Count) picks from i up to the last index, which is a Fisher-Yates step
                // drawing on the game manager's gameRandom.
                int randomIndex = GameManager_Local.Instance.gameRandom.Next(i, cards.Count);
                cards[i] = cards[randomIndex];
                cards[randomIndex] = temp;
            }

            if (forcedCards != null)
            {
                for (int i = 0; i < forcedCards.Count; i++)
                {
                    for (int j = 0; j < cards.Count; j++)
                    {
                        if (cards[j].ID == (int)forcedCards[i])
                        {
                            var temp = cards[j];
                            cards[j] = cards[i];
                            cards[i] = temp;
                        }
                    }
                }
            }

            return cards;
        }

        /// <summary>
        /// Appends to m_GeneratedList without clearing it, so earlier queued cards stay. The slots
        /// are initialized before GetNextCard draws the preview and slot activation is decided.
        /// </summary>
        public void InitializeDeck(bool clearDeck = false, List<AbilityId> forcedCards = null)
        {
            if (clearDeck)
            {
                m_Panel.ClearSlots();
            }

            //create the ability for each slot
            //we should check for start of AI side, decide which player cards go first, the ai cards go secend
            //during opponent's turn, they generate their ability and adding it to the available list
            m_GeneratedList.AddRange(ShuffleCards(AvailableAbilities(), forcedCards));

            m_Panel.InitSlots(m_CardPrefab, m_GeneratedList, player.team);

            GetNextCard();

            m_Panel.DetermineSlotsActivation();

            if (player.team == 0)
            {
                if (GameManager_Local.Instance.GetCurrentGameState().battleMode == GameState.BattleMode.ARENA)
                {
                    // The opponent shown is the entry at opponentId in the current arena mission.
                    ArenaMissionData arenaData = AccountManager.Current.GetArenaMission(AccountManager.Current.ArenaMissionIndex);
                    ArenaOpponentData arenaOpponentData = arenaData.opponents[arenaData.opponentId];
                    arenaPlayerHuds[0].InitPlayer();
                    arenaPlayerHuds[1].InitOpponent(arenaOpponentData);

                    arenaHudHolder.SetActive(true);
                }
                else
                {
                    arenaHudHolder.SetActive(false);
                }
            }
        }

        public void SetHealthDisplay(int team, float pct)
        {
            arenaPlayerHuds[team].SetHealthDisplay(pct);
        }

        public void RemoveHealthSegment(int team)
        {
            arenaPlayerHuds[team].RemoveHealthChunk();
        }

        public void DisableDeck(bool disable)
        {
            for (int i = 0; i < m_Panel.m_Slots.Length; i++)
            {
                if (m_Panel.m_Slots[i].m_Card != null && m_Panel.m_SlotSelected != i)
                {
                    m_Panel.m_Slots[i].m_Card.SetActive(!disable);
                }
            }
        }

        /// <summary>
        /// Removes every ability of unitId from the pool and the queue, building a new dictionary
        /// rather than removing entries while enumerating. If abilities remain, it clears the
        /// selection, redraws the next card if it belonged to the unit, and refreshes each active
        /// slot that still shows that unit.
        /// </summary>
        public void CleanupCards(int unitId)
        {
            Dictionary<int, GameAbilityData> newDict = new Dictionary<int, GameAbilityData>();

            foreach (var ability in this.m_AvailableAbilities)
            {
                if (ability.Value.unitId != unitId)
                {
                    newDict.Add(ability.Key, ability.Value);
                }
            }

            // Walks backwards so that RemoveAt does not shift items not yet visited.
            for (int i = m_GeneratedList.Count - 1; i >= 0; i--)
            {
                if (m_GeneratedList[i].unitId == unitId)
                {
                    m_GeneratedList.RemoveAt(i);
                }
            }

            this.m_AvailableAbilities = newDict;

            //there are no more leaders left, no need to update these to hold, since the DW timers handle that
            if (this.m_AvailableAbilities.Count == 0)
                return;

            //deactivate the currently selected card, it's likely that this leader was the one selected
            m_Panel.DeactivateSlot();

            //generate the next card as well
            if (m_NextCardData != null && m_NextCardData.unitId == unitId)
            {
                GetNextCard();
            }

            for (int i = 0; i < m_Panel.m_Slots.Length; i++)
            {
                if (m_Panel.m_Slots[i].m_Disabled == false)
                {
                    if (m_Panel.m_Slots[i].m_Card.Leader == unitId)
                    {
                        //try refresh the slot
                        if (m_Panel.m_Slots[i].m_Card.Selected)
                        {
                            // A selected card of this unit is being replaced, so the skill pause
                            // is lifted first.
                            GameManager_Local.Instance.PauseforSkill(false, null);
                        }

                        // RefreshCard treats the slot as played, so the removed card becomes
                        // m_LastCardData and enters the countdown.
                        RefreshCard(m_Panel.m_Slots[i].m_Slot);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes displayEnergy to each active slot's card fill and to the energy bar. It is called
        /// directly and also on every tween update.
        /// </summary>
        private void UpdateEnergyDisplay()
        {
            for (int i = 0; i < m_Panel.m_Slots.Length; i++)
            {
                if (m_Panel.m_Slots[i].m_Disabled == false && m_Panel.m_Slots[i].m_Card != null)
                {
                    m_Panel.m_Slots[i].m_Card.UpdateFill(displayEnergy);
                }
            }

            if (energyBar != null)
            {
                energyBar.Energy = displayEnergy;
            }
        }

        /// <summary>
        /// Created once and reused. Auto-kill is off so the tween survives completion and can be
        /// restarted, which is why OnDestroy kills it.
        /// </summary>
        Tweener energyTween;
        /// <summary>
        /// Drops and the first value apply at once, while rises animate over one logic tick. If 3
        /// is shown and 5 arrives, the tween runs from 3 to 5. If 5 is shown and 2 arrives, any
        /// tween pauses and 2 shows immediately.
        /// </summary>
        public void UpdateEnergy(float currentEnergy)
        {
            if (displayEnergy == -1f || currentEnergy < displayEnergy)
            {
                // if the energy is -1 then that means we have just jumped to the maximum and should not interpolate
                // if the energy is less than the displayed than we have just used an ability and the bar needs to deplete
                if (energyTween != null)
                {
                    energyTween.Pause();   // always cancel animation for the cooldown drop to occur instantly
                }
                displayEnergy = currentEnergy;

                UpdateEnergyDisplay();
            }
            else
            {
                if (energyTween == null)
                {
                    // only one gets made
                    energyTween = DOTween.To(() => displayEnergy, x => displayEnergy = x, currentEnergy, (float)GameConstants.LOGIC_TICK_DELAY_SECONDS);
                    energyTween.SetAutoKill(false);
                    energyTween.OnUpdate(UpdateEnergyDisplay);
                }
                else
                {
                    // The start value snaps to the current displayEnergy, so the bar continues
                    // from where it stands before the tween is rewound and played.
                    energyTween.ChangeEndValue(currentEnergy, true);
                    energyTween.Restart(true);
                    energyTween.Play();
                }
            }
        }

        private void OnDestroy()
        {
            if (energyTween != null)
            {
                energyTween.Kill(false);
            }
        }

        public int SelectedSlot
        {
            get
            {
                return m_Panel.m_SlotSelected;
            }
        }

        public Card SelectedCard
        {
            get
            {
                return m_Panel.SelectedCard;
            }
        }


        /// <summary>
        /// Order matters here. The played card is recorded and the countdown aged before the panel
        /// plays the slot. The slot is then filled with m_NextCardData before GetNextCard replaces
        /// it. The slot gets that card only if no card with its ID is already on the panel;
        /// otherwise the slot is left empty.
        /// </summary>
        public void RefreshCard(int slot)
        {
            m_LastCardData = m_Panel.m_Slots[slot].m_Card.GameData;
            //tick the abilities by -1 and remove the ones that are below 0

            List<AbilityId> keys = new List<AbilityId>(m_RecentlyPlayedAbilities.Keys);
            foreach (var key in keys)
            {
                m_RecentlyPlayedAbilities[key]--;
            }

            m_RecentlyPlayedAbilities = m_RecentlyPlayedAbilities.Where(x => x.Value > 0).ToDictionary(x => x.Key, y => y.Value);
            //this is hardcoded for the id
            //we do an internal cooldown for this card, and only allow it to come back after 2 cooldowns have pass
            if (!m_RecentlyPlayedAbilities.ContainsKey((AbilityId)m_LastCardData.ID))
            {
                // New entries start at 2. An ability already counting down keeps its current
                // count.
                m_RecentlyPlayedAbilities.Add((AbilityId)m_LastCardData.ID, 2);
            }

            //play card
            m_Panel.PlayCard(slot);

            //check if the next one is available
            if (m_NextCardData != null && !m_Panel.CardExists(m_NextCardData.ID))
            {
                m_Panel.GenerateCard(slot, m_CardPrefab, m_NextCardData);
            }
            else
            {
                m_Panel.m_Slots[slot].m_Card = null;
            }

            //generate the next card in your collection
            GetNextCard();
        }

        public void PlayCard()
        {
            // Read before CardSelected(-1), because SelectedSlot reads the panel's current
            // selection.
            int slot = SelectedSlot;
            m_Panel.CardSelected(-1);
            RefreshCard(slot);
        }

        /// <summary>
        /// Non-spawning abilities are always candidates. Spawning abilities are candidates only
        /// while the team has no leader unit with their spawnUnitId. With removeDups false, that
        /// list is shuffled and returned unfiltered.
        /// </summary>
        List<GameAbilityData> AvailableAbilities(bool removeDups = true)
        {
            List<GameAbilityData> abilities = new List<GameAbilityData>();

            int teamID = -1;
            if (player != null)
            {
                teamID = player.team;
            }
            List<GameUnit> teamUnits = GameManager_Local.Instance.GetUnits(teamID);

            abilities.AddRange(m_AvailableAbilities.Values.ToList().Where(x => !GameAbilityData.SpawnUnits(x.attackType)).ToList());
            abilities.AddRange(m_AvailableAbilities.Values.ToList().Where(x => GameAbilityData.SpawnUnits(x.attackType) && teamUnits.Where(y => y.IsLeader() && x.spawnUnitId == y.unitDataId).Count() == 0).ToList());

            if (!removeDups)
            {
                return ShuffleCards(abilities);
            }

            //dedupe the available leaders
            if (abilities.Count > m_Panel.m_Slots.Length)
            {
                // When candidates outnumber slots, anything already slotted is removed. When there
                // are two up to the slot count, only slotted leader-spawning abilities are
                // removed, so other duplicates can remain.
                abilities.RemoveAll(x => m_Panel.m_Slots.Where(y => y != null && y.m_Card != null && y.m_Card.GameData.ID == x.ID).Count() > 0);
            }
            else if (abilities.Count > 1)
            {
                abilities.RemoveAll(x => m_Panel.m_Slots.Where(y => y != null && y.m_Card != null && y.m_Card.GameData.ID == x.ID && GameAbilityData.SpawnLeader(y.m_Card.GameData.attackType)).Count() > 0);
            }

            //filter out the recently played abilities
            if (abilities.Count > m_RecentlyPlayedAbilities.Count)
            {
                // Applied only while candidates outnumber the counters. For example, 4 candidates
                // with 2 recent entries are filtered, but 2 candidates with 2 entries are kept.
                foreach (var id in m_RecentlyPlayedAbilities.Keys)
                {
                    abilities.RemoveAll(x => x.ID == (int)id);
                }
            }

            //we remove the last card played
            //NOTE: the only circumstance we should play the last card played is for leaders
            if (m_LastCardData != null)
            {
                if (abilities.Count > 1 || GameAbilityData.SpawnLeader(m_LastCardData.attackType))
                {
                    abilities.Remove(m_LastCardData);
                }
            }

            //remove the next card as well
            if (abilities.Count > 1 && m_NextCardData != null)
            {
                // The next card is dropped only when another candidate would remain.
                abilities.Remove(m_NextCardData);
            }

            //prevent dups with preview
            foreach (var card in m_GeneratedList)
            {
                // Removes any ability already queued, so a new draw does not repeat one.
                abilities.RemoveAll(x => x.ID == card.ID);
            }

            abilities = ShuffleCards(abilities);

            return abilities;
        }


        /// <summary>
        /// Appends one new candidate to the back of the queue, then takes the front of the queue,
        /// not the new card, as m_NextCardData. If the filters leave nothing and the queue is
        /// empty, the queue is refilled from the unfiltered pool, which allows duplicates.
        /// </summary>
        void GetNextCard()
        {
            m_NextCardData = null;

            //always pick the next card
            if (m_AvailableAbilities.Count > 0)
            {
                //all cards
                List<GameAbilityData> abilities = AvailableAbilities();

                //add a new card rather the get the first
                if (abilities.Count > 0)
                {
                    m_GeneratedList.Add(abilities[0]);
                }

                //there's no more to pick from other than dups so we allow that at this point
                if (m_GeneratedList.Count <= 0)
                {
                    m_GeneratedList = ShuffleCards(AvailableAbilities(false));
                }
            }

            //NOTE: both previews should use states to determine the type of leader they show

            //Main HUD Preview
            if (m_GeneratedList.Count > 0)
            {
                m_NextCardData = m_GeneratedList[0];
                m_GeneratedList.RemoveAt(0);

                // The old preview card is destroyed before the new one is placed at the slot's
                // origin at unit scale.
                ClientUtils.DestroyChildren(m_PreviewSlot.transform);
                GameObject card2 = Instantiate(m_CardPrefab);
                card2.transform.SetParent(m_PreviewSlot.transform);
                card2.transform.localScale = Vector3.one;
                card2.transform.localPosition = Vector3.zero;

                Card cardd2 = card2.GetComponent<Card>();
                cardd2.Init(-1, m_NextCardData, player.team, false);
                m_PreviewSlot.m_Card = cardd2;
            }
            else
            {
                m_NextCardData = null;
            }
        }

        public void AutoPlay()
        {
            // Ignored during a tutorial. Otherwise it flips the flag and passes the new state to
            // SetSelected and to the game manager.
            if (TutorialManager.Instance.TutorialActive())
                return;

            autoPlay = !autoPlay;
            this.SetSelected(autoPlay);

            GameManager_Local.Instance.AutoPlayChange(autoPlay);
        }

        private void ShowOpponentsMove()
        {
        }

        public void ScaleHud(float adjustedScale)
        {
        }

        public void ToggleAutoPlay(bool toggle)
        {
            animator.SetBool("autoplay", toggle);
        }

        public void ToggleShow(bool toggle)
        {
            animator.SetBool("show", toggle);
        }

        
    }
}
