using System.Linq;
using SysaFen.Game.ViewerTown;
using SysaFen.Tests;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Game
{
    public class TownStatisticsTests
    {
        /// <summary>
        /// G14: the StatisticsSender logs the start statistic when the town is initialized, a cycle statistic with the
        /// players' activity every 30 s, and the end statistic on quit, after which the cycles stop.
        /// </summary>
        [Fact]
        public void StatisticsAreSentAtStartEveryCycleAndAtEnd()
        {
            using (var town = new TownScene())
            {
                CoreSandbox.SceneObject("Statistics", go => go.AddComponent<StatisticsSender>());
                town.Start();
                var start = TownScene.LoggedStatistics().Single();
                Assert.Equal((12, 34, 3), ((int)start["viewers"], (int)start["followers"], (int)start["subscribers"]));
                Assert.Equal("1.5.1", (string)start["core_version"]);

                town.Chat("Bob", "hello");
                town.Chat("Carla", "!cheer");
                town.Chat("Dave", "!goto house");
                Engine.ClearLog();
                Engine.RunUntil(() => false, 29.5f);
                Assert.Empty(TownScene.LoggedStatistics());
                Engine.RunUntil(() => false, 0.6f);
                var cycle = TownScene.LoggedStatistics().Single();
                Assert.Equal((12, 4), ((int)cycle["viewers"], (int)cycle["players"]));
                Assert.Equal((3, 2), ((int)cycle["playingSubscribers"], (int)cycle["playingModerators"]));
                Assert.Equal((1, 1, 1), ((int)cycle["messages"], (int)cycle["waves"], (int)cycle["destinations"]));

                Engine.ClearLog();
                Engine.Quit();
                var end = TownScene.LoggedStatistics().Single();
                Assert.Equal((12, 34, 3), ((int)end["viewers"], (int)end["followers"], (int)end["subscribers"]));
                Assert.Null(end["players"]);
                Engine.RunUntil(() => false, 31f);
                Assert.Single(TownScene.LoggedStatistics());
            }
        }

        /// <summary>
        /// A sender that starts after the town is initialized sends the start at once; updates come every 30 s up to
        /// 30 minutes, then every 60 s.
        /// </summary>
        [Fact]
        public void LateSenderStartsAtOnceAndUpdatesSlowDownAfterHalfAnHour()
        {
            using (var town = new TownScene())
            {
                town.Start();
                Engine.ClearLog();
                CoreSandbox.SceneObject("Statistics", go => go.AddComponent<StatisticsSender>());
                Engine.Step();
                Assert.NotNull(TownScene.LoggedStatistics().Single()["followers"]);

                // Coarse steps: only the sender's waits matter here.
                Time.fixedDeltaTime = 1f;
                Engine.StepFrames(1800, 1f);
                Assert.Equal(61, TownScene.LoggedStatistics().Count);
                Engine.StepFrames(59, 1f);
                Assert.Equal(61, TownScene.LoggedStatistics().Count);
                Engine.Step(1f);
                Assert.Equal(62, TownScene.LoggedStatistics().Count);
            }
        }
    }
}
