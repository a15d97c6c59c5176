using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using DLC;
using RSG;
using UnityEngine;
using Xunit;

namespace Game.Tests.Data
{
    // The game's DLC (004_Assets/DLC) as Startup has it: the APK's bundles in the player's folder, then GlobalLookupManager
    // started and updated to the server's DLC (the same folder at version 1, as the server stand-in hands it out).
    public sealed class ShippedDlc : IDisposable
    {
        public static readonly string Folder = Dlc();
        readonly string root = Path.Combine(Path.GetTempPath(), "shipped-dlc-" + Guid.NewGuid().ToString("N"));

        static string Dlc([CallerFilePath] string here = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", "004_Assets", "DLC")); }

        public ShippedDlc()
        {
            PlayerLoop.Reset();
            PlayerLoop.dataRoot = root;
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "assets"));
            Directory.CreateSymbolicLink(Path.Combine(Application.dataPath, "assets", "DLC"), Folder);
            var manager = GlobalLookupManager.Instance;
            Run(promise => Boot(manager, promise));
            Assert.Equal(GlobalLookupManager.DLCError.None, manager.error);
        }

        static IEnumerator Boot(GlobalLookupManager manager, Promise promise)
        {
            yield return manager.StartCoroutine(manager.Startup());
            yield return manager.StartCoroutine(manager.UpdateDLC(1, Folder, true));
            promise.Resolve();
        }

        // Runs a loading coroutine of the game on the player until it resolves its promise.
        public static void Run(Func<Promise, IEnumerator> load)
        {
            var promise = new Promise();
            bool done = false;
            promise.Then(() => done = true);
            GlobalLookupManager.Instance.StartCoroutine(load(promise));
            Assert.True(PlayerLoop.RunUntil(() => done, 20f));
        }

        public static T Load<T>(ObjectRef<T> objRef) where T : UnityEngine.Object
        {
            var request = new WaitForObjLoadRequest<T>(objRef);
            Assert.True(PlayerLoop.RunUntil(() => !request.keepWaiting, 10f));
            return request.Result;
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Directory.Delete(root, true);
        }
    }
}
