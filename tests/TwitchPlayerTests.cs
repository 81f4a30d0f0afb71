using System.Collections.Generic;
using System.Linq;
using SysaFen.Core;
using SysaFen.Core.Unity;
using UnityEngine;
using Xunit;

namespace SysaFen.Tests
{
    public class TwitchPlayerTests
    {
        [Fact]
        public void ChatLinesBecomeCommands()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.StartCore(CoreSandbox.Settings());
                Assert.True(services.WaitFor("townbot joined #townstreamer"));
                var seen = new List<string>();
                var commands = MelraVia.CommandManager;
                commands.OnArrowCommand += c => seen.Add($"arrow:{c.NickName}:{c.direction}");
                commands.OnCompassCommand += c => seen.Add($"compass:{c.NickName}:{c.direction}");
                commands.OnCoordinateCommand += c => seen.Add($"coord:{c.NickName}:{c.coordinates.x}/{c.coordinates.y}:{c.isScreenSpace}");

                foreach (var line in new[] { "Alice hello w", "Alice d", "Bob 3", "Carla 12,34", "Dave s1250,0730" })
                {
                    services.Type("chat " + line);
                }
                // Five lines give four commands: the expected list has nothing for "Alice hello
                // w", and the screen-space line comes out as 12.5/7.3 with isScreenSpace true.
                Assert.True(StandInServices.Until(() => seen.Count == 4));

                Assert.Equal(new[] { "arrow:Alice:Right", "compass:Bob:SE", "coord:Carla:12/34:False", "coord:Dave:12.5/7.3:True" }, seen);
            }
        }

        /// <summary>Chat alone makes a player known but not active; its first command announces it.</summary>
        [Fact]
        public void ChattersBecomePlayersWhoseInfoAvatarAndRolesComeFromHelix()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.StartCore(CoreSandbox.Settings());
                Assert.True(services.WaitFor("townbot joined #townstreamer"));
                var players = MelraVia.PlayerManager;
                var log = new List<string>();
                players.OnChatMessage += (p, m) => log.Add($"chat:{p.NickName}:{m}");
                players.OnActivePlayer += p => log.Add("active:" + p.NickName);
                players.OnNewPlayer += p =>
                {
                    log.Add("new:" + p.NickName);
                    p.OnArrowCommand += (player, c) => log.Add("arrow:" + c.direction);
                    p.OnCoordinateCommand += (player, c) => log.Add("coord:" + c.coordinates.x);
                    p.OnChatMessage += (player, m) => log.Add("says:" + m);
                };

                services.Type("chat Alice hello");
                services.Type("chat Alice w");
                services.Type("chat Alice 1,2");
                // The hello line logs only the manager's chat entry, because the per-player
                // handlers are attached inside OnNewPlayer, which is logged after it; each later
                // line adds the player's command, then the player's chat, then the manager's chat.
                Assert.True(StandInServices.Until(() => log.Count == 9));
                Assert.Equal(new[] { "chat:Alice:hello", "new:Alice", "active:Alice", "arrow:Up", "says:w", "chat:Alice:w", "coord:1", "says:1,2", "chat:Alice:1,2" }, log);

                var alice = players.GetCurrentPlayers().Single();
                var info = alice.GetUserInfo();
                IList<string> roles = null;
                Texture2D avatar = null;
                Assert.True(alice.GetRoles((p, r) => roles = r));
                Assert.True(alice.GetAvatar((p, t) => avatar = t));
                // User info comes back as a task while roles and avatar arrive through callbacks,
                // so all three are polled together.
                Assert.True(StandInServices.Until(() => info.IsCompleted && roles != null && avatar != null));
                Assert.Equal("t20000001", info.Result.id);
                Assert.Equal(services.Url + "/avatars/alice.png", info.Result.avatarUrl);
                Assert.Equal(new[] { "follower" }, roles);
                Assert.Equal(32, avatar.width);
                // The expected id has a t prefix, while the logged follows request uses the bare
                // number as from_id.
                Assert.True(services.Has("GET /helix/users/follows?from_id=20000001&to_id=20000000 -> 200"));
            }
        }
    }
}
