using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.Events;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using Localization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // A test of the menus in the started game: it starts and ends at the main menu with no popup open, and what the
    // game printed during it goes to the test's output.
    public abstract class MenuTest : IDisposable
    {
        protected readonly GameStart game;
        readonly ITestOutputHelper output;
        readonly int mark;

        protected MenuTest(GameStart game, ITestOutputHelper output)
        {
            this.game = game;
            this.output = output;
            mark = game.printed.Count;
            Ui.Home(game);
        }

        // The game is left as the test found it: at the main menu with no popup, for the tests that follow; it printed
        // no error on the way.
        public void Dispose()
        {
            try
            {
                Ui.Home(game);
                Assert.Empty(Ui.Errors(game, mark));
            }
            finally { foreach (var line in game.printed.Skip(mark)) output.WriteLine(line); }
        }
    }

    // The player's hand on the started game: frames at a fast pace, clicks, the back key, and the way back to the main
    // menu with no popup open that each test starts from.
    public static class Ui
    {
        static DateTime lastPopup;
        static MainMenu settled;

        // Frames until done() holds (false after timeout seconds), the game's time running one and a half times as fast
        // as the clock's: PopupManager refuses a popup less than half a real second after the last one, and the player
        // cannot close one before its second-long opening animation has played, so the game's own popups that follow
        // each other still open.
        public static bool Run(Func<bool> done, float timeout = 20f)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > timeout) return false;
                Thread.Sleep(1);
                double now = clock.Elapsed.TotalSeconds;
                PlayerLoop.Frame((float)Math.Min(0.1, 1.5 * (now - last)));
                last = now;
            }
            return true;
        }

        public static void Wait(float gameSeconds)
        {
            float end = Time.time + gameSeconds;
            Run(() => Time.time >= end);
        }

        public static void Click(Component control)
        {
            Assert.True(ExecuteEvents.Execute(control.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler), control.name + " takes no click");
            PlayerLoop.Frame(0.02f);
        }

        // A tap on what the main camera shows of the object, as the player's mouse press delivers it (OnMouseDown).
        public static void Tap(Component target)
        {
            Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
            Input.SetMouseButton(0, true);
            PlayerLoop.Frame(0.02f);
            Input.SetMouseButton(0, false);
            PlayerLoop.Frame(0.02f);
        }

        // A button of the player bar (options, profile, inbox, achievements, buying more of a currency).
        public static Button Bar(string name)
        {
            return UIManager.Instance.playerBar.transform.Find(name).GetComponent<Button>();
        }

        // Text typed into a field as the player types it: a press on the field selects it, the text goes in, and a press
        // elsewhere leaves it (the event system deselects it).
        public static void Type(TMPro.TMP_InputField field, string text)
        {
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            Assert.True(field.isFocused, field.name + " takes no typing");
            field.text = text;
            PlayerLoop.Frame(0.02f);
            EventSystem.current.SetSelectedGameObject(null);
            PlayerLoop.Frame(0.02f);
        }

        // The back key (Escape) pressed for one frame, as UIManager reads it.
        public static void Back()
        {
            Input.SetKey(KeyCode.Escape, true);
            PlayerLoop.Frame(0.02f);
            Input.SetKey(KeyCode.Escape, false);
            PlayerLoop.Frame(0.02f);
        }

        public static PopupBehaviourBase[] Popups
        {
            get { return PopupManager.Instance.popupContentRoot.GetComponentsInChildren<PopupBehaviourBase>().Where(p => p != null && p.PopupState != null).ToArray(); }
        }

        // The popup of type T once it is open (its Init has run) and, unless opening, its opening animation has played.
        public static T Popup<T>(bool opening = false) where T : PopupBehaviourBase
        {
            T found = null;
            Assert.True(Run(() => (found = Popups.OfType<T>().FirstOrDefault()) != null && (opening || found.CanClose), 10f), typeof(T).Name + " did not open");
            lastPopup = DateTime.Now;
            return found;
        }

        // Half a second after the last popup, the test's or one the game pushed itself: PopupManager refuses one sooner
        // (and the player takes that long to act).
        public static void Ready()
        {
            var pushed = PopupManager.Instance.Get<DateTime>("lastPopupTime");
            var wait = (pushed > lastPopup ? pushed : lastPopup).AddSeconds(0.55) - DateTime.Now;
            if (wait > TimeSpan.Zero) PlayerLoop.RunUntil(() => false, (float)wait.TotalSeconds);
            lastPopup = DateTime.Now;
        }

        // The popup of type T that push() opens.
        public static T Open<T>(Action push) where T : PopupBehaviourBase
        {
            Ready();
            push();
            return Popup<T>();
        }

        // The popup closed the way the player closes it: with its close button (a notice's OK), or the back key where
        // the game gives it none (a question).
        public static void Close(PopupBehaviourBase popup)
        {
            if (popup is ConfirmationPopup) Back();
            else Click(CloseButton(popup));
            Assert.True(Run(() => popup == null), popup.name + " did not close");
        }

        // The button that the popup's prefab joins to its Close (a notice's OK).
        public static Button CloseButton(PopupBehaviourBase popup)
        {
            var button = popup.transform.Find(popup is NotificationPopup ? "ContinueButton" : "closeBtn");
            Assert.True(button != null, popup.name + " has no close button");
            return button.GetComponent<Button>();
        }

        // The menu of type T once its transition has ended.
        public static T Menu<T>() where T : MenuBehaviourBase
        {
            bool ended = false;
            EventManager.EventDelegate<MenuChangedEvent> end = e => ended |= e.Event == MenuChangedEvent.EventType.TRANSITION_END && UIManager.MenuManager.ActiveMenuBehaviour is T;
            EventManager.Instance.Subscribe(end);
            try
            {
                Assert.True(Run(() => ended || UIManager.MenuManager.ActiveMenuBehaviour is T && UIManager.MenuManager.menuOut.childCount == 0 && !UIManager.Instance.Transitioning),
                    typeof(T).Name + " did not open; the menu is " + UIManager.MenuManager.ActiveMenuBehaviour);
            }
            finally { EventManager.Instance.Unsubscribe(end); }
            return (T)UIManager.MenuManager.ActiveMenuBehaviour;
        }

        // The menu of the state opened as the game opens it (MenuManager.StartMenu), once its transition has ended.
        public static T Start<T>(MenuState state) where T : MenuBehaviourBase
        {
            bool ended = false;
            EventManager.EventDelegate<MenuChangedEvent> end = e => ended |= e.Event == MenuChangedEvent.EventType.TRANSITION_END && e.Menu == state;
            EventManager.Instance.Subscribe(end);
            try
            {
                UIManager.MenuManager.StartMenu(state);
                Assert.True(Run(() => ended), state.GetType().Name + " did not open");
            }
            finally { EventManager.Instance.Unsubscribe(end); }
            return (T)UIManager.MenuManager.ActiveMenuBehaviour;
        }

        public static bool Closed(PopupBehaviourBase popup, float timeout = 10f)
        {
            return Run(() => popup == null, timeout);
        }

        // Each test starts here: the main menu open and no popup (the daily login reward's, that the main menu opens a
        // second after it opens for a player who has not collected it yet, closed).
        public static MainMenu Home(GameStart game)
        {
            Assert.True(game.started, game.Log);
            Run(() => !TouchBlocker.Instance.IsActive, 10f); // what the game is doing behind its touch blocker ends first
            CloseAll();
            var menu = UIManager.MenuManager.ActiveMenuBehaviour as MainMenu ?? Start<MainMenu>(new MainMenuState());
            if (menu != settled)
            {
                Wait(1.2f);
                CloseAll();
                settled = menu;
            }
            Assert.Empty(Popups);
            return Menu<MainMenu>();
        }

        static void CloseAll()
        {
            if (Popups.Length > 0) lastPopup = DateTime.Now;
            Assert.True(Run(() =>
            {
                foreach (var p in Popups.Where(p => p.CanClose)) p.Close();
                return Popups.Length == 0;
            }), "a popup stays open: " + string.Join(", ", Popups.Select(p => p.name)));
        }

        // The player's record as the server holds it.
        public static PlayerConfig Record(GameStart game) { return Record(game.host); }

        public static PlayerConfig Record(Host host)
        {
            for (int tries = 0; ; tries++)
            {
                PlayerConfig record = null;
                try { record = PlayerConfig.create(File.ReadAllText(Path.Combine(host.root, "server", "players", AccountManager.UserBBBID + ".json"))); }
                catch (Exception) when (tries < 20) { }
                if (record != null || tries >= 20) return record;
                Thread.Sleep(10); // the server is writing it
            }
        }

        static ulong lastMail = 1000;

        // Mail that the server holds for the player (rewards by id and amount), fetched as the game's mail check does.
        public static ulong Mail(GameStart game, string title, params int[] rewardsAndAmounts)
        {
            return Mail(game, title, Enumerable.Range(0, rewardsAndAmounts.Length / 2).Select(i => new MailContentsRewardInfo(rewardsAndAmounts[2 * i], rewardsAndAmounts[2 * i + 1])).ToList());
        }

        public static ulong Mail(GameStart game, string title, List<MailContentsRewardInfo> items)
        {
            ulong id = ++lastMail;
            string folder = Path.Combine(game.host.root, "server", "mail");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, AccountManager.UserBBBID + ".json"), JsonConvert.SerializeObject(new[] { new Dictionary<string, object>
            {
                ["id"] = id, ["title"] = title, ["time_created"] = (DateTime)PlayerTime.Now, ["expires_at"] = ((DateTime)PlayerTime.Now).AddDays(7),
                ["content"] = new MailContents { Text = title, Items = items },
            } }));
            AccountManager.CommandQueue.Execute(new GetMailboxCommand(AccountManager.Current.mailbox.mailMessages, PlayerTime.Now), true);
            Assert.True(Run(() => AccountManager.Current.mailbox.mailMessages.Any(m => m.ID == id)), "the mail did not arrive");
            return id;
        }

        // The mail's rewards collected in the inbox, as the player collects them.
        public static void Collect(GameStart game, ulong id)
        {
            var inbox = Open<InboxPopup>(() => Ui.Click(Ui.Bar("Inbox")));
            Click(inbox.GetComponentsInChildren<MailButton>().First(b => b.MailData.ID == id));
            Click(inbox.Get<Button>("collectBtn"));
            Assert.True(Run(() => Record(game).mailbox.mailMessages.Any(m => m.ID == id && m.Content.Collected)), "the mail was not collected");
            Close(inbox);
        }

        // The player brought to the level by experience from the mail, the XP bar then updated as on coming back to the
        // menu, and each level-up popup closed.
        public static void LevelTo(GameStart game, int level)
        {
            var player = AccountManager.Current;
            if (player.level >= level) return;
            int xp = -player.XP;
            for (int l = player.level; l < level; l++) xp += GameConstants.ExperiencePoints[l][0];
            Collect(game, Mail(game, "MAIL_XP", StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsXP()).gameData.ID, xp));
            int reached = player.ClientLevel;
            EventManager.EventDelegate<PlayerLeveledUpEvent> leveled = e => reached = e.level;
            EventManager.Instance.Subscribe(leveled);
            UIManager.Instance.playerBar.UpdateXPBar();
            try
            {
                Assert.True(Run(() =>
                {
                    foreach (var popup in Popups.OfType<PlayerLevelUpPopup>().Where(p => p.CanClose)) { lastPopup = DateTime.Now; Click(CloseButton(popup)); }
                    return reached >= level && PopupManager.Instance.NumActive == 0;
                }, 30f), "level " + level + " not reached");
            }
            finally { EventManager.Instance.Unsubscribe(leveled); }
        }

        // The loot scene, once it has opened, played through (as Loot(loot)).
        public static void Loot()
        {
            LootMenu loot = null;
            Assert.True(Run(() => (loot = UnityEngine.Object.FindObjectOfType<LootMenu>()) != null && !UIManager.Instance.Transitioning), "the loot scene did not open");
            Loot(loot);
        }

        // The loot scene played through as the player plays it: the crate opened, its rewards collected all at once, the
        // summary's continue.
        public static void Loot(LootMenu loot)
        {
            Click(loot.CrateGroup.transform.Find("OpenButton"));
            Run(() => loot.CollectAllButton.activeInHierarchy, 5f);
            Click(loot.CollectAllButton.transform);
            Run(() => loot.SummaryGroup.activeInHierarchy, 10f);
            Click(loot.SummaryGroup.transform.Find("ContinueButton"));
        }

        // A part of a menu or popup that its prefab sets in a private field.
        public static T Get<T>(this object owner, string field)
        {
            for (var t = owner.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, field);
        }

        // Team select opened by its navigation tab, its characters listed.
        public static TeamSelectMenu Team()
        {
            Click(UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == NavBarTab.TabId.TEAM).Button);
            var menu = Menu<TeamSelectMenu>();
            Assert.True(Run(() => menu.GetComponentsInChildren<CharacterButtonListItem>().Length > 0), "the characters are not listed");
            return menu;
        }

        // The one character that the shipped data leaves locked, unlocked (once) as the player unlocks it: its tokens
        // from the mail, its card in team select unlocked (the card's upgrade button), the details
        // it shows closed, then the tutorial its unlock starts told through.
        public static UnitName Newcomer(GameStart game)
        {
            const UnitName newcomer = UnitName.TRICERACHOPS_A1;
            var player = AccountManager.Current;
            if (player.Characters.ContainsKey(newcomer) && player.Characters[newcomer].unlocked) return newcomer;
            if (!player.Characters.ContainsKey(newcomer))
            {
                var tokens = StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsCharacterToken() && r.gameData.characterId == newcomer).gameData.ID;
                Collect(game, Mail(game, "MAIL_TOKENS", tokens, GameConstants.GetCharacterTokensRequired(newcomer)));
            }
            var card = Team().GetComponentsInChildren<CharacterButtonListItem>().First(i => i.LeaderId == (int)newcomer).leaderButton;
            Assert.True(card.Locked);
            Ready();
            Click(card.Get<Button>("upgradeButton"));
            Assert.True(Run(() => Record(game).Characters[newcomer].unlocked), "the unlock did not reach the server");
            Close(Popup<DetailsPopup>());
            ShopTutorial(game);
            return newcomer;
        }

        // The tutorial that a character's unlock starts (GameConstants.TRICERACHOPS_UNLOCK_TUTORIAL_ID), once the unlock's
        // popups are closed: its two lines, each dialog closed as the player closes it (the back key); then it is done on
        // the server's record.
        public static void ShopTutorial(GameStart game)
        {
            foreach (var line in new[] { "TUTORIAL_TRICERACHOPS_UNLOCKED", "TUTORIAL_SHOP_UNLOCKED" })
            {
                string text = line.Localize_Get();
                var dialog = Said(text);
                Assert.True(Run(() => { if (dialog != null && !dialog.Get<bool>("isClosing")) Back(); return dialog == null; }), "the dialog did not close: " + text);
            }
            Assert.True(Run(() => !DalleNia.Tutorial.TutorialManager.Instance.TutorialActive() && !TouchBlocker.Instance.IsActive), "the tutorial did not end");
            Assert.True(Run(() => Record(game).CompletedTutorials.Contains(GameConstants.TRICERACHOPS_UNLOCK_TUTORIAL_ID)), "the tutorial's end did not reach the server");
        }

        // The dialog saying text, once it has slid in and the player may close it.
        public static DalleNia.UI.Dialogs.Dialog Said(string text, float timeout = 20f)
        {
            DalleNia.UI.Dialogs.Dialog dialog = null;
            Assert.True(Run(() => (dialog = UIManager.Instance.dialogManager.GetComponentsInChildren<DalleNia.UI.Dialogs.Dialog>().FirstOrDefault(d => d.GetComponentInChildren<DalleNia.UI.Dialogs.DialogBox>()?.body.text == text)) != null
                && dialog.root.anchoredPosition == Vector2.zero && TouchBlocker.Instance.TouchEnabled, timeout), "no dialog says " + text);
            return dialog;
        }

        // What the game printed (errors and exceptions) since mark, but for its reports of the news service's failed
        // loads (NewsFlash cannot reach it from this machine).
        public static string[] Errors(GameStart game, int mark)
        {
            return game.printed.Skip(mark).Where(l => (l.StartsWith("Error") || l.StartsWith("Exception")) && !l.Contains("_onJsonDidFail: ")).ToArray();
        }
    }
}
