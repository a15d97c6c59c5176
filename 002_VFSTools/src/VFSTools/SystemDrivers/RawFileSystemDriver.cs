/*
 * File system driver over a directory on disk that maps each relative path to Root plus that path.
 * It supports existence checks, opening files for writing or reading, quiet deletion, and pattern
 * search returning paths relative to Root, but it never loads Unity assets. Two drivers compare
 * equal when their roots match.
 */
using System;
using Object = UnityEngine.Object;

namespace UnityCommon
{
    public class RawFileSystemDriver : IFileSystemDriver
    {
        public RawFileSystemDriver(string root)
        {
            // Root always ends in '/', so paths join by plain concatenation: root "data" and file
            // "a/b.txt" give "data/a/b.txt". A null root throws NullReferenceException here.
            Root = !root.EndsWith("/") ? string.Format("{0}/", root) : root;
        }

        public string Root { get; private set; }

        public virtual void update()
        {
        }
        
        public bool exists(string file, bool isDir)
        {
            var fullPath = getfullPath(file);

            if (isDir)
            {
                return System.IO.Directory.Exists(fullPath);
            }

            return System.IO.File.Exists(fullPath);
        }

        public virtual System.IO.Stream openFile(string file, System.IO.FileMode mode)
        {
            string fullPath = getfullPath(file);

            System.IO.Stream stream = null;
            // Create makes the parent directory, then opens the file write-only and unshared,
            // truncating any existing file. Open reads with read sharing, and every other mode
            // returns null.
            switch (mode)
            {
                case System.IO.FileMode.Create:
                {
                    // make sure directory exists
                    int index = fullPath.LastIndexOf('/');
                    // Only '/' is looked for, so a path using only backslashes creates no parent
                    // directory.
                    if (index != -1)
                    {
                        var p = fullPath.Substring(0, index);
                        if (!System.IO.Directory.Exists(p))
                        {
                            System.IO.Directory.CreateDirectory(p);
                        }
                    }

                    stream = System.IO.File.Open(fullPath, mode, System.IO.FileAccess.Write, System.IO.FileShare.None);
                } break;
                case System.IO.FileMode.Open:
                {
                    stream = System.IO.File.Open(fullPath, mode, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                } break;
                case System.IO.FileMode.Append:
                case System.IO.FileMode.CreateNew:
                case System.IO.FileMode.OpenOrCreate:
                case System.IO.FileMode.Truncate:
                {
                } break;
            }
            
            return stream;
        }
        
        public virtual T openAsset<T>(string file) where T : Object
        {
            // Raw files never yield Unity assets, so callers always get null.
            return (T)null;
        }
        
        public void deleteFile(string file)
        {
            try
            {
                // Deleting a file that does not exist is not an error, and any other failure, such
                // as a locked file, is swallowed silently.
                System.IO.File.Delete(getfullPath(file));
            }
            catch  {}
        }

        public void deleteDirectory(string file, bool recursive)
        {
            try
            {
                // With recursive false a non-empty directory cannot be removed; that failure and
                // any other are swallowed.
                System.IO.Directory.Delete(getfullPath(file), recursive);
            }
            catch { }
        }
        
        public string[] find(string root, string pattern, bool recursive)
        {
            try
            {
                // GetFiles returns paths starting with the searched directory as given. Root is
                // removed wherever it occurs and backslashes become '/', so Root "data/", root
                // "sub" and a found "data/sub\x.txt" give "sub/x.txt".
                var files = System.IO.Directory.GetFiles(getfullPath(root), pattern, recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = files[i].Replace(Root, string.Empty).Replace("\\", "/");
                }
                return files;
            }
            catch (Exception e)
            {
                // A missing directory or other error is logged and returned as an empty array, so
                // callers see it as a directory with no matches.
                UnityEngine.Debug.LogException(e);
                return new string[0];
            }
        }

        protected string getfullPath(string file)
        {
            // No separator is added, since Root's trailing '/' supplies it; a file starting with
            // '/' therefore produces a double slash.
            return string.Format("{0}{1}", Root, file);
        }

        public override bool Equals(object obj)
        {
            RawFileSystemDriver other = obj as RawFileSystemDriver;
            // Roots are compared ordinally and case-sensitively, so "data/" and "./data/" count as
            // different drivers.
            return other != null && other.Root.Equals(Root);
        }

        public override int GetHashCode()
        {
            // Hashes Root so that drivers which are equal also share a hash code.
            return Root != null ? Root.GetHashCode() : 0;
        }
    }
}
