// Stand-in Mixer (no original): the REST API routes, the chat websocket and the constellation websocket that
// the code calls, served from the fixture.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StreamServices
{
    /// <summary>
    /// REST: the chat endpoint and authkey (an authkey only for the fixture's token as bearer), user search,
    /// the channel, a user's relationship to it, and its subscribers and moderators (paged with page and limit).
    /// </summary>
    public static class MixerRest
    {
        private static readonly HashSet<string> authkeys = new HashSet<string>();

        public static bool IsAuthkey(string key)
        {
            lock (authkeys)
            {
                return key != null && authkeys.Contains(key);
            }
        }

        public static Reply Handle(Request request, string route)
        {
            string[] parts = route.Split('/');
            if (route == "users/search")
            {
                string query = request.Query["query"] ?? string.Empty;
                var found = Fixture.Users()
                    .Where(u => u.name.StartsWith(query, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(u => u.name.Length)
                    .Select(u => new JObject { { "id", u.id }, { "username", u.name }, { "avatarUrl", u.AvatarUrl } });
                return Reply.Of(new JArray(found));
            }
            // Only the fixture's one channel exists here. Any other channel id, or a first segment
            // other than chats or channels, gives 404 "Channel not found", whereas the live Mixer
            // API served every channel.
            if (parts.Length < 2 || parts[1] != Fixture.Stream.id.ToString() || (parts[0] != "chats" && parts[0] != "channels"))
            {
                return Reply.Error(404, "Channel not found.");
            }
            if (parts[0] == "chats")
            {
                var chat = new JObject { { "endpoints", new JArray(Fixture.BaseUrl.Replace("http://", "ws://") + "/mixer/chat") } };
                // An authkey is handed out only when the Authorization header is exactly "Bearer "
                // plus the fixture's token. Without that header the reply carries only the
                // endpoints, so that client cannot pass the chat auth method here.
                if (Fixture.Authorized(request.Headers["Authorization"]))
                {
                    string key = Guid.NewGuid().ToString("N");
                    lock (authkeys)
                    {
                        authkeys.Add(key);
                    }
                    chat["authkey"] = key;
                }
                return Reply.Of(chat);
            }
            var members = Fixture.Users().Where(u => u.subscriber.HasValue || u.moderator.HasValue);
            switch (string.Join("/", parts.Skip(2)))
            {
                case "":
                    var owner = Fixture.Owner;
                    return Reply.Of(new JObject
                    {
                        { "id", Fixture.Stream.id }, { "userId", owner.id }, { "token", owner.name }, { "online", Fixture.Stream.live },
                        { "viewersCurrent", Fixture.Stream.viewers }, { "numFollowers", Fixture.Users().Count(u => u.follows.HasValue) },
                    });
                case "relationship":
                    var user = Fixture.FindId(request.Query["user"]);
                    if (user == null)
                    {
                        return Reply.Error(404, "User not found.");
                    }
                    return Reply.Of(new JObject { { "status", new JObject { { "roles", new JArray(Roles(user)) }, { "follows", Follows(user) } } } });
                case "users":
                    string name = (request.Query["where"] ?? string.Empty).Replace("username:eq:", "");
                    return Reply.Of(new JArray(members.Where(u => string.Equals(u.name, name, StringComparison.OrdinalIgnoreCase)).Select(Member)));
                case "users/subscriber":
                    return Paged(request, members.Where(u => u.subscriber.HasValue));
                case "users/mod":
                    return Paged(request, members.Where(u => u.moderator.HasValue));
            }
            return null;
        }

        public static IEnumerable<string> Roles(Fixture.Viewer user)
        {
            yield return "User";
            if (user.subscriber.HasValue)
            {
                yield return "Subscriber";
            }
            if (user.moderator.HasValue)
            {
                yield return "Mod";
            }
            if (user.id == Fixture.Owner.id)
            {
                yield return "Owner";
            }
        }

        private static JToken Follows(Fixture.Viewer user)
        {
            if (!user.follows.HasValue)
            {
                return JValue.CreateNull();
            }
            return new JObject { { "user", user.id }, { "channel", Fixture.Stream.id }, { "createdAt", user.follows.Value.UtcDateTime } };
        }

        /// <summary>A channel member: the user with the groups (Subscriber, Mod) it holds there and since when.</summary>
        private static JObject Member(Fixture.Viewer u)
        {
            var groups = new JArray();
            if (u.subscriber.HasValue)
            {
                groups.Add(new JObject { { "name", "Subscriber" }, { "createdAt", u.subscriber.Value.UtcDateTime } });
            }
            if (u.moderator.HasValue)
            {
                groups.Add(new JObject { { "name", "Mod" }, { "createdAt", u.moderator.Value.UtcDateTime } });
            }
            return new JObject { { "id", u.id }, { "username", u.name }, { "avatarUrl", u.AvatarUrl }, { "groups", groups } };
        }

        private static Reply Paged(Request request, IEnumerable<Fixture.Viewer> users)
        {
            int limit = request.Number("limit", 50);
            return Reply.Of(Fixture.Page(users.Select(Member).ToList(), request.Number("page", 0) * limit, limit, out _));
        }
    }

    /// <summary>
    /// Chat: the auth method (channel, user and an authkey the REST endpoint handed out; any other key gets an
    /// error reply and the socket is closed), typed chat lines as ChatMessage events to authenticated clients,
    /// and the bot's msg method shown.
    /// </summary>
    public class MixerChatService : ServiceSocket<MixerChatService>
    {
        private string userName;

        protected override void OnMessage(MessageEventArgs e)
        {
            var message = JObject.Parse(e.Data);
            var reply = new JObject { { "type", "reply" }, { "error", null }, { "id", message["id"] } };
            var arguments = (JArray)message["arguments"] ?? new JArray();
            switch ((string)message["method"])
            {
                case "auth":
                    var user = Fixture.FindId((string)arguments[1]);
                    if ((string)arguments[0] != Fixture.Stream.id.ToString() || user == null || !MixerRest.IsAuthkey((string)arguments[2]))
                    {
                        Console.WriteLine("[MixerChatService] auth refused: " + arguments.ToString(Formatting.None));
                        reply["error"] = new JObject { { "code", 4006 }, { "message", "Invalid authkey" } };
                        Send(reply.ToString(Formatting.None));
                        Context.WebSocket.Close();
                        return;
                    }
                    userName = user.name;
                    Join();
                    reply["data"] = new JObject { { "authenticated", true }, { "roles", new JArray(MixerRest.Roles(user)) } };
                    Console.WriteLine($"[MixerChatService] {userName} joined the chat of channel {Fixture.Stream.id}");
                    break;
                // A msg is only answered in the caller's own reply and printed on the console.
                // Unlike live Mixer chat, it is not broadcast as a ChatMessage event to the other
                // joined clients. Only lines typed on the console (Chat) reach them.
                case "msg" when userName != null:
                    Console.WriteLine($"[MixerChatService] {userName} says: {arguments[0]}");
                    reply["data"] = new JObject { { "user_name", userName }, { "message", new JObject { { "message", Parts((string)arguments[0]) } } } };
                    break;
                default:
                    reply["error"] = new JObject { { "code", 4000 }, { "message", "Unknown or unauthenticated method" } };
                    break;
            }
            Send(reply.ToString(Formatting.None));
        }

        /// <summary>A typed line in Mixer's message parts: @names are tags, :) :( :D emoticons, the rest text.</summary>
        private static JArray Parts(string text)
        {
            var parts = new JArray();
            foreach (var piece in Regex.Split(text, @"(@\w+|:\)|:\(|:D)").Where(p => p.Length > 0))
            {
                string type = piece.StartsWith("@") ? "tag" : Regex.IsMatch(piece, @"^(:\)|:\(|:D)$") ? "emoticon" : "text";
                var part = new JObject { { "type", type }, { "data", piece }, { "text", piece } };
                if (type == "tag")
                {
                    part["username"] = piece.Substring(1);
                }
                parts.Add(part);
            }
            return parts;
        }

        public static void Chat(Fixture.Viewer user, string text, bool whisper)
        {
            var meta = new JObject();
            if (whisper)
            {
                meta["whisper"] = true;
            }
            var chatMessage = new JObject
            {
                { "type", "event" },
                { "event", "ChatMessage" },
                {
                    "data", new JObject
                    {
                        { "channel", Fixture.Stream.id }, { "id", Guid.NewGuid().ToString() }, { "user_name", user.name },
                        { "user_id", user.id }, { "user_roles", new JArray(MixerRest.Roles(user)) },
                        { "message", new JObject { { "message", Parts(text) }, { "meta", meta } } },
                    }
                },
            };
            int count = SendAll(chatMessage.ToString(Formatting.None));
            Console.WriteLine($"[MixerChatService] to {count} client(s): {chatMessage.ToString(Formatting.None)}");
        }
    }

    /// <summary>
    /// Constellation: says hello on open, answers livesubscribe and sends each client the live events of the
    /// channels it subscribed to (channel:&lt;id&gt;:followed, :subscribed, :resubscribed).
    /// </summary>
    public class Constellation : ServiceSocket<Constellation>
    {
        private readonly HashSet<string> subscribed = new HashSet<string>();

        protected override void OnOpen()
        {
            Join();
            Send(new JObject { { "type", "event" }, { "event", "hello" }, { "data", new JObject { { "authenticated", false } } } }.ToString(Formatting.None));
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            var message = JObject.Parse(e.Data);
            var reply = new JObject { { "type", "reply" }, { "result", null }, { "error", null }, { "id", message["id"] } };
            if ((string)message["method"] == "livesubscribe")
            {
                lock (subscribed)
                {
                    // Any event names are stored as given, without checking. Only Live ever sends
                    // events, and only the followed, subscribed and resubscribed channels of the
                    // fixture's channel, a much smaller set than the live Constellation service
                    // offered.
                    subscribed.UnionWith(message["params"]["events"].Select(t => (string)t));
                }
                Console.WriteLine("[Constellation] livesubscribe: " + string.Join(", ", message["params"]["events"]));
            }
            else
            {
                reply["error"] = new JObject { { "code", 4106 }, { "message", "Unknown method" } };
            }
            Send(reply.ToString(Formatting.None));
        }

        /// <summary>A live event of the fixture's channel; totalMonths goes with resubscribed.</summary>
        public static void Live(string eventName, Fixture.Viewer user, int? totalMonths)
        {
            string channel = $"channel:{Fixture.Stream.id}:{eventName}";
            var payload = new JObject { { "user", new JObject { { "id", user.id }, { "username", user.name }, { "avatarUrl", user.AvatarUrl } } } };
            if (eventName == "followed")
            {
                payload["following"] = true;
            }
            if (totalMonths.HasValue)
            {
                payload["totalMonths"] = totalMonths.Value;
            }
            var live = new JObject { { "type", "event" }, { "event", "live" }, { "data", new JObject { { "channel", channel }, { "payload", payload } } } };
            int count = SendAll(live.ToString(Formatting.None), c =>
            {
                lock (c.subscribed)
                {
                    return c.subscribed.Contains(channel);
                }
            });
            Console.WriteLine($"[Constellation] to {count} client(s): {live.ToString(Formatting.None)}");
        }
    }
}
