using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DalleNia;
using Newtonsoft.Json.Linq;
using RentaLia.BI;
using RentaLia.BI.Endpoints;
using UnityCommon;
using UnityEngine;
using Xunit;

namespace Game.Tests.Metrics
{
    using Metrics = RentaLia.BI.Metrics;

    // The metrics system started as Startup.InitMetrics starts it, its endpoint on loopback named by server.txt.
    public sealed class MetricsEndpoint : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public class Request { public DateTime at; public int status; public string path; public JObject batch; }

        readonly List<Request> requests = new List<Request>();
        readonly string persistentDataPath, dataRoot;
        public int failures;

        public MetricsEndpoint()
        {
            PlayerLoop.Reset();
            PlayerLoop.dataRoot = dataRoot = Path.Combine(Path.GetTempPath(), "metrics-tests-" + Guid.NewGuid().ToString("N"));
            int port = Host.FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "server.txt"), "metrics=http://127.0.0.1:" + port + "/\n");
            ServerSettings.CheckOverride();
            persistentDataPath = Application.persistentDataPath;
            Metrics.SetDeviceInformation(DeviceInfo.Platform, DeviceInfo.OSVersion, DeviceInfo.Model, Application.version,
                Application.identifier, DeviceInfo.Language, DeviceInfo.IDs);
            Metrics.Init(string.Empty, new HTTPMetricsEndpoint(Metrics.ArtemisEndpoint("dallenia")), new JObject(), null);
            Metrics.GiveDataTrackingConsent(true);
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var batch = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                lock (requests)
                {
                    context.Response.StatusCode = failures > 0 ? 500 : 200;
                    if (failures > 0) failures--;
                    requests.Add(new Request { at = DateTime.Now, status = context.Response.StatusCode, path = context.Request.Url.AbsolutePath, batch = batch });
                }
                context.Response.Close();
            }
        }

        public List<Request> Attempts(string eventName)
        {
            lock (requests) return requests.Where(r => r.batch["events"].Any(e => (string)e["event"] == eventName)).ToList();
        }

        public bool Delivered(string eventName) { return Attempts(eventName).Any(r => r.status == 200); }

        public string QueueFile(MetricsPriority priority) { return persistentDataPath + "/metrics_" + priority + "_priority.q"; }

        // A queue file is drained when the read offset at its head has reached its end.
        public bool Drained(MetricsPriority priority)
        {
            using (var reader = new BinaryReader(new FileStream(QueueFile(priority), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadInt64() == reader.BaseStream.Length;
        }

        // The metrics system is started once per process (Metrics.Init): it is left running, as the game that starts later
        // in this process expects it.
        public void Dispose()
        {
            Metrics.Stop();
            listener.Close();
            PlayerLoop.Reset();
            Directory.Delete(dataRoot, true);
            Metrics.Start();
        }
    }

    public class MetricsTests : IClassFixture<MetricsEndpoint>
    {
        readonly MetricsEndpoint endpoint;

        public MetricsTests(MetricsEndpoint endpoint) { this.endpoint = endpoint; }

        [Fact]
        public void AnEventIsWrittenToItsQueueFileAndSentInABatchToTheEndpoint()
        {
            Assert.True(Metrics.LogEvent("test_sent", "step", (JToken)"one"));

            Assert.True(PlayerLoop.RunUntil(() => endpoint.Delivered("test_sent") && endpoint.Drained(MetricsPriority.Normal), 20));
            var request = endpoint.Attempts("test_sent").Single();
            Assert.Equal("/dallenia", request.path);
            Assert.Equal("one", (string)request.batch["events"].Single(e => (string)e["event"] == "test_sent")["data"]["step"]);
            Assert.Equal("en", (string)request.batch["device_info"]["lang"]);
            Assert.Contains("test_sent", File.ReadAllText(endpoint.QueueFile(MetricsPriority.Normal)));
        }

        [Fact]
        public void ABatchTheEndpointRefusesStaysQueuedAndIsSentAgainAfterABackoff()
        {
            endpoint.failures = 1;
            Metrics.LogEvent("test_retried", "step", (JToken)"two");

            Assert.True(PlayerLoop.RunUntil(() => endpoint.Delivered("test_retried"), 30));
            var attempts = endpoint.Attempts("test_retried");
            Assert.Equal(new[] { 500, 200 }, attempts.Select(a => a.status));
            Assert.True(attempts[1].at - attempts[0].at >= TimeSpan.FromSeconds(3));
        }

        [Fact]
        public void TheHigherPriorityQueueIsSentFirst()
        {
            Metrics.LogEvent("test_low", "step", (JToken)"low", MetricsPriority.Low);
            Metrics.LogEvent("test_high", "step", (JToken)"high", MetricsPriority.High);

            Assert.True(PlayerLoop.RunUntil(() => endpoint.Delivered("test_low") && endpoint.Delivered("test_high"), 20));
            Assert.True(endpoint.Attempts("test_high")[0].at <= endpoint.Attempts("test_low")[0].at);
        }
    }

    public class MetricsFileQueueTests
    {
        [Fact]
        public void TheQueueFileKeepsUnsentEventsAcrossARestartAndDropsSentOnesWhenItCompacts()
        {
            string path = Path.Combine(Path.GetTempPath(), "metrics-queue-" + Guid.NewGuid().ToString("N") + ".q");
            var queue = new MetricsFileQueue(path, 50);
            Assert.Equal(3, queue.Enqueue(new List<string> { "{\"a\":1}", "{\"b\":2}", "{\"c\":3}" }, 16));

            var sent = queue.Peek(20);
            Assert.Equal("[{\"a\":1},{\"b\":2}]", sent.stringValue);
            queue.Dequeue(sent);
            Assert.Equal(2, queue.Enqueue(new List<string> { "{\"d\":4}", "{\"e\":5}" }, 16));

            Assert.True(new FileInfo(path).Length <= 50);
            var reopened = new MetricsFileQueue(path, 50);
            Assert.Equal("[{\"c\":3},{\"d\":4},{\"e\":5}]", reopened.Peek(1000).stringValue);
            File.Delete(path);
        }
    }
}
