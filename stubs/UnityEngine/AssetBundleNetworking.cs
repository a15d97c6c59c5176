// Stand-in for UnityEngine.Networking's asset-bundle parts: UnityWebRequestAssetBundle and DownloadHandlerAssetBundle.
// A bundle is fetched as any UnityWebRequest is (file or http): the zip archive of its folder, or, at a file URL, the
// folder itself. Android's URL of a file inside the APK, jar:file://<apk>!/<path>, reads <apk>/<path>. Fetched with a
// hash or version, a bundle is kept in Caching's folder and read from there the next time.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Networking
{
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, default(Hash128), 0); }
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) { return GetAssetBundle(uri, new Hash128(0, 0, 0, version), crc); }
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            string cached = hash.isValid ? Caching.CachePath(uri, hash) : null;
            bool hit = cached != null && File.Exists(cached);
            var handler = new DownloadHandlerAssetBundle(uri, crc) { cacheFile = hit ? null : cached };
            if (uri.StartsWith("jar:", StringComparison.OrdinalIgnoreCase)) uri = uri.Substring(4).Replace("!/", "/");
            string folder = uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(uri.Substring(7)) : uri.Contains("://") ? null : uri;
            if (!hit && folder != null && Directory.Exists(folder))
            {
                uri = Path.Combine(Application.temporaryCachePath, "UnityFolders", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.GetDirectoryName(uri));
                ZipFile.CreateFromDirectory(folder, uri);
            }
            return new UnityWebRequest(hit ? cached : uri, UnityWebRequest.kHttpVerbGET, handler, null);
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string bundleName;
        internal string cacheFile;

        public DownloadHandlerAssetBundle(string url, uint crc) { bundleName = Path.GetFileName(url.Split('?')[0]); }

        public AssetBundle assetBundle { get; private set; }

        protected override void CompleteContent()
        {
            var data = base.GetData();
            assetBundle = AssetBundle.Read(bundleName, data);
            if (assetBundle == null) error = "Failed to decompress data for the AssetBundle '" + bundleName + "'.";
            else if (cacheFile != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                File.WriteAllBytes(cacheFile, data);
            }
        }

        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for asset bundles"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported for asset bundles"); }

        public static AssetBundle GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle; }
    }
}
