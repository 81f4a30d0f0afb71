using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Mixer.StandIn;
using Newtonsoft.Json.Linq;
using SysaFen.Core;
using SysaFen.Core.InteractiveUtil;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Matches one timestamp in the log's yyyy-MM-dd HH:mm:ssZ form.
        /// </summary>
        private const string Stamp = @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ";

        private static string[] WaitForLines(CoreSandbox sandbox, int count)
        {
            string file = Path.Combine(sandbox.Dir, "analytics.log");
            // Steps the engine for up to 10 seconds until the file holds at least count lines.
            // Earlier lines stay in the file, so index count-1 is the newest.
            Assert.True(Engine.RunUntil(() => File.Exists(file) && File.ReadAllLines(file).Length >= count, 10f), "analytics.log lines");
            return File.ReadAllLines(file);
        }

        [Fact]
        public void GameStartAndEndAreLoggedToFileAndAFailedPostWarns()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.WriteConfig("mixer.json", "{\"MixerUserId\": \"9\"}");
                sandbox.StartMixerCore();
                MelraVia.Interactive.SetInteractionMode(InteractiveMode.Arrow);
                var anna = MixerService.Join("anna", 1);
                var bob = MixerService.Join("bob", 2);

                MelraVia.GamePhaseManager.StartGame();
                Assert.Matches("^" + Stamp + ",0$", WaitForLines(sandbox, 1)[0]);
                CoreSandbox.Press(anna, "w", "d");
                CoreSandbox.Press(bob, "a");
                MelraVia.GamePhaseManager.EndGame();
                // Anna's two presses and Bob's one give 2 players and 3 interactions at the end of
                // the end-of-game line.
                Assert.Matches("^" + Stamp + "," + Stamp + ",0,0,2,3$", WaitForLines(sandbox, 2)[1]);
                MelraVia.Analytics.SendRawAnalytic("HOUSE_BUILT", new JObject { { "street", 3 } });

                // The sandbox routes the analytics host to a closed local port, so every post
                // fails and the warning carries the JSON that was sent.
                string[] Warnings() => Engine.LogMessages.Where(m => m.Key == LogType.Warning && m.Value.StartsWith("[Analytics] failed to send analytic: 0")).Select(m => m.Value).ToArray();
                Assert.True(Engine.RunUntil(() => Warnings().Length == 3, 10f));
                Assert.Contains(Warnings(), m => m.Contains("{\"event\":\"GAME_STARTED\",\"userid\":\"m9\",\"payload\":{\"game\":\"Town\""));
                Assert.Contains(Warnings(), m => m.Contains("\"playerCount\":2,\"totalInteractions\":3"));
                Assert.Contains(Warnings(), m => m.Contains("\"payload\":{\"street\":3}"));
            }
        }

        [Fact]
        public void EachGameCountsItsOwnInteractionsAndPlayersAlreadyActive()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                MelraVia.Interactive.SetInteractionMode(InteractiveMode.Arrow);
                var anna = MixerService.Join("anna", 1);
                var bob = MixerService.Join("bob", 2);
                var phases = MelraVia.GamePhaseManager;

                // Anna presses before the game starts, so she counts as an active player but her
                // press is not an interaction of this game.
                CoreSandbox.Press(anna, "w");
                phases.StartGame();
                WaitForLines(sandbox, 1);
                CoreSandbox.Press(bob, "a");
                phases.EndGame();
                WaitForLines(sandbox, 2);
                phases.StartGame();
                WaitForLines(sandbox, 3);
                phases.EndGame();
                var lines = WaitForLines(sandbox, 4);

                // In the first game, 2 players are counted and only Bob's press. In the second
                // game, both players carry over and there are no presses.
                Assert.EndsWith(",2,1", lines[1]);
                Assert.EndsWith(",2,0", lines[3]);
            }
        }

        [Fact]
        public void GameStartEndAndRawEventsReachTheAnalyticsServiceWithTheViewerCounts()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.StartCore(CoreSandbox.Settings("2.0"));
                const string Game = "{\"game\":\"Town\",\"game_version\":\"2.0\",\"core_version\":\"1.5.1\",";

                MelraVia.GamePhaseManager.StartGame();
                Assert.True(services.WaitFor("[Analytics] GAME_STARTED from t20000000: " + Game + "\"viewers\":12}"));
                MelraVia.GamePhaseManager.EndGame();
                MelraVia.Analytics.SendRawAnalytic("HOUSE_BUILT", new JObject { { "street", 3 } });

                Assert.True(services.WaitFor("[Analytics] GAME_ENDED from t20000000: " + Game + "\"viewersAtStart\":12,\"viewersAtEnd\":12,"));
                Assert.True(services.WaitFor("[Analytics] HOUSE_BUILT from t20000000: {\"street\":3}"));
                // With a service that answers, no analytics warning is logged, unlike the first
                // test.
                Assert.False(CoreSandbox.Logged(LogType.Warning, "[Analytics]"));
            }
        }
    }
}
