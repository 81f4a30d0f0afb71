/*
 * Tests Mixer interactive control. Settings made before the service initializes are applied once
 * it goes interactive, cooldowns block presses, progress reaches buttons, and destroying the core
 * resets the interactivity state. Unknown scenes, groups and users only log warnings and leave
 * state unchanged.
 */
using System.Collections.Generic;
using Microsoft.Mixer;
using Microsoft.Mixer.StandIn;
using SysaFen.Core;
using SysaFen.Core.InteractiveUtil;
using SysaFen.Core.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class MixerInteractiveTests
    {
        [Fact]
        public void CallsBeforeGoingInteractiveApplyOnceEnabledAndInputCooldownAndProgressWork()
        {
            using (var sandbox = new CoreSandbox())
            {
                // With initializeOnAwake off, the mode, group and scene calls below happen before
                // Initialize, so the test checks that they are applied afterwards.
                var core = sandbox.StartMixerCore(initializeOnAwake: false);
                var bob = MixerService.Join("bob", 2);
                var interactive = MelraVia.Interactive;
                interactive.SetInteractionMode(InteractiveMode.Compass);
                interactive.AddGroup("red");
                interactive.AssignGroup("bob", "red");
                interactive.SetSceneForGroup("red", "arrow");

                core.GetComponent<MelraViaUnity>().Initialize();
                CoreSandbox.WaitInteractive();
                // One engine step after going interactive lets the queued changes reach the
                // service before they are checked.
                Engine.Step();
                Assert.Equal("compass", MixerService.CurrentScene);
                Assert.Equal("red", bob.Group.GroupID);
                Assert.Equal("arrow", MixerService.SceneOf(bob));

                var seen = new List<string>();
                interactive.OnInteraction += (nick, message) => seen.Add(nick + ":" + message);
                CoreSandbox.Press(bob, "w");
                // Presses refused during the cooldown add nothing to seen: the press is still
                // blocked after 50 frames and goes through after 30 more, leaving exactly two
                // entries.
                interactive.TriggerCooldown("w", 1.5f);
                Assert.False(MixerService.PressButton(bob, "w"));
                Engine.StepFrames(50);
                Assert.False(MixerService.PressButton(bob, "w"));
                Engine.StepFrames(30);
                CoreSandbox.Press(bob, "w");
                Assert.Equal(new[] { "bob:w", "bob:w" }, seen);

                interactive.SetProgress("a", 0.4f);
                Assert.Equal(0.4f, MixerInteractive.Button("a").Progress);

                // Object.Destroy takes effect later, so frames are stepped before the state is
                // checked.
                Object.Destroy(core);
                Engine.StepFrames(2);
                Assert.Equal(InteractivityState.NotInitialized, MixerService.State);
            }
        }

        [Fact]
        public void UnknownScenesGroupsAndUsersWarnAndChangeNothing()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartMixerCore();
                var bob = MixerService.Join("bob", 2);
                var interactive = MelraVia.Interactive;
                interactive.SetInteractionMode(InteractiveMode.Arrow);

                interactive.SetCustomInteractionMode("nope");
                // An empty name logs "no custom interactive mode set" instead of a missing-scene
                // warning.
                interactive.SetCustomInteractionMode("");
                interactive.AddGroup("red");
                interactive.SetSceneForGroup("red", "nope");
                interactive.SetSceneForGroup("blue", "arrow");
                interactive.AssignGroup("zed", "red");
                interactive.AssignGroup("bob", "blue");

                Assert.Equal("arrow", MixerService.CurrentScene);
                Assert.Equal("default", bob.Group.GroupID);
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[MixerInteractive] scene \"nope\" doesn't exist!"));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[MixerInteractive] no custom interactive mode set"));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[MixerInteractive] group \"blue\" not found"));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[MixerInteractive] user \"zed\" not found"));
                // The group "red" was created, but the invalid scene left it on "default".
                Assert.Equal("default", MixerInteractive.GetGroup("red").SceneID);
            }
        }
    }
}
