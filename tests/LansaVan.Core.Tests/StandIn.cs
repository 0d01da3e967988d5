using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LansaVan.Backend.Stub;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// The backend stand-in, started once in-process on a free port, and what it received.
    /// </summary>
    internal static class StandIn
    {
        private static readonly string OutputPath = Path.Combine(Path.GetTempPath(), $"lansavan-standin-{Guid.NewGuid():N}.jsonl");

        private static readonly Lazy<BackendStandIn> Shared = new Lazy<BackendStandIn>(() =>
        {
            var standIn = new BackendStandIn(AppContext.BaseDirectory, OutputPath);
            standIn.Start();
            return standIn;
        });

        public static BackendStandIn Backend => Shared.Value;

        /// <summary>
        /// A root URL on this machine where nothing listens: the backend is down.
        /// </summary>
        public static string DeadUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            return url;
        }

        /// <summary>
        /// Sets keys of the config that the stand-in answers, until the result is disposed.
        /// </summary>
        public static IDisposable UseConfig(JObject changes)
        {
            return UseData("config.json", changes);
        }

        /// <summary>
        /// Answers these experiments on v2/remoteconfig/experiments, until the result is disposed.
        /// </summary>
        public static IDisposable UseExperiments(params JObject[] experiments)
        {
            return UseData("experiments.json", new JObject { { "version", 7 }, { "experiments", new JArray(experiments) } });
        }

        private static IDisposable UseData(string fileName, JObject changes)
        {
            var path = Path.Combine(AppContext.BaseDirectory, fileName);
            var original = File.ReadAllText(path);
            var data = JObject.Parse(original);
            data.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            File.WriteAllText(path, data.ToString());
            return new Restore(() => File.WriteAllText(path, original));
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }

        /// <summary>
        /// Every request received for this app key, oldest first.
        /// </summary>
        public static List<JObject> Requests(string appKey, string path = null)
        {
            if (!File.Exists(OutputPath))
            {
                return new List<JObject>();
            }

            string text;
            using (var stream = new FileStream(OutputPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            return text.Split('\n').Where(line => line.EndsWith("}") || line.EndsWith("}\r"))
                .Select(JObject.Parse)
                .Where(x => (string)x["appId"] == appKey && (path == null || (string)x["path"] == path))
                .ToList();
        }

        /// <summary>
        /// The events of every report received for this app key.
        /// </summary>
        public static List<JObject> Events(string appKey, string code = null)
        {
            return Requests(appKey, "v2/analytics/report")
                .SelectMany(x => x["body"]["reports"].SelectMany(r => r["packages"]).SelectMany(p => p["events"]))
                .Cast<JObject>()
                .Where(x => code == null || (string)x["code"] == code)
                .ToList();
        }

        /// <summary>
        /// Reads again for up to ten seconds, until what it reads passes the check.
        /// </summary>
        public static async Task<T> WaitFor<T>(Func<T> read, Func<T, bool> check)
        {
            var result = read();
            for (var i = 0; i < 100 && !check(result); i++)
            {
                await Task.Delay(100);
                result = read();
            }

            return result;
        }
    }
}
