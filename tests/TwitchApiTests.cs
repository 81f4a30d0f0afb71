using System.Collections.Generic;
using SysaFen.Core;
using SysaFen.Core.Unity;
using UnityEngine;
using Xunit;

namespace SysaFen.Tests
{
    public class TwitchApiTests
    {
        /// <summary>Carla has no avatar and Nobody is no Twitch user: both get MelraViaTV's avatar.</summary>
        [Fact]
        public void HelixGivesUsersAvatarsWithFallbackFollowersAndViewers()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.StartCore(CoreSandbox.Settings());
                var api = MelraVia.StreamAPI;

                var erin = api.GetUserInfo("Erin");
                var nobody = api.GetUserInfo("Nobody");
                var roles = new[] { api.GetRoles("Erin"), api.GetRoles("Bob"), api.GetRoles("Nobody") };
                var viewers = api.GetCurrentViewers();
                var bobAvatar = api.GetAvatar("Bob");
                var avatars = new List<Texture2D>();
                // The callback form returns true once the request is started; the texture arrives
                // later through avatars.Add.
                Assert.True(api.GetAvatar("Carla", avatars.Add));
                Assert.True(api.GetAvatar("Nobody", avatars.Add));
                Assert.True(StandInServices.Until(() => avatars.Count == 2 && bobAvatar.IsCompleted && viewers.IsCompleted
                    && erin.IsCompleted && nobody.IsCompleted && roles[2].IsCompleted));

                Assert.Equal("t20000005", erin.Result.id);
                Assert.Equal(services.Url + "/avatars/erin.png", erin.Result.avatarUrl);
                Assert.Equal("?Nobody", nobody.Result.id);
                Assert.Null(nobody.Result.avatarUrl);
                // Only Erin is a follower. Bob has no role and the unknown Nobody also gets an
                // empty list, not null.
                Assert.Equal(new[] { "follower" }, roles[0].Result);
                Assert.Empty(roles[1].Result);
                Assert.Empty(roles[2].Result);
                Assert.Equal(12, viewers.Result);
                Assert.Equal(32, bobAvatar.Result.height);
                Assert.All(avatars, a => Assert.Equal(32, a.width));
                Assert.True(services.Has("GET /avatars/bob.png -> 200"));
                Assert.True(services.Has("GET /avatars/melraviatv.png -> 200"));
            }
        }

        [Fact]
        public void AWrongTokenLeavesUsersUnresolved()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.WriteConfig("twitch.json", "{\"TwitchUserId\": \"20000000\", \"TwitchOAuthToken\": \"oauth:stale\"}");
                sandbox.StartCore(CoreSandbox.Settings());
                var api = MelraVia.StreamAPI;

                var info = api.GetUserInfo("Alice");
                var roles = api.GetRoles("Alice");
                var viewers = api.GetCurrentViewers();
                var avatar = api.GetAvatarRaw("Alice");
                Assert.True(StandInServices.Until(() => info.IsCompleted && roles.IsCompleted && viewers.IsCompleted && avatar.IsCompleted));

                // Each call falls back to a neutral value: a "?" id, empty roles, zero viewers and
                // a null avatar.
                Assert.Equal("?Alice", info.Result.id);
                Assert.Empty(roles.Result);
                Assert.Equal(0, viewers.Result);
                Assert.Null(avatar.Result);
                Assert.True(services.Has("GET /helix/users?login=Alice -> 401"));
                // The viewer count call queries streams by the TwitchUserId from the config
                // written above.
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[TwitchAPI] api call to /streams?user_id=20000000 not successfull: 401"));
            }
        }
    }
}
