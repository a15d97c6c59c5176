using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalleNia;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.Tutorial;
using DalleNia.UI;
using Game.Tests.Startup;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tutorial
{
    // Tutorials in the started game: the shipped first one that Startup's TutorialManager.Init runs, and small ones made
    // here from the project's steps and event data, put in StaticData's list and set up by Init as Startup does.
    [Collection("Game")]
    public class TutorialTests : IDisposable
    {
        readonly GameStart game;
        readonly List<TutorialData> added = new List<TutorialData>();
        readonly List<TutorialData> started = new List<TutorialData>();
        readonly List<TutorialData> completed = new List<TutorialData>();
        readonly EventManager.EventDelegate<TutorialStartedEvent> onStarted;
        readonly EventManager.EventDelegate<TutorialCompletedEvent> onCompleted;

        static TutorialManager Manager { get { return TutorialManager.Instance; } }

        public TutorialTests(GameStart game)
        {
            this.game = game;
            Assert.True(game.started, game.Log);
            EventManager.Instance.Subscribe(onStarted = e => started.Add(e.tutorial));
            EventManager.Instance.Subscribe(onCompleted = e => completed.Add(e.tutorial));
        }

        public void Dispose()
        {
            EventManager.Instance.Unsubscribe(onStarted);
            EventManager.Instance.Unsubscribe(onCompleted);
            DalleNia.StaticData.Instance.allTutorials.tutorials.RemoveAll(added.Contains);
            Manager.StopTutorials();
            Manager.Init();
        }

        static TutorialData Tutorial(int id, params TutorialStep[] steps)
        {
            var tutorial = ScriptableObject.CreateInstance<TutorialData>();
            tutorial.name = "Test" + id;
            tutorial.ID = id;
            tutorial.steps = steps.ToList();
            return tutorial;
        }

        static SceneLoadedEventData Scene(string name)
        {
            var data = ScriptableObject.CreateInstance<SceneLoadedEventData>();
            data.sceneName = name;
            return data;
        }

        static WaitStep WaitFor(string scene)
        {
            var step = ScriptableObject.CreateInstance<WaitStep>();
            step.waitForEvent = Scene(scene);
            return step;
        }

        static void Send(string scene) { EventManager.Instance.Send(new SceneLoadedEvent(scene)); }

        void Init(params TutorialData[] tutorials)
        {
            added.AddRange(tutorials);
            DalleNia.StaticData.Instance.allTutorials.tutorials.AddRange(tutorials);
            Manager.Init();
        }

        [Fact]
        public void TheFirstTutorialRunsAtStartAndTheServerRecordsItDone()
        {
            Assert.True(Manager.HasInitialTutorialBeenCompleted());
            Assert.False(Manager.TutorialActive());
            var record = Path.Combine(game.host.root, "server", "players", AccountManager.UserBBBID + ".json");
            int first = DalleNia.StaticData.Instance.allTutorials.firstTutorial.ID;
            Assert.True(PlayerLoop.RunUntil(() => PlayerConfig.create(File.ReadAllText(record))?.CompletedTutorials?.Contains(first) == true, 20f), game.Log);
        }

        [Fact]
        public void EachStepWaitsForItsEventAndTheLastStepCompletesTheTutorial()
        {
            var tutorial = Tutorial(901, WaitFor("Tutorial1"), WaitFor("Tutorial2"));
            Init(tutorial);
            Assert.Equal(new[] { tutorial }, started);

            Send("Tutorial2");
            Send("Tutorial1");
            Send("Tutorial1");
            Assert.True(Manager.TutorialActive());
            Assert.Empty(completed);

            Send("Tutorial2");
            Assert.False(Manager.TutorialActive());
            Assert.Contains(tutorial, completed);
            Assert.True(AccountManager.Current.HasTutorialCompleted(901));
        }

        [Fact]
        public void ATutorialWhosePrerequisitesFailDoesNotStart()
        {
            var afterTutorial = Tutorial(911, WaitFor("Tutorial1"));
            afterTutorial.doneTutorials = new List<TutorialData> { Tutorial(919) };
            var afterMission = Tutorial(912, WaitFor("Tutorial1"));
            afterMission.doneMissions = new List<MissionStatic> { DalleNia.StaticData.Instance.allMissionChains.missionchain[0].gameData.missionStatics.Last() };
            var level = Tutorial(913, WaitFor("Tutorial1"));
            level.minimumLevel = AccountManager.Current.ClientLevel + 1;

            Init(afterTutorial, afterMission, level);

            Assert.Empty(started);
            Assert.False(Manager.TutorialActive());
        }

        [Fact]
        public void ATutorialTriggeredByAnEventStartsWhenTheEventArrives()
        {
            var tutorial = Tutorial(921, WaitFor("Tutorial2"));
            tutorial.eventTriggers = new List<TutorialEventData> { Scene("Tutorial1") };
            Init(tutorial);
            Assert.Empty(started);

            Send("Tutorial1");
            Assert.Equal(new[] { tutorial }, started);
        }

        [Fact]
        public void ATutorialAfterAnotherStartsWhenThatOneCompletesWithTheTutorialCameraOn()
        {
            var first = Tutorial(931, WaitFor("Tutorial1"));
            var next = Tutorial(932, WaitFor("Tutorial2"));
            next.doneTutorials = new List<TutorialData> { first };
            Init(first, next);

            Send("Tutorial1");

            Assert.Equal(new[] { first, next }, started);
            Assert.True(Manager.TutorialActive());
            Assert.True(UIManager.Instance.tutorialCanvas.worldCamera.gameObject.activeSelf);
        }

        [Fact]
        public void ATutorialNeverMarkedCompleteIsDoneForTheSessionOnly()
        {
            var tutorial = Tutorial(941, WaitFor("Tutorial1"));
            tutorial.neverMarkAsComplete = true;
            Init(tutorial);

            Send("Tutorial1");

            Assert.Contains(tutorial, completed);
            Assert.True(tutorial.isCompleted());
            Assert.False(AccountManager.Current.HasTutorialCompleted(941));
        }

        [Fact]
        public void ATutorialWithoutStepsCompletesAndLeavesNoTutorialRunning()
        {
            var tutorial = Tutorial(951);
            Init(tutorial);

            Assert.True(AccountManager.Current.HasTutorialCompleted(951));
            Assert.False(Manager.TutorialActive());
            Send("Tutorial1");
        }
    }
}
