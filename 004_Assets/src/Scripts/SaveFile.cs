/*
 * Stores one JSON-serialized value of type T in a file named by pack, folder and file name,
 * through the VFS layer. Constructing a SaveFileBase first makes sure the pack has a file system
 * with a raw driver rooted at the pack's save path, so Load, Save and Exists resolve there.
 */
using System;
using Newtonsoft.Json;
using DalleNia;
using UnityCommon;
using UnityCommon.Util;
using UnityEngine;

namespace DalleNia
{
    public class SaveFile<T>: SaveFileBase
    {

        public SaveFile(string packName, string folderName, string fileName)
            : base(packName, folderName, fileName)
        {}

        public T Load()
        {
            try
            {
                string json = VFS.LoadStringFromFile(packName, folderName, fileName);
                if (json != null)
                {
                    // Any read or parse error is swallowed, and a missing file gives null json;
                    // both fall through to default(T).
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception)
            {

            }

            return default(T);
        }

        public void Save(T config)
        {
            string json = JsonConvert.SerializeObject(config);
            VFS.SaveStringToFile(packName, folderName, fileName, json);
        }

        public void Clear()
        {
            // Writes the serialized default value rather than deleting the file, so Exists still
            // reports the file afterwards.
            Save(default(T));
        }
    }

    public class SaveFileBase
    {
        public string packName;
        public string folderName;
        public string fileName;


        public SaveFileBase(string packName, string folderName, string fileName)
        {
            this.packName = packName;
            this.folderName = folderName;
            this.fileName = fileName;
            Init();
        }

        void Init()
        {
            FileSystem startingFS = VFS.GetFileSystem(packName, true);
            if (startingFS == null)
            {
                startingFS = new FileSystem();
                VFS.AddFileSystem(packName, startingFS);
            }
            // Rooted at the save path for "packName/". It is added only if the file system does
            // not report containing an equal driver, so repeated construction does not stack
            // drivers.
            IFileSystemDriver fsDriver = new RawFileSystemDriver(Utils.GetSavePath(string.Format("{0}/", packName)));             // for saves
            if (!startingFS.contains(fsDriver))
            {
                startingFS.addDriver(fsDriver);
            }
        }

        public bool Exists()
        {
            return VFS.Exists(VFS.CreateFilePath(packName, folderName, fileName));
        }
    }
}
