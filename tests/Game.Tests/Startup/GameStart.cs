using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Game.Tests.Startup.GameLast", "Game.Tests")]

namespace Game.Tests.Startup
{
    // The program's start, once for all the tests of the "Game" collection: the host's player runs Startup to the main
    // menu, with the game-server stand-in, and stays there for the tests that go on from it (menus, popups, commands,
    // the battle). The sign-in plug-in is initialised once per process, so its folder is the one the Auth tests use.
    // The server's schedules, shipped beside the DLC, keep its event chains (daily missions, the character event, the
    // arena) running.
    public sealed class GameStart : IDisposable
    {
        public readonly Host host = new Host(Auth.AuthTests.server);
        public readonly List<string> printed = new List<string>();
        public readonly bool started;

        public GameStart()
        {
            host.print = printed.Add;
            host.Start();
            started = host.RunToMainMenu(120f);
        }

        public string Log { get { return string.Join("\n", printed); } }

        public void Dispose()
        {
            host.Dispose();
            if (Directory.Exists(Auth.AuthTests.server)) Directory.Delete(Auth.AuthTests.server, true);
        }
    }

    // A start of the program of a test's own (a test of the "Own start" collection, which runs after the others and
    // before the "Game" collection): the host's player with its own server and records, signing in with the same folder
    // (the sign-in plug-in is initialised once per process). The test runs the player (Ui.Run, host.RunToMainMenu)
    // after host.Start().
    public sealed class OwnStart : IDisposable
    {
        public readonly Host host = new Host(Auth.AuthTests.server);
        public readonly List<string> printed = new List<string>();

        public OwnStart() { host.print = printed.Add; }

        public string Log { get { return string.Join("\n", printed); } }

        public void Dispose() { host.Dispose(); }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameStart> { }

    [CollectionDefinition("Own start")]
    public class OwnStartCollection { }

    // The starts of the tests' own, then the game's collection, run last: what they start once per process (metrics,
    // the sign-in plug-in) the other tests start their own way first.
    public class GameLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName == "Game" ? 2 : c.DisplayName == "Own start" ? 1 : 0).ThenBy(c => c.UniqueID);
        }
    }
}
