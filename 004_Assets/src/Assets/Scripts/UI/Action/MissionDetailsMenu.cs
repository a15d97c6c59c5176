/*
 * Fills a mission's detail panel: the team of leader slots, the VIP/leader bonus state, the reward
 * crate and the mission's position in its chain. LoadMissionDetails creates the slot buttons and
 * their VIP toggles once, then refreshes them from the account's current loadout on every call. It
 * also rebuilds leaderBonuses, whose slot order OnToggleVIP relies on. The toggles write the boss
 * flag and the leader bonus ID straight into wave 0 of the player's loadout.
 */
namespace DalleNia.UI.Menus {
    using Localization;
    using System.Collections.Generic;
    using System.Linq;
    using RentaLia.Client.Commands;
    using DalleNia.Server;
    using DalleNia.Shared;
    using DalleNia.State;
    using DalleNia.UI.Menus.States;
    using UnityEngine;
    using UnityEngine.UI;
    using static DalleNia.Shared.GameConstants;

    public class MissionDetailsMenu : MonoBehaviour {
        [SerializeField]
        private GameObject characterButtonPrefab;
        [SerializeField]
        private GameObject leaderBonusObj;
        [SerializeField]
        private RectTransform teamObj;
        [SerializeField]
        private TMPro.TextMeshProUGUI description;
        [SerializeField]
        private TMPro.TextMeshProUGUI title;
        [SerializeField]
        private TMPro.TextMeshProUGUI progress;
        [SerializeField]
        private TMPro.TextMeshProUGUI leaderBonusName;
        [SerializeField]
        private TMPro.TextMeshProUGUI leaderBonusDesc;
        [SerializeField]
        private TMPro.TextMeshProUGUI leaderBonusNameText;
        [SerializeField]
        private TMPro.TextMeshProUGUI leaderBonusDescriptionText;
        [SerializeField]
        private Image crateIcon;
        [SerializeField]
        private GameObject crateHolder;
        [SerializeField]
        private ToggleGroup vipToggleGroup;

        private List<CharacterButton> team;
        /// <summary>
        /// vipToggles and team are filled in the same loop, so index i in each list refers to the
        /// same leader slot.
        /// </summary>
        private List<Toggle> vipToggles = new List<Toggle>();
        /// <summary>
        /// Rebuilt on each load and filled only in VIP mode. Entries are in slot order, so
        /// OnToggleVIP can index it by slot.
        /// </summary>
        private List<LeaderBonusStatic> leaderBonuses = new List<LeaderBonusStatic>();

        public void LoadMissionDetails(MissionButton mission, int totalMissions) {
            if (this.team == null) {
                this.team = new List<CharacterButton>();
                for (int i = 0; i < NUM_LEADERS; i++) {
                    var newObj = GameObject.Instantiate(this.characterButtonPrefab, this.teamObj);
                    newObj.transform.localScale = Vector3.one;
                    newObj.transform.localPosition = Vector3.zero;
                    var newButton = newObj.GetComponent<CharacterButton>();
                    this.team.Add(newButton);
                    var vipToggle = newButton.GetComponentInChildren<Toggle>(true);
                    // All the toggles share one group, so at most one slot acts as VIP at a time.
                    // Turning one on switches the others off, and their listeners then clear their
                    // boss flags.
                    vipToggle.group = this.vipToggleGroup;
                    vipToggle.isOn = false;

                    // The loop index is copied into a fresh local so that each listener keeps its
                    // own slot rather than the loop's final value.
                    int slot = i;
                    vipToggle.onValueChanged.AddListener(value => {
                        if (value)
                            this.OnToggleVIP(slot);
                        else
                            AccountManager.Current.currentLoadout.player.waves[0].characterLoadouts[slot].SetBoss(false);
                    });
                    this.vipToggles.Add(vipToggle);
                }
            }

            Team playerTeam = AccountManager.Current.currentLoadout.player;
            bool validLeader = false;
            this.leaderBonuses.Clear();
            for (int i = 0; i < this.team.Count; i++) {
                var loadout = playerTeam.waves[0].characterLoadouts[i];
                // Looks up the unit's static data by matching its ID against the loadout's
                // character unit ID. If no unit matches, FirstOrDefault gives null.
                UnitStatic staticData = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.units.FirstOrDefault(x => x.gameData.ID == (int)loadout.characterUnitID);

                team[i].Init(staticData, 0, i);
                // The Button is disabled so the slot only displays its character.
                team[i].GetComponent<Button>().enabled = false;

                if (mission.GameData.battleMode == GameState.BattleMode.VIP) {
                    bool match(LeaderBonusStatic x) {
                        return x.gameData.ID == (int)this.team[i].staticData.leaderBonusId;
                    }
                    var leaderBonusStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allLeaderBonuses.leaderBonuses.FirstOrDefault(match);
                    // Finds the mission loadout entry that spawns this slot's leader, matching on
                    // the unit that owns the leader bonus.
                    var leaderBonusInfo = AccountManager.Current.CurrentMissionLoadout.FirstOrDefault(x => GameAbilityData.SpawnLeader(x.attackType) && x.unitId == (int)leaderBonusStatic.unitId);

                    // For a slot that is both boss and override, the bonus level comes from the
                    // ally character level rather than from the mission loadout.
                    if (loadout.boss && loadout.overrideSlot)
                        leaderBonusInfo.level = AccountManager.Current.currentLoadout.AllyCharacterLevel;

                    leaderBonuses.Add(leaderBonusStatic);
                    // validLeader is true once any slot is an override boss whose bonus level
                    // reaches LEADER_BONUS_ACTIVATION_LEVEL. It decides whether the leader bonus
                    // panel is shown.
                    validLeader = validLeader || leaderBonusInfo.level >= GameConstants.LEADER_BONUS_ACTIVATION_LEVEL && loadout.overrideSlot && loadout.boss;

                    // Setting isOn fires onValueChanged when the value changes, which runs
                    // OnToggleVIP for this slot. That is why the bonus is added to leaderBonuses
                    // before this line.
                    this.vipToggles[i].isOn = loadout.overrideSlot && loadout.boss;
                    this.vipToggles[i].interactable = false;

                    // In VIP mode only the override boss slot shows its toggle, and the player
                    // cannot change it.
                    this.vipToggles[i].gameObject.SetActive(loadout.boss && loadout.overrideSlot);
                } else {
                    this.vipToggles[i].gameObject.SetActive(false);
                }
            }

            this.leaderBonusObj.SetActive(validLeader);

            this.description.text = mission.Description;
            this.title.text = mission.Title;

            CrateStatic crateStatic = null;

            // A mission that is already completed offers a wooden crate. A mission that is not yet
            // completed offers a supply crate.
            if (AccountManager.Current.HasMissionCompleted(mission.StaticData))
                crateStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allCrates.Get(CrateType.WOODEN);
            else
                crateStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allCrates.Get(CrateType.SUPPLY);

            if (crateStatic != null)
                this.crateIcon.sprite = crateStatic.viewData.icon;

            // The wooden crate is greyed out when the account has no wooden crates available.
            if (crateStatic.Type == CrateType.WOODEN && !AccountManager.Current.WoodenCratesAvailable())
                UIHelper.SetGrayscale(crateHolder, true);
            else
                UIHelper.SetGrayscale(crateHolder, false);

            // Shown as the mission index out of the chain's total, for example "3/10".
            this.progress.text = $"{mission.MissionIndex}/{totalMissions}";
        }

        /// <summary>
        /// Shows the slot's leader bonus name and description, writes the toggle's state into the
        /// slot's boss flag and sets that bonus as the team's leader bonus.
        /// </summary>
        public void OnToggleVIP(int slot) {
            this.leaderBonusNameText.text = string.Format("MENU_LEADER_BONUS_NAME".Localize_Get(), this.leaderBonuses[slot].Name);
            this.leaderBonusDescriptionText.text = this.leaderBonuses[slot].Description;

            var playerTeam = AccountManager.Current.currentLoadout.player;

            playerTeam.waves[0].characterLoadouts[slot].SetBoss(this.vipToggles[slot].isOn);
            playerTeam.leaderBonusId = this.leaderBonuses[slot].leaderBonusId;
        }

        public void LoadTeamMenu(CharacterButton button) {
            UIManager.MenuManager.StartMenu(new TeamSelectMenuState());
        }
    }
}
