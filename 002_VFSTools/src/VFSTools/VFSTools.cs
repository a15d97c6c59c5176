using System.IO;
using UnityEngine;

namespace UnityCommon
{
    public static class VFSTools
    {
        public static string getSaveDir(bool create)
        {
            string dir = string.Format("{0}/save", Application.persistentDataPath);
            if (create)
                Directory.CreateDirectory(dir);

            return dir;
        }
    }
}
