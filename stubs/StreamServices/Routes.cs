// Stand-in HTTP side of the platforms and services (no original): dispatches by path, and serves the
// analytics service, the loyalty service and the avatar and ad images.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace StreamServices
{
    /// <summary>A request as the handlers see it.</summary>
    public class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public string Body;

        public int Number(string name, int fallback)
        {
            return int.TryParse(Query[name], out int value) ? value : fallback;
        }
    }

    /// <summary>An answer: JSON, or image bytes.</summary>
    public class Reply
    {
        public int Status = 200;
        public JToken Json;
        public byte[] Image;

        public static Reply Of(JToken json) => new Reply { Json = json };
        public static Reply Error(int status, string message) => new Reply { Status = status, Json = new JObject { { "status", status }, { "message", message } } };
    }

    public static class Routes
    {
        public static void Handle(HttpRequestEventArgs e)
        {
            string body;
            using (var reader = new StreamReader(e.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var request = new Request
            {
                Method = e.Request.HttpMethod,
                Path = e.Request.Url.AbsolutePath,
                Query = e.Request.QueryString,
                Headers = e.Request.Headers,
                Body = body,
            };
            Reply reply;
            try
            {
                reply = Dispatch(request) ?? Reply.Error(404, "not found");
            }
            catch (JsonException ex)
            {
                reply = Reply.Error(400, "bad request: " + ex.Message);
            }
            Console.WriteLine($"[Routes] {request.Method} {e.Request.Url.PathAndQuery} -> {reply.Status}");

            byte[] bytes = reply.Image ?? Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None));
            e.Response.StatusCode = reply.Status;
            e.Response.ContentType = reply.Image != null ? "image/png" : "application/json";
            e.Response.ContentLength64 = bytes.Length;
            e.Response.OutputStream.Write(bytes, 0, bytes.Length);
            e.Response.Close();
        }

        private static Reply Dispatch(Request request)
        {
            string path = request.Path;
            if (path.StartsWith("/helix/"))
            {
                return Helix.Handle(request, path.Substring("/helix/".Length));
            }
            if (path.StartsWith("/api/v1/"))
            {
                return MixerRest.Handle(request, path.Substring("/api/v1/".Length));
            }
            if (path == "/v1/analytics/store" && request.Method == "POST")
            {
                return Analytics.Store(request);
            }
            if (path.StartsWith("/loyalty/v1/"))
            {
                return Loyalty.Handle(request, path.Substring("/loyalty/v1/".Length));
            }
            if (path.StartsWith("/avatars/") && Fixture.Users().Any(u => "/avatars/" + u.avatar == path))
            {
                // Every known avatar path gets the same picture here, where a real image host
                // serves each user's own image.
                return new Reply { Image = Image("avatar.png") };
            }
            if (path.StartsWith("/ads/") && path.EndsWith(".png"))
            {
                return new Reply { Image = Image("ad.png") };
            }
            return null;
        }

        private static byte[] Image(string file)
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", file));
        }
    }

    /// <summary>The analytics service: keeps and shows every event posted to /v1/analytics/store.</summary>
    public static class Analytics
    {
        private static readonly List<JObject> events = new List<JObject>();

        public static Reply Store(Request request)
        {
            var posted = JObject.Parse(request.Body);
            lock (events)
            {
                events.Add(posted);
            }
            Console.WriteLine($"[Analytics] {posted["event"]} from {posted["userid"]}: {posted["payload"]?.ToString(Formatting.None)}");
            return Reply.Of(new JObject { { "status", "success" } });
        }
    }

    /// <summary>
    /// The loyalty service: a posted game result earns points (highscore: the last of n places 10, each
    /// place above 10 more; team: winners 20, losers 5), kept per stream ("t" or "m" and the channel owner's
    /// id, by the SB-Platform header); /fetch sums them per player, optionally between two unix times.
    /// </summary>
    public static class Loyalty
    {
        private class Entry
        {
            public string stream;
            public long time;
            public string id;
            public string name;
            public string avatar;
            public int points;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        public static Reply Handle(Request request, string route)
        {
            if (route == "add" && request.Method == "POST")
            {
                return Add(request);
            }
            if (route == "fetch" && request.Method == "GET")
            {
                return Fetch(request);
            }
            return null;
        }

        private static Reply Add(Request request)
        {
            if (!Fixture.Authorized(request.Headers["Authorization"]))
            {
                return Reply.Error(401, "invalid token");
            }
            string prefix = request.Headers["SB-Platform"] == "twitch" ? "t" : request.Headers["SB-Platform"] == "mixer" ? "m" : null;
            if (prefix == null)
            {
                return Reply.Error(400, "unknown platform");
            }
            var report = JObject.Parse(request.Body);
            var awarded = new List<(JToken player, int points)>();
            switch ((string)report["gameType"])
            {
                case "highscore":
                    var ranking = (JArray)report["result"];
                    awarded.AddRange(ranking.Select((player, place) => (player, (ranking.Count - place) * 10)));
                    break;
                case "team":
                    awarded.AddRange(report["result"]["winnerTeam"].Select(player => (player, 20)));
                    awarded.AddRange(report["result"]["loserTeam"].Select(player => (player, 5)));
                    break;
                default:
                    return Reply.Of(new JObject { { "status", "error" }, { "message", "unknown gameType" } });
            }

            var data = new JArray();
            lock (entries)
            {
                foreach (var (player, points) in awarded)
                {
                    entries.Add(new Entry
                    {
                        stream = prefix + Fixture.Owner.id,
                        time = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        id = (string)player["userId"],
                        name = (string)player["userName"],
                        avatar = (string)player["userAvatar"],
                        points = points,
                    });
                    data.Add(new JObject { { "userId", player["userId"] }, { "userName", player["userName"] }, { "points", points } });
                }
            }
            Console.WriteLine($"[Loyalty] {report["game"]} {report["gameType"]}: {data.ToString(Formatting.None)}");
            return Reply.Of(new JObject { { "status", "success" }, { "data", data } });
        }

        private static Reply Fetch(Request request)
        {
            string stream = request.Query["streamid"];
            if (string.IsNullOrEmpty(stream))
            {
                return Reply.Error(400, "streamid missing");
            }
            long from = long.TryParse(request.Query["from"], out long f) ? f : long.MinValue;
            long to = long.TryParse(request.Query["to"], out long t) ? t : long.MaxValue;
            List<Entry> found;
            lock (entries)
            {
                found = entries.Where(e => e.stream == stream && e.time >= from && e.time <= to).ToList();
            }
            var table = found.GroupBy(e => e.id)
                .Select(g => new JObject
                {
                    { "playerId", g.Key },
                    { "playerName", g.Last().name },
                    { "playerAvatar", g.Last().avatar },
                    { "points", g.Sum(e => e.points) },
                })
                .OrderByDescending(o => (int)o["points"]);
            return Reply.Of(new JObject { { "status", "success" }, { "data", new JArray(table) } });
        }
    }
}
