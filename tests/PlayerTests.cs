/*
 * Covers player management. Button presses create and activate players and dispatch arrow, compass
 * and parsed commands, and players go inactive after about a minute without input. A player's
 * group is forwarded to the interactive service, and Reset retires players so that old handles
 * refuse calls. The last test shows the stream API with no platform returning neutral values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Mixer.StandIn;
using SysaFen.Core;
using SysaFen.Core.InteractiveUtil;
using SysaFen.Core.PlayerManagement;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void CommandsMakePlayersActiveAndTheyGoInactiveAfterAMinute()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                var anna = MixerService.Join("anna", 1);
                // Each of the three buttons produces one command: w gives arrow Up, 8 gives
                // compass N, and jump goes to the MoveParser, as the expected log shows.
                MixerService.DefineScene("play", new[] { "w", "8", "jump" });
                MelraVia.Interactive.SetCustomInteractionMode("play");
                MelraVia.CommandManager.RegisterCommandParser<CommandTests.MoveParser>();
                var players = MelraVia.PlayerManager;
                var log = new List<string>();
                // Handlers are attached when the player is announced, so they see the player's
                // first commands.
                players.OnNewPlayer += p =>
                {
                    log.Add("new:" + p.NickName);
                    p.OnArrowCommand += (player, c) => log.Add("arrow:" + c.direction);
                    p.OnCompassCommand += (player, c) => log.Add("compass:" + c.direction);
                    p.RegisterCommandListener<CommandTests.MoveParser>((player, c) => log.Add("move:" + ((CommandTests.MoveCommand)c).Move));
                };
                players.OnActivePlayer += p => log.Add("active:" + p.NickName);
                players.OnInactivePlayer += p => log.Add("inactive:" + p.NickName);

                CoreSandbox.Press(anna, "w", "8", "jump");
                Assert.Equal("anna", players.GetCurrentPlayers().Single().NickName);
                float lastPress = Time.time;
                // Runs up to 70 simulated seconds in 0.5 s steps. The player must leave between
                // 59.5 and 61 s after the last press, which allows for the step size.
                Assert.True(Engine.RunUntil(() => players.GetCurrentPlayers().Count == 0, 70f, 0.5f));
                Assert.InRange(Time.time - lastPress, 59.5f, 61f);
                // The log shows this press reactivates anna without a second "new:" entry, unlike
                // after Reset below.
                CoreSandbox.Press(anna, "w");

                Assert.Equal(new[] { "new:anna", "active:anna", "arrow:Up", "compass:N", "move:jump", "inactive:anna", "active:anna", "arrow:Up" }, log);
            }
        }

        [Fact]
        public async Task GroupsGoToTheServiceAndResetRetiresPlayers()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                var anna = MixerService.Join("anna", 1);
                MelraVia.Interactive.SetInteractionMode(InteractiveMode.Arrow);
                var players = MelraVia.PlayerManager;
                int announced = 0;
                players.OnNewPlayer += p => announced++;
                CoreSandbox.Press(anna, "w");
                var player = players.GetCurrentPlayers().Single();
                Assert.Equal("default", player.Group);
                MelraVia.Interactive.AddGroup("red");
                // Setting Group on the player moves the Mixer participant into that group.
                player.Group = "red";
                Assert.Equal("red", anna.Group.GroupID);
                MelraVia.Interactive.SetSceneForGroup("red", "arrow");

                var info = player.GetUserInfo();
                Assert.True(Engine.RunUntil(() => info.IsCompleted, 10f));
                // anna has no platform user, so her id is "?" plus her name.
                Assert.Equal("?anna", info.Result.id);

                // After Reset the old player is stale: the task form throws StalePlayerException,
                // and the callback forms return false. The next press announces a new player, so
                // announced reaches 2.
                players.Reset();
                Assert.Empty(players.GetCurrentPlayers());
                await Assert.ThrowsAsync<StalePlayerException>(() => player.GetUserInfo());
                Assert.False(player.GetUserInfo((p, i) => { }));
                Assert.False(player.GetAvatarRaw((p, a) => { }));
                Assert.False(player.GetRoles((p, r) => { }));
                CoreSandbox.Press(anna, "w");
                Assert.Equal(2, announced);
                Assert.NotSame(player, players.GetCurrentPlayers().Single());
            }
        }

        [Fact]
        public void StreamApiWithoutAPlatformAnswersUnresolved()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartCore(CoreSandbox.Settings());
                var api = MelraVia.StreamAPI;

                // With no platform, every call gives a neutral value: id "?bob", null roles and
                // avatar, zero viewers, and an "[API] not initialized" warning.
                var info = api.GetUserInfo("bob").Result;
                Assert.Equal("?bob", info.id);
                Assert.Equal("bob", info.name);
                Assert.Null(info.avatarUrl);
                Assert.Null(api.GetRoles("bob").Result);
                Assert.Equal(0, api.GetCurrentViewers().Result);
                Assert.Null(api.GetAvatarRaw("bob").Result);
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[API] not initialized"));
            }
        }
    }
}
