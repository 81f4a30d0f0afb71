// The host's part (what Unity does for these scripts): builds the scene, runs the player loop in real time, feeds typed input, prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using UnityEngine.StandIn;

namespace Town
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            double seconds = double.PositiveInfinity;
            bool street = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length)
                {
                    seconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else if (args[i] == "street")
                {
                    street = true;
                }
                else
                {
                    Console.WriteLine("usage: Town.exe [street] [--seconds N]");
                    return 2;
                }
            }
            // Nothing leaves this machine: without a routing setting, outside https/wss addresses go to a closed local port.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STANDIN_ROUTES")))
            {
                Environment.SetEnvironmentVariable("STANDIN_ROUTES", "https://=http://127.0.0.1:9/,wss://=ws://127.0.0.1:9/");
            }

            Engine.InstallContext();
            var scene = street ? StreetScene.Build() : TownScene.Build();
            Func<IEnumerable<GameObject>> panels = street ? (Func<IEnumerable<GameObject>>)(() => new GameObject[0]) : TownScene.Panels;
            new GameObject("[Host]").AddComponent<ScreenPrinter>().Init(scene.transform, panels);
            Engine.TextChanged += (text, value) => Console.WriteLine("[screen] " + ScreenPrinter.PathOf(text.gameObject) + ": " + value.Replace("\n", " | "));
            ConsoleInput.Start(street ? (Action)StreetScene.Status : TownScene.Status);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Engine.MainThreadContext.Post(_ => Application.Quit(), null);
            };
            Console.WriteLine("[Town] running; type 'help' for the commands");

            var clock = Stopwatch.StartNew();
            Engine.RunRealtime(() => clock.Elapsed.TotalSeconds < seconds);
            Console.WriteLine("[Town] quit");
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }
    }

    /// <summary>The screen: prints the panels that show or hide (polled once per frame).</summary>
    public class ScreenPrinter : MonoBehaviour
    {
        private static Transform sceneRoot;
        private Func<IEnumerable<GameObject>> panels;
        private readonly Dictionary<GameObject, bool> shown = new Dictionary<GameObject, bool>();

        public void Init(Transform root, Func<IEnumerable<GameObject>> watched)
        {
            sceneRoot = root;
            panels = watched;
        }

        /// <summary>The object's path below the scene root, e.g. Canvas/CityHall.</summary>
        public static string PathOf(GameObject go)
        {
            string path = go.name;
            for (var t = go.transform.parent; t != null && t != sceneRoot; t = t.parent)
            {
                path = t.name + "/" + path;
            }
            return path;
        }

        private void LateUpdate()
        {
            foreach (var panel in panels())
            {
                bool now = panel != null && panel.activeInHierarchy;
                if (shown.TryGetValue(panel, out bool before) ? before != now : now)
                {
                    Console.WriteLine("[screen] " + (now ? "shown: " : "hidden: ") + PathOf(panel));
                }
                shown[panel] = now;
            }
        }
    }
}
