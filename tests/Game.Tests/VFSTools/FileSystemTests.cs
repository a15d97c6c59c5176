using System;
using System.IO;
using UnityCommon;
using UnityEngine;
using Xunit;

namespace Game.Tests.VFSTools
{
    public class FileSystemTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "vfs-" + Guid.NewGuid().ToString("N"));

        public FileSystemTests()
        {
            PlayerLoop.Reset();
            PlayerLoop.dataRoot = root;
        }

        public void Dispose() { Directory.Delete(root, true); }

        [Fact]
        public void FilesAreWrittenReadFoundAndDeletedThroughTheDriversAndVFS()
        {
            var raw = new RawFileSystemDriver(Path.Combine(root, "raw"));
            var uncached = new UncachedFileSystemDriver(Path.Combine(root, "uncached"));
            var fs = new FileSystem();
            fs.addDriver(raw);
            fs.addDriver(uncached);
            VFS.AddFileSystem("files", fs);

            VFS.SaveStringToFile("files", "saves", "a.json", "{\"a\":1}");
            Assert.True(VFS.Exists(VFS.CreateFilePath("files", "saves", "a.json")));
            Assert.Equal("{\"a\":1}", VFS.LoadStringFromFile("files", "saves", "a.json"));
            Assert.Equal(new[] { "saves/a.json" }, raw.find("saves", "*.json", true));

            using (var s = uncached.openFile("cached/b.bin", FileMode.Create)) s.WriteByte(7);
            using (var s = VFS.OpenFile("files:cached/b.bin", FileMode.Open)) Assert.Equal(7, s.ReadByte());
            Assert.Equal(new[] { "cached/b.bin" }, uncached.find("", "*.bin", true));

            raw.deleteFile("saves/a.json");
            uncached.deleteDirectory("cached", true);
            Assert.False(VFS.Exists("files:saves/a.json"));
            Assert.False(uncached.exists("cached", true));
        }

        [Fact]
        public void MissingFilesAndFileSystemsReadAsNothing()
        {
            Assert.Null(VFS.GetFileSystem("absent", true));
            Assert.Null(VFS.LoadStringFromFile("absent", "saves", "none.json"));
            Assert.Null(VFS.OpenFile("no-pack-path", FileMode.Open));
            Assert.Empty(new RawFileSystemDriver(root).find("missing", "*", true));
        }
    }
}
