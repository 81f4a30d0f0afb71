using System.Collections.Generic;
using SysaFen.Core;
using SysaFen.Core.InteractiveUtil;
using SysaFen.Core.Unity;
using Xunit;

namespace SysaFen.Tests
{
    public class TwitchInteractiveTests
    {
        /// <summary>The relay takes the bearer token only; a mode chosen before connecting is assigned once the scenes exist.</summary>
        [Fact]
        public void RelayGetsScenesAndModesAndItsCommandsReachTheGame()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                // Initialization is held back so that the mode below can be set before any
                // connection exists.
                var core = sandbox.StartCore(CoreSandbox.Settings(interactive: true, initializeOnAwake: false));
                MelraVia.CommandManager.SetInteractionMode(InteractiveMode.Arrow);
                var seen = new List<string>();
                MelraVia.Interactive.OnInteraction += (nick, message) => seen.Add(nick + ":" + message);
                core.GetComponent<MelraViaUnity>().Initialize();
                Assert.True(StandInServices.Until(() => MelraVia.IsInitialized));
                MelraVia.CommandManager.OnArrowCommand += c => seen.Add("arrow:" + c.direction);
                MelraVia.CommandManager.OnCoordinateCommand += c => seen.Add($"coord:{c.coordinates.x}/{c.coordinates.y}");

                Assert.True(services.Has("[TwitchRelay] game connected"));
                Assert.True(services.Has("[TwitchRelay] createScenes: default, arrow, coordinates"));
                Assert.True(services.WaitFor("[TwitchRelay] assignScene: arrow to everyone"));
                services.Type("control Alice w");
                // Each typed line gives two entries, first the raw interaction and then the parsed
                // command, and the final assert expects them in that order.
                Assert.True(StandInServices.Until(() => seen.Count == 2));
                MelraVia.Interactive.SetInteractionMode(InteractiveMode.Coordinates);
                Assert.True(services.WaitFor("[TwitchRelay] assignScene: coordinates to everyone"));
                services.Type("screen Alice 120 345");
                Assert.True(StandInServices.Until(() => seen.Count == 4));

                Assert.Equal(new[] { "Alice:w", "arrow:Up", "Alice:s0120,0345", "coord:1.2/3.45" }, seen);
            }
        }
    }
}
