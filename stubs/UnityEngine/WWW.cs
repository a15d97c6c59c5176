// Stand-in for UnityEngine.WWW (obsolete in Unity, still used): the same real HTTP and file reads as UnityWebRequest;
// a coroutine that yields it waits until it is done.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    [Obsolete("Use UnityWebRequest, a fully featured replacement which is more efficient and has additional features")]
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(),
                postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
            if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
            request.SendWebRequest();
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }

        public string url { get { return request.url; } }
        public bool isDone { get { return request.isDone; } }
        public override bool keepWaiting { get { return !isDone; } }
        public float progress { get { return request.downloadProgress; } }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        public string error
        {
            get
            {
                if (!isDone) return null;
                if (request.isNetworkError) return request.error;
                return request.responseCode >= 400 ? request.responseCode + " " + (request.error ?? "").Replace("HTTP/1.1 " + request.responseCode + " ", "") : null;
            }
        }
        public byte[] bytes { get { return isDone ? request.downloadHandler.data : new byte[0]; } }
        public string text { get { return isDone ? request.downloadHandler.text : ""; } }
        public Dictionary<string, string> responseHeaders { get { return isDone ? request.GetResponseHeaders() ?? new Dictionary<string, string>() : new Dictionary<string, string>(); } }
        public AssetBundle assetBundle { get { return isDone ? AssetBundle.Read(System.IO.Path.GetFileName(url.Split('?')[0]), bytes) : null; } }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (isDone) t.LoadImage(bytes);
                return t;
            }
        }
        public void Dispose() { request.Dispose(); }
    }
}
