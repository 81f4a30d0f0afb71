using System.Linq;
using SysaFen.Game.ViewerTown;
using SysaFen.Tests;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class TwitchTownTests
    {
        /// <summary>
        /// G3: with the core on Twitch, the town starts with the streamer, Helix's subscribers and moderators and the
        /// stream's counts; a chat line brings the viewer (follow looked up) and its speech; a sub and a gifted sub
        /// (to the recipient) are new subscriber highlights.
        /// </summary>
        [Fact]
        public void TwitchStreamFillsTheTown()
        {
            using (var town = new TownScene(cameraAndPanels: true, platform: "twitch"))
            {
                town.StartFromFixture();
                Assert.Equal("2000", town.Viewer("Bob").SubscriptionTier);

                town.Services.Type("chat Erin hello");
                Assert.True(StandInServices.Until(() => town.Viewer("Erin")?.IsActive == true));
                Assert.True(town.Viewer("Erin").IsFollower);
                Assert.True(StandInServices.Until(() => Speech(town, "Erin") == "hello"));

                town.Services.Type("sub Frank");
                Assert.True(StandInServices.Until(() => town.HighlightName.text == "Frank"));
                Assert.Equal("New Subscriber", town.HighlightTitle.text);
                Assert.Equal((1, "1000"), (town.Viewer("Frank").NumOfMonthSubscribed, town.Viewer("Frank").SubscriptionTier));
                Assert.Equal("Frank", town.Character("Frank").Viewer.Nickname);
                town.Highlight.DismissCurrentHighlight();

                town.Services.Type("subgift Bob Carla");
                Assert.True(StandInServices.Until(() => town.HighlightName.text == "Carla"));
                Assert.Equal("New Subscriber", town.HighlightTitle.text);
                Assert.True(town.Viewer("Carla").IsSubscriber && town.Viewer("Carla").IsModerator);
                Assert.Equal((1, (int?)null), (town.Viewer("Carla").NumOfMonthSubscribed, town.Viewer("Bob").NumOfMonthSubscribed));
            }
        }

        /// <summary>Helix refusing the token: the town still starts, with the fallback streamer, no viewers and zero counts.</summary>
        [Fact]
        public void RefusedHelixStartsTheTownWithTheFallbackStreamer()
        {
            using (var town = new TownScene(platform: "twitch", configure: sandbox => sandbox.WriteConfig("twitch.json",
                "{\"TwitchUserId\": \"20000000\", \"TwitchUserName\": \"townbot\", \"TwitchOAuthToken\": \"oauth:stale\", \"TwitchChannelName\": \"townstreamer\"}")))
            {
                town.Start();
                Assert.True(town.Services.Has("GET /helix/users?id=20000000 -> 401"));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[CommunityStateTwitch] Failed to fetch streamer"));
                var streamer = town.Game.StreamStatus.Viewers.Values.Single();
                Assert.Equal(("20000000", "Streamer", true), (streamer.Id, streamer.Nickname, streamer.IsStreamer));
                Assert.Equal((0, 0, 0), (GameStatistics.ViewerCount, GameStatistics.FollowerCount, GameStatistics.SubscriberCount));
                Assert.Empty(town.Society.Players);
            }
        }

        internal static string Speech(TownScene town, string nickname)
        {
            return town.Character(nickname).GetComponentInChildren<SpeechBubble>().GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        }
    }
}
