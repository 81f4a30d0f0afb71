// Stand-in Twitch (no original): the Helix API routes, IRC chat over a websocket and the interactive relay
// that the code calls, served from the fixture.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StreamServices
{
    /// <summary>
    /// Helix: users, follows, streams, subscriptions and moderators of the fixture's channel. Every route asks
    /// for the fixture's token as a bearer; lists are paged with <c>first</c> (20 by default, 100 at most) and
    /// the <c>after</c> cursor handed out in <c>pagination.cursor</c>.
    /// </summary>
    public static class Helix
    {
        public static Reply Handle(Request request, string route)
        {
            if (!Fixture.Authorized(request.Headers["Authorization"]))
            {
                return Reply.Error(401, "Invalid OAuth token");
            }
            var owner = Fixture.Owner;
            bool ownChannel = request.Query["broadcaster_id"] == owner.id.ToString();
            switch (route)
            {
                case "users":
                    var logins = (request.Query.GetValues("login") ?? new string[0]).Select(l => l.ToLowerInvariant());
                    var ids = request.Query.GetValues("id") ?? new string[0];
                    // When neither login nor id is given, this gives an empty data list, unlike
                    // Helix, which then returns the user the token belongs to.
                    var users = Fixture.Users().Where(u => logins.Contains(u.Login) || ids.Contains(u.id.ToString()));
                    return Reply.Of(new JObject { { "data", new JArray(users.Select(User)) } });
                case "users/follows":
                    var follows = Fixture.Users()
                        .Where(u => u.follows.HasValue && request.Query["to_id"] == owner.id.ToString())
                        .Where(u => request.Query["from_id"] == null || request.Query["from_id"] == u.id.ToString())
                        .Select(u => new JObject
                        {
                            { "from_id", u.id.ToString() }, { "from_name", u.name },
                            { "to_id", owner.id.ToString() }, { "to_name", owner.name },
                            { "followed_at", u.follows.Value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ") },
                        }).ToList();
                    return Paged(request, follows, follows.Count);
                case "streams":
                    // Only the owner's channel can be live here: any other user_id, or none, gives
                    // empty data, where Helix with no filter lists live streams in general; a live
                    // entry carries just four of the real fields.
                    var live = request.Query["user_id"] == owner.id.ToString() && Fixture.Stream.live;
                    var streams = new JArray();
                    if (live)
                    {
                        streams.Add(new JObject
                        {
                            { "user_id", owner.id.ToString() }, { "user_name", owner.name },
                            { "type", "live" }, { "viewer_count", Fixture.Stream.viewers },
                        });
                    }
                    return Reply.Of(new JObject { { "data", streams } });
                case "subscriptions":
                    return Paged(request, Fixture.Users().Where(u => ownChannel && u.subscriber.HasValue)
                        .Select(u => new JObject { { "broadcaster_id", owner.id.ToString() }, { "user_id", u.id.ToString() }, { "user_name", u.name }, { "tier", u.tier } })
                        .ToList(), null);
                case "moderation/moderators":
                    return Paged(request, Fixture.Users().Where(u => ownChannel && u.moderator.HasValue)
                        .Select(u => new JObject { { "user_id", u.id.ToString() }, { "user_name", u.name } })
                        .ToList(), null);
            }
            return null;
        }

        private static JObject User(Fixture.Viewer u)
        {
            return new JObject
            {
                { "id", u.id.ToString() }, { "login", u.Login }, { "display_name", u.name },
                { "profile_image_url", u.AvatarUrl },
            };
        }

        private static Reply Paged(Request request, List<JObject> all, int? total)
        {
            int first = Math.Min(request.Number("first", 20), 100);
            // The after cursor is read as a plain number, and anything that does not parse starts
            // again at 0; Helix cursors are opaque strings.
            var data = Fixture.Page(all, request.Number("after", 0), first, out int? next);
            var result = new JObject { { "data", data }, { "pagination", next == null ? new JObject() : new JObject { { "cursor", next.ToString() } } } };
            if (total.HasValue)
            {
                result["total"] = total.Value;
            }
            return Reply.Of(result);
        }
    }

    /// <summary>
    /// Twitch chat: IRC lines over a websocket. Login is CAP REQ, PASS oauth:token, NICK and JOIN; a wrong token
    /// gets the failed-login notice and the socket is closed. Clients that joined the owner's channel get the
    /// typed chat lines and notices; what they send there (the bot's PRIVMSG) is shown.
    /// </summary>
    public class TwitchIrc : ServiceSocket<TwitchIrc>
    {
        private static StringBuilder batch;
        private bool authorized;
        private string nick;

        private static string ChannelName => "#" + Fixture.Owner.Login;

        protected override void OnMessage(MessageEventArgs e)
        {
            foreach (var line in e.Data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(new[] { ' ' }, 2);
                string argument = parts.Length > 1 ? parts[1] : string.Empty;
                switch (parts[0])
                {
                    case "CAP":
                        Send(":tmi.twitch.tv CAP * ACK " + argument.Replace("REQ ", "") + "\r\n");
                        break;
                    case "PASS":
                        authorized = Fixture.Authorized("Bearer " + argument.Replace("oauth:", ""));
                        break;
                    case "NICK":
                        nick = argument.ToLowerInvariant();
                        if (!authorized)
                        {
                            Console.WriteLine($"[TwitchIrc] {nick}: login refused");
                            Send(":tmi.twitch.tv NOTICE * :Login authentication failed\r\n");
                            Context.WebSocket.Close();
                            return;
                        }
                        // Only the 001 welcome is sent, unlike Twitch, which follows it with the
                        // 002 to 004 and message-of-the-day lines.
                        Send($":tmi.twitch.tv 001 {nick} :Welcome, GLHF!\r\n");
                        break;
                    case "JOIN":
                        // A JOIN of any other channel, or one sent before a good PASS, gets no
                        // reply at all, unlike Twitch, which lets a client join any channel. A
                        // good join gets only the echoed JOIN, without the NAMES lines Twitch
                        // sends after it.
                        if (authorized && argument.ToLowerInvariant() == ChannelName)
                        {
                            Join();
                            Send($":{nick}!{nick}@{nick}.tmi.twitch.tv JOIN {ChannelName}\r\n");
                            Console.WriteLine($"[TwitchIrc] {nick} joined {ChannelName}");
                        }
                        break;
                    case "PRIVMSG":
                        Console.WriteLine($"[TwitchIrc] {nick} says in {argument.Replace(" :", ": ")}");
                        break;
                    // A PING sent by the client lands here and is only logged, unlike Twitch,
                    // which answers it with PONG.
                    default:
                        Console.WriteLine($"[TwitchIrc] {nick}: {line}");
                        break;
                }
            }
        }

        /// <summary>Runs the commands with their IRC lines sent to each client in one frame, as Twitch does in busy chat.</summary>
        public static void Batch(Action commands)
        {
            batch = new StringBuilder();
            commands();
            string frame = batch.ToString();
            batch = null;
            Console.WriteLine($"[TwitchIrc] one frame to {SendAll(frame)} client(s)");
        }

        private static void Broadcast(string line)
        {
            if (batch != null)
            {
                batch.Append(line + "\r\n");
                Console.WriteLine($"[TwitchIrc] batched: {line}");
                return;
            }
            int count = SendAll(line + "\r\n");
            Console.WriteLine($"[TwitchIrc] to {count} client(s): {line}");
        }

        private static string Tags(Fixture.Viewer user, params string[] more)
        {
            var tags = new List<string>
            {
                "badges=", "display-name=" + user.name, "id=" + Guid.NewGuid(), "login=" + user.Login,
                "mod=" + (user.moderator.HasValue ? 1 : 0), "room-id=" + Fixture.Owner.id,
                "subscriber=" + (user.subscriber.HasValue ? 1 : 0), "tmi-sent-ts=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                "user-id=" + user.id, "user-type=",
            };
            tags.AddRange(more);
            tags.Sort(StringComparer.Ordinal);
            return "@" + string.Join(";", tags);
        }

        public static void Chat(Fixture.Viewer user, string text)
        {
            Broadcast($"{Tags(user)} :{user.Login}!{user.Login}@{user.Login}.tmi.twitch.tv PRIVMSG {ChannelName} :{text}");
        }

        /// <summary>A sub or resub notice; a resub may carry the viewer's message.</summary>
        public static void Subscription(Fixture.Viewer user, string kind, string text)
        {
            Broadcast($"{Tags(user, "msg-id=" + kind, "msg-param-cumulative-months=" + user.months, "msg-param-sub-plan=" + user.tier)}" +
                $" :tmi.twitch.tv USERNOTICE {ChannelName}" + (text == null ? "" : " :" + text));
        }

        /// <summary>A gifted sub; a null giver makes it anonymous (no user id).</summary>
        public static void Gift(Fixture.Viewer giver, Fixture.Viewer recipient)
        {
            var recipientTags = new[]
            {
                "msg-param-months=" + recipient.months, "msg-param-recipient-display-name=" + recipient.name,
                "msg-param-recipient-id=" + recipient.id, "msg-param-recipient-user-name=" + recipient.Login,
                "msg-param-sub-plan=" + recipient.tier,
            };
            string tags = giver == null
                ? "@" + string.Join(";", new[] { "display-name=AnAnonymousGifter", "msg-id=anonsubgift", "room-id=" + Fixture.Owner.id }.Concat(recipientTags))
                : Tags(giver, recipientTags.Concat(new[] { "msg-id=subgift" }).ToArray());
            Broadcast($"{tags} :tmi.twitch.tv USERNOTICE {ChannelName}");
        }

        public static void Ping()
        {
            Broadcast("PING :tmi.twitch.tv");
        }
    }

    /// <summary>
    /// The interactive relay: a websocket opened with the fixture's token as bearer. It keeps the scenes the
    /// game creates and the one assigned to everyone; a typed control of that scene goes to the game as onCommand.
    /// </summary>
    public class TwitchRelay : ServiceSocket<TwitchRelay>
    {
        private static readonly Dictionary<string, JArray> scenes = new Dictionary<string, JArray>();
        private static string assigned;

        protected override void OnOpen()
        {
            if (!Fixture.Authorized(Context.Headers["Authorization"]))
            {
                Console.WriteLine("[TwitchRelay] refused: wrong bearer token");
                Context.WebSocket.Close(CloseStatusCode.PolicyViolation, "unauthorized");
                return;
            }
            Join();
            Console.WriteLine("[TwitchRelay] game connected");
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            var message = JObject.Parse(e.Data);
            var parameters = message["params"];
            switch ((string)message["method"])
            {
                case "createScenes":
                    lock (scenes)
                    {
                        foreach (var scene in parameters["scenes"])
                        {
                            scenes[(string)scene["sceneId"]] = (JArray)scene["controls"];
                        }
                    }
                    Console.WriteLine("[TwitchRelay] createScenes: " + string.Join(", ", parameters["scenes"].Select(s => (string)s["sceneId"])));
                    break;
                case "setDefaultScene":
                    Console.WriteLine("[TwitchRelay] setDefaultScene: " + parameters["sceneId"]);
                    break;
                case "assignScene":
                    assigned = (string)parameters["sceneId"];
                    Console.WriteLine($"[TwitchRelay] assignScene: {assigned} to {string.Join(", ", parameters["targets"])}");
                    break;
                default:
                    Console.WriteLine("[TwitchRelay] " + e.Data);
                    break;
            }
        }

        /// <summary>onCommand for a control of the assigned scene; the screen control carries coordinates.</summary>
        public static void Command(Fixture.Viewer user, string controlId, int[] coordinates)
        {
            bool known;
            lock (scenes)
            {
                known = assigned != null && scenes.TryGetValue(assigned, out JArray controls) && controls.Any(c => (string)c["controlId"] == controlId);
            }
            if (!known)
            {
                Console.WriteLine($"[TwitchRelay] scene {assigned ?? "(none)"} has no control {controlId}");
                return;
            }
            var control = new JObject { { "controlId", controlId } };
            if (coordinates != null)
            {
                control["coordinates"] = new JObject { { "x", coordinates[0] }, { "y", coordinates[1] } };
            }
            var command = new JObject
            {
                { "method", "onCommand" },
                { "params", new JObject { { "userId", user.id.ToString() }, { "userName", user.name }, { "control", control } } },
            };
            int count = SendAll(command.ToString(Formatting.None));
            Console.WriteLine($"[TwitchRelay] to {count} game(s): {command.ToString(Formatting.None)}");
        }
    }
}
