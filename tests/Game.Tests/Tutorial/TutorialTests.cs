using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalleNia;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.Tutorial;
using DalleNia.UI;
using DalleNia.UI.Dialogs;
using DalleNia.UI.Menus;
using DLC;
using Game.Tests.Menus;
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

        // A line said by the speaker whose portrait is on the left, at the bottom of the screen.
        static DialogTutorialStep Say(string textId)
        {
            var step = ScriptableObject.CreateInstance<DialogTutorialStep>();
            step.textId = textId;
            step.portrait = new SpriteRef { guid = "blank" };
            step.layout = DialogLayout.LEFT;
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

        // The shipped tutorial of a character's unlock (GameConstants.TRICERACHOPS_UNLOCK_TUTORIAL_ID): the newcomer unlocked
        // in team select starts it, its lines shown through DialogManager and closed by the player (Ui.Newcomer), its end
        // recorded on the server; the SHOP tab, locked until then, opens the store, again after the store is left.
        [Fact]
        public void TheNewcomersUnlockRunsTheShopsTutorialAfterWhichTheShopTabOpensTheStore()
        {
            Ui.Home(game);
            var shop = UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == NavBarTab.TabId.SHOP);
            if (!AccountManager.Current.HasTutorialCompleted(GameConstants.TRICERACHOPS_UNLOCK_TUTORIAL_ID)) Assert.False(shop.Button.interactable);

            Ui.Newcomer(game);
            Assert.Contains(GameConstants.TRICERACHOPS_UNLOCK_TUTORIAL_ID, Ui.Record(game).CompletedTutorials);
            Assert.True(shop.Button.interactable);

            Ui.Click(shop.Button);
            Ui.Menu<StoreMenu>();
            Assert.Same(shop, UIManager.Instance.navigationBar.SelectedTab);
            Ui.Back();
            Ui.Menu<MainMenu>();
            Ui.Click(shop.Button);
            Ui.Menu<StoreMenu>();
            Ui.Home(game);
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

        // A dialog step's line stays until the player taps it away (a tap on the touch blocker over the screen); then the
        // next step's dialog shows.
        [Fact]
        public void ADialogStepShowsItsLineUntilThePlayerClosesItThenTheNextStepsDialogShows()
        {
            Ui.Home(game);
            var tutorial = Tutorial(961, Say("EVENTS_UNLOCKED"), Say("ARENA_UNLOCKED"));
            Init(tutorial);

            var first = Ui.Said("Events unlocked", 5f);
            var box = first.GetComponentInChildren<DialogBox>();
            Assert.True(box.portraitLeft.gameObject.activeSelf);
            Assert.False(box.portraitRight.gameObject.activeSelf);
            Assert.Equal("blank", box.portraitLeft.sprite.name);
            Assert.True(TouchBlocker.Instance.IsActive);

            var screen = TouchBlocker.Instance.Get<GameObject>("touchScreen").transform; // the touch blocker's catcher: a tap anywhere
            Assert.True(PlayerLoop.RunUntil(() => { Ui.Click(screen); return !TouchBlocker.Instance.IsActive; }, 5f), "the dialog did not close");
            Assert.True(PlayerLoop.RunUntil(() => first == null, 5f));
            Ui.Said("Arena unlocked", 5f);
            Assert.True(Manager.TutorialActive());

            UIManager.Instance.dialogManager.CloseDialogs();
            Assert.True(PlayerLoop.RunUntil(() => !TouchBlocker.Instance.IsActive && UIManager.Instance.dialogManager.GetComponentInChildren<Dialog>() == null, 5f));
            Assert.Contains(tutorial, completed);
        }

        // A dialog that the game clears (ClearAllDialogsStep, as CloseDialogs at a tutorial's end) takes the touch blocker
        // down with its hold on the back key, which then reaches the menu again: at the main menu it asks before quitting.
        [Fact]
        public void ADialogClearedByTheGameGivesTheBackKeyBackToTheMenu()
        {
            Ui.Home(game);
            var say = Say("EVENTS_UNLOCKED");
            say.wait = false;
            var tutorial = Tutorial(962, say, WaitFor("Tutorial1"), ScriptableObject.CreateInstance<ClearAllDialogsStep>());
            Init(tutorial);
            Ui.Said("Events unlocked", 5f);

            Send("Tutorial1");
            Assert.True(PlayerLoop.RunUntil(() => !TouchBlocker.Instance.IsActive && completed.Contains(tutorial), 5f), "the dialog was not cleared");
            Ui.Ready();
            Ui.Back();
            Ui.Close(Ui.Popup<DalleNia.UI.Popups.ConfirmationPopup>());
        }

        // The same dialog cleared while it still fades in, before the player may tap it away: the back key, later, still
        // reaches the menu and asks before quitting.
        [Fact]
        public void ADialogClearedBeforeItCanBeTappedGivesTheBackKeyBackToTheMenu()
        {
            Ui.Home(game);
            var say = Say("EVENTS_UNLOCKED");
            say.wait = false;
            var tutorial = Tutorial(963, say, WaitFor("Tutorial1"), ScriptableObject.CreateInstance<ClearAllDialogsStep>());
            Init(tutorial);
            Assert.True(PlayerLoop.RunUntil(() => UIManager.Instance.dialogManager.GetComponentInChildren<Dialog>() != null && TouchBlocker.Instance.IsActive && !TouchBlocker.Instance.TouchEnabled, 5f), "no dialog fading in");

            Send("Tutorial1");
            Assert.True(PlayerLoop.RunUntil(() => !TouchBlocker.Instance.IsActive && completed.Contains(tutorial), 5f), "the dialog was not cleared");
            Ui.Wait(3f); // past the time it would have taken to fade in
            Ui.Ready();
            Ui.Back();
            Ui.Close(Ui.Popup<DalleNia.UI.Popups.ConfirmationPopup>());
        }
    }
}
