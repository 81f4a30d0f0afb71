using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Mixer.StandIn;
using SysaFen.Core;
using SysaFen.Core.InteractiveUtil;
using SysaFen.Core.Loyalty;
using SysaFen.Core.PlayerManagement;
using UnityEngine;
using Xunit;

namespace SysaFen.Tests
{
    public class LoyaltyTests
    {
        /// <summary>
        /// Flattens a table into comma-joined "id name points" entries, so order and totals are
        /// compared in one string.
        /// </summary>
        private static string Table(IEnumerable<IHighscoreEntry> table)
        {
            return string.Join(", ", table.Select(e => $"{e.PlayerId} {e.PlayerName} {e.LoyaltyPoints}"));
        }

        [Fact]
        public void RankedAndTeamResultsEarnPointsPerPlayerAndHighscoresSumThem()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.StartCore(CoreSandbox.Settings());
                Assert.True(services.WaitFor("townbot joined #townstreamer"));
                foreach (var name in new[] { "Alice", "Bob", "Carla" })
                {
                    // Each typed chat line is expected to make that chatter a current player; the
                    // wait below requires all three.
                    services.Type("chat " + name + " w");
                }
                Assert.True(StandInServices.Until(() => MelraVia.PlayerManager.GetCurrentPlayers().Count == 3));
                var p = MelraVia.PlayerManager.GetCurrentPlayers().ToDictionary(player => player.NickName);
                var loyalty = MelraVia.Loyalty;

                // The list order is the placing: Carla first earns 30, Alice 20 and Bob 10, as
                // asserted below.
                var ranked = loyalty.SendGameResult(new List<IStreamPlayer> { p["Carla"], p["Alice"], p["Bob"] });
                Assert.True(StandInServices.Until(() => ranked.IsCompleted));
                // The winning team (Alice, Bob) earns 20 each and the losing Carla earns 5.
                // Totals: Alice 20+20=40, Carla 30+5=35, Bob 10+20=30, which is the table order
                // asserted below, highest first.
                var team = loyalty.SendTeamGameResult(new List<IStreamPlayer> { p["Alice"], p["Bob"] }, new List<IStreamPlayer> { p["Carla"] });
                Assert.True(StandInServices.Until(() => team.IsCompleted));
                // The two-minute window around now covers both posts, so it must equal the full
                // table; a window from two hours to one hour ago must be empty.
                var now = DateTimeOffset.UtcNow;
                var all = loyalty.GetHighscore();
                var recent = loyalty.GetHighscore(now.AddMinutes(-1), now.AddMinutes(1));
                var earlier = loyalty.GetHighscore(now.AddHours(-2), now.AddHours(-1));
                Assert.True(StandInServices.Until(() => all.IsCompleted && recent.IsCompleted && earlier.IsCompleted));

                Assert.Equal(new[] { 30, 20, 10 }, new[] { ranked.Result[p["Carla"]], ranked.Result[p["Alice"]], ranked.Result[p["Bob"]] });
                Assert.Equal(new[] { 20, 20, 5 }, new[] { team.Result[p["Alice"]], team.Result[p["Bob"]], team.Result[p["Carla"]] });
                Assert.True(services.WaitFor("[Loyalty] Town team: "));
                Assert.Equal("t20000001 Alice 40, t20000003 Carla 35, t20000002 Bob 30", Table(all.Result));
                Assert.Equal(services.Url + "/avatars/alice.png", all.Result[0].PlayerAvatar);
                Assert.Equal(Table(all.Result), Table(recent.Result));
                Assert.Empty(earlier.Result);
            }
        }

        /// <summary>A refused post (wrong token), an OK answer with an error status and a failed fetch all give empty results.</summary>
        [Fact]
        public void FailedRequestsGiveEmptyResultsAndWarn()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "mixer"))
            using (var backend = new LocalHttpServer((request, body, response) => LocalHttpServer.Send(response,
                request.HttpMethod == "POST" ? 200 : 503, "application/json", Encoding.UTF8.GetBytes("{\"status\":\"error\"}"))))
            {
                sandbox.WriteConfig("mixer.json", "{\"MixerUserId\": \"20000000\", \"MixerOAuthToken\": \"stale\", \"MixerChannelId\": \"10000002\"}");
                sandbox.StartMixerCore();
                MelraVia.Interactive.SetInteractionMode(InteractiveMode.Arrow);
                CoreSandbox.Press(MixerService.Join("Alice", 20000001), "w");
                var alice = new List<IStreamPlayer> { MelraVia.PlayerManager.GetCurrentPlayers().Single() };

                var refused = MelraVia.Loyalty.SendGameResult(alice);
                Assert.True(StandInServices.Until(() => refused.IsCompleted));
                Assert.Empty(refused.Result);
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[LoyaltyManager] Posting game results failed: Request was not successful, server responded with: 401"));

                string routes = Environment.GetEnvironmentVariable("STANDIN_ROUTES");
                Environment.SetEnvironmentVariable("STANDIN_ROUTES", routes + ",https://api.gamebackend.example/loyalty=" + backend.Url);
                var failed = MelraVia.Loyalty.SendGameResult(alice);
                var table = MelraVia.Loyalty.GetHighscore();
                Assert.True(StandInServices.Until(() => failed.IsCompleted && table.IsCompleted));
                Assert.Empty(failed.Result);
                Assert.Empty(table.Result);
                // The POST got 200 with an error status in its body, which produces this warning;
                // the GET got 503, which produces the next one.
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[LoyaltyManager] Api responded with non success status"));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[LoyaltyManager] Fetching highscores failed: Request was not successful, server responded with: 503"));
                // The streamid is "m" plus MixerUserId from the config written above.
                Assert.Contains(backend.Received, r => r.StartsWith("GET /v1/fetch?streamid=m20000000 "));
            }
        }
    }
}
