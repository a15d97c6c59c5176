using System;
using System.IO;
using DalleNia;
using DalleNia.Events;
using DalleNia.Shared;
using Game.Tests.Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests.Battle
{
    [Collection("Game")]
    public class BattleTests
    {
        readonly GameStart game;

        public BattleTests(GameStart game) { this.game = game; }

        // From the main menu into the story's first mission; the player's side on autoplay (the enemy's AI against it)
        // until the round ends; the win completes the mission on the player's record, and the server's record gets it
        // through the LastCompletedStoryMission command.
        [Fact]
        public void TheFirstStoryMissionIsPlayedFromTheMainMenuToAWinThatReachesThePlayerRecord()
        {
            Assert.True(game.started, game.Log);
            int mark = game.printed.Count;
            bool ended = false;
            EventManager.EventDelegate<GameLoopStartedEvent> autoplay = e => GameManager_Local.Instance.AutoPlayChange(true);
            EventManager.EventDelegate<RoundEndingEvent> end = e => ended = true;
            EventManager.Instance.Subscribe(autoplay);
            EventManager.Instance.Subscribe(end);
            try
            {
                Assert.True(StoryBattle.Enter(), game.Log);
                Assert.Equal(0, AccountManager.Current.CurrentMission.gameData.ID);
                Assert.True(StoryBattle.Run(() => ended, 300f), "the round did not end\n" + game.Log);
                Assert.Equal(GameConstants.PLAYER_TEAM, GameManager_Local.Instance.WinningTeam);
                Assert.DoesNotContain(game.printed.GetRange(mark, game.printed.Count - mark), line => line.StartsWith("Exception") || line.StartsWith("Error"));
                Assert.Equal(0, AccountManager.Current.GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY));
                string record = Path.Combine(game.host.root, "server", "players", AccountManager.UserBBBID + ".json");
                Assert.True(PlayerLoop.RunUntil(() => ServerRecord(record) == 0, 30f), "the server's record: " + File.ReadAllText(record));
            }
            finally
            {
                EventManager.Instance.Unsubscribe(autoplay);
                EventManager.Instance.Unsubscribe(end);
                StoryBattle.Quit();
            }
        }

        // The story mission last completed on easy, as the server's record of the player has it.
        static int ServerRecord(string path)
        {
            try { return PlayerConfig.create(File.ReadAllText(path)).GetLastCompletedStoryMission(GameConstants.DifficultySetting.EASY); }
            catch (IOException) { return -2; }
            catch (Newtonsoft.Json.JsonException) { return -2; }
            catch (NullReferenceException) { return -2; } // read while the server writes it
        }
    }
}
