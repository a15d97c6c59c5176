using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using DalleNia;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.State;
using DLC;
using Localization;
using Newtonsoft.Json;
using RentaLia.Client.Commands;
using RentaLia.Client.Auth2;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests.Server
{
    // The game server's stand-in, started once for the class as the host starts it: a child process on loopback that
    // keeps its records in a folder of its own, checks tokens against the sign-in stand-in's accounts and hands out the
    // game's DLC, from which it loads its static data. The sign-in plug-in is initialised once per process, so its
    // folder is the one AuthTests uses. Its schedules are the ones shipped beside the DLC (004_Assets/DLC/schedules.json:
    // every event chain of the DLC, daily missions 0, the character event 1, the arena 2, active each day).
    public sealed class ServerProcess : IDisposable
    {
        public static readonly string Auth = Path.Combine(Path.GetTempPath(), "authclient-tests-" + Environment.ProcessId);
        public readonly string Data = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        readonly Process process;

        public static string Dlc([CallerFilePath] string here = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", "004_Assets", "DLC")); }

        public ServerProcess()
        {
            Directory.CreateDirectory(Data);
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
    // in to a new account for each test and loaded from the server; with startup, as Startup goes on: the DLC and its
    // StaticData, the schedules, PlayerLoginCommand and GetMailboxCommand, the abilities, the events of the schedules.
    public abstract class ServerClient : IClassFixture<ServerProcess>, IDisposable
    {
        protected readonly ServerProcess server;

        protected ServerClient(ServerProcess server, bool startup = false)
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
            ServerSettings.SecondsBetweenRequests = 0;
            Settle(AccountManager.Instance.Load());
            if (startup)
            {
                Settle(AccountManager.Instance.CheckDLC());
                LoadStaticData();
            }
            Settle(AccountManager.Instance.InitPlayerData());
            if (startup)
            {
                Settle(AccountManager.Instance.sendStartupCommands());
                Player.ClientXP = Player.XP;
                Player.ClientLevel = Player.level;
                if (!GameAbilityData.loaded())
                {
                    GameAbilityData.Load(DalleNia.StaticData.Instance.allAbilities.GetAbilityDataList());
                }
                Sent(Player.UpdateEvents);
                AccountManager.StartingUp = false; // as Startup ends: a refused command now asks the player, not restarts
            }
        }

        // What Startup does between CheckDLC and InitPlayerData, in the player build's scene (the localization manager and
        // sources from its assets): the APK's DLC, the update the server hands out, the localization, StaticData.
        static void LoadStaticData()
        {
            string apk = Path.Combine(Application.dataPath, "assets", "DLC");
            if (!Directory.Exists(apk))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(apk));
                Directory.CreateSymbolicLink(apk, ServerProcess.Dlc());
            }
            AssetBundle build;
            using (var www = UnityWebRequestAssetBundle.GetAssetBundle("file://" + Path.Combine(ServerProcess.Dlc(), "startup")))
            {
                var request = www.SendWebRequest();
                Assert.True(PlayerLoop.RunUntil(() => request.isDone, 10));
                build = DownloadHandlerAssetBundle.GetContent(www);
            }
            new GameObject("DLCLocalization").AddComponent<DLCLocalization>().dlcSources = new List<DLCLocalizationSource>
                { (DLCLocalizationSource)build.LoadAsset("Assets/Localization/DLCLocalizationSource.asset", typeof(DLCLocalizationSource)) };
            new GameObject("PopupCanvas").AddComponent<MTFLocalizationGlobal>().manager =
                (MTFLocalizationManager)build.LoadAsset("Assets/Localization/MTFLocalizationManager.asset", typeof(MTFLocalizationManager));
            var manager = GlobalLookupManager.Instance;
            bool done = false;
            manager.StartCoroutine(Load());
            IEnumerator Load()
            {
                yield return manager.StartCoroutine(manager.Startup());
                yield return manager.StartCoroutine(manager.UpdateDLC(AccountManager.DLCData.static_data_version, AccountManager.DLCData.url, true));
                yield return manager.StartCoroutine(DLCLocalization.Instance.Load());
                string path = ScriptableObject.CreateInstance<DalleNia.StaticData>().ScriptableObjectPath;
                yield return manager.StartCoroutine(DalleNia.StaticData.PerformLoad(new StaticDataRef { guid = manager.globalData.GUIDS.Values.First(g => g.path == path).key }));
                done = true;
            }
            Assert.True(PlayerLoop.RunUntil(() => done, 20));
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
        }

        protected static PlayerConfig Player { get { return AccountManager.Current; } }

        protected static Exception Run(Func<Action, Action<Exception>, IPromise> wait)
        {
            Exception error = null;
            bool settled = false;
            wait(() => settled = true, e => { error = e; settled = true; });
            Assert.True(PlayerLoop.RunUntil(() => settled, 20));
            return error;
        }

        protected static void Settle(IPromise promise) { Assert.Null(Run((ok, fail) => promise.Then(ok).Catch(fail))); }

        protected static T Settle<T>(IPromise<T> promise)
        {
            T value = default(T);
            Assert.Null(Run((ok, fail) => promise.Then(v => { value = v; ok(); }).Catch(fail)));
            return value;
        }

        protected static Exception Rejected(IPromise promise) { return Assert.IsType<Exception>(Run((ok, fail) => promise.Then(ok).Catch(fail))); }

        protected static Exception Rejected<T>(IPromise<T> promise) { return Assert.IsType<Exception>(Run((ok, fail) => promise.Then(v => ok()).Catch(fail))); }

        // A command the game's caller executed: valid on the client, then processed by the server.
        protected static void Done(ExecutionResult result)
        {
            Assert.Equal(ValidationCodes.SUCCESS, result.ValidationCode);
            Settle(result.Promise);
        }

        // A caller that executes commands and keeps nothing of them: done when the queue has sent all it holds.
        protected static void Sent(Action caller)
        {
            bool idle = false;
            Action finished = () => idle = true;
            AccountManager.CommandQueue.ProcessingFinished += finished;
            caller();
            Assert.True(PlayerLoop.RunUntil(() => idle, 20));
            AccountManager.CommandQueue.ProcessingFinished -= finished;
        }

        // A part of the player as the client holds it, checked against the server's record; the server's part.
        protected static T Same<T>(Func<PlayerConfig, T> part)
        {
            T record = part(Record());
            Assert.Equal(JsonConvert.SerializeObject(part(Player)), JsonConvert.SerializeObject(record));
            return record;
        }

        // What the player earned elsewhere (a battle, a purchase), given to the server's record and the client alike.
        protected void Grant(Action<PlayerConfig> change)
        {
            string file = Path.Combine(server.Data, "players", AccountManager.UserBBBID + ".json");
            var record = PlayerConfig.create(File.ReadAllText(file));
            change(record);
            File.WriteAllText(file, JsonConvert.SerializeObject(record));
            change(Player);
        }

        // The server's record of the player, as the client reloads it.
        protected static PlayerConfig Record()
        {
            var response = Settle(AccountManager.Server.GetWithAuthRetry("/player/" + AccountManager.UserBBBID));
            Assert.Equal(200, response.responseCode);
            return PlayerConfig.create(response.stringValue);
        }
    }
}
