// Stand-in for the game's server process: listens on loopback and hands each request to the game's own code on the
// main thread of the stand-in Unity player (static data loaded from the DLC as the client loads it).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DalleNia;
using DLC;
using UnityEngine;

namespace ServerStandIn
{
    public static class Program
    {
        // The process that started the server: when it ends, so does the server.
        [DllImport("libc")]
        static extern int getppid();

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
            string Option(string name, string fallback = null) { return options.TryGetValue(name, out var v) ? v : fallback; }
            string dlcUrl = Option("dlc", string.Empty);
            string apk = Option("apk", dlcUrl.Contains("://") && !dlcUrl.StartsWith("file://") ? null : dlcUrl.Replace("file://", ""));
            if (Option("data") == null || Option("auth") == null || string.IsNullOrEmpty(apk))
            {
                Console.Error.WriteLine("usage: GameServer --data <folder> --auth <sign-in folder> (--dlc <folder> | --apk <folder> [--dlc <url>]) [--dlc-version <n>] [--port <n>]");
                return 2;
            }

            string data = Path.GetFullPath(Option("data"));
            PlayerLoop.dataRoot = Path.Combine(data, "unity");
            if (Directory.Exists(PlayerLoop.dataRoot)) Directory.Delete(PlayerLoop.dataRoot, true);
            int dlcVersion = int.Parse(Option("dlc-version", dlcUrl.Length > 0 ? "1" : "0"));
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "assets"));
            Directory.CreateSymbolicLink(Path.Combine(Application.dataPath, "assets", "DLC"), Path.GetFullPath(apk));
            if (!LoadStaticData(dlcVersion, dlcUrl))
            {
                return 1;
            }

            var server = new Server(data, Option("auth"), dlcUrl, dlcVersion, apk);
            int port = int.Parse(Option("port", "0"));
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("http://127.0.0.1:" + port);

            var requests = new BlockingCollection<HttpListenerContext>();
            new Thread(() => { try { while (true) requests.Add(listener.GetContext()); } catch (HttpListenerException) { } }) { IsBackground = true }.Start();
            int parent = getppid();
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (getppid() == parent)
            {
                if (requests.TryTake(out HttpListenerContext context, 10)) Serve(server, context);
                double now = clock.Elapsed.TotalSeconds;
                PlayerLoop.Frame((float)(now - last));
                last = now;
            }
            listener.Stop();
            return 0;
        }

        // What Startup does: the APK's DLC, the update to the DLC the server hands out, then the StaticData asset.
        static bool LoadStaticData(int version, string url)
        {
            var manager = GlobalLookupManager.Instance;
            manager.OnError += (error, description) => Console.Error.WriteLine("DLC error " + error + ": " + description);
            bool done = false;
            manager.StartCoroutine(Load());
            IEnumerator Load()
            {
                yield return manager.StartCoroutine(manager.Startup());
                yield return manager.StartCoroutine(manager.UpdateDLC(version, url, true));
                string path = ScriptableObject.CreateInstance<StaticData>().ScriptableObjectPath;
                var entry = manager.globalData == null ? null : manager.globalData.GUIDS.Values.FirstOrDefault(g => g.path == path);
                if (entry != null) yield return manager.StartCoroutine(StaticData.PerformLoad(new StaticDataRef { guid = entry.key }));
                done = true;
            }
            PlayerLoop.RunUntil(() => done || manager.error != GlobalLookupManager.DLCError.None, 120);
            if (StaticData.Instance != null) return true;
            Console.Error.WriteLine("No StaticData in the DLC");
            return false;
        }

        static void Serve(Server server, HttpListenerContext context)
        {
            var request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            int status;
            string reply;
            ulong? next;
            try
            {
                status = server.Answer(request.HttpMethod, request.Url.AbsolutePath, name => request.Headers[name], body, out reply, out next);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                status = 500;
                reply = e.Message;
                next = null;
            }
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.Headers["Date"] = DateTime.UtcNow.ToString("r");
            if (next.HasValue) response.Headers["NextRequestNumber"] = next.Value.ToString();
            byte[] bytes = Encoding.UTF8.GetBytes(reply ?? string.Empty);
            if ((request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
            {
                var packed = new MemoryStream();
                using (var gzip = new GZipStream(packed, CompressionLevel.Fastest)) gzip.Write(bytes, 0, bytes.Length);
                bytes = packed.ToArray();
                response.Headers["Content-Encoding"] = "gzip";
            }
            response.ContentLength64 = bytes.Length;
            try { response.OutputStream.Write(bytes, 0, bytes.Length); response.Close(); }
            catch (Exception e) { Console.Error.WriteLine(e.Message); }
        }
    }
}
