using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using DLC;
using UnityEngine;
using Xunit;

namespace Game.Tests.VFSTools
{
    // A ref to a prefab, as the game's PrefabRef is.
    [Serializable] public class MenuRef : ObjectRef<GameObject> { }

    // The DLC of Data/DLC: the APK's bundles in local/ (packed into zip archives), the server's bundle folders in server/.
    public class DLCTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "dlc-" + Guid.NewGuid().ToString("N"));
        readonly string serverUrl;
        readonly GlobalLookupManager manager;

        static string Data([CallerFilePath] string here = "") { return Path.Combine(Path.GetDirectoryName(here), "Data", "DLC"); }

        static void Pack(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var dir in Directory.GetDirectories(from)) ZipFile.CreateFromDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public DLCTests()
        {
            PlayerLoop.Reset();
            PlayerLoop.dataRoot = root;
            Pack(Path.Combine(Data(), "local"), Path.Combine(Application.dataPath, "assets", "DLC"));
            serverUrl = "file://" + Path.Combine(Data(), "server");
            manager = GlobalLookupManager.Instance;
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Directory.Delete(root, true);
        }

        // What Startup.cs does: the DLC startup, then the update to the server's DLC.
        void Boot(string url)
        {
            bool done = false;
            manager.StartCoroutine(Boot(url, () => done = true));
            Assert.True(PlayerLoop.RunUntil(() => done, 10f));
        }

        IEnumerator Boot(string url, Action done)
        {
            yield return manager.StartCoroutine(manager.Startup());
            yield return manager.StartCoroutine(manager.UpdateDLC(2, url, true));
            done();
        }

        T Load<T>(ObjectRef<T> objRef) where T : UnityEngine.Object
        {
            var wait = new WaitForObjLoadRequest<T>(objRef);
            Assert.True(PlayerLoop.RunUntil(() => !wait.keepWaiting, 10f));
            return wait.Result;
        }

        [Fact]
        public void AfterUpdateDLCAnObjectLoadsByItsRef()
        {
            int endedVersion = 0;
            GlobalLookupManager.OnDLCEndedDelegate ended = (isNew, version) => endedVersion = version;
            GlobalLookupManager.OnDLCEnded += ended;
            try { Boot(serverUrl); }
            finally { GlobalLookupManager.OnDLCEnded -= ended; }

            Assert.Equal(GlobalLookupManager.DLCError.None, manager.error);
            Assert.Equal(2, endedVersion);
            Assert.True(manager.IsBundleLoaded("menus"));
            var menu = Load(new MenuRef { guid = "menu-guid" });
            Assert.Equal("TestMenu", menu.name);
            Assert.NotNull(menu.GetComponent<SpriteRenderer>());
        }

        [Fact]
        public void ASpriteRefNamesItsSpriteAfterTheImagePath()
        {
            Boot(serverUrl);
            var icon = Load(new SpriteRef { guid = "icon-guid" });
            Assert.Equal("icon", icon.name);
            Assert.Equal(4, icon.texture.width);
        }

        [Fact]
        public void ARefOutsideTheLookupOrInAMissingBundleLoadsNothing()
        {
            Boot(serverUrl);
            var errors = new List<GlobalLookupManager.DLCError>();
            manager.OnError += (error, description) => errors.Add(error);

            Assert.Null(Load(new MenuRef { guid = "nowhere" }));

            var gone = manager.LoadObjectAsync(new MenuRef { guid = "gone-guid" });
            bool answered = false;
            gone.ManagedWait(null, (objRef, o) => answered = o == null);
            Assert.True(PlayerLoop.RunUntil(() => answered, 10f));
            Assert.Equal(GlobalLookupManager.DLCError.RemoteBundle, gone.error);
            Assert.Equal(new[] { GlobalLookupManager.DLCError.RemoteBundle }, errors);
        }

        [Fact]
        public void UpdateDLCFromAServerWithoutDLCFailsAndDoesNotEnd()
        {
            var errors = new List<GlobalLookupManager.DLCError>();
            manager.OnError += (error, description) => errors.Add(error);
            bool ended = false;
            GlobalLookupManager.OnDLCEndedDelegate onEnded = (isNew, version) => ended = true;
            GlobalLookupManager.OnDLCEnded += onEnded;
            try { Boot("file://" + Path.Combine(root, "nothing")); }
            finally { GlobalLookupManager.OnDLCEnded -= onEnded; }

            Assert.False(ended);
            Assert.NotEmpty(errors);
            Assert.False(manager.IsReady);
        }
    }
}
