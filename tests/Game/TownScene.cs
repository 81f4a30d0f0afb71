/*
 * Builds a town scene for game tests entirely in code. The constructor prepares a CoreSandbox
 * directory with the channel's log files and a mixer.json, can start the core behind
 * StandInServices, and creates either a plain camera or the full camera rig with panels. It then
 * builds every scene object the game scripts expect, setting their private serialized fields by
 * name through CoreSandbox.SetField. Tests call Start or StartFromFixture to step until the game
 * reports IsInitialized, then drive it with Chat and Constellation and inspect it through Viewer,
 * Character and the exposed components. Static game stores are cleared before building and again
 * on Dispose, so tests do not see each other's characters, counts or chat histories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SysaFen.Core.Unity;
using SysaFen.Game.ViewerTown;
using SysaFen.Tests;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using TownGame = SysaFen.Game.ViewerTown.Game;

namespace Tests.Game
{
    /// <summary>
    /// The town's scene for a test, in a CoreSandbox (temp working dir, no core, so the town runs on the local
    /// community state). StreamingAssets/Logdata holds the shipped init files of channel 10000001 and the given log.
    /// Districts are 20 units wide (prefab scale 20) with plotsPerDistrict plots; every character prefab part the
    /// scripts read is there. cameraAndPanels adds the camera rig, the highlight and the viewer panel. Objects wake when
    /// built; Start() steps until the game is initialized (add scene parts of your own before it). With a platform
    /// ("twitch" or "mixer") the stand-in services run and the core starts first, as the host does for such a main.json;
    /// configure may change the sample config before.
    /// </summary>
    internal sealed class TownScene : IDisposable
    {
        /// <summary>
        /// Channel names the copied init files and the log file, and it is written as MixerUserId
        /// in mixer.json, so it must match the files in the repo's StreamingAssets/Logdata.
        /// </summary>
        public const string Channel = "10000001";
        /// <summary>
        /// The Constellation method uses these flags to reach private instance fields by
        /// reflection.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public CoreSandbox Sandbox { get; }
        public CommunityStateInit StateInit { get; private set; }
        public CommunityStateLocal LocalState { get; private set; }
        public TownGame Game { get; private set; }
        public SocietyManagement Society { get; private set; }
        public Municipality Municipality { get; private set; }
        public DistrictManager Districts { get; private set; }
        public CharacterSpawn Spawn { get; private set; }
        public DestinationManager Destinations { get; private set; }
        public AudioManager Audio { get; private set; }
        public Camera MainCamera { get; private set; }
        public CharacterManager CharacterPrefab { get; private set; }
        /// <summary>
        /// Services is null when no platform is given, and Start and Dispose both check for that.
        /// </summary>
        public StandInServices Services { get; }

        public HighlightCamera Highlight { get; private set; }
        public Camera HighlightCam { get; private set; }
        public TextMeshProUGUI HighlightTitle { get; private set; }
        public TextMeshProUGUI HighlightName { get; private set; }
        public CameraMovementManager CameraManager { get; private set; }
        public ViewerPanel ViewerPanel { get; private set; }

        public TownScene(string logLines = "", int plotsPerDistrict = 4, bool cameraAndPanels = false, string platform = null, Action<CoreSandbox> configure = null)
        {
            Sandbox = new CoreSandbox();
            // Prefs and game statics are reset before anything is built, so a previous test's
            // leftovers cannot leak into this scene.
            PlayerPrefs.Reload();
            ClearGameStatics();
            string logdata = Path.Combine(Sandbox.Dir, "StreamingAssets", "Logdata");
            Directory.CreateDirectory(logdata);
            foreach (string file in new[] { "-init-users.json", "-init-stream.json" })
            {
                // File.Copy throws if a repo init file is missing; the target directory was just
                // created, so the targets do not exist yet.
                File.Copy(Path.Combine(ConsoleProcess.RepoFolder("StreamingAssets", "Logdata"), Channel + file), Path.Combine(logdata, Channel + file));
            }
            // The log file is written even when logLines is empty, so all three channel files are
            // present.
            File.WriteAllText(Path.Combine(logdata, Channel + "-log.log"), logLines);
            Sandbox.WriteConfig("mixer.json", "{\"MixerUserId\": \"" + Channel + "\", \"MixerUserName\": \"Streamer\"}");
            if (platform != null)
            {
                // The services are set up first, and configure runs before StartCore, so config
                // changes made there are in place when the core starts; without a platform,
                // configure is ignored.
                Services = new StandInServices(Sandbox, platform);
                configure?.Invoke(Sandbox);
                Sandbox.StartCore(CoreSandbox.Settings());
            }
            if (cameraAndPanels)
            {
                BuildCameraAndPanels();
            }
            else
            {
                // Without the rig, a bare camera tagged MainCamera stands in as Camera.main,
                // placed above and behind the origin.
                var cameraObject = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
                MainCamera = cameraObject.GetComponent<Camera>();
                cameraObject.transform.position = new Vector3(0f, 30f, -30f);
            }
            // Build comes after the camera, so the camera already exists when the town's objects
            // wake.
            Build(plotsPerDistrict);
        }

        /// <summary>Steps until Game raised Initialized (the streamer fetch fails on the closed port and falls back).</summary>
        public void Start()
        {
            // With services, the wait uses StandInServices.Until; otherwise the engine runs for up
            // to 10 s of engine time.
            Assert.True(Services != null ? StandInServices.Until(() => Game.IsInitialized) : Engine.RunUntil(() => Game.IsInitialized, 10f), "the town did not initialize");
        }

        /// <summary>Start on a stand-in platform: the streamer, the fixture's subscribers and moderators (with characters) and counts.</summary>
        public void StartFromFixture()
        {
            Start();
            var status = Game.StreamStatus;
            Assert.True(status.Viewers["20000000"].IsStreamer);
            Assert.Equal("TownStreamer", status.Viewers["20000000"].Nickname);
            // The sample holds the five viewer ids 20000000 to 20000004, and 20000000 is the
            // streamer.
            Assert.Equal(new[] { "20000000", "20000001", "20000002", "20000003", "20000004" }, status.Viewers.Keys.OrderBy(k => k));
            Assert.Equal((12, 3, 3), (GameStatistics.ViewerCount, GameStatistics.FollowerCount, GameStatistics.SubscriberCount));
            Assert.True(Viewer("Dave").IsModerator && Viewer("Dave").IsSubscriber);
            // Only four players get characters, so the streamer is not among Society.Players.
            Assert.Equal(new[] { "Alice", "Bob", "Carla", "Dave" }, Society.Players.Select(v => v.Nickname).OrderBy(n => n));
        }

        private void Build(int plotsPerDistrict)
        {
            Audio = CoreSandbox.SceneObject("AudioManager", go =>
            {
                var audio = go.AddComponent<AudioManager>();
                // The mixer exposes the three volume parameters, each set to 0.
                CoreSandbox.SetField(audio, "audioMixer", Assets.CreateAudioMixer("Mixer",
                    new Dictionary<string, float> { { "MasterVolume", 0f }, { "AmbVol", 0f }, { "SFXVolume", 0f } }));
                CoreSandbox.SetField(audio, "sfxSource", go.AddComponent<AudioSource>());
            }).GetComponent<AudioManager>();

            // The Twitch and Mixer state children are created inactive; the Local child also gets
            // a UnityEngineHelper, which is wired into its engineHelper field.
            var states = CoreSandbox.SceneObject("CommunityState", go =>
            {
                StateInit = go.AddComponent<CommunityStateInit>();
                CoreSandbox.SetField(StateInit, "communityStateTwitch", Child(go, "Twitch", false, typeof(CommunityStateTwitch)));
                CoreSandbox.SetField(StateInit, "communityStateMixer", Child(go, "Mixer", false, typeof(CommunityStateMixer)));
                var local = Child(go, "Local", false, typeof(UnityEngineHelper), typeof(CommunityStateLocal));
                LocalState = local.GetComponent<CommunityStateLocal>();
                CoreSandbox.SetField(LocalState, "engineHelper", local.GetComponent<UnityEngineHelper>());
                CoreSandbox.SetField(StateInit, "communityStateLocal", local);
            });
            CoreSandbox.SceneObject("AvatarManager", go => CoreSandbox.SetField(go.AddComponent<AvatarManager>(), "helper", StateInit));

            // The district prefab is built first because DistrictManager's districtPrefab field
            // needs it.
            var district = BuildDistrictPrefab(plotsPerDistrict);
            Districts = CoreSandbox.SceneObject("Districts", go => CoreSandbox.SetField(go.AddComponent<DistrictManager>(), "districtPrefab", district))
                .GetComponent<DistrictManager>();
            Municipality = CoreSandbox.SceneObject("Municipality", go => go.AddComponent<Municipality>()).GetComponent<Municipality>();
            // The SphereCollider is read off the CharacterSpawn's own object, and its radius of 5
            // sets how far from the spawn point characters appear when there are no plots.
            Spawn = CoreSandbox.SceneObject("CharacterSpawn", go => go.AddComponent<CharacterSpawn>().GetComponent<SphereCollider>().radius = 5f)
                .GetComponent<CharacterSpawn>();
            // DestinationManager holds both the spawn and the municipality, so it can pick viewer
            // plots or fall back to the spawn.
            Destinations = CoreSandbox.SceneObject("Destinations", go =>
            {
                var destinations = go.AddComponent<DestinationManager>();
                CoreSandbox.SetField(destinations, "characterSpawn", Spawn);
                CoreSandbox.SetField(destinations, "municipality", Municipality);
            }).GetComponent<DestinationManager>();

            // The character prefab must exist before Society, whose characterPrefabs array holds
            // it, and spawned characters go under a new Characters object.
            CharacterPrefab = BuildCharacterPrefab();
            Society = CoreSandbox.SceneObject("Society", go =>
            {
                var society = go.AddComponent<SocietyManagement>();
                CoreSandbox.SetField(society, "characterSpawn", Spawn);
                CoreSandbox.SetField(society, "characterPrefabs", new[] { CharacterPrefab });
                CoreSandbox.SetField(society, "characterContainer", new GameObject("Characters").transform);
            }).GetComponent<SocietyManagement>();

            // Game is built last and linked to StateInit, and Start polls its IsInitialized.
            Game = CoreSandbox.SceneObject("Game", go => CoreSandbox.SetField(go.AddComponent<TownGame>(), "communityStateInit", StateInit))
                .GetComponent<TownGame>();
        }

        /// <summary>A district prefab (scale 20): plots in a row along x, facing the street at -z; each develops a house.</summary>
        private District BuildDistrictPrefab(int plots)
        {
            // Each plot develops this house prefab, which carries a sign with an avatar renderer
            // and a selection child with a collider.
            var house = Sandbox.Prefab("House");
            house.AddComponent<Building>();
            var sign = Child(house, "Sign", true, typeof(MeshRenderer), typeof(BuildingSign));
            CoreSandbox.SetField(sign.GetComponent<BuildingSign>(), "avatarRenderer", sign.GetComponent<MeshRenderer>());
            Child(house, "Selection", true, typeof(MeshRenderer), typeof(BuildingSelection), typeof(BoxCollider));

            var district = Sandbox.Prefab("District");
            // With scale 20, local plot offsets of -0.4 to 0.4 place plots from -8 to 8 world
            // units along x.
            district.transform.localScale = new Vector3(20f, 1f, 20f);
            var component = district.AddComponent<District>();
            for (int i = 0; i < plots; i++)
            {
                var plot = Child(district, "Plot" + i, true, typeof(DevelopablePlot));
                // Math.Max keeps one plot from dividing by zero; with 4 plots the local x values
                // are -0.4, -0.133, 0.133 and 0.4, and with 0 plots the loop does not run.
                plot.transform.localPosition = new Vector3(-0.4f + 0.8f * i / Math.Max(1, plots - 1), 0f, 0.2f);
                // Every plot faces -z, toward the street side of the district.
                plot.transform.localRotation = Quaternion.LookRotation(Vector3.back);
                CoreSandbox.SetField(plot.GetComponent<DevelopablePlot>(), "buildingPrefab", house.GetComponent<Building>());
            }
            return component;
        }

        /// <summary>The character prefab: agent, audio, animated skinned model, name label with speech bubble, selection ring.</summary>
        private CharacterManager BuildCharacterPrefab()
        {
            var root = Sandbox.Prefab("Character");
            root.AddComponent<AudioSource>();
            var manager = root.AddComponent<CharacterManager>();
            // The skinned model carries the Animator whose isCheering flag the chat tests read.
            Child(root, "Model", true, typeof(Animator), typeof(SkinnedMeshRenderer));
            Child(root, "Selection", true, typeof(MeshRenderer), typeof(CharacterSelection), typeof(SphereCollider));
            var ui = Child(root, "UI", true, typeof(Canvas), typeof(CharacterUI));
            var label = Child(ui, "Name", true, typeof(TextMeshProUGUI));
            var bubble = Child(ui, "SpeechBubble", true, typeof(RectTransform), typeof(SpeechBubble));
            var bubbleText = Child(bubble, "Text", true, typeof(TextMeshProUGUI));
            // The speech bubble's text field and the CharacterUI's label and bubble fields are
            // wired by field name.
            CoreSandbox.SetField(bubble.GetComponent<SpeechBubble>(), "text", bubbleText.GetComponent<TextMeshProUGUI>());
            CoreSandbox.SetField(ui.GetComponent<CharacterUI>(), "viewerName", label.GetComponent<TextMeshProUGUI>());
            CoreSandbox.SetField(ui.GetComponent<CharacterUI>(), "speechbubble", bubble.GetComponent<SpeechBubble>());
            // Unity's serializer fills a [Serializable] field; the stand-in copies what the prefab holds.
            CoreSandbox.SetField(manager, "characterMovement", new CharacterMovement());
            CoreSandbox.SetField(manager, "characterUI", ui.GetComponent<CharacterUI>());
            // The character manager gets three texture offsets.
            CoreSandbox.SetField(manager, "textureOffsets", new[] { 0f, 0.25f, 0.5f });
            return manager;
        }

        /// <summary>
        /// The camera rig (CameraMovementManager with free/idle movement, the main camera as its child, a highlight
        /// camera; built awake in order, as CameraMovement reads Camera.main in Awake), the HighlightCamera panel and the
        /// CanvasManager's ViewerPanel with its stats tabs. The idle tour is held off (idle start 1000 s).
        /// </summary>
        private void BuildCameraAndPanels()
        {
            var rig = new GameObject("CameraRig", typeof(Rigidbody), typeof(BoxCollider));
            // The main camera is tagged before the movement components are added, because
            // CameraMovement reads Camera.main in Awake.
            MainCamera = Child(rig, "Main Camera", true, typeof(Camera)).GetComponent<Camera>();
            MainCamera.tag = "MainCamera";
            HighlightCam = Child(rig, "HighlightCamera", true, typeof(Camera)).GetComponent<Camera>();
            // The highlight camera starts disabled.
            HighlightCam.enabled = false;
            rig.AddComponent<CameraMovement>();
            rig.AddComponent<CameraMovementIdle>();
            CameraManager = rig.AddComponent<CameraMovementManager>();
            // Both idle times are set to 1000 s, so the idle tour does not start during a test.
            CoreSandbox.SetField(CameraManager, "idleStarttime", 1000f);
            CoreSandbox.SetField(CameraManager, "currentIdleStartTime", 1000f);
            CoreSandbox.SetField(CameraManager, "viewerCam", MainCamera);
            CoreSandbox.SetField(CameraManager, "highlightCam", HighlightCam);

            CoreSandbox.SceneObject("Canvas", go =>
            {
                go.AddComponent<Canvas>();
                var highlightPanel = Child(go, "HighlightPanel", true, typeof(RectTransform));
                HighlightTitle = Child(highlightPanel, "Title", true, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                HighlightName = Child(highlightPanel, "Name", true, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                // HighlightCamera lives on the canvas, and its title and name texts are the
                // HighlightTitle and HighlightName that tests read.
                Highlight = go.AddComponent<HighlightCamera>();
                CoreSandbox.SetField(Highlight, "highlightPanel", highlightPanel.GetComponent<RectTransform>());
                CoreSandbox.SetField(Highlight, "text", HighlightTitle);
                CoreSandbox.SetField(Highlight, "nameText", HighlightName);

                var panelObject = Child(go, "ViewerPanel", true);
                ViewerPanel = panelObject.AddComponent<ViewerPanel>();
                var stats = Child(panelObject, "Stats", true, typeof(ViewerStatsPanel)).GetComponent<ViewerStatsPanel>();
                CoreSandbox.SetField(stats, "viewerPanel", ViewerPanel);
                // The badge, chat and camera stat tabs are created inactive.
                CoreSandbox.SetField(stats, "badgePanel", Child(stats.gameObject, "Badges", false, typeof(ViewerStatBadge)).GetComponent<ViewerStatBadge>());
                CoreSandbox.SetField(stats, "chatPanel", Child(stats.gameObject, "Chat", false, typeof(ViewerStatChat)).GetComponent<ViewerStatChat>());
                CoreSandbox.SetField(stats, "cameraFootagePanel", Child(stats.gameObject, "Camera", false, typeof(ViewerStatCamera)).GetComponent<ViewerStatCamera>());
                CoreSandbox.SetField(ViewerPanel, "viewerStatsPanel", stats);
                // The loop strings double as child names and as the ViewerPanel field names they
                // fill.
                foreach (string text in new[] { "title", "subtitle", "currentAbility" })
                {
                    CoreSandbox.SetField(ViewerPanel, text, Child(panelObject, text, true, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                }
                CoreSandbox.SetField(ViewerPanel, "avatar", Child(panelObject, "Avatar", true, typeof(Image)).GetComponent<Image>());
                CoreSandbox.SetField(ViewerPanel, "infoPanel", Child(panelObject, "Info", true, typeof(RectTransform)).GetComponent<RectTransform>());
                foreach (string button in new[] { "houseButton", "locateButton", "badgesButton", "chatButton", "camButton" })
                {
                    CoreSandbox.SetField(ViewerPanel, button, Child(panelObject, button, true, typeof(Button)).GetComponent<Button>());
                }
                // CanvasManager is given the same ViewerPanel.
                CoreSandbox.SetField(go.AddComponent<CanvasManager>(), "viewerPanel", ViewerPanel);
            });
        }

        /// <summary>
        /// The child's active state is set before it is parented and before its components are
        /// added, so components on an inactive child do not wake yet; SetParent with false keeps
        /// the local transform at its defaults.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, bool active, params Type[] components)
        {
            var child = new GameObject(name);
            child.SetActive(active);
            child.transform.SetParent(parent.transform, false);
            foreach (var type in components)
            {
                child.AddComponent(type);
            }
            return child;
        }

        // ------------------------------------------------------------ driving and looking

        public Viewer Viewer(string nickname)
        {
            // Viewer returns the first viewer whose nickname matches exactly, case included, or
            // null when there is none.
            return Game.StreamStatus.Viewers.Values.FirstOrDefault(v => v.Nickname == nickname);
        }

        public CharacterManager Character(string nickname)
        {
            // Character asserts instead of returning null, so a missing character fails the test
            // right here.
            Assert.True(Society.GetCharacterManager(nickname, out CharacterManager character), "no character for " + nickname);
            return character;
        }

        /// <summary>A chat line as the stream chat hands it over; steps until the game has handled it (the first line of a viewer waits for a follow lookup).</summary>
        public void Chat(string nickname, string message)
        {
            LocalState.MockSendMessage(nickname, message);
            // Chat waits up to 5 s for the viewer to become active, and it fails if the nickname
            // never turns into an active viewer.
            Assert.True(Engine.RunUntil(() => Viewer(nickname)?.IsActive == true, 5f), nickname + "'s chat did not arrive");
        }

        /// <summary>Raises an event of the local constellation (OnFollower or OnSubscriber) as the stream would.</summary>
        public void Constellation(string eventName, string payloadJson)
        {
            // The mixerConstellation field declared on CommunityStateMixer is read from
            // LocalState, and the delegate stored under the event's name is called with the parsed
            // payload.
            object constellation = typeof(CommunityStateMixer).GetField("mixerConstellation", Flags).GetValue(LocalState);
            var handler = (Delegate)constellation.GetType().GetField(eventName, Flags).GetValue(constellation);
            handler.DynamicInvoke(JObject.Parse(payloadJson));
        }

        /// <summary>The JSON statistics logged since the last ClearLog (the part after "== STATISTIC ==").</summary>
        public static List<JObject> LoggedStatistics()
        {
            // Only messages that start with the header and a newline are kept; the header is cut
            // off and the rest must parse as JSON.
            return Engine.LogMessages.Where(m => m.Value.StartsWith("== STATISTIC ==\n"))
                .Select(m => JObject.Parse(m.Value.Substring("== STATISTIC ==\n".Length))).ToList();
        }

        public void Dispose()
        {
            // The sandbox is disposed first, then the services, then statics and prefs are reset.
            Sandbox.Dispose();
            Services?.Dispose();
            ClearGameStatics();
            PlayerPrefs.Reload();
        }

        /// <summary>The game's static stores: character set and counts, chat histories.</summary>
        private static void ClearGameStatics()
        {
            // The characters store is cleared by calling its Clear method through reflection, so
            // its element type does not need to be known here.
            var characters = typeof(GameStatistics).GetField("characters", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            characters.GetType().GetMethod("Clear").Invoke(characters, null);
            var histories = (IDictionary)typeof(ChatHistoryManager).GetField("chatHistories", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            histories.Clear();
            // Resetting the three counts to 0 matches the empty stores.
            GameStatistics.UpdateViewerCount(0);
            GameStatistics.UpdateFollowerCount(0);
            GameStatistics.UpdateSubscriberCount(0);
        }
    }
}
