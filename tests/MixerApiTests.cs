using System.Linq;
using System.Threading.Tasks;
using SysaFen.Core;
using SysaFen.Core.StreamAPIUtil;
using UnityEngine;
using Xunit;

namespace SysaFen.Tests
{
    public class MixerApiTests
    {
        [Fact]
        public void UserInfoAvatarsRolesAndViewersComeFromMixer()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "mixer"))
            {
                sandbox.StartCore(CoreSandbox.Settings());
                var api = MelraVia.StreamAPI;

                var alice = api.GetUserInfo("Alice");
                var zed = api.GetUserInfo("Zed");
                var avatar = api.GetAvatarRaw("Alice");
                var fallback = api.GetAvatarRaw("Carla");
                var roles = new[] { api.GetRoles("Alice"), api.GetRoles("Dave"), api.GetRoles("Zed") };
                var viewers = api.GetCurrentViewers();
                Assert.True(StandInServices.Until(() => new Task[] { alice, zed, avatar, fallback, viewers }.Concat(roles).All(t => t.IsCompleted)));

                Assert.Equal(new UserInfo { id = "m20000001", name = "Alice", avatarUrl = services.Url + "/avatars/alice.png" }, alice.Result);
                // An unknown user gets "?" plus the name as id and no avatar URL.
                Assert.Equal(new UserInfo { id = "?Zed", name = "Zed" }, zed.Result);
                Assert.Equal(32, ((Texture2D)avatar.Result.texture).width);
                Assert.True(services.WaitFor("[Routes] GET /avatars/alice.png -> 200"));
                Assert.Equal(32, ((Texture2D)fallback.Result.texture).width);
                // Carla has no avatar of her own. The routes show a search for MelraVia and a
                // fetch of its avatar, which serves as her fallback image.
                Assert.True(services.WaitFor("[Routes] GET /api/v1/users/search?query=MelraVia -> 200"));
                Assert.True(services.WaitFor("[Routes] GET /avatars/melraviatv.png -> 200"));
                Assert.Equal(new[] { "User", "Subscriber", "follower" }, roles[0].Result);
                Assert.Equal(new[] { "User", "Subscriber", "Mod" }, roles[1].Result);
                // An unknown user gets an empty role list rather than null.
                Assert.Empty(roles[2].Result);
                Assert.Equal(12, viewers.Result);
            }
        }
    }
}
