// Stand-in for the game's servers: one in-process HTTP server on 127.0.0.1 that answers every URL
// the scripts call (WWW sends them all here once Start has set STANDIN_SERVER_URL): player pull and
// push, statistics submit, purchase ping and validation (valid only for a purchase the store
// stand-in made), the banner feed, pictures and tracking, the banner and ad configs. What it serves
// comes from what was stored or set; tests read what it got. Host.Reset drops the data, not the server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace StandIn
{
    public static class Server
    {
        private static readonly object _lock = new object();
        private static HttpListener _listener;
        private static readonly Dictionary<string, JObject> _players = new Dictionary<string, JObject>();
        private static readonly Dictionary<string, List<BannerEntry>> _banners = new Dictionary<string, List<BannerEntry>>();
        private static readonly List<ServerRequest> _requests = new List<ServerRequest>();
        private static readonly List<JObject> _statistics = new List<JObject>();
        private static readonly List<TrackingHit> _hits = new List<TrackingHit>();
        private static readonly List<Validation> _validations = new List<Validation>();
        private static string _bannerConfig;
        private static string _adConfig;
        /// <summary>The base URL while running (http://127.0.0.1:port), else null.</summary>
        private static string _url;

        static Server()
        {
            Engine.Resetting += Reset;
            Reset();
        }

        /// <summary>Starts the server on a free port (once) and points WWW at it.</summary>
        public static void Start()
        {
            lock (_lock)
            {
                if (_listener != null) return;
                for (int attempt = 0; ; attempt++)
                {
                    var url = "http://127.0.0.1:" + FreePort();
                    var listener = new HttpListener();
                    listener.Prefixes.Add(url + "/");
                    try
                    {
                        listener.Start();
                    }
                    catch (HttpListenerException) when (attempt < 5)
                    {
                        continue;
                    }
                    _listener = listener;
                    _url = url;
                    Environment.SetEnvironmentVariable("STANDIN_SERVER_URL", url);
                    Task.Run(() => Listen(listener));
                    return;
                }
            }
        }

        /// <summary>Stops the server; WWW goes back to the scripts' own hosts.</summary>
        public static void Stop()
        {
            lock (_lock)
            {
                if (_listener == null) return;
                Environment.SetEnvironmentVariable("STANDIN_SERVER_URL", null);
                _listener.Close();
                _listener = null;
                _url = null;
            }
        }

        /// <summary>What banner_config.json holds (served at any path ending so); null answers 404.</summary>
        public static string BannerConfig
        {
            get { lock (_lock) return _bannerConfig; }
            set { lock (_lock) _bannerConfig = value; }
        }

        /// <summary>What appodeal_config_v2.json holds (served at any path ending so); null answers 404.</summary>
        public static string AdConfig
        {
            get { lock (_lock) return _adConfig; }
            set { lock (_lock) _adConfig = value; }
        }

        /// <summary>The banners of a zone's feed, each with a picture the server makes; none gives an empty feed.</summary>
        public static void SetBanners(string zoneId, params (string id, string clickUrl)[] banners)
        {
            var entries = banners.Select(b => new BannerEntry { Id = b.id, ClickUrl = b.clickUrl, Png = Picture(zoneId + "-" + b.id) }).ToList();
            lock (_lock) _banners[zoneId] = entries;
        }

        /// <summary>Stores a player's data as a push would, for a pull to return.</summary>
        public static void SetPlayerData(string platformId, string dataJson)
        {
            var player = new JObject { ["platformType"] = "ANDROID", ["platformId"] = platformId, ["data"] = JObject.Parse(dataJson) };
            lock (_lock) _players[platformId] = player;
        }

        /// <summary>The data last pushed for this player (a copy), or null.</summary>
        public static JObject PlayerData(string platformId)
        {
            lock (_lock) return _players.TryGetValue(platformId, out var p) ? (JObject)p["data"].DeepClone() : null;
        }

        /// <summary>Every request the server got, in order.</summary>
        public static IReadOnlyList<ServerRequest> Requests { get { lock (_lock) return _requests.ToList(); } }

        /// <summary>Each statistics batch submitted ({"clientTimestamp", "entries"}), in order.</summary>
        public static IReadOnlyList<JObject> StatisticsBatches { get { lock (_lock) return _statistics.Select(s => (JObject)s.DeepClone()).ToList(); } }

        /// <summary>Banner impressions ("show") and clicks ("click") tracked, in order.</summary>
        public static IReadOnlyList<TrackingHit> TrackingHits { get { lock (_lock) return _hits.ToList(); } }

        /// <summary>Purchase validation requests and the answers given, in order.</summary>
        public static IReadOnlyList<Validation> Validations { get { lock (_lock) return _validations.ToList(); } }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var host = request.Headers["X-Original-Host"];
                lock (_lock) _requests.Add(new ServerRequest(request.RawUrl));
                var path = request.RawUrl.Split('?')[0];
                reply = Route(path, request.QueryString, body, host != null ? "http://" + host : _url);
            }
            catch (Exception e)
            {
                reply = new Reply(500, "text/plain", e.Message);
            }
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private static Reply Route(string path, System.Collections.Specialized.NameValueCollection query, string body, string origin)
        {
            if (path == "/mobile/web/index.php" && query["r"] == "player/pull") return Pull(body);
            if (path == "/mobile/web/index.php" && query["r"] == "player/push") return Push(body);
            if (path == "/api/submit/") return Submit(body);
            if (path == "/api/ping") return Json(200, new JObject { ["success"] = true });
            var m = Regex.Match(path, "^/api/apps/[^/]*/products/([^/]+)/transactions/validate$");
            if (m.Success) return Validate(Uri.UnescapeDataString(m.Groups[1].Value), body);
            if (path == "/www/delivery/jzbl.php") return Feed(query["zoneid"] ?? "", origin);
            m = Regex.Match(path, "^/standin/banners/([^/]+)\\.png$");
            if (m.Success) return BannerPicture(Uri.UnescapeDataString(m.Groups[1].Value));
            m = Regex.Match(path, "^/standin/banners/([^/]+)/(show|click)$");
            if (m.Success) return Track(Uri.UnescapeDataString(m.Groups[1].Value), m.Groups[2].Value);
            if (path.EndsWith("/banner_config.json")) return Config(BannerConfig);
            if (path.EndsWith("/appodeal_config_v2.json")) return Config(AdConfig);
            return new Reply(404, "text/plain", "Not found");
        }

        // Player progress: {"player":{"platformType","platformId","data"}}; pull answers the stored
        // player or error 105 (not found), push stores it.
        private static Reply Pull(string body)
        {
            var id = (string)ParseObject(body)?["player"]?["platformId"];
            if (string.IsNullOrEmpty(id)) return PlayerError(400, 100, "platformId is required");
            lock (_lock)
            {
                if (!_players.TryGetValue(id, out var player)) return PlayerError(200, 105, "Player not found");
                return Json(200, new JObject { ["status"] = "success", ["response"] = new JObject { ["player"] = player.DeepClone() } });
            }
        }

        private static Reply Push(string body)
        {
            var player = ParseObject(body)?["player"] as JObject;
            var id = (string)player?["platformId"];
            if (string.IsNullOrEmpty(id) || !(player["data"] is JObject)) return PlayerError(400, 100, "platformId and data are required");
            lock (_lock) _players[id] = player;
            return Json(200, new JObject { ["status"] = "success", ["response"] = new JObject { ["player"] = player.DeepClone() } });
        }

        private static Reply PlayerError(int status, int code, string message)
        {
            return Json(status, new JObject { ["status"] = "error", ["response"] = new JObject { ["code"] = code, ["message"] = message } });
        }

        private static Reply Submit(string body)
        {
            var batch = ParseObject(body);
            if (batch == null || !(batch["entries"] is JArray)) return Json(400, new JObject { ["success"] = false, ["error_msg"] = "entries are required" });
            lock (_lock) _statistics.Add(batch);
            return Json(200, new JObject { ["success"] = true });
        }

        private static Reply Validate(string product, string body)
        {
            var token = ParseObject(body)?["purchase_token"]?.ToString();
            if (string.IsNullOrEmpty(token)) return Json(400, new JObject { ["success"] = false, ["error_msg"] = "purchase_token is required" });
            bool valid = Store.IsValidToken(product, token);
            lock (_lock) _validations.Add(new Validation(valid));
            var answer = new JObject { ["success"] = true, ["valid"] = valid };
            if (!valid) answer["error_msg"] = "Unknown purchase token for product " + product;
            return Json(200, answer);
        }

        // The banner URLs name the host the feed was asked from (WWW sends them back here too).
        private static Reply Feed(string zoneId, string origin)
        {
            var feed = new JArray();
            lock (_lock)
                if (_banners.TryGetValue(zoneId, out var entries))
                    foreach (var b in entries)
                    {
                        var key = origin + "/standin/banners/" + Uri.EscapeDataString(zoneId + "-" + b.Id);
                        feed.Add(new JObject
                        {
                            ["bid"] = b.Id,
                            ["pic"] = key + ".png",
                            ["curl"] = b.ClickUrl,
                            ["turl"] = key + "/click",
                            ["surl"] = key + "/show"
                        });
                    }
            return Json(200, feed);
        }

        private static Reply BannerPicture(string key)
        {
            var banner = FindBanner(key);
            return banner == null ? new Reply(404, "text/plain", "Not found") : new Reply(200, "image/png", banner.Png);
        }

        private static Reply Track(string key, string kind)
        {
            lock (_lock)
            {
                var zone = _banners.Keys.FirstOrDefault(z => _banners[z].Any(b => z + "-" + b.Id == key));
                if (zone == null) return new Reply(404, "text/plain", "Not found");
                _hits.Add(new TrackingHit(kind, zone, key.Substring(zone.Length + 1)));
            }
            return new Reply(200, "image/gif", "");
        }

        private static BannerEntry FindBanner(string key)
        {
            lock (_lock) return _banners.SelectMany(z => z.Value.Where(b => z.Key + "-" + b.Id == key)).FirstOrDefault();
        }

        private static Reply Config(string json)
        {
            return json == null ? new Reply(404, "text/plain", "Not found") : new Reply(200, "application/json", json);
        }

        private static JObject ParseObject(string body)
        {
            try
            {
                return JToken.Parse(body) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static Reply Json(int status, JToken json) { return new Reply(status, "application/json", json.ToString(Formatting.None)); }

        /// <summary>A 320x50 PNG in a colour that depends on the banner, with a lighter band across it.</summary>
        private static byte[] Picture(string key)
        {
            var hash = key.Aggregate(17, (h, c) => h * 31 + c) & 0xFFFFFF;
            var colour = new Color32((byte)(hash >> 16), (byte)(hash >> 8), (byte)hash, 255);
            var band = new Color32((byte)(colour.r / 2 + 128), (byte)(colour.g / 2 + 128), (byte)(colour.b / 2 + 128), 255);
            var texture = new Texture2D(320, 50);
            var pixels = new Color32[320 * 50];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = (i / 320) is >= 20 and < 30 ? band : colour;
            texture.SetPixels32(pixels);
            return texture.EncodeToPNG();
        }

        private static void Reset()
        {
            var defaultBanner = new BannerEntry { Id = "1", ClickUrl = "https://store.example/apps/details?id=com.example.othergame", Png = Picture("4-1") };
            lock (_lock)
            {
                _players.Clear();
                _requests.Clear();
                _statistics.Clear();
                _hits.Clear();
                _validations.Clear();
                _banners.Clear();
                _banners["4"] = new List<BannerEntry> { defaultBanner };
                _bannerConfig = "{\"show_banner_interval\":5,\"enabled\":\"true\"}";
                _adConfig = "{\"show_video_interval\":10,\"show_interstitial_interval\":3,\"show_first\":\"true\"}";
            }
        }

        private class BannerEntry
        {
            public string Id;
            public string ClickUrl;
            public byte[] Png;
        }

        private class Reply
        {
            public Reply(int status, string contentType, byte[] body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }

            public Reply(int status, string contentType, string body) : this(status, contentType, Encoding.UTF8.GetBytes(body)) { }

            public int Status;
            public string ContentType;
            public byte[] Body;
        }
    }

    /// <summary>A request the server stand-in got: its path and query.</summary>
    public sealed record ServerRequest(string Url);

    /// <summary>A banner tracking request: Kind "show" (impression) or "click".</summary>
    public sealed record TrackingHit(string Kind, string ZoneId, string BannerId);

    /// <summary>A purchase validation request: whether the server found the token valid.</summary>
    public sealed record Validation(bool Valid);
}
