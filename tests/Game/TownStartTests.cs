/*
 * Tests that start a TownScene on its local state and check what it builds from the known viewers:
 * stream status, statistics, plots, districts and characters. They also cover how districts are
 * added once every plot is taken, and how a timestamped log is replayed as chat, follows and
 * subscriptions. Each test owns its TownScene in a using block, so the scene is disposed even when
 * an assertion fails.
 */
using System.Linq;
using SysaFen.Game.ViewerTown;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Game
{
    public class TownStartTests
    {
        /// <summary>G1: local state without a core; streamer and init data in StreamStatus; plots, districts, characters; Initialized; Quit.</summary>
        [Fact]
        public void TownStartsOnLocalStateWithPlotsAndCharactersForSubsAndMods()
        {
            using (var town = new TownScene())
            {
                // The handlers count raises; they are attached before Start because the assertion
                // below expects Initialized exactly once during Start.
                int initialized = 0, quit = 0;
                town.Game.Initialized += () => initialized++;
                town.Game.Quit += () => quit++;
                town.Start();

                // StateInit must hold the scene's own local state and that object's
                // UnityEngineHelper, not a separate core.
                Assert.Same(town.LocalState, town.StateInit.CommunityState);
                Assert.Same(town.LocalState.GetComponent<SysaFen.Core.Unity.UnityEngineHelper>(), town.StateInit.EngineHelper);
                Assert.Equal(1, initialized);

                var status = town.Game.StreamStatus;
                Viewer streamer = status.Viewers["10000001"];
                Assert.True(streamer.IsStreamer);
                Assert.Equal("Streamer", streamer.Nickname);
                // Keys are sorted before comparing so dictionary order does not matter: the
                // streamer plus four other viewers.
                Assert.Equal(new[] { "10000001", "20000001", "20000002", "20000003", "20000004" }, status.Viewers.Keys.OrderBy(k => k));
                // The counts are read from the static GameStatistics, so they reflect the values
                // set when this town was initialized.
                Assert.Equal(12, GameStatistics.ViewerCount);
                Assert.Equal(34, GameStatistics.FollowerCount);
                Assert.Equal(3, GameStatistics.SubscriberCount);
                Assert.True(town.Viewer("Dave").IsModerator && town.Viewer("Dave").IsSubscriber);

                // The five buildings match the five viewers, although the streamer gets no
                // character further down.
                Assert.Equal(5, town.Municipality.BuildingCount);
                Assert.Equal(2, town.Districts.NumDistricts);
                // The second district sits 20 units forward of the first on z, the same spacing
                // the growth test checks.
                Assert.Equal(new Vector3(0f, 0f, 20f), town.Districts.Districts.Last().transform.position);

                Assert.Equal(new[] { "Alice", "Bob", "Carla", "Dave" }, town.Society.Players.Select(v => v.Nickname).OrderBy(n => n));
                // The streamer is a viewer in StreamStatus but has no character manager, so the
                // lookup returns false.
                Assert.False(town.Society.GetCharacterManager(streamer, out _));
                var carla = town.Character("Carla");
                Assert.Equal("Carla", carla.gameObject.name);
                Assert.Equal("Carla", carla.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
                // The building's Owner must be the same Viewer instance as the character's, not an
                // equal copy.
                Assert.True(town.Municipality.GetViewerPlot(carla.Viewer, out DevelopablePlot plot));
                Assert.Same(carla.Viewer, plot.Building.Owner);

                // Quit is checked inside the using block, before disposal, so the single raise
                // comes from Engine.Quit.
                Engine.Quit();
                Assert.Equal(1, quit);
            }
        }

        /// <summary>
        /// Each joining viewer takes the first free plot; when none is left a district is added on the free cell beside the
        /// town nearest to the first (the first found on a tie: forward, right, back, left), placed one district apart.
        /// </summary>
        [Fact]
        public void FullTownGrowsDistrictsOutwardFromTheFirst()
        {
            // With one plot per district, the five viewers fill five districts at Start, and the
            // joining sixth viewer forces a new one.
            using (var town = new TownScene(plotsPerDistrict: 1))
            {
                town.Start();
                // UpdateViewer returns the stored viewer, and that instance is used for the plot
                // lookup below.
                var joined = town.Game.StreamStatus.UpdateViewer(new Viewer("30000001", "Ivy", null, null, null, null, null, null, null, null));
                var cells = town.Districts.Districts.Select(d => (d.Cell.x, d.Cell.y)).ToArray();
                // Worked order: the first district at (0,0), then its four neighbours forward
                // (0,1), right (1,0), back (0,-1) and left (-1,0). Once those are taken the
                // diagonal cells tie, and (1,1) is the one added.
                Assert.Equal(new[] { (0, 0), (0, 1), (1, 0), (0, -1), (-1, 0), (1, 1) }, cells);
                // Cell (1,1) times the spacing of 20 gives (20,0,20); the cell's y maps to z.
                Assert.Equal(new Vector3(20f, 0f, 20f), town.Districts.Districts.Last().transform.position);
                Assert.True(town.Municipality.GetViewerPlot(joined, out DevelopablePlot plot));
                Assert.Same(town.Districts.Districts.Last().Plots.Single(), plot);
                // Six distinct plots show that no two viewers share a plot.
                Assert.Equal(6, town.Municipality.GetViewerPlots().Distinct().Count());
                var (min, max) = town.Districts.GetGridDimensions();
                // The bounds cover the cross plus the diagonal, so x and y both run from -1 to 1.
                Assert.Equal((-1, -1, 1, 1), (min.x, min.y, max.x, max.y));
                // Stepping Int2.right from the first district at (0,0) must reach the district at
                // cell (1,0).
                Assert.Same(town.Districts.GetDistrict(new Int2(1, 0)), town.Districts.GetFirstDistrict().GetNeighbourInDirection(Int2.right));
            }
        }

        /// <summary>
        /// G2: the local constellation replays the channel's log after its first line at the logged gaps: chat (text and
        /// emoticon parts only) to the viewer's character, follows and (re)subscriptions of this channel only.
        /// </summary>
        [Fact]
        public void LocalStreamReplaysLogIntoTown()
        {
            // Only the gaps between timestamps matter for the replay; t0 just anchors the first
            // line.
            const long t0 = 1589000000000;
            // Local helpers build the JSON lines; parts is a JSON array of message parts, each
            // with a type and a text.
            string Chat(string user, string parts) => "{\"event\":\"ChatMessage\",\"data\":{\"user_name\":\"" + user + "\",\"message\":{\"message\":[" + parts + "]}}}";
            // The channel string has the form channel:<id>:<event>; only 10000001, the streamer's
            // id, is this town's channel.
            string Live(string channel, string payload) => "{\"event\":\"live\",\"data\":{\"channel\":\"channel:" + channel + "\",\"payload\":" + payload + "}}";
            // Each line is a timestamp, a space and a JSON event. Lines are joined with newlines,
            // and the first line is not replayed.
            string log = string.Join("\n",
                t0 + " {\"event\":\"UserJoin\",\"data\":{\"username\":\"Alice\"}}",
                // Two seconds of wall time later: the town has started by then.
                (t0 + 2000) + " " + Chat("Alice", "{\"type\":\"text\",\"text\":\"Hi \"},{\"type\":\"emoticon\",\"text\":\":)\"},{\"type\":\"link\",\"text\":\"x.y\"}"),
                (t0 + 2000) + " " + Live("99999999:followed", "{\"user\":{\"id\":30000001,\"username\":\"Zed\"},\"following\":true}"),
                (t0 + 2000) + " " + Live("10000001:followed", "{\"user\":{\"id\":30000002,\"username\":\"Hank\"},\"following\":false}"),
                (t0 + 2000) + " " + Live("10000001:followed", "{\"user\":{\"id\":20000005,\"username\":\"Erin\"},\"following\":true}"),
                (t0 + 2000) + " " + Live("10000001:subscribed", "{\"user\":{\"id\":20000006,\"username\":\"Frank\"}}"),
                (t0 + 2000) + " " + Live("10000001:resubscribed", "{\"user\":{\"id\":20000002,\"username\":\"Bob\"}}"));
            using (var town = new TownScene(log))
            {
                town.Start();
                // Right after Start nothing has been applied yet, because every replayed line is
                // logged two seconds after t0.
                Assert.Null(town.Viewer("Frank"));
                // Waits up to 120 s of engine time, until both the last subscription (Frank) and
                // Alice's chat have taken effect.
                Assert.True(Engine.RunUntil(() => town.Viewer("Frank") != null && town.Viewer("Alice").IsActive, 120f), "the log was not replayed");

                // The link part is dropped, so the text part "Hi " and the emoticon ":)" join into
                // "Hi :)".
                Assert.Equal("Hi :)", town.Character("Alice").GetComponentInChildren<SpeechBubble>().GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
                Assert.True(town.Viewer("Erin").IsFollower);
                Assert.True(town.Viewer("Frank").IsSubscriber);
                // The resubscription moves Bob's SubscribedAt to the replay time, which is later
                // than the fixed bound.
                Assert.True(town.Viewer("Bob").SubscribedAt > new System.DateTime(2021, 1, 1));
                Assert.Equal("Erin", town.Character("Erin").Viewer.Nickname);
                // Zed followed another channel, and Hank's event has following false, so neither
                // becomes a viewer.
                Assert.Null(town.Viewer("Zed"));
                Assert.Null(town.Viewer("Hank"));
            }
        }
    }
}
