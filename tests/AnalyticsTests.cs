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
        private const string Stamp = @"\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ";

        private static string[] WaitForLines(CoreSandbox sandbox, int count)
        {
            string file = Path.Combine(sandbox.Dir, "analytics.log");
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
                Assert.Matches("^" + Stamp + "," + Stamp + ",0,0,2,3$", WaitForLines(sandbox, 2)[1]);
                MelraVia.Analytics.SendRawAnalytic("HOUSE_BUILT", new JObject { { "street", 3 } });

                Assert.True(Engine.RunUntil(() => CoreSandbox.Logged(LogType.Warning, "HOUSE_BUILT"), 10f));
                var warnings = Engine.LogMessages.Where(m => m.Key == LogType.Warning && m.Value.StartsWith("[Analytics] failed to send analytic: 0")).ToArray();
                Assert.Contains(warnings, m => m.Value.Contains("{\"event\":\"GAME_STARTED\",\"userid\":\"m9\",\"payload\":{\"game\":\"Town\""));
                Assert.Contains(warnings, m => m.Value.Contains("\"playerCount\":2,\"totalInteractions\":3"));
                Assert.Contains(warnings, m => m.Value.Contains("\"payload\":{\"street\":3}"));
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

                Assert.EndsWith(",2,1", lines[1]);
                Assert.EndsWith(",2,0", lines[3]);
            }
        }
    }
}
