using System.Collections.Generic;
using Microsoft.Mixer.StandIn;
using SysaFen.Core;
using SysaFen.Core.Commands;
using SysaFen.Core.InteractiveUtil;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class CommandTests
    {
        /// <summary>A game's own parser: "jump" and "duck" become moves.</summary>
        public class MoveParser : AbstractCommandParser
        {
            public override void ParseCommand(string nickName, string message)
            {
                // Only these exact texts are moves, and any other message raises nothing from this
                // parser.
                if (message == "jump" || message == "duck")
                {
                    NewCommand(new MoveCommand { NickName = nickName, Move = message });
                }
            }
        }

        public struct MoveCommand : ICommand
        {
            public string NickName { get; set; }
            public string Move;
        }

        /// <summary>Every typed command the core raises, as "parser:value" lines.</summary>
        private static List<string> Record()
        {
            var seen = new List<string>();
            var commands = MelraVia.CommandManager;
            commands.OnArrowCommand += c => seen.Add($"arrow:{c.NickName}:{c.direction}");
            commands.OnCompassCommand += c => seen.Add($"compass:{c.NickName}:{c.direction}");
            // Prints the coordinates unformatted, tagged screen for screen-space input and map
            // otherwise.
            commands.OnCoordinateCommand += c => seen.Add($"coord:{c.coordinates.x}/{c.coordinates.y}:{(c.isScreenSpace ? "screen" : "map")}");
            return seen;
        }

        [Fact]
        public void InteractiveInputBecomesTypedAndCustomCommands()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                var anna = MixerService.Join("anna", 1);
                var seen = Record();
                MelraVia.CommandManager.RegisterCommandParser<MoveParser>();
                MelraVia.CommandManager.RegisterCommandListener<MoveParser>(c => seen.Add("move:" + ((MoveCommand)c).Move));
                MixerService.DefineScene("moves", new[] { "jump", "duck" });

                // Choosing arrow mode also switches the Mixer scene to "arrow".
                MelraVia.CommandManager.SetInteractionMode(InteractiveMode.Arrow);
                Assert.Equal("arrow", MixerService.CurrentScene);
                CoreSandbox.Press(anna, "w");
                MelraVia.CommandManager.SetInteractionMode(InteractiveMode.Coordinates);
                // A click at 0.25, 0.5 of the screen reads as screen coordinates 25/50, and the
                // two stepped frames let it reach the game.
                Assert.True(MixerService.ClickMouse(anna, null, 0.25f, 0.5f));
                Engine.StepFrames(2);
                MelraVia.Interactive.SetCustomInteractionMode("moves");
                Assert.Equal("moves", MixerService.CurrentScene);
                CoreSandbox.Press(anna, "jump");

                Assert.Equal(new[] { "arrow:anna:Up", "coord:25/50:screen", "move:jump" }, seen);
            }
        }

        [Fact]
        public void ArrowAndCompassKeysIgnoreCaseAndOtherText()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                var anna = MixerService.Join("anna", 1);
                MixerService.DefineScene("keys", new[] { "W", "x", "y", "q", "7", "3", "5", "ww" });
                MelraVia.Interactive.SetCustomInteractionMode("keys");
                var seen = Record();

                // Of the eight presses, only W (case-folded to Up), x, y, q and 3 yield commands.
                // The presses 7, 5 and the two-letter ww yield nothing.
                CoreSandbox.Press(anna, "W", "x", "y", "q", "7", "3", "5", "ww");

                Assert.Equal(new[] { "arrow:anna:Up", "arrow:anna:A", "arrow:anna:B", "compass:anna:NW", "compass:anna:SE" }, seen);
            }
        }

        [Fact]
        public void CoordinatesReadFourDigitSeparatedAndScreenForms()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                var anna = MixerService.Join("anna", 1);
                MixerService.DefineScene("grid", new[] { "1234", "123 - 45 go", "s1250,0730", "s125,0730", "a12,3" });
                MelraVia.Interactive.SetCustomInteractionMode("grid");
                var seen = Record();

                // 1234 splits into 12 and 34, and 123 and 45 are read around the dash and the
                // trailing text. The s form with two four-digit numbers gives 12.5 and 7.3 on
                // screen. The three-digit s form and the a prefix give nothing.
                CoreSandbox.Press(anna, "1234", "123 - 45 go", "s1250,0730", "s125,0730", "a12,3");

                Assert.Equal(new[] { "coord:12/34:map", "coord:123/45:map", "coord:12.5/7.3:screen" }, seen);
            }
        }

        [Fact]
        public void UnregisteredParserAndListenerStopReceiving()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                var anna = MixerService.Join("anna", 1);
                MixerService.DefineScene("moves", new[] { "jump", "duck" });
                MelraVia.Interactive.SetCustomInteractionMode("moves");
                var seen = new List<string>();
                CommandHandler first = c => seen.Add("first:" + ((MoveCommand)c).Move);
                var commands = MelraVia.CommandManager;
                commands.RegisterCommandListener<MoveParser>(first);
                // A listener for a parser that is not registered is only warned about and not
                // kept, so first is counted once below.
                Assert.True(CoreSandbox.Logged(UnityEngine.LogType.Warning, "Unknown CommandParser"));
                commands.RegisterCommandParser<MoveParser>();
                // Registering the same parser twice still yields one command per press.
                commands.RegisterCommandParser<MoveParser>();
                commands.RegisterCommandListener<MoveParser>(first);
                commands.RegisterCommandListener<MoveParser>(c => seen.Add("second:" + ((MoveCommand)c).Move));

                CoreSandbox.Press(anna, "jump");
                commands.UnregisterCommandListener<MoveParser>(first);
                CoreSandbox.Press(anna, "duck");
                commands.UnregisterCommandParser<MoveParser>();
                CoreSandbox.Press(anna, "jump");

                // The first jump reaches both listeners, duck reaches only the second after first
                // is removed, and the last jump reaches nothing once the parser is gone.
                Assert.Equal(new[] { "first:jump", "second:jump", "second:duck" }, seen);
            }
        }
    }
}
