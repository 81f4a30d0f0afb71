using System;
using System.Linq;
using System.Text;
using SysaFen.Game.ViewerTown;
using SysaFen.Tests;
using Xunit;

namespace Tests.Game
{
    public class MixerTownTests
    {
        /// <summary>
        /// G4: with the core on Mixer, the town starts with the streamer (user search), the channel's subscribers and
        /// moderators and its counts; chat of a pooled member, of a stranger (user search) and of a new member (the
        /// channel's member list) brings the viewer and its speech; constellation follows and subs are highlighted.
        /// </summary>
        [Fact]
        public void MixerStreamFillsTheTown()
        {
            using (var town = new TownScene(cameraAndPanels: true, platform: "mixer"))
            {
                town.StartFromFixture();
                Assert.False(town.Viewer("Carla").IsSubscriber);

                town.Services.Type("chat Dave hi all");
                town.Services.Type("chat Erin hello");
                Assert.True(StandInServices.Until(() => town.Viewer("Erin")?.IsActive == true && town.Viewer("Dave").IsActive));
                Assert.True(town.Viewer("Erin").IsFollower);
                Assert.False(town.Viewer("Dave").IsFollower);
                Assert.True(StandInServices.Until(() => TwitchTownTests.Speech(town, "Erin") == "hello" && TwitchTownTests.Speech(town, "Dave") == "hi all"));
                Assert.True(town.Services.Has("GET /api/v1/users/search?query=Erin -> 200"));

                town.Services.Type("follow Frank");
                Assert.True(StandInServices.Until(() => town.HighlightName.text == "Frank"));
                Assert.Equal("New Follower", town.HighlightTitle.text);
                Assert.True(town.Viewer("Frank").IsFollower);
                town.Highlight.DismissCurrentHighlight();
                town.Services.Type("sub Frank");
                Assert.True(StandInServices.Until(() => town.HighlightTitle.text == "New Subscriber"));
                Assert.Equal("Frank", town.HighlightName.text);
                Assert.True(town.Viewer("Frank").IsSubscriber);

                town.Services.Type("chat Frank hey");
                Assert.True(StandInServices.Until(() => town.Viewer("Frank").IsActive));
                Assert.True(town.Services.Has("GET /api/v1/channels/10000002/users?where=username:eq:Frank -> 200"));
                Assert.False(town.Services.Has("query=Frank"));
                Assert.True(town.Viewer("Frank").IsFollower && town.Viewer("Frank").IsSubscriber);
            }
        }

        /// <summary>A stranger's chat goes to the user of that name, not to whom the user search lists first, and is pooled.</summary>
        [Fact]
        public void AStrangersChatGoesToTheSearchResultOfItsName()
        {
            using (var mixer = new LocalHttpServer((request, body, response) => LocalHttpServer.Send(response, 200, "application/json", Encoding.UTF8.GetBytes(
                request.Url.AbsolutePath == "/api/v1/users/search" ? "[{\"id\": 30000002, \"username\": \"Gwendolyn\"}, {\"id\": 30000001, \"username\": \"Gwen\"}]"
                : request.Url.AbsolutePath.EndsWith("/relationship") ? "{\"status\": {\"follows\": null}}" : "[]"))))
            using (var town = new TownScene())
            {
                town.Start();
                Environment.SetEnvironmentVariable("STANDIN_ROUTES", Environment.GetEnvironmentVariable("STANDIN_ROUTES") + ",https://mixer.com/api=" + mixer.Url + "/api");
                town.Chat("Gwen", "hi");
                town.Chat("Gwen", "again");
                Assert.Equal("30000001", town.Viewer("Gwen").Id);
                Assert.Null(town.Viewer("Gwendolyn"));
                Assert.Single(mixer.Received, r => r.StartsWith("GET /api/v1/users/search"));
            }
        }
    }
}
