/*
 * Pause-menu popup that flips the audio manager's music and sound-effect settings and handles
 * quitting a battle. Quitting logs a "battle_quit" metrics event and fires the state's Quit.
 * During an arena session this happens only after a confirmation popup is accepted, which also
 * forfeits the mission. Closing without quitting fires the state's Resume, so the quitting flag
 * decides which of the two the state's listeners hear.
 */
using RentaLia.BI;
using Newtonsoft.Json.Linq;
using DalleNia.Events;
using DalleNia.UI.Popups.States;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
namespace DalleNia.UI.Popups
{
	public class PauseGamePopup : PopupBehaviour<PauseGamePopupState>
	{
		public Image musicButtonBacking;

		public Image sfxButtonBacking;

		public Sprite toggleActiveSprite;

		private bool quitting;

		public override void Init(PauseGamePopupState state)
		{
			base.Init(state);
			UpdateToggles();
		}

		private void UpdateToggles()
		{
			// A null overrideSprite makes the Image fall back to its normal sprite, so the backing
			// shows the active sprite only while the setting is on.
			musicButtonBacking.overrideSprite = ((!SingletonBehaviour<AudioManager>.Instance.MusicEnabled) ? null : toggleActiveSprite);
			sfxButtonBacking.overrideSprite = ((!SingletonBehaviour<AudioManager>.Instance.SFXEnabled) ? null : toggleActiveSprite);
		}

		public void ToggleMusic()
		{
			SingletonBehaviour<AudioManager>.Instance.MusicEnabled = !SingletonBehaviour<AudioManager>.Instance.MusicEnabled;
			UpdateToggles();
		}

		public void ToggleSFX()
		{
			SingletonBehaviour<AudioManager>.Instance.SFXEnabled = !SingletonBehaviour<AudioManager>.Instance.SFXEnabled;
			UpdateToggles();
		}

		public void Quit()
		{
			// Declining the confirmation leaves the pause popup open and logs nothing.
			if (AccountManager.Current.HasActiveArenaSession())
			{
				ConfirmationPopupState confirmationPopupState = new ConfirmationPopupState("MENU_FORFEIT_ARENA_MISSION_TITLE", "MENU_FORFEIT_ARENA_MISSION_DESC");
				confirmationPopupState.OnConfirm += delegate
				{
					AccountManager.Current.ForfeitArenaMission();
					JObject jObject = new JObject();
					jObject["battle_type"] = (int)AccountManager.Current.currentLoadout.battleMode;
					jObject["mission_mode"] = (int)AccountManager.Current.CurrentMissionChain.type;
					jObject["campaign_mission_number"] = AccountManager.Current.CurrentMission.gameData.ID;
					jObject["max_campaign_mission_number"] = AccountManager.Current.GetLastCompletedStoryMission(AccountManager.Current.CurrentDifficulty);
					jObject["difficulty"] = (int)AccountManager.Current.CurrentDifficulty;
					jObject["enemy_player_level"] = AccountManager.Current.currentLoadout.EnemyCharacterLevel;
					jObject["loadout"] = AccountManager.Current.GetPlayerMetricsLoadoutInfo();
					Metrics.LogEvent("battle_quit", jObject, MetricsPriority.Normal);
					// Set before Close so that Close does not also fire Resume.
					quitting = true;
					State.Quit();
					Close();
				};
				SingletonBehaviour<PopupManager>.Instance.PushPopup(confirmationPopupState);
			}
			else
			{
				JObject jObject2 = new JObject();
				jObject2["battle_type"] = (int)AccountManager.Current.currentLoadout.battleMode;
				jObject2["mission_mode"] = (int)AccountManager.Current.CurrentMissionChain.type;
				jObject2["campaign_mission_number"] = AccountManager.Current.CurrentMission.gameData.ID;
				jObject2["max_campaign_mission_number"] = AccountManager.Current.GetLastCompletedStoryMission(AccountManager.Current.CurrentDifficulty);
				jObject2["difficulty"] = (int)AccountManager.Current.CurrentDifficulty;
				jObject2["enemy_player_level"] = AccountManager.Current.currentLoadout.EnemyCharacterLevel;
				jObject2["loadout"] = AccountManager.Current.GetPlayerMetricsLoadoutInfo();
				Metrics.LogEvent("battle_quit", jObject2, MetricsPriority.Normal);
				quitting = true;
				State.Quit();
				Close();
			}
		}

		public override void Close()
		{
			// Checked here as well as in the base, so Resume is not fired for a close the base
			// would ignore, such as while the opening animation plays or a close is already
			// running.
			if (!CanClose)
			{
				return;
			}
			base.Close();
			if (!quitting)
			{
				State.Resume();
			}
		}
	}
}
