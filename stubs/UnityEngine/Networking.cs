// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers): real HTTP through System.Net.Http, and
// file:// URLs or plain paths read from disk. The transfer runs off the main thread; the player loop (or isDone)
// takes in the result on the thread that polls, so the loop is never blocked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream received = new MemoryStream();
        public bool isDone { get; private set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public string error { get; protected set; }

        internal void Receive(byte[] bytes)
        {
            ReceiveContentLengthHeader((ulong)bytes.Length);
            if (bytes.Length > 0) ReceiveData(bytes, bytes.Length);
            CompleteContent();
            isDone = true;
        }
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual bool ReceiveData(byte[] data, int dataLength) { received.Write(data, 0, dataLength); return true; }
        protected virtual void CompleteContent() { }
        protected virtual byte[] GetData() { return received.ToArray(); }
        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data { get { return payload; } }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(() => request.isDone) { }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { MaxAutomaticRedirections = 32, UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly string[] contentHeaders = { "Content-Type", "Content-Encoding", "Content-Language", "Content-Disposition", "Content-MD5", "Content-Range", "Expires", "Last-Modified" };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        Task<Outcome> transfer;
        UnityWebRequestAsyncOperation operation;
        bool finished, disposed;

        class Outcome
        {
            public long code;
            public string error;
            public Result result;
            public byte[] body;
            public Dictionary<string, string> headers;
        }

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }
        // The data is URL-encoded and sent as a form, as Unity does.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var body = Encoding.UTF8.GetBytes(Escape(postData ?? ""));
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" });
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (c < 128 && (char.IsLetterOrDigit(c) || "-_.*".IndexOf(c) >= 0)) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        // Seconds; 0: no limit.
        public int timeout { get; set; }
        // Kept; the body is always sent whole.
        public bool chunkedTransfer { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError { get { return isDone && (result == Result.ConnectionError || result == Result.DataProcessingError); } }
        public bool isHttpError { get { return isDone && result == Result.ProtocolError; } }

        public void SetRequestHeader(string name, string value)
        {
            if (transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            requestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) { return requestHeaders.TryGetValue(name, out var v) ? v : ""; }
        public string GetResponseHeader(string name) { return responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null; }
        public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            result = Result.InProgress;
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var m = method ?? kHttpVerbGET;
            var target = url;
            var headers = requestHeaders.ToList();
            var body = uploadHandler?.data;
            var contentType = uploadHandler?.contentType;
            transfer = Task.Run(() => Run(m, target, headers, body, contentType, cancel.Token));
            return operation = new UnityWebRequestAsyncOperation(this);
        }

        public bool isDone
        {
            get
            {
                if (finished) return true;
                if (transfer == null || !transfer.IsCompleted) return false;
                Finish(transfer.Result);
                return true;
            }
        }

        void Finish(Outcome o)
        {
            finished = true;
            responseCode = o.code;
            responseHeaders = o.headers;
            error = o.error;
            result = o.result;
            if (downloadHandler != null && o.body != null && o.result != Result.ConnectionError)
            {
                try { downloadHandler.Receive(o.body); }
                catch (Exception e) { error = e.Message; result = Result.DataProcessingError; }
                if (result == Result.Success && downloadHandler.error != null) { error = downloadHandler.error; result = Result.DataProcessingError; }
            }
        }

        static bool IsFile(string url, out string path)
        {
            path = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { path = Uri.UnescapeDataString(url.Substring(7)); return true; }
            return !url.Contains("://") && !url.StartsWith("jar:", StringComparison.OrdinalIgnoreCase);
        }

        static async Task<Outcome> Run(string method, string url, List<KeyValuePair<string, string>> headers, byte[] body, string contentType, CancellationToken token)
        {
            if (string.IsNullOrEmpty(url)) return new Outcome { error = "<url> is empty", result = Result.ConnectionError };
            if (IsFile(url, out string path))
            {
                if (method == kHttpVerbPUT || method == kHttpVerbPOST)
                {
                    try { File.WriteAllBytes(path, body ?? new byte[0]); return new Outcome { code = 200, result = Result.Success, body = new byte[0] }; }
                    catch (Exception e) { return new Outcome { error = e.Message, result = Result.ConnectionError }; }
                }
                if (!File.Exists(path)) return new Outcome { error = "Cannot connect to destination host", result = Result.ConnectionError };
                var bytes = await File.ReadAllBytesAsync(path, token);
                return new Outcome { code = 200, result = Result.Success, body = bytes, headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Content-Length", bytes.Length.ToString() } } };
            }
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    message.Content = new ByteArrayContent(body);
                    var type = headers.FirstOrDefault(h => h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).Value ?? contentType ?? "application/octet-stream";
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                foreach (var h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                    if (contentHeaders.Contains(h.Key, StringComparer.OrdinalIgnoreCase)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (var response = await client.SendAsync(message, token))
                {
                    var received = await response.Content.ReadAsByteArrayAsync(token);
                    var all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) all[h.Key] = string.Join(", ", h.Value);
                    long code = (long)response.StatusCode;
                    bool failed = code >= 400;
                    return new Outcome
                    {
                        code = code, body = received, headers = all, result = failed ? Result.ProtocolError : Result.Success,
                        error = failed ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null,
                    };
                }
            }
            catch (OperationCanceledException) { return new Outcome { error = "Request timeout", result = Result.ConnectionError }; }
            catch (HttpRequestException e)
            {
                var refused = e.InnerException is System.Net.Sockets.SocketException s && s.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused;
                return new Outcome { error = refused ? "Cannot connect to destination host" : "Cannot resolve destination host", result = Result.ConnectionError };
            }
            catch (Exception e) { return new Outcome { error = e.Message, result = Result.ConnectionError }; }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (transfer != null && !finished) cancel.Cancel();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}
