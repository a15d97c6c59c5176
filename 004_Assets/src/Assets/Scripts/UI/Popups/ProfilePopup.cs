/*
 * Runs the profile popup, which puts a bio page, an avatar list and a frame list behind three
 * tabs. Init fills all three pages from account and static data, then shows the tab named in the
 * popup state. Picking an avatar or frame deselects the other items in the same list and redraws
 * the preview from the account's current avatar and border. Name edits are checked for blank text
 * and bad words before a rename command is queued. A dirty flag, set by renames and by every
 * preview redraw, is sent in an AvatarUpdateEvent when the popup closes.
 */
using Crosstales.BWF.Manager;
using Localization;
using Sirenix.OdinInspector;
using DalleNia.Events;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups.States;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityCommon.EventSystem;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    public class ProfilePopup : PopupBehaviour<ProfilePopupState>
    {
		[BoxGroup("Popup")]
        public UITab bioTab;
		[BoxGroup("Popup")]
        public UITab avatarTab;
		[BoxGroup("Popup")]
        public UITab framesTab;

		[BoxGroup("Popup")]
		public UITabGroup tabs;
		[BoxGroup("Popup")]
        public RectTransform bioContent;
		[BoxGroup("Popup")]
        public RectTransform avatarContent;
		[BoxGroup("Popup")]
        public RectTransform framesContent;

		[BoxGroup("Bio")]
		public TMP_Text playerLevelLabel;
		[BoxGroup("Bio")]
		public TMP_Text statsLabel;
		[BoxGroup("Bio")]
		public TMP_InputField playerNameField;
		[BoxGroup("Bio")]
		public PlayerAvatar avatar;

		[BoxGroup("Avatar")]
        public GameObject avatarItemPrefab;
		[BoxGroup("Avatar")]
		public RectTransform avatarListContent;

		[BoxGroup("Avatar")]
		public RectTransform frameListContent;

        /// <summary>
        /// Created list items are kept so that a selection can deselect its siblings.
        /// </summary>
        private List<AvatarListItem> avatarBorders = new List<AvatarListItem>();
        private List<AvatarListItem> avatars = new List<AvatarListItem>();

        private bool dirty;

        private void Awake()
        {
            tabs.OnTabSelected += Tabs_OnTabSelected;
        }

        /// <summary>
        /// Every page is built before ChangeTab, which toggles the containers directly instead of
        /// selecting a tab in the tab group.
        /// </summary>
        public override void Init(ProfilePopupState state)
        {
            base.Init(state);

            PopulateBio();
            PopulateAvatars();
            PopulateFrames();

            ChangeTab(State.Tab);
        }

        /// <summary>
        /// Shows the name and level and builds the stats text: unlocked characters out of all
        /// account characters, total arena wins, the localized most used character, and a row with
        /// the level and health of the unit data fetched for the account level at basic rarity.
        /// </summary>
        private void PopulateBio()
        {
            playerNameField.text = AccountManager.Current.name;

            playerLevelLabel.text = (string)new LocalizedString("PLAYER_LEVEL", AccountManager.Current.level);

            int numCharsUnlocked = 0;

            foreach (KeyValuePair<UnitName, Character> character in AccountManager.Current.Characters)
            {
                if (character.Value.unlocked)
                { 
                    numCharsUnlocked++;
                }
            }

            StringBuilder stats = new StringBuilder();
            stats.AppendLine((string)new LocalizedString("STAT_CHARACTERS_UNLOCKED", numCharsUnlocked, AccountManager.Current.Characters.Count));
            stats.AppendLine((string)new LocalizedString("STAT_ARENA_WINS", AccountManager.Current.TotalArenaWins));
            stats.AppendLine((string)new LocalizedString("STAT_MOST_USED_CHARACTER", AccountManager.Current.GetMostUsedCharacter().ToString().Localize_Get()));

            GameUnitData playerStats = GameUnitData.Get(28000, AccountManager.Current.level, Rarity.BASIC);
            stats.AppendLine((string)new LocalizedString("STAT_HEG", playerStats.level, playerStats.health));

            statsLabel.text = stats.ToString();

            UpdatePlayerAvatar();
            UpdatePlayerAvatar();

        }

        private void PopulateAvatars()
        {
            // Avatars are leader-spawning abilities. Those of unlocked characters come first in
            // static order, then the rest ordered by unitId. Each item is told whether its
            // character is unlocked, and the one matching the account's avatarId starts selected.
            List<UnitName> characters = AccountManager.Current.Characters.Where(x => x.Value.unlocked).Select(x => x.Key).ToList();

            List<AbilityStatic> availableAvatars = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where(x => GameAbilityData.SpawnLeader(x.gameData.attackType) && characters.Contains((UnitName)x.gameData.unitId)).ToList();
            availableAvatars.AddRange(SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where(x => GameAbilityData.SpawnLeader(x.gameData.attackType) && !characters.Contains((UnitName)x.gameData.unitId)).OrderBy(x => x.unitId).ToList());

            for (int i = 0; i < availableAvatars.Count; i++)
            {
                var item = Instantiate(avatarItemPrefab, avatarListContent.transform).GetComponent<AvatarListItem>();
                item.Init(availableAvatars[i], characters.Contains(availableAvatars[i].unitId));
                item.onAvatarSelected += UpdateAvatar;

                if ((int)AccountManager.Current.avatarId == availableAvatars[i].gameData.unitId)
                {
                    item.Select();
                }

                avatars.Add(item);
            }
        }

        private void PopulateFrames()
        {
            // Frames are profile avatars of type FRAME, ordered by rarity. Each item is told
            // whether the account has collected it, and the one matching the selected border
            // starts selected.
            List<ProfileAvatarStatic> availableAvatars = SingletonScriptableObjectWithPath<StaticData>.Instance.allProfileAvatars.avatars.Where(x => x.gameData.type == GameProfileAvatarData.AvatarType.FRAME).OrderBy(x => x.gameData.rarity).ToList();

            for (int i = 0; i < availableAvatars.Count; i++)
            {
                var item = Instantiate(avatarItemPrefab, frameListContent.transform).GetComponent<AvatarListItem>();
                item.Init(availableAvatars[i], AccountManager.Current.AvatarBorderCollected(availableAvatars[i].gameData.ID));
                item.onAvatarBorderSelected += UpdateAvatarBorders;

                if (availableAvatars[i].gameData.ID == AccountManager.Current.selectedAvatarBorder)
                {
                    item.Select();
                }

                avatarBorders.Add(item);
            }
        }

        /// <summary>
        /// Maps a tab to its TabId; an unrecognised tab falls back to BIO.
        /// </summary>
        private void Tabs_OnTabSelected(UITab tab)
        {
            ProfilePopupState.TabId profileTabId = ProfilePopupState.TabId.BIO;
            if (tab == bioTab)
            {
                profileTabId = ProfilePopupState.TabId.BIO;
            }
            else if (tab == avatarTab)
            {
                profileTabId = ProfilePopupState.TabId.AVATAR;
            }
            else if (tab == framesTab)
            {
                profileTabId = ProfilePopupState.TabId.FRAME;
            }

            ChangeTab(profileTabId);
        }

        /// <summary>
        /// Each container is compared against the id, so exactly one is shown for any enum value.
        /// </summary>
        private void ChangeTab(ProfilePopupState.TabId tabId)
        {
            bioContent.gameObject.SetActive(tabId == ProfilePopupState.TabId.BIO);
            avatarContent.gameObject.SetActive(tabId == ProfilePopupState.TabId.AVATAR);
            framesContent.gameObject.SetActive(tabId == ProfilePopupState.TabId.FRAME);
        }

        public void EditPlayerName()
        {
            playerNameField.ActivateInputField();
        }

        /// <summary>
        /// Called after editing. Blank or whitespace text is reverted to the account name; text the
        /// bad word filter flags is reverted and an invalid-name notification is pushed; anything
        /// else marks the popup dirty and queues an UpdatePlayerNameCommand.
        /// </summary>
        public void UpdatePlayerName()
        {
            if (string.IsNullOrWhiteSpace(playerNameField.text))
            {
                playerNameField.text = AccountManager.Current.name;
            }
            else
            {
                if (BadWordManager.Contains(playerNameField.text))
                {
                    playerNameField.text = AccountManager.Current.name;
                    PopupManager.Instance.PushPopup(
                        new NotificationPopupState(
                            "INVALID_NAME_TITLE", 
                            "INVALID_NAME_DESC"
                        )
                    );
                }
                else
                {
                    dirty = true;
                    AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand(playerNameField.text));
                }
          
            }
        }

        /// <summary>
        /// Deselects every frame whose BorderId differs from the chosen one, then redraws the
        /// preview, which reads the account's values rather than the item passed in.
        /// </summary>
        private void UpdateAvatarBorders(AvatarListItem selectedBorder)
        {
            foreach (AvatarListItem border in avatarBorders)
            {
                if (border.BorderId != selectedBorder.BorderId)
                {
                    border.Deselect();
                }
            }

            UpdatePlayerAvatar();
        }

        /// <summary>
        /// Follows the same pattern for the avatar list, comparing AvatarId.
        /// </summary>
        private void UpdateAvatar(AvatarListItem selectedAvatar)
        {
            foreach (AvatarListItem border in avatars)
            {
                if (border.AvatarId != selectedAvatar.AvatarId)
                {
                    border.Deselect();
                }
            }

            UpdatePlayerAvatar();
        }

        /// <summary>
        /// Redraws the preview from the account's avatarId and selected border, and marks the popup
        /// dirty.
        /// </summary>
        private void UpdatePlayerAvatar()
        {
            avatar.Init(AccountManager.Current.avatarId, AccountManager.Current.selectedAvatarBorder);

            dirty = true;
        }

        /// <summary>
        /// The event goes out after the base close and carries whether anything was changed.
        /// </summary>
        public override void Close()
        {
            base.Close();

            EventManager.Instance.Send(new AvatarUpdateEvent(dirty));
        }
    }
}
