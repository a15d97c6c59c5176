/*
 * Raw file driver that records, once each, the full path of every file opened since the last
 * update before delegating the open to the base driver. update clears that record, and openAsset
 * always returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityCommon
{
    public class UncachedFileSystemDriver : RawFileSystemDriver
    {
        private List<String> noBackupFlags_ = new List<String>();

        public UncachedFileSystemDriver(string root)
            : base(root)
        {
        }

        public override void update()
        {
            noBackupFlags_.Clear();
        }

        public override Stream openFile(string file, FileMode mode)
        {
            var fullPath = getfullPath(file);
            // The Contains check keeps the list free of duplicates at a linear cost per open.
            if (!noBackupFlags_.Contains(fullPath))
            {
                noBackupFlags_.Add(fullPath);
            }

            return base.openFile(file, mode);
        }

        public override T openAsset<T>(string file)
        {
            return null;
        }

    }
}
