using System.Collections.Generic;
using System.IO;
using UnityCommon.Util;
using UnityEngine;

namespace UnityCommon
{
    public static class VFS
    {
        private static Dictionary<string, FileSystem> fileSystems_ = new Dictionary<string, FileSystem>();

        public static FileSystem GetFileSystem(string name, bool existingOnly = false)
        {
            FileSystem fs;
            if (!fileSystems_.TryGetValue(name, out fs) && !existingOnly)
            {
                fs = new FileSystem();
                if (name == "cache")
                    fs.addDriver(new UncachedFileSystemDriver(Application.temporaryCachePath));
                else
                    fs.addDriver(new RawFileSystemDriver(Utils.GetSavePath(string.Format("{0}/", name))));
                AddFileSystem(name, fs);
            }

            return fs;
        }

        public static void AddFileSystem(string name, FileSystem fs)
        {
            fileSystems_[name] = fs;
        }

        public static string CreateFilePath(string packName, string folderName, string fileName)
        {
            if (string.IsNullOrEmpty(folderName))
                return string.Format("{0}:{1}", packName, fileName);

            return string.Format("{0}:{1}/{2}", packName, folderName, fileName);
        }

        private static FileSystem resolve(string path, out string file)
        {
            int index = path.IndexOf(':');
            file = path.Substring(index + 1);
            return index > 0 ? GetFileSystem(path.Substring(0, index)) : null;
        }

        public static bool Exists(string path)
        {
            string file;
            var fs = resolve(path, out file);
            return fs != null && fs.exists(file);
        }

        public static Stream OpenFile(string path, FileMode mode)
        {
            string file;
            var fs = resolve(path, out file);
            return fs != null ? fs.openFile(file, mode) : null;
        }

        public static string LoadStringFromFile(string packName, string folderName, string fileName)
        {
            using (var stream = OpenFile(CreateFilePath(packName, folderName, fileName), FileMode.Open))
            {
                if (stream == null)
                    return null;

                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        public static void SaveStringToFile(string packName, string folderName, string fileName, string text)
        {
            using (var stream = OpenFile(CreateFilePath(packName, folderName, fileName), FileMode.Create))
            using (var writer = new StreamWriter(stream))
                writer.Write(text);
        }
    }
}
