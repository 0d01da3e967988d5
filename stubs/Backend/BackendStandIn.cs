// Stand-in for the analytics backend, which can't be had here: it answers the core's requests on
// 127.0.0.1 from its two data files and its own clock, and writes each request it gets to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZstdNet;

namespace LansaVan.Backend.Stub
{
    /// <summary>
    /// The analytics backend's endpoints on http://127.0.0.1:port/. Each POST is decoded (zstd
    /// body, Base64 identifier headers) and written as one JSON line to the output file.
    /// </summary>
    public sealed class BackendStandIn : IDisposable
    {
        /// <summary>The status that the core reads as a valid receipt.</summary>
        public const int PaymentValid = 0;

        /// <summary>The status that the core reads as an invalid receipt: the stand-in's answer.</summary>
        public const int PaymentInvalid = 1;

        private static readonly string[] IdentifierHeaders =
            { "DeviceId", "PreviousDeviceId", "UserId", "PreviousUserId", "LansavanId", "CrossPlatformLansavanId", "LansavanIdTimestamp" };

        private readonly string dataFolder;
        private readonly string outputPath;
        private readonly object sync = new object();
        private readonly Dictionary<string, long> backendIds = new Dictionary<string, long>();
        private HttpListener listener;
        private int paymentStatus = PaymentInvalid;
        private string verificationResult = "not valid";

        /// <param name="dataFolder">Holds config.json and experiments.json.</param>
        /// <param name="outputPath">Each request received is appended to it as one line.</param>
        public BackendStandIn(string dataFolder, string outputPath)
        {
            this.dataFolder = dataFolder;
            this.outputPath = outputPath;
        }

        public string Url { get; private set; }

        /// <summary>
        /// Starts listening on 127.0.0.1 only; port 0 takes a free one. Returns the root URL.
        /// </summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Url = $"http://127.0.0.1:{port}";
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
            return Url;
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// For a test's own call only: the answer that v2/verify/payment gives from now on.
        /// </summary>
        public void SetPaymentAnswer(int status, string result)
        {
            paymentStatus = status;
            verificationResult = result;
        }

        private async Task Serve()
        {
            var current = listener;
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            int status;
            byte[] body;
            try
            {
                var headers = DecodeHeaders(request);
                if (request.HttpMethod == "GET" && path == "fwlink")
                {
                    status = 200;
                    body = Certificate(request.QueryString["cid"]);
                }
                else if (request.HttpMethod == "POST" && Endpoints.Contains(path))
                {
                    var json = DecodeBody(request);
                    Write(new JObject { { "path", path }, { "appId", request.QueryString["appId"] }, { "headers", headers }, { "body", json } });
                    status = 200;
                    body = Encoding.UTF8.GetBytes(Reply(path, headers, json).ToString(Formatting.None));
                }
                else
                {
                    status = 404;
                    body = Error("Not Found", $"{request.HttpMethod} /{path} is not served.");
                }
            }
            catch (Exception e)
            {
                status = 400;
                body = Error("Bad Request", e.Message);
            }

            context.Response.StatusCode = status;
            context.Response.ContentType = path == "fwlink" && status == 200 ? "application/octet-stream" : "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static readonly string[] Endpoints =
        {
            "v2/analytics/config", "v2/analytics/identification", "v2/analytics/report",
            "v2/remoteconfig/experiments", "v2/remoteconfig/offer", "v2/verify/payment"
        };

        private JObject Reply(string path, JObject headers, JObject json)
        {
            switch (path)
            {
                case "v2/analytics/config":
                    var config = ReadData("config.json");
                    config["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    return config;
                case "v2/analytics/identification":
                    var deviceId = (string)headers["DeviceId"];
                    var userId = (string)headers["UserId"] ?? deviceId;
                    return new JObject
                    {
                        { "lansavanId", BackendId("device:" + deviceId) },
                        { "crossPlatformLansavanId", BackendId("user:" + userId) },
                        { "lansavanIdTimestamp", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }
                    };
                case "v2/remoteconfig/experiments":
                    return ReadData("experiments.json");
                case "v2/remoteconfig/offer":
                    return new JObject { { "involvedExperiments", Offer((string)headers["DeviceId"], json) } };
                case "v2/verify/payment":
                    return new JObject { { "status", paymentStatus }, { "verificationResult", verificationResult } };
                default:
                    return new JObject();
            }
        }

        /// <summary>
        /// For each suitable experiment sent that the data file holds, the group that this device
        /// is put in: always the same one for the same device.
        /// </summary>
        private JArray Offer(string deviceId, JObject json)
        {
            var experiments = ReadData("experiments.json")["experiments"].Children<JObject>().ToList();
            var involved = new JArray();
            foreach (var id in json["suitableExperiments"].Values<long>())
            {
                var experiment = experiments.FirstOrDefault(x => (long)x["id"] == id);
                var groups = experiment?["parameters"]?.First?["values"]?.Children<JProperty>().Select(x => x.Name).ToList();
                if (groups == null || groups.Count == 0)
                {
                    continue;
                }

                var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{deviceId}:{id}"));
                involved.Add(new JObject { { "id", id }, { "group", groups[hash[0] % groups.Count] } });
            }

            return involved;
        }

        private long BackendId(string key)
        {
            lock (sync)
            {
                if (!backendIds.TryGetValue(key, out var id))
                {
                    id = 1000 + backendIds.Count + 1;
                    backendIds[key] = id;
                }

                return id;
            }
        }

        /// <summary>
        /// Some certificate bytes for the id: a PEM-like text block made from it.
        /// </summary>
        private static byte[] Certificate(string certificateId)
        {
            var digest = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(certificateId ?? string.Empty)));
            return Encoding.ASCII.GetBytes($"-----BEGIN CERTIFICATE-----\n{digest}\n-----END CERTIFICATE-----\n");
        }

        private static JObject DecodeHeaders(HttpListenerRequest request)
        {
            var base64 = request.Headers["X-Id-Encoding"] == "base64";
            var headers = new JObject();
            foreach (var name in IdentifierHeaders)
            {
                var value = request.Headers[name];
                if (value != null)
                {
                    var isText = name == "DeviceId" || name == "PreviousDeviceId" || name == "UserId" || name == "PreviousUserId";
                    headers[name] = base64 && isText ? Encoding.UTF8.GetString(Convert.FromBase64String(value)) : value;
                }
            }

            return headers;
        }

        private static JObject DecodeBody(HttpListenerRequest request)
        {
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                bytes = memory.ToArray();
            }

            if (request.ContentType != null && request.ContentType.StartsWith("application/zstd"))
            {
                using (var decompressor = new Decompressor())
                {
                    bytes = decompressor.Unwrap(bytes);
                }
            }

            return JObject.Parse(Encoding.UTF8.GetString(bytes));
        }

        private JObject ReadData(string fileName)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, fileName)));
        }

        private void Write(JObject line)
        {
            lock (sync)
            {
                File.AppendAllText(outputPath, line.ToString(Formatting.None) + Environment.NewLine);
            }
        }

        private static byte[] Error(string title, string detail)
        {
            return Encoding.UTF8.GetBytes(new JObject { { "title", title }, { "detail", detail } }.ToString(Formatting.None));
        }
    }
}
