using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Popups;
using DalleNia.UI.Popups.States;
using Game.Tests.Startup;
using RSG;
using UnityEngine;
using Xunit;

namespace Game.Tests.Audio
{
    // The game's sound in the started game: the main menu's music, and the music and SFX toggles of the pause popup (the options popup's are the same).
    [Collection("Game")]
    public class AudioTests
    {
        readonly GameStart game;

        public AudioTests(GameStart game) { this.game = game; Assert.True(game.started, game.Log); }

        [Fact]
        public void TheMainMenuPlaysItsMusicLoopedAtFullVolume()
        {
            var source = MusicManager.Instance.CurrentMusicSource.AudioSource;

            Assert.True(PlayerLoop.RunUntil(() => source.volume == 1f, 5f));
            Assert.True(source.isPlaying);
            Assert.True(source.loop);
            Assert.NotNull(source.clip);
        }

        [Fact]
        public void ThePauseTogglesSaveTheMusicAndSfxSettingsAndMuteTheirMixerGroups()
        {
            IPromise<PopupBehaviourBase> shown = null;
            PauseGamePopup popup = null;
            Assert.True(PlayerLoop.RunUntil(() => (shown = shown ?? PopupManager.Instance.PushPopup(new PauseGamePopupState())) != null, 2f));
            shown.Then(p => popup = (PauseGamePopup)p);
            Assert.True(PlayerLoop.RunUntil(() => popup != null, 5f), game.Log);
            var mixer = AudioManager.Instance.gameMixer;
            float music, sfx;

            popup.ToggleMusic();
            popup.ToggleSFX();
            Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));
            Assert.Equal(0, PlayerPrefs.GetInt("SFXEnabled", 1));
            Assert.True(mixer.GetFloat("MusicVolume", out music) && mixer.GetFloat("SFXVolume", out sfx) && music == -80f && sfx == -80f);
            Assert.Null(popup.musicButtonBacking.overrideSprite);

            popup.ToggleMusic();
            popup.ToggleSFX();
            Assert.True(AudioManager.Instance.MusicEnabled && AudioManager.Instance.SFXEnabled);
            Assert.True(mixer.GetFloat("MusicVolume", out music) && mixer.GetFloat("SFXVolume", out sfx) && music == 0f && sfx == 0f);
            popup.Close();
        }
    }
}
