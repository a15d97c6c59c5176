/*
 * File system driver backed by an asset bundle that is downloaded or read from cache, falling back
 * to Resources until the bundle is ready. Each exists and openAsset call first polls the pending
 * request and moves the finished bundle into place. Streams, deletion and searching are not
 * supported, and they return null, nothing and an empty array.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;

namespace UnityCommon
{
    public class AssetBundleSystemDriver : IFileSystemDriver
    {
        public string Root { get; private set; }
        private AssetBundle bundle_;
        private WWW request_;

        public AssetBundleSystemDriver(string bundlePath)
        {
            // A null or empty path is stored as an empty Root and starts no download, leaving
            // Resources as the only source.
            Root = !string.IsNullOrEmpty(bundlePath) ? bundlePath : string.Empty;
            if (!string.IsNullOrEmpty(Root))
            {
                // Version 1 is always passed, so the cache treats every load of this path as the
                // same version.
                request_ = WWW.LoadFromCacheOrDownload(bundlePath, 1);
            }
        }

        public virtual void update()
        {
            // Once the request finishes, its bundle is kept and the request is disposed and
            // cleared, so this runs only once.
            if (request_ != null && request_.isDone)
            {
                bundle_ = request_.assetBundle;
                request_.Dispose();
                request_ = null;
            }
        }
        
        public bool exists(string file, bool isDir)
        {
            update();
            // While the bundle is not loaded, existence is judged by Resources; isDir is ignored
            // in both cases.
            if (bundle_ != null)
                return bundle_.Contains(file);
            
            return UnityEngine.Resources.Load(file) != null;
        }
        
        public virtual Stream openFile(string file, FileMode mode)
        {
            return null;
        }
        
        public virtual T openAsset<T>(string file) where T : UnityEngine.Object
        {
            update();
            // The asset is loaded by name and type from the bundle, and the as cast yields null
            // for a mismatch.
            if( bundle_ != null )
                return bundle_.LoadAsset(file, typeof(T)) as T;
            
            return UnityEngine.Resources.Load<T>(file);
        }
        
        public void deleteFile(string file)
        {
        }

        public void deleteDirectory(string file, bool recursive)
        {
        }
        
        public string[] find(string root, string pattern, bool recursive)
        {
            return new string[0];
        }
    }
}
