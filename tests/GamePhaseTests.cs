/*
 * Drives the GamePhaseManager of a core started in a CoreSandbox. The first test checks that each
 * phase event fires in call order. It also checks that one repeat makes ReturnControl run the
 * restart callback while the core stays up, and that the next ReturnControl calls the registered
 * loader and tears the core down. The other tests check that a count of two gives two restarts
 * before the loader, that a negative count only warns, and that a second ReturnControl without a
 * reset only logs an error.
 */
using System.Collections.Generic;
using SysaFen.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class GamePhaseTests
    {
        [Fact]
        public void PhasesRaiseEventsAndReturnControlRepeatsThenHandsOverToTheLoader()
        {
            using (var sandbox = new CoreSandbox())
            {
                var core = sandbox.StartCore(CoreSandbox.Settings());
                var phases = MelraVia.GamePhaseManager;
                var log = new List<string>();
                phases.OnGameInitialize += () => log.Add("init");
                phases.OnGameStart += () => log.Add("start");
                phases.OnGamePause += () => log.Add("pause");
                phases.OnGameResume += () => log.Add("resume");
                phases.OnGameEnd += () => log.Add("end");
                phases.OnGameReset += () => log.Add("reset");
                phases.InitializeGame();
                phases.StartGame();
                phases.PauseGame();
                phases.ResumeGame();
                phases.EndGame();
                phases.ResetGame();

                phases.RegisterExternalGameLoader(() => log.Add("loader"));
                // With one repeat, the first ReturnControl runs its restart callback instead of
                // the loader.
                phases.RepeatCurrentGame(1);
                phases.ReturnControl(() => log.Add("restart"));
                // The callback runs on a later frame, so the engine runs until it shows up in the
                // log.
                Assert.True(Engine.RunUntil(() => log.Contains("restart"), 2f));
                Assert.True(MelraVia.IsInitialized);
                phases.StartGame();

                phases.ReturnControl(() => log.Add("restart"));
                // No repeats remain, so the loader runs, and this call's restart callback is never
                // logged.
                Assert.True(Engine.RunUntil(() => log.Contains("loader"), 2f));
                Engine.Step();
                Assert.False(MelraVia.IsInitialized);
                // Unity's equality treats a destroyed object as null, so this shows that the core
                // object was destroyed.
                Assert.True(core == null);
                Assert.Equal(new[] { "init", "start", "pause", "resume", "end", "reset", "restart", "loader" }, log);
            }
        }

        [Fact]
        public void RepeatRoundsCountDownAndANegativeCountIsIgnored()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartCore(CoreSandbox.Settings());
                var phases = MelraVia.GamePhaseManager;
                var log = new List<string>();
                phases.RegisterExternalGameLoader(() => log.Add("loader"));
                phases.RepeatCurrentGame(2);
                // The negative count is refused with a warning, and the count of two stands.
                phases.RepeatCurrentGame(-1);
                Assert.True(CoreSandbox.Logged(LogType.Warning, "numberOfRounds must be positive"));

                for (int i = 0; i < 3; i++)
                {
                    phases.ReturnControl(() => log.Add("restart"));
                    // Two frames let each return finish before the next one starts.
                    Engine.StepFrames(2);
                }

                Assert.Equal(new[] { "restart", "restart", "loader" }, log);
            }
        }

        [Fact]
        public void ControlReturnedWithoutAResetIsNotReturnedAgain()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.StartCore(CoreSandbox.Settings(initializeOnAwake: false));
                var phases = MelraVia.GamePhaseManager;
                int loaded = 0;
                phases.RegisterExternalGameLoader(() => loaded++);

                phases.ReturnControl(() => { });
                // The second call, made with no reset in between, only logs an error, and the
                // loader still runs once.
                phases.ReturnControl(() => { });
                Engine.StepFrames(2);

                Assert.Equal(1, loaded);
                Assert.True(CoreSandbox.Logged(LogType.Error, "[GamePhaseManager] Control can not be returned multiple times"));
            }
        }
    }
}
