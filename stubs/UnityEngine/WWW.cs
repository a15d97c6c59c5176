// Stand-in for UnityEngine.WWW (obsolete in Unity, still used): the same real HTTP and file reads as UnityWebRequest;
// a coroutine that yields it waits until it is done.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    [Obsolete("Use UnityWebRequest, a fully featured replacement which is more efficient and has additional features")]
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, new DownloadHandlerBuffer(), null);
            request.SendWebRequest();
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public bool isDone { get { return request.isDone; } }
        public override bool keepWaiting { get { return !isDone; } }
        // Kept; the transfer runs at the pace the machine gives it.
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
        public string text { get { return isDone ? request.downloadHandler.text : ""; } }
        public AssetBundle assetBundle { get { return isDone ? AssetBundle.Read(System.IO.Path.GetFileName(request.url.Split('?')[0]), request.downloadHandler.data) : null; } }
        // A new texture of the downloaded image each time.
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (isDone) t.LoadImage(request.downloadHandler.data);
                return t;
            }
        }
        public void Dispose() { request.Dispose(); }
    }
}
