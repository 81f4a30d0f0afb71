using System;
using System.Linq;
using SharpRaven;
using SysaFen.Core;
using SysaFen.Core.Unity;
using SysaFen.Core.Version;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace SysaFen.Tests
{
    public class CoreStartTests
    {
        [Fact]
        public void SceneStartsTheCoreTagsErrorsShowsTheVersionAndItsObjectEndsIt()
        {
            using (var sandbox = new CoreSandbox())
            {
                int initialized = 0;
                int destroyed = 0;
                MelraVia.OnInitialized += () => initialized++;
                var label = sandbox.Prefab("VersionLabel");
                var gameText = sandbox.Prefab("GameVersion", label.transform).AddComponent<Text>();
                var coreText = sandbox.Prefab("CoreVersion", label.transform).AddComponent<Text>();
                var display = label.AddComponent<VersionDisplay>();
                CoreSandbox.SetField(display, "gameVersion", gameText);
                CoreSandbox.SetField(display, "coreVersion", coreText);

                var core = sandbox.StartCore(CoreSandbox.Settings("2.4"), label);

                Assert.Equal(1, initialized);
                Assert.Equal("1.5.1", RavenErrorLogger.Instance.GetTag("core_version"));
                Assert.Equal("2.4", RavenErrorLogger.Instance.GetTag("game_version"));
                Assert.Equal("Town", RavenErrorLogger.Instance.GetTag("game_name"));
                Engine.Step();
                var texts = core.GetComponentsInChildren<Text>();
                var shownGame = texts.Single(t => t.gameObject.name == "GameVersion");
                Assert.Equal("g2.4", shownGame.text);
                Assert.Equal("c1.5.1", texts.Single(t => t.gameObject.name == "CoreVersion").text);

                MelraVia.SetVersionPostfix("beta");
                MelraVia.SetVersionPostfix("7");
                Assert.True(Engine.RunUntil(() => shownGame.text == "g2.4-beta-7", 1.5f), shownGame.text);

                MelraVia.OnDestroyed += () => destroyed++;
                UnityEngine.Object.Destroy(core);
                Engine.StepFrames(2);
                Assert.False(MelraVia.IsInitialized);
                Assert.Equal(1, destroyed);
                Assert.Null(MelraVia.PlayerManager);
                Assert.Null(MelraVia.EngineHelper);
            }
        }

        [Fact]
        public void ReloadedSceneMakesNoSecondCoreAndAConstructOnlyCoreInitializesLater()
        {
            using (var sandbox = new CoreSandbox())
            {
                var core = sandbox.StartCore(CoreSandbox.Settings(initializeOnAwake: false));
                Assert.True(MelraVia.IsConstructed);
                Assert.False(MelraVia.IsInitialized);
                Assert.NotNull(MelraVia.CommandManager);

                var starting = core.GetComponent<MelraViaUnity>().Initialize();
                Assert.True(Engine.RunUntil(() => starting.IsCompleted, 5f));
                Assert.True(MelraVia.IsInitialized);
                var engineHelper = MelraVia.EngineHelper;

                var init = UnityEngine.Object.FindObjectOfType<MelraViaInit>();
                UnityEngine.Object.Instantiate(init.gameObject);
                Engine.Step();
                Assert.Single(UnityEngine.Object.FindObjectsOfType<MelraViaUnity>());
                Assert.Same(engineHelper, MelraVia.EngineHelper);
            }
        }

        [Fact]
        public void DsnGivesTheStoreUriAndKeysAndRejectsOtherText()
        {
            var dsn = new Dsn("https://pub:secret@sentry.example.com/team/42");
            Assert.Equal("https://sentry.example.com/team/api/42/store/", dsn.SentryURI);
            Assert.Equal("pub", dsn.PublicKey);
            Assert.Equal("secret", dsn.PrivateKey);
            Assert.Equal("42", dsn.ProjectID);

            Assert.Throws<ArgumentException>(() => new Dsn("sentry.example.com/42"));
        }
    }
}
