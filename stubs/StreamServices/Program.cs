// Stand-in for the stream platforms and services the code talks to (Twitch chat, Helix API and interactive
// relay; Mixer REST API, chat and constellation; the analytics and loyalty services; avatar and ad images):
// one plain server program on 127.0.0.1, serving from fixture.json, with chat lines and events typed on its console.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using WebSocketSharp.Server;

namespace StreamServices
{
    public static class Program
    {
        private const string Help =
            "chat <name> <text>          a viewer's chat line (Twitch PRIVMSG, Mixer ChatMessage)\n" +
            "whisper <name> <text>       a Mixer whisper\n" +
            "follow <name>               the viewer follows now (Helix, Mixer relationship, constellation followed)\n" +
            "sub <name>                  Twitch USERNOTICE sub, Mixer constellation subscribed\n" +
            "resub <name> <months> [text] Twitch USERNOTICE resub, Mixer constellation resubscribed\n" +
            "subgift <from> <to>         Twitch USERNOTICE subgift\n" +
            "anonsubgift <to>            Twitch USERNOTICE anonsubgift\n" +
            "ping                        Twitch PING\n" +
            "batch <command>; <command>  the Twitch chat lines of the commands in one frame\n" +
            "control <name> <controlId>  relay onCommand for a button (w a s d x y)\n" +
            "screen <name> <x> <y>       relay onCommand for the screen control\n" +
            "quit";

        public static int Main(string[] args)
        {
            int port = 5101;
            string fixturePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fixture.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--fixture")
                {
                    fixturePath = args[i + 1];
                }
            }
            if (args.Length % 2 != 0)
            {
                Console.WriteLine("usage: StreamServices.exe [--port N] [--fixture fixture.json]");
                return 2;
            }

            string baseUrl = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
            Fixture.Load(fixturePath, baseUrl);
            var server = new HttpServer(IPAddress.Loopback, port);
            server.Log.Output = (data, file) => Console.WriteLine("[Program] " + data.Message.Split('\n')[0]);
            server.OnGet += (sender, e) => Routes.Handle(e);
            server.OnPost += (sender, e) => Routes.Handle(e);
            server.AddWebSocketService<TwitchIrc>("/twitch/chat");
            server.AddWebSocketService<TwitchRelay>("/twitch/relay");
            server.AddWebSocketService<MixerChatService>("/mixer/chat");
            server.AddWebSocketService<Constellation>("/mixer/constellation");
            server.Start();

            string ws = "ws://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
            Console.WriteLine("[Program] listening on " + baseUrl);
            Console.WriteLine("[Program] STANDIN_ROUTES=" + string.Join(",",
                "https://api.twitch.tv=" + baseUrl,
                "wss://irc-ws.chat.twitch.tv:443/=" + ws + "/twitch/chat",
                "wss://test.ebs.relay.example/game=" + ws + "/twitch/relay",
                "https://mixer.com=" + baseUrl,
                "wss://constellation.mixer.com=" + ws + "/mixer/constellation",
                "https://api.analytics-service.example=" + baseUrl,
                "https://api.gamebackend.example=" + baseUrl,
                "https://cdn.ads.example=" + baseUrl,
                "https://=http://127.0.0.1:9/",
                "wss://=ws://127.0.0.1:9/"));
            Console.WriteLine("[Program] type 'help' for the commands");

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Run(line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException)
                {
                    Console.WriteLine("[Program] wrong arguments: " + line);
                }
            }
            server.Stop();
            return 0;
        }

        private static void Run(string[] words)
        {
            if (words.Length == 0)
            {
                return;
            }
            string rest = words.Length > 2 ? words[2] : string.Empty;
            switch (words[0])
            {
                case "chat":
                    // Unlike the real platforms, one typed line drives both from one shared user
                    // list. A chat reaches Twitch and Mixer clients alike, while whisper, subgift
                    // and anonsubgift reach only one platform.
                    TwitchIrc.Chat(Fixture.User(words[1]), rest);
                    MixerChatService.Chat(Fixture.User(words[1]), rest, false);
                    break;
                case "whisper":
                    MixerChatService.Chat(Fixture.User(words[1]), rest, true);
                    break;
                case "follow":
                    var follower = Fixture.User(words[1]);
                    follower.follows = DateTimeOffset.UtcNow;
                    Constellation.Live("followed", follower, null);
                    break;
                case "sub":
                    var subscriber = Subscribe(words[1], 1);
                    TwitchIrc.Subscription(subscriber, "sub", null);
                    Constellation.Live("subscribed", subscriber, null);
                    break;
                case "resub":
                    var months = rest.Split(new[] { ' ' }, 2);
                    var resubscriber = Subscribe(words[1], int.Parse(months[0], CultureInfo.InvariantCulture));
                    TwitchIrc.Subscription(resubscriber, "resub", months.Length > 1 ? months[1] : null);
                    Constellation.Live("resubscribed", resubscriber, resubscriber.months);
                    break;
                case "subgift":
                    TwitchIrc.Gift(Fixture.User(words[1]), Subscribe(words[2], 1));
                    break;
                case "anonsubgift":
                    TwitchIrc.Gift(null, Subscribe(words[1], 1));
                    break;
                case "ping":
                    TwitchIrc.Ping();
                    break;
                case "batch":
                    // "batch chat ann hi; ping" rebuilds "chat ann hi; ping" from words[1] and
                    // rest. It splits that on ';' and runs "chat ann hi" and "ping" through Run
                    // inside TwitchIrc.Batch.
                    TwitchIrc.Batch(() => Array.ForEach((words[1] + " " + rest).Split(';'), command => Run(command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries))));
                    break;
                case "control":
                    TwitchRelay.Command(Fixture.User(words[1]), words[2], null);
                    break;
                case "screen":
                    var xy = rest.Split(' ');
                    TwitchRelay.Command(Fixture.User(words[1]), "screen", new[] { int.Parse(xy[0], CultureInfo.InvariantCulture), int.Parse(xy[1], CultureInfo.InvariantCulture) });
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }

        private static Fixture.Viewer Subscribe(string name, int months)
        {
            var viewer = Fixture.User(name);
            viewer.subscriber = DateTimeOffset.UtcNow;
            viewer.tier = viewer.tier ?? "1000";
            viewer.months = months;
            return viewer;
        }
    }
}
