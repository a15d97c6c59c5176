using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Popups;
using Game.Tests.Battle;
using Game.Tests.Menus;
using Game.Tests.Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests.Audio
{
    // The game's sound in the started game: the main menu's music, and the music and SFX toggles of a battle's pause popup (the options popup's are the same).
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

        // In a battle, the pause popup that the HUD's pause button opens: its music and SFX buttons.
        [Fact]
        public void ThePauseTogglesSaveTheMusicAndSfxSettingsAndMuteTheirMixerGroups()
        {
            Ui.Home(game);
            Assert.True(StoryBattle.Enter(), game.Log);
            try
            {
                var popup = StoryBattle.Pause();
                var mixer = AudioManager.Instance.gameMixer;
                float music, sfx;

                Ui.Click(popup.transform.Find("Layout/MusicButton"));
                Ui.Click(popup.transform.Find("Layout/SFXButton"));
                Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));
                Assert.Equal(0, PlayerPrefs.GetInt("SFXEnabled", 1));
                Assert.True(mixer.GetFloat("MusicVolume", out music) && mixer.GetFloat("SFXVolume", out sfx) && music == -80f && sfx == -80f);
                Assert.Null(popup.musicButtonBacking.overrideSprite);

                Ui.Click(popup.transform.Find("Layout/MusicButton"));
                Ui.Click(popup.transform.Find("Layout/SFXButton"));
                Assert.True(AudioManager.Instance.MusicEnabled && AudioManager.Instance.SFXEnabled);
                Assert.True(mixer.GetFloat("MusicVolume", out music) && mixer.GetFloat("SFXVolume", out sfx) && music == 0f && sfx == 0f);
                Assert.Same(popup.toggleActiveSprite, popup.sfxButtonBacking.overrideSprite);
            }
            finally { StoryBattle.Quit(); }
        }
    }
}
