/*
 * Level-up popup. It shows the previous and new level and fills up to three unlock slots. Slot 0
 * is always the HEG. Slot 1 gets a feature tab whose unlock level equals the new level. The next
 * free slot gets a crate if any of the first six crate types unlocks at this level. The slot count
 * goes to the animator's "Unlocks" integer, and level-up music plays as a one-shot. Reaching the
 * arena unlock level also requests arena missions. Close refreshes the player bar's achievement
 * badges.
 */
using Ninject;
using DalleNia.Shared;
using DalleNia.UI.Popups.States;
using UnityEngine.UI.Extensions;
using DalleNia.UI.Menus;
using UnityEngine;
using TMPro;
using Localization;

namespace DalleNia.UI.Popups
{
    public class PlayerLevelUpPopup : PopupBehaviour<PlayerLevelUpPopupState>
    {
        public UILevelUpUnlock[] unlockItems;
        public AudioClip levelUpMusic;
        [SerializeField] TextMeshProUGUI playerLevelLabel;
        [SerializeField]TextMeshProUGUI nextPlayerLevelLabel;

        public override void Init(PlayerLevelUpPopupState state)
        {
            base.Init(state);
            // The previous level is shown as Level - 1, so the popup shows a step of one level.
            playerLevelLabel.text = (state.Level - 1).ToString();
            nextPlayerLevelLabel.text = state.Level.ToString();
            unlockItems[0].Init(UILevelUpUnlock.LevelUpUnlock.HEG); //We always unlock a heg upon leveling up
            int numUnlocks = getUnlocks(state.Level);
            // The animator uses this count (1 to 3) to decide how many unlock slots it reveals.
            animator.SetInteger("Unlocks", numUnlocks);
            MusicManager musicManager = MusicManager.Instance;
            MusicManager.MusicClip c = new MusicManager.MusicClip(levelUpMusic, true);
            // A fade time of 0 starts the music at once.
            c.fadeTime = 0f;
            musicManager.PlayOneShot(c, 2f);
        }

        /// <summary>
        /// Populates the unlock items in this menu
        /// </summary>
        /// <param name="newPlayerLevel"></param>
        /// <returns>The number of unlocks that the player currently has</returns>
        private int getUnlocks(int newPlayerLevel)
        {
            int numUnlocks = 1; //we always have at least 1 unlock if we've leveled up (heg)
            // Unlock levels are matched exactly, so only the level equal to a constant shows that
            // feature.
            if (newPlayerLevel == GameConstants.EVENTS_TAB_UNLOCK) {
                unlockItems[1].Init(UILevelUpUnlock.LevelUpUnlock.EVENTS);
                numUnlocks++;
            } else if (newPlayerLevel == GameConstants.ARENA_TAB_UNLOCK) {
                if (newPlayerLevel >= GameConstants.ARENA_TAB_UNLOCK) {
                    AccountManager.CommandQueue.Execute(new global::DalleNia.Server.GetArenaMissions());
                }
                unlockItems[1].Init(UILevelUpUnlock.LevelUpUnlock.ARENA);
                numUnlocks++;
            } else if (newPlayerLevel == GameConstants.DAILY_GOALS_TAB_UNLOCK) {
                unlockItems[1].Init(UILevelUpUnlock.LevelUpUnlock.DAILY_GOALS);
                numUnlocks++;
            }
            // Only the first crate type that unlocks at this level is shown, because the loop
            // breaks. It goes in slot 1 when no feature was unlocked, otherwise in slot 2.
            // Example: at the events unlock level with a crate unlock, numUnlocks is 3.
            for (int i = 0; i < 6; ++i) {
                if (StaticData.Instance.crate((CrateType)i).checkForCrateLevel(newPlayerLevel)) {
                    if (numUnlocks == 1) {
                        unlockItems[1].Init(UILevelUpUnlock.LevelUpUnlock.CRATE);
                        
                    } else {
                        unlockItems[2].Init(UILevelUpUnlock.LevelUpUnlock.CRATE);
                    }
                    numUnlocks++;
                    break;
                }
            }
            return numUnlocks;
            
        }

        public override void Close()
        {
            base.Close();
            // The badges are refreshed after the base close.
            UIManager.Instance.playerBar.UpdateAchievementNotifications();
        }
    }
}
