using System.Linq;
using DalleNia;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.UI.Menus;
using DalleNia.UI.Menus.States;
using DalleNia.UI.Popups;
using Game.Tests.Startup;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Menus
{
    // The popups that the main menu's buttons open (options, credits, profile, inbox, achievements), the daily login
    // reward and the level-up popup, each opened as the player opens it and closed with its close button.
    [Collection("Game")]
    public class PopupTests : MenuTest
    {
        public PopupTests(GameStart game, ITestOutputHelper output) : base(game, output) { }

        [Fact]
        public void OptionsShowTheVersionAndToggleTheMusic()
        {
            var options = Ui.Open<OptionsPopup>(() => Ui.Click(Ui.Bar("Options")));
            bool music = AudioManager.Instance.MusicEnabled;

            Assert.Equal(ClientUtils.GetVersionString(), options.Get<TMP_Text>("versionLabel").text);
            Ui.Click(options.transform.Find("MusicButton"));
            Assert.Equal(!music, AudioManager.Instance.MusicEnabled);
            Ui.Click(options.transform.Find("MusicButton"));
            Assert.Equal(music, AudioManager.Instance.MusicEnabled);
            Ui.Close(options);
        }

        [Fact]
        public void CreditsOpenOverTheOptionsAndCloseAlone()
        {
            var options = Ui.Open<OptionsPopup>(() => Ui.Click(Ui.Bar("Options")));
            var credits = Ui.Open<CreditsPopup>(() => Ui.Click(options.transform.Find("CreditsButton")));

            Assert.Equal(credits.credits.Count, credits.entryHolder.GetComponentsInChildren<CreditGroup>().Length);
            Assert.True(credits.GetComponent<Canvas>().sortingOrder > options.GetComponent<Canvas>().sortingOrder);
            Ui.Close(credits);
            Assert.Same(options, Assert.Single(Ui.Popups));
            Ui.Close(options);
        }

        [Fact]
        public void TheOptionsPrivacyPolicyButtonOpensThePolicysPage()
        {
            var options = Ui.Open<OptionsPopup>(() => Ui.Click(Ui.Bar("Options")));
            Ui.Click(options.transform.Find("PrivacyPolicyButton"));
            Assert.Equal("PRIVACY_POLICY_URL".Localize_Get(), Application.lastOpenedURL);
            Ui.Close(options);
        }

        [Fact]
        public void ProfileRenamesThePlayerOnTheServer()
        {
            var profile = Ui.Open<ProfilePopup>(() => Ui.Click(Ui.Bar("Profile")));
            Assert.Equal(AccountManager.Current.name, profile.playerNameField.text);
            Assert.Contains(AccountManager.Current.level.ToString(), profile.playerLevelLabel.text);

            Ui.Type(profile.playerNameField, "Captain Menu");

            Assert.Equal("Captain Menu", AccountManager.Current.name);
            Assert.True(Ui.Run(() => Ui.Record(game).name == "Captain Menu"), "the name did not reach the server");
            Ui.Close(profile);
        }

        [Fact]
        public void InboxCollectsTheMailsRewardsAndDeletesIt()
        {
            var gold = StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsCircuit()).gameData.ID;
            var id = Ui.Mail(game, "MAIL_GIFT", gold, 75);
            var note = Ui.Mail(game, "MAIL_NOTE", (System.Collections.Generic.List<MailContentsRewardInfo>)null); // nothing to collect
            long before = Ui.Record(game).currencies[Currency.Gold];

            var inbox = Ui.Open<InboxPopup>(() => Ui.Click(Ui.Bar("Inbox")));
            Ui.Click(inbox.GetComponentsInChildren<MailButton>().First(b => b.MailData.ID == id));
            Assert.Equal("MAIL_GIFT", inbox.Get<TMP_Text>("subjectLabel").text);
            Assert.True(inbox.Get<UnityEngine.UI.Button>("collectBtn").gameObject.activeSelf);
            var attachments = inbox.Get<RectTransform>("attachmentList");
            Assert.Equal(1, attachments.childCount);
            Ui.Click(inbox.GetComponentsInChildren<MailButton>().First(b => b.MailData.ID == note));
            Assert.Equal(0, attachments.childCount); // the note shows none of the gift's
            Ui.Click(inbox.GetComponentsInChildren<MailButton>().First(b => b.MailData.ID == id));
            Ui.Click(inbox.Get<UnityEngine.UI.Button>("collectBtn"));
            Assert.True(Ui.Run(() => Ui.Record(game).currencies[Currency.Gold] == before + 75), "the gold did not reach the server");
            Assert.True(inbox.Get<UnityEngine.UI.Button>("deleteBtn").gameObject.activeSelf);

            Ui.Click(inbox.Get<UnityEngine.UI.Button>("deleteBtn"));
            Assert.True(Ui.Run(() => Ui.Record(game).mailbox.mailMessages.All(m => m.ID != id)), "the mail was not deleted on the server");
            Assert.DoesNotContain(inbox.GetComponentsInChildren<MailButton>(), b => b.MailData.ID == id);

            Ui.Click(inbox.GetComponentsInChildren<MailButton>().First(b => b.MailData.ID == note));
            Ui.Click(inbox.Get<UnityEngine.UI.Button>("deleteBtn"));
            Assert.True(Ui.Run(() => Ui.Record(game).mailbox.mailMessages.All(m => m.ID != note)), "the mail without attachments was not deleted on the server");
            Ui.Close(inbox);
        }

        [Fact]
        public void AnOffensiveNameIsRefusedWithANotice()
        {
            var profile = Ui.Open<ProfilePopup>(() => Ui.Click(Ui.Bar("Profile")));
            string name = AccountManager.Current.name;

            Ui.Click(profile.transform.Find("editNameButton"));
            Assert.True(profile.playerNameField.isFocused);
            profile.playerNameField.text = "Bastard";
            Ui.Ready();
            ExecuteEvents.Execute(profile.playerNameField.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

            var notice = Ui.Popup<NotificationPopup>();
            Assert.Equal("INVALID_NAME_TITLE", notice.State.Title.TextId);
            Assert.Equal(name, profile.playerNameField.text);
            Assert.Equal(name, AccountManager.Current.name);
            Ui.Close(notice);
            Ui.Close(profile);
        }

        [Fact]
        public void AnAvatarPickedInTheProfileBecomesThePlayers()
        {
            var profile = Ui.Open<ProfilePopup>(() => Ui.Click(Ui.Bar("Profile")));
            var first = AccountManager.Current.avatarId;
            Ui.Click(profile.avatarTab.Button);
            Assert.True(profile.avatarContent.gameObject.activeSelf);

            var items = profile.avatarListContent.GetComponentsInChildren<AvatarListItem>();
            var pick = items.First(i => i.GetComponent<UnityEngine.UI.Button>().enabled && i.AvatarId != (int)first);
            Ui.Click(pick);
            Assert.Equal((UnitName)pick.AvatarId, AccountManager.Current.avatarId);
            Assert.Equal(new[] { pick }, items.Where(i => i.check.activeSelf));
            Ui.Click(items.First(i => i.AvatarId == (int)first));
            Assert.Equal(first, AccountManager.Current.avatarId);
            Ui.Close(profile);
        }

        [Fact]
        public void TheMainMenuOffersTheDailyLoginRewardUntilItIsCollected()
        {
            if (!AccountManager.Current.playerLogin.rewardCollected)
            {
                UIManager.MenuManager.StartMenu(new MainMenuState());
                var daily = Ui.Popup<DailyRewardsPopup>();
                long gold = Ui.Record(game).currencies[Currency.Gold];

                Ui.Click(daily.Get<UnityEngine.UI.Button>("collectBtn"));
                Assert.True(Ui.Run(() => Ui.Record(game).playerLogin.rewardCollected), "the collection did not reach the server");
                Assert.True(Ui.Record(game).currencies[Currency.Gold] > gold);
                Assert.Equal(AccountManager.Current.currencies[Currency.Gold], Ui.Record(game).currencies[Currency.Gold]);
                Ui.Click(daily.Get<UnityEngine.UI.Button>("closeBtn"));
                Assert.True(Ui.Closed(daily), "the close button did not close the popup");
            }
            Ui.Start<MainMenu>(new MainMenuState());
            Ui.Wait(2f);
            Assert.Empty(Ui.Popups);
        }

        [Fact]
        public void ExperienceRaisesTheLevelWithAPopupForEachLevelAndUnlocksTheEventsTab()
        {
            if (AccountManager.Current.level < GameConstants.EVENTS_TAB_UNLOCK)
            {
                int level = AccountManager.Current.level;
                var xp = StaticData.Instance.allRewards.rewards.First(r => r.gameData.IsXP()).gameData.ID;
                Ui.Collect(game, Ui.Mail(game, "MAIL_XP", xp, GameConstants.ExperiencePoints[level][0] - AccountManager.Current.XP));
                Assert.Equal(level + 1, Ui.Record(game).level);

                UIManager.Instance.playerBar.UpdateXPBar();
                var popup = Ui.Popup<PlayerLevelUpPopup>();
                Assert.Equal(level.ToString(), popup.Get<TMP_Text>("playerLevelLabel").text);
                Assert.Equal((level + 1).ToString(), popup.Get<TMP_Text>("nextPlayerLevelLabel").text);
                Ui.Close(popup);
            }
            Ui.LevelTo(game, GameConstants.EVENTS_TAB_UNLOCK);
            var events = UIManager.Instance.navigationBar.GetTabs().OfType<NavBarTab>().First(t => t.id == NavBarTab.TabId.EVENTS);
            Assert.True(events.Activated);
            Assert.True(events.Button.interactable);
        }

        [Fact]
        public void AchievementsListThePlayersAndCollectACompletedOne()
        {
            Ui.LevelTo(game, 3);
            var achievements = Ui.Open<AchievementsPopup>(() => Ui.Click(Ui.Bar("AchievementsButton")));
            var items = achievements.achievementsContent.GetComponentsInChildren<AchievementListItem>();
            Assert.Equal(StaticData.Instance.allAchievements.achievements.Count(a => a.gameData.permanent), items.Length);
            Assert.False(achievements.goalsTab.gameObject.activeSelf);

            var level = items.First(i => i.Achievement.achievementID == (int)AchievementData.AchievementId.PLAYER_LEVEL);
            Assert.True(level.Achievement.WaitingForCollection());
            int tier = level.Achievement.tier;
            Ui.Click(level.Get<UnityEngine.UI.Button>("collectButton"));
            Assert.True(Ui.Run(() => Ui.Record(game).Achievements[level.Achievement.achievementID].tier == tier + 1), "the collection did not reach the server");
            Assert.Equal(AccountManager.Current.currencies[Currency.Gold], Ui.Record(game).currencies[Currency.Gold]);
            Ui.Close(achievements);
        }

        // The event's crate prize from the mail: its popup's collect opens the loot scene, after which the inbox is still
        // open and closes with its close button.
        [Fact]
        public void AnEventPrizeFromTheMailIsCollectedInItsPopupAndItsLootAndTheInboxClosesAfter()
        {
            var chain = StaticData.Instance.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.CHARACTER_EVENT).gameData;
            var crate = chain.rewards.Values.SelectMany(c => c).First(c => c.IsLockedCrate());
            var id = Ui.Mail(game, "MAIL_EVENT_REWARD", new System.Collections.Generic.List<MailContentsRewardInfo> { new MailContentsRewardInfo { crateId = crate.ID, eventId = chain.ID } });
            long gold = Ui.Record(game).currencies[Currency.Gold];

            var inbox = Ui.Open<InboxPopup>(() => Ui.Click(Ui.Bar("Inbox")));
            Ui.Click(inbox.GetComponentsInChildren<MailButton>().First(b => b.MailData.ID == id));
            Ui.Ready();
            Ui.Click(inbox.Get<UnityEngine.UI.Button>("collectBtn"));
            var reward = Ui.Popup<EventRewardPopup>();
            Assert.True(reward.Get<GameObject>("crateObj").activeSelf);
            Assert.Equal((string)crate.GetToolTipText(), reward.Get<TMP_Text>("rewardLabel").text);

            Ui.Click(reward.Get<UnityEngine.UI.Button>("collectBtn"));
            Assert.True(Ui.Closed(reward), "the reward popup did not close");
            Ui.Loot();
            Ui.Menu<MainMenu>();
            Assert.True(Ui.Run(() => Ui.Record(game).currencies[Currency.Gold] > gold), "the prize did not reach the server");
            Assert.Equal(AccountManager.Current.currencies[Currency.Gold], Ui.Record(game).currencies[Currency.Gold]);
            Assert.True(Ui.Record(game).mailbox.mailMessages.Single(m => m.ID == id).Content.Collected, "the prize's mail can be collected again");
            Assert.Contains(inbox, Ui.Popups);
            Ui.Close(inbox);
        }
    }
}
