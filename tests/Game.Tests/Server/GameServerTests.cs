using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using RentaLia.Client.Auth2;
using RentaLia.Server.Commands.Shared;
using RSG;
using UnityEngine;
using Xunit;

namespace Game.Tests.Server
{
    // The game server's stand-in, started once for the class as the host starts it: a child process on loopback that
    // keeps its records in a folder of its own, checks tokens against the sign-in stand-in's accounts and hands out the
    // game's DLC, from which it loads its static data. The sign-in plug-in is initialised once per process, so its
    // folder is the one AuthTests uses.
    public sealed class ServerProcess : IDisposable
    {
        public static readonly string Auth = Path.Combine(Path.GetTempPath(), "authclient-tests-" + Environment.ProcessId);
        public readonly string Data = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        readonly Process process;

        static string Dlc([CallerFilePath] string here = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", "004_Assets", "DLC")); }

        public ServerProcess()
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--data", Data, "--auth", Path.Combine(Auth, "auth", "api"), "--dlc", Dlc() },
                RedirectStandardOutput = true, UseShellExecute = false,
            };
            process = Process.Start(start);
            Url = process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Data, true);
        }
    }

    // The client side as AccountManager builds it (GameServer, CommandQueue, CommandRequestPolicy, GameContext), signed
    // in to a new account for each test and loaded from the server.
    public class GameServerTests : IClassFixture<ServerProcess>, IDisposable
    {
        readonly ServerProcess server;

        public GameServerTests(ServerProcess server)
        {
            this.server = server;
            PlayerLoop.Reset();
            PlayerLoop.dataRoot = Path.Combine(server.Data, "player");
            if (Directory.Exists(Path.Combine(ServerProcess.Auth, "auth"))) Directory.Delete(Path.Combine(ServerProcess.Auth, "auth"), true);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "server.txt"), "server=" + server.Url + "\nauth=file://" + ServerProcess.Auth + "\n");
            ServerSettings.CheckOverride();
            Resources.Register("Prefabs/LoadingScreen", new GameObject("LoadingScreen"));
            var version = ScriptableObject.CreateInstance<ClientVersion>();
            version.revision = 1;
            Resources.Register("version", version);
            new GameObject("AuthClientPlugin").AddComponent<AuthClientPlugin>();
            Settle(AccountManager.Instance.Load());
            Settle(AccountManager.Instance.InitPlayerData());
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
        }

        static Exception Run(Func<Action, Action<Exception>, IPromise> wait)
        {
            Exception error = null;
            bool settled = false;
            wait(() => settled = true, e => { error = e; settled = true; });
            Assert.True(PlayerLoop.RunUntil(() => settled, 20));
            return error;
        }

        static void Settle(IPromise promise) { Assert.Null(Run((ok, fail) => promise.Then(ok).Catch(fail))); }

        static T Settle<T>(IPromise<T> promise)
        {
            T value = default(T);
            Assert.Null(Run((ok, fail) => promise.Then(v => { value = v; ok(); }).Catch(fail)));
            return value;
        }

        static Exception Rejected(IPromise promise) { return Assert.IsType<Exception>(Run((ok, fail) => promise.Then(ok).Catch(fail))); }

        // The server's record of the player, as the client reloads it.
        static PlayerConfig Record()
        {
            var response = Settle(AccountManager.Server.GetWithAuthRetry("/player/" + AccountManager.UserBBBID));
            Assert.Equal(200, response.responseCode);
            return PlayerConfig.create(response.stringValue);
        }

        [Fact]
        public void TheQueueSendsABatchAndResolvesItsPromisesFromTheServersAnswer()
        {
            var first = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Ada"));
            var second = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Bea"), true);

            Settle(first.Promise);
            Settle(second.Promise);
            Assert.Equal("Bea", Record().name);
        }

        [Fact]
        public void ACommandTheServerRefusesIsRolledBackByReloadingTheRecord()
        {
            AccountManager.Current.currencies[Currency.Dynore] = GameConstants.REFILL_ARENA_CARDS_COST;
            var refill = AccountManager.CommandQueue.Execute(new RefillArenaCards(PlayerTime.Now), true);
            Assert.Equal(ValidationCodes.SUCCESS, refill.ValidationCode);
            Assert.Equal(GameConstants.MAX_ARENA_CARDS, AccountManager.Current.currencies[Currency.ArenaCards]);

            Rejected(refill.Promise);
            Assert.True(PlayerLoop.RunUntil(() => AccountManager.Current.currencies[Currency.ArenaCards] == 0, 20));
            Assert.Equal(0, AccountManager.Current.currencies[Currency.Dynore]);
        }

        [Fact]
        public void NewMailTheServerHoldsReachesTheMailbox()
        {
            Directory.CreateDirectory(Path.Combine(server.Data, "mail"));
            File.WriteAllText(Path.Combine(server.Data, "mail", AccountManager.UserBBBID + ".json"),
                "[{\"id\": 7, \"title\": \"Welcome\", \"content\": {\"Text\": \"Hello\", \"Items\": [], \"Collected\": false}}]");

            Settle(AccountManager.CommandQueue.Execute(new GetMailboxCommand(AccountManager.Current.mailbox.mailMessages, PlayerTime.Now), true).Promise);

            var mail = Assert.Single(AccountManager.Current.mailbox.mailMessages);
            Assert.Equal(7ul, mail.ID);
            Assert.Equal("Welcome", mail.Title);
            Assert.Equal(7ul, Assert.Single(Record().mailbox.mailMessages).ID);
        }

        [Fact]
        public void AnImmediateCommandReturnsTheServersResponse()
        {
            Settle(AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Cyd"), true).Promise);

            var board = Settle(AccountManager.CommandQueue.Execute(new GetLeaderboardCommand()).Promise);

            Assert.Contains(board.topPlayers, p => p.name == "Cyd");
        }

        [Fact]
        public void ATokenTheSignInServiceNoLongerHonoursIsRefused()
        {
            Assert.True(AuthClientPlugin.Instance.Logout());

            Exception error = Run((ok, fail) => AccountManager.Server.GetWithAuthRetry("/player/" + AccountManager.UserBBBID).Then(r => ok()).Catch(fail));

            Assert.Equal(AuthClientPlugin.AuthClientError.AC_ERROR_SILENT_LOGIN_FAILED, Assert.IsType<AuthException>(error).ErrorCode);
        }

        [Fact]
        public void WhenTheServerStopsPartWayTheRestOfTheBatchIsRejected()
        {
            var first = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Kim"));
            AccountManager.Current.currencies[Currency.Dynore] = GameConstants.REFILL_ARENA_CARDS_COST;
            var refill = AccountManager.CommandQueue.Execute(new RefillArenaCards(PlayerTime.Now));
            var last = AccountManager.CommandQueue.Execute(new UpdatePlayerNameCommand("Max"), true);

            Settle(first.Promise);
            Rejected(refill.Promise);
            Rejected(last.Promise);
            Assert.Equal("Kim", Record().name);
        }
    }
}
