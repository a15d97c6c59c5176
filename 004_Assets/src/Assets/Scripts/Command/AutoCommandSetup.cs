/*
 * Binds each command and notification type to the integer code that CommandQueue uses for it,
 * through Register. The registration list runs in alphabetical order of type name, not in code
 * order. A second, private method constructs instances of command and notification types and reads
 * their Code, plus CommandTime for commands, discarding every value. That method is not on the
 * Register path.
 */
using DalleNia;
using DalleNia.Server;

namespace RentaLia.Client.Commands
{
	public static class CommandRegister
	{
		/// <summary>
		/// Command codes are unique within this list but not contiguous. The positives run from 1
		/// to 49 with gaps such as 9, 10, 17 to 26, 41 and 45, so check the whole list before
		/// choosing a new code.
		/// </summary>
		private static void _generated_register()
		{
			CommandQueue.RegisterCommand<AddEventMission>(16);
			CommandQueue.RegisterCommand<AddRewardCommand>(2);
			// These two use 9991 and 9992, far above the range of every other command code here.
			CommandQueue.RegisterCommand<CheatRewardCommand>(9991);
			CommandQueue.RegisterCommand<CheatSnaponCommand>(9992);
			CommandQueue.RegisterCommand<CollectAchievementReward>(43);
			CommandQueue.RegisterCommand<CollectArenaRewards>(42);
			CommandQueue.RegisterCommand<CollectCharacterEventReward>(15);
			CommandQueue.RegisterCommand<CollectLoginRewardCommand>(35);
			CommandQueue.RegisterCommand<CollectMailCommand>(28);
			CommandQueue.RegisterCommand<DeleteMailCommand>(29);
			CommandQueue.RegisterCommand<EnterEventMission>(13);
			CommandQueue.RegisterCommand<EnterMission>(49);
			CommandQueue.RegisterCommand<EquipUnit>(6);
			CommandQueue.RegisterCommand<ExpireSubscriptionCommand>(48);
			CommandQueue.RegisterCommand<GenerateDailyDealsCommand>(36);
			CommandQueue.RegisterCommand<GenerateDailyMissionsCommand>(31);
			CommandQueue.RegisterCommand<GetArenaMissions>(38);
			CommandQueue.RegisterCommand<GetDailyMissions>(46);
			CommandQueue.RegisterCommand<GetMailboxCommand>(27);
			CommandQueue.RegisterCommand<LastCompletedArenaMission>(8);
			CommandQueue.RegisterCommand<LastCompletedEventMission>(12);
			CommandQueue.RegisterCommand<LastCompletedStoryMission>(7);
			CommandQueue.RegisterCommand<OpenLockedCrateCommand>(30);
			CommandQueue.RegisterCommand<PlayerLoginCommand>(34);
			// ProcessExternalStateCommand and RetrieveExternalStatesCommand are the only commands
			// with negative codes, -1 and -2.
			CommandQueue.RegisterCommand<ProcessExternalStateCommand>(-1);
			CommandQueue.RegisterCommand<PurchaseCommand>(32);
			CommandQueue.RegisterCommand<RefillArenaCards>(11);
			CommandQueue.RegisterCommand<RefillEventAttempts>(14);
			CommandQueue.RegisterCommand<RemoveEventMission>(33);
			CommandQueue.RegisterCommand<RestartArena>(40);
			CommandQueue.RegisterCommand<RetrieveExternalStatesCommand>(-2);
			CommandQueue.RegisterCommand<SelectArenaOpponent>(39);
			CommandQueue.RegisterCommand<TutorialCompleteCommand>(1);
			CommandQueue.RegisterCommand<UnlockCharacter>(5);
			CommandQueue.RegisterCommand<UnlockMissionChainDifficulty>(47);
			CommandQueue.RegisterCommand<UpdatePlayerNameCommand>(44);
			CommandQueue.RegisterCommand<UpdatePlayerTeamValue>(37);
			CommandQueue.RegisterCommand<UpgradeCard>(4);
			CommandQueue.RegisterCommand<UpgradeCharacterCard>(3);

			// Notification codes overlap command codes: 1, 2, -1 and -2 also appear above, so the
			// same number names different types depending on which of the two registrations it
			// went through.
			CommandQueue.RegisterNotification<ArenaMissionsNotification>(2);
			CommandQueue.RegisterNotification<DailyMissionsNotification>(3);
			CommandQueue.RegisterNotification<ExternalStateProcessedNotification>(-2);
			CommandQueue.RegisterNotification<ExternalStateReceivedNotification>(-1);
			CommandQueue.RegisterNotification<NewMailNotification>(1);
		}

		/// <summary>
		/// Each block creates one instance and reads its properties into id and dt, which are
		/// overwritten and never read. The only effect is that these constructors and getters are
		/// referenced from compiled code. The list also includes EnterArenaBattle,
		/// GetLeaderboardCommand and VerifyPurchaseCommand, which have no registration line above.
		/// </summary>
		private static void AOT_KEEP_THESE_THINGS_PLZ()
		{
			int id;
			System.DateTime dt;

			// Constructors run here with no arguments, so every listed type must have an
			// accessible parameterless constructor for this method to compile.
			var cmd1 = new AddEventMission();
			id = cmd1.Code;
			dt = cmd1.CommandTime;
			var cmd2 = new AddRewardCommand();
			id = cmd2.Code;
			dt = cmd2.CommandTime;
			var cmd3 = new CheatRewardCommand();
			id = cmd3.Code;
			dt = cmd3.CommandTime;
			var cmd4 = new CheatSnaponCommand();
			id = cmd4.Code;
			dt = cmd4.CommandTime;
			var cmd5 = new CollectAchievementReward();
			id = cmd5.Code;
			dt = cmd5.CommandTime;
			var cmd6 = new CollectArenaRewards();
			id = cmd6.Code;
			dt = cmd6.CommandTime;
			var cmd7 = new CollectCharacterEventReward();
			id = cmd7.Code;
			dt = cmd7.CommandTime;
			var cmd8 = new CollectLoginRewardCommand();
			id = cmd8.Code;
			dt = cmd8.CommandTime;
			var cmd9 = new CollectMailCommand();
			id = cmd9.Code;
			dt = cmd9.CommandTime;
			var cmd10 = new DeleteMailCommand();
			id = cmd10.Code;
			dt = cmd10.CommandTime;
			var cmd11 = new EnterArenaBattle();
			id = cmd11.Code;
			dt = cmd11.CommandTime;
			var cmd12 = new EnterEventMission();
			id = cmd12.Code;
			dt = cmd12.CommandTime;
			var cmd13 = new EnterMission();
			id = cmd13.Code;
			dt = cmd13.CommandTime;
			var cmd14 = new EquipUnit();
			id = cmd14.Code;
			dt = cmd14.CommandTime;
			var cmd15 = new ExpireSubscriptionCommand();
			id = cmd15.Code;
			dt = cmd15.CommandTime;
			var cmd16 = new GenerateDailyDealsCommand();
			id = cmd16.Code;
			dt = cmd16.CommandTime;
			var cmd18 = new GenerateDailyMissionsCommand();
			id = cmd18.Code;
			dt = cmd18.CommandTime;
			var cmd19 = new GetArenaMissions();
			id = cmd19.Code;
			dt = cmd19.CommandTime;
			var cmd20 = new GetDailyMissions();
			id = cmd20.Code;
			dt = cmd20.CommandTime;
			var cmd21 = new GetLeaderboardCommand();
			id = cmd21.Code;
			dt = cmd21.CommandTime;
			var cmd22 = new GetMailboxCommand();
			id = cmd22.Code;
			dt = cmd22.CommandTime;
			var cmd23 = new LastCompletedArenaMission();
			id = cmd23.Code;
			dt = cmd23.CommandTime;
			var cmd24 = new LastCompletedEventMission();
			id = cmd24.Code;
			dt = cmd24.CommandTime;
			var cmd25 = new LastCompletedStoryMission();
			id = cmd25.Code;
			dt = cmd25.CommandTime;
			var cmd26 = new OpenLockedCrateCommand();
			id = cmd26.Code;
			dt = cmd26.CommandTime;
			var cmd27 = new PlayerLoginCommand();
			id = cmd27.Code;
			dt = cmd27.CommandTime;
			var cmd28 = new ProcessExternalStateCommand();
			id = cmd28.Code;
			dt = cmd28.CommandTime;
			var cmd29 = new PurchaseCommand();
			id = cmd29.Code;
			dt = cmd29.CommandTime;
			var cmd30 = new RefillArenaCards();
			id = cmd30.Code;
			dt = cmd30.CommandTime;
			var cmd31 = new RefillEventAttempts();
			id = cmd31.Code;
			dt = cmd31.CommandTime;
			var cmd32 = new RemoveEventMission();
			id = cmd32.Code;
			dt = cmd32.CommandTime;
			var cmd33 = new RestartArena();
			id = cmd33.Code;
			dt = cmd33.CommandTime;
			var cmd34 = new RetrieveExternalStatesCommand();
			id = cmd34.Code;
			dt = cmd34.CommandTime;
			var cmd35 = new SelectArenaOpponent();
			id = cmd35.Code;
			dt = cmd35.CommandTime;
			var cmd36 = new TutorialCompleteCommand();
			id = cmd36.Code;
			dt = cmd36.CommandTime;
			var cmd37 = new UnlockCharacter();
			id = cmd37.Code;
			dt = cmd37.CommandTime;
			var cmd38 = new UnlockMissionChainDifficulty();
			id = cmd38.Code;
			dt = cmd38.CommandTime;
			var cmd39 = new UpdatePlayerNameCommand();
			id = cmd39.Code;
			dt = cmd39.CommandTime;
			var cmd40 = new UpdatePlayerTeamValue();
			id = cmd40.Code;
			dt = cmd40.CommandTime;
			var cmd41 = new UpgradeCard();
			id = cmd41.Code;
			dt = cmd41.CommandTime;
			var cmd42 = new UpgradeCharacterCard();
			id = cmd42.Code;
			dt = cmd42.CommandTime;
			var cmd43 = new VerifyPurchaseCommand();
			id = cmd43.Code;
			dt = cmd43.CommandTime;
			// Notifications are only read for Code; they are not asked for CommandTime.
			var notif1 = new ArenaMissionsNotification();
			id = notif1.Code;
			var notif2 = new DailyMissionsNotification();
			id = notif2.Code;
			var notif3 = new ExternalStateProcessedNotification();
			id = notif3.Code;
			var notif4 = new ExternalStateReceivedNotification();
			id = notif4.Code;
			var notif5 = new NewMailNotification();
			id = notif5.Code;
		}

		/// <summary>
		/// Each call runs the whole registration list again; what a repeated registration does is
		/// up to CommandQueue.
		/// </summary>
		public static void Register()
		{
			_generated_register();
		}
	}
}
