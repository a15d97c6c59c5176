using System.IO;

namespace UnityCommon
{
    public interface IFileSystemDriver
    {
        string Root { get; }
        void update();
        bool exists(string file, bool isDir);
        Stream openFile(string file, FileMode mode);
        T openAsset<T>(string file) where T : UnityEngine.Object;
        void deleteFile(string file);
        void deleteDirectory(string file, bool recursive);
        string[] find(string root, string pattern, bool recursive);
    }
}
