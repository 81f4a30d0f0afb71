/*
 * Checks the viewer panel and the city hall against a TownScene with its camera and panels, and
 * holds the Stage helpers that the game tests share. The viewer panel test first fills in what the
 * scene lacks, then clicks player buttons and sends chat commands. It reads back labels, badge
 * colours, chat history and camera placement, including what happens when the shown viewer
 * changes. The city hall test adds a follower and a viewer through the incoming event handlers,
 * builds the four role lists from a prefab, and checks counts, order and row layout. Stage wraps a
 * CoreSandbox, resets input, PlayerPrefs and the street grid on entry and on dispose, and reaches
 * serialized fields by name.
 */
using System;
using System.Linq;
using System.Reflection;
using SysaFen.Game.ViewerTown;
using SysaFen.Game.ViewerTown.StreetGeneration;
using SysaFen.Tests;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Tests.Game.Stage;

namespace Tests.Game
{
    public class UiTests
    {
        /// <summary>
        /// A blank 4x4 sprite; it is only compared by reference, to tell the default avatar apart
        /// from a loaded one.
        /// </summary>
        private static Sprite NewSprite()
        {
            return Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        }

        /// <summary>A list entry as CityHall_Playerlist makes it, for the viewer; returns its Button's object.</summary>
        private static GameObject PlayerButtonFor(Viewer viewer)
        {
            // The Name label is added after the entry is built, and Init then binds the entry to
            // the given viewer.
            var entry = Scene("PlayerButton", go => Set(go.AddComponent<PlayerButton>(), "button", Add<Button>(go, "Button")));
            Add<TextMeshProUGUI>(entry, "Name");
            entry.GetComponent<PlayerButton>().Init(viewer);
            // Returns the child Button's object, because Devices.Click is aimed at the object that
            // takes the click.
            return entry.GetComponentInChildren<Button>().gameObject;
        }

        private static void Click(ViewerPanel panel, string button)
        {
            // The button's field name is the failure message, so a missed click names the button
            // that failed.
            Assert.True(Devices.Click(Get<Button>(panel, button).gameObject), button);
        }

        /// <summary>
        /// G8: a character chosen in a player list shows in the viewer panel with its tabs and camera buttons; choosing another
        /// leaves the first one's updates out, re-opens the last tab for the new one and counts once.
        /// </summary>
        [Fact]
        public void APlayerButtonOpensTheViewerPanelWithItsTabsAndCameraButtons()
        {
            using (var town = new TownScene(cameraAndPanels: true))
            {
                Devices.Reset();
                // What TownScene's panel lacks: default avatar, own viewer camera, chat text, badges (their tab shown in the
                // scene, under the hidden stats panel), the buttons' scene listeners.
                var panel = town.ViewerPanel;
                var stats = Get<ViewerStatsPanel>(panel, "viewerStatsPanel");
                var defaultAvatar = NewSprite();
                Set(panel, "defaultAvatar", defaultAvatar);
                var viewerCam = new GameObject("ViewerCam", typeof(Camera)).GetComponent<Camera>();
                // The viewer camera stays off until the cam tab opens it.
                viewerCam.enabled = false;
                Set(town.CameraManager, "viewerCam", viewerCam);
                var chat = Get<ViewerStatChat>(stats, "chatPanel");
                var history = Add<TextMeshProUGUI>(chat.gameObject, "History");
                Set(chat, "chatHistory", history);
                var badges = Get<ViewerStatBadge>(stats, "badgePanel").gameObject;
                // The badge tab is made active so GetComponentInChildren can find its badges
                // later.
                badges.SetActive(true);
                foreach (var type in new[] { typeof(BadgeChosenOne), typeof(BadgeSubscriber) })
                {
                    // Each badge object carries an Image, its badge type and a progress bar, with
                    // a text label and a background wired in.
                    var badge = Child(badges, type.Name, typeof(Image), type, typeof(BadgeProgessbar));
                    Set(badge.GetComponent<BadgeProgessbar>(), "progressText", Add<TextMeshProUGUI>(badge, "Text"));
                    Set(badge.GetComponent<BadgeProgessbar>(), "progressbarBG", Add<Image>(badge, "Bar"));
                }
                Get<Button>(panel, "houseButton").onClick.AddListener(panel.MoveCameraToHouse);
                Get<Button>(panel, "locateButton").onClick.AddListener(panel.MoveCameraToViewer);
                Get<Button>(panel, "badgesButton").onClick.AddListener(stats.ToggleBadges);
                Get<Button>(panel, "chatButton").onClick.AddListener(stats.ToggleChat);
                Get<Button>(panel, "camButton").onClick.AddListener(stats.ToggleCamera);
                // The camera manager's transform is the rig that the locate and house buttons
                // later move.
                var rig = town.CameraManager.transform;
                town.Start();
                Engine.Step();
                // The panel stays hidden until a player is chosen.
                Assert.False(panel.IsVisible);
                var dave = town.Character("Dave");
                var alice = town.Character("Alice");
                // These lines come before any viewer is shown; Dave's line must still appear in
                // his history, and Alice's must appear after the switch.
                town.Chat("Dave", "hello town");
                town.Chat("Alice", "hello");

                // Dave is a moderator, and with no avatar loaded yet the panel shows the default
                // sprite.
                Assert.True(Devices.Click(PlayerButtonFor(dave.Viewer)));
                Assert.True(panel.IsVisible);
                Assert.Equal("Dave", Shown(panel, "title"));
                Assert.Equal("Moderator", Shown(panel, "subtitle"));
                Assert.Same(defaultAvatar, Get<Image>(panel, "avatar").sprite);
                Assert.True(Get<Button>(panel, "houseButton").interactable);
                var loaded = NewSprite();
                // While Dave is shown, his avatar update and his !cheer command reach the panel at
                // once.
                dave.Viewer.UpdateAvatar(loaded);
                Assert.Same(loaded, Get<Image>(panel, "avatar").sprite);
                town.Chat("Dave", "!cheer");
                Assert.Equal("Cheering!", Shown(panel, "currentAbility"));

                Click(panel, "badgesButton");
                var chosen = stats.GetComponentInChildren<BadgeChosenOne>();
                // Chosen One at 1 of 2 stays gray, while Subscriber at 4 of 4 turns gold (1, 0.84,
                // 0).
                Assert.Equal("1 / 2", chosen.GetComponentInChildren<TMP_Text>().text);
                Assert.Equal(Color.gray, chosen.GetComponent<Image>().color);
                var sub = stats.GetComponentInChildren<BadgeSubscriber>();
                Assert.Equal("4 / 4", sub.GetComponentInChildren<TMP_Text>().text);
                Assert.Equal(new Color(1.0f, 0.84f, 0.0f), sub.GetComponent<Image>().color);
                // Opening the chat tab hides the badge tab, so only one tab is shown at a time.
                Click(panel, "chatButton");
                Assert.False(chosen.gameObject.activeInHierarchy);
                town.Chat("Dave", "second line");
                // The newest line comes first, and each line starts with a bracketed stamp.
                Assert.Matches(@"^\[.+\] second line\n\[.+\] hello town$", history.text);

                // Clicking Alice's button twice with a step between shows her, but counts a single
                // click on her.
                var aliceButton = PlayerButtonFor(alice.Viewer);
                Devices.Click(aliceButton);
                Engine.Step();
                Devices.Click(aliceButton);
                Assert.Equal("Subscriber", Shown(panel, "subtitle"));
                Assert.Equal(1, alice.Statistics.ClickedOn);
                // The history now holds Alice's chat only.
                Assert.EndsWith("] hello", history.text);
                string activity = Shown(panel, "currentAbility");
                // After the switch, Dave's chat, command and avatar must leave the panel
                // unchanged.
                town.Chat("Dave", "!cheer");
                town.Chat("Dave", "still here");
                dave.Viewer.UpdateAvatar(loaded);
                Assert.Equal(activity, Shown(panel, "currentAbility"));
                Assert.EndsWith("] hello", history.text);
                Assert.Same(defaultAvatar, Get<Image>(panel, "avatar").sprite);

                // The cam tab parents the viewer camera to Alice, 5 units along her forward
                // direction and 2 up.
                Click(panel, "camButton");
                Assert.True(viewerCam.enabled);
                Assert.Same(alice.transform, viewerCam.transform.parent);
                Near(alice.transform.position + alice.transform.forward * 5f + Vector3.up * 2f, viewerCam.transform.position);
                // A second click closes the tab: the stats panel is hidden, the camera is off and
                // it has no parent.
                Click(panel, "camButton");
                Assert.False(stats.gameObject.activeSelf || viewerCam.enabled);
                Assert.Null(viewerCam.transform.parent);

                // Locate makes the rig follow Alice; after one step it is within 0.2 of her.
                Click(panel, "locateButton");
                Engine.Step();
                Near(alice.transform.position, rig.position, 0.2f);
                // House stops following and places the rig 7 units in front of and 2 above a point
                // 4 over Alice's plot, facing that point.
                Click(panel, "houseButton");
                Assert.False(rig.GetComponent<CameraMovement>().IsFollowing);
                Assert.True(town.Municipality.GetViewerPlot(alice.Viewer, out DevelopablePlot plot));
                Vector3 target = plot.transform.position + Vector3.up * 4f;
                Near(target + plot.transform.forward * 7f + plot.transform.up * 2f, rig.position);
                Near((target - rig.position).normalized, rig.forward);

                // Hiding the panel with a tab open releases the tab's camera; the next viewer shown opens the tab again.
                Click(panel, "camButton");
                // Hide is not public, so reflection calls it.
                typeof(ViewerPanel).GetMethod("Hide", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
                Assert.False(viewerCam.enabled);
                Assert.Null(viewerCam.transform.parent);
                // The cam tab was open when the panel hid, so showing Dave opens it again on him.
                Devices.Click(PlayerButtonFor(dave.Viewer));
                Assert.True(viewerCam.enabled);
                Assert.Same(dave.transform, viewerCam.transform.parent);
            }
        }

        /// <summary>G9: the city hall counts and lists players by their first role; a player's button opens the viewer panel.</summary>
        [Fact]
        public void CityHallListsPlayersByRoleAndAButtonOpensTheViewerPanel()
        {
            using (var town = new TownScene(cameraAndPanels: true))
            {
                Devices.Reset();
                town.Start();
                // A follow event adds Erin, and the viewer update handler, read as a Delegate
                // field, adds Finn as a plain viewer.
                town.Constellation("OnFollower", "{\"following\": true, \"user\": {\"id\": 30000001, \"username\": \"Erin\"}}");
                Get<Delegate>(town.LocalState, "OnViewerUpdate").DynamicInvoke("{\"id\": \"30000002\", \"nickname\": \"Finn\"}");
                // Each entry is 40 high, which is why the rows sit at 0 and -40.
                var entry = Engine.NewPrefab("PlayerButton", typeof(RectTransform), typeof(PlayerButton));
                ((RectTransform)entry.transform).sizeDelta = new Vector2(200f, 40f);
                Child(entry, "Button", typeof(Button));
                Child(entry, "Name", typeof(TextMeshProUGUI));
                var lists = new CityHall_Playerlist[4];
                var hall = Scene("CityHall", go =>
                {
                    var panel = go.AddComponent<CityHallPanel>();
                    foreach (var stat in new[] { "citizens", "talkers", "buildings" })
                    {
                        var value = Add<CityHall_StatisticEntry>(go, stat);
                        Set(panel, stat, Set(value, "value", Add<TextMeshProUGUI>(value.gameObject, "Value")));
                    }
                    var names = new[] { "moderatorList", "subscriberList", "followerList", "viewerList" };
                    for (int i = 0; i < 4; i++)
                    {
                        // Each list gets the prefab, a count label and a Content child that holds
                        // the buttons.
                        lists[i] = Set(Add<CityHall_Playerlist>(go, names[i]), "playerButtonPrefab", entry.GetComponent<PlayerButton>());
                        Set(lists[i], "numPlayersText", Add<TextMeshProUGUI>(lists[i].gameObject, "Count"));
                        Set(panel, names[i], Set(lists[i], "playerListPanel", Child(lists[i].gameObject, "Content")));
                    }
                }).GetComponent<CityHallPanel>();
                // One step wakes the panel, which starts hidden.
                Engine.Step();
                Assert.False(hall.gameObject.activeSelf);

                hall.ToggleVisibility();
                Assert.True(hall.gameObject.activeSelf);
                // 6 citizens, 6 talkers and 7 buildings are the figures for this town with Erin
                // and Finn added.
                Assert.Equal(new[] { "6", "6", "7" }, new[] { "citizens", "talkers", "buildings" }.Select(stat => Shown(Get<object>(hall, stat), "value")));
                // Skip(1) drops the first TMP_Text under the list, and the names are sorted so the
                // order the buttons were built in does not matter.
                string Names(CityHall_Playerlist list) => string.Join(",", list.GetComponentsInChildren<TMP_Text>().Skip(1).Select(t => t.text).OrderBy(n => n));
                // Each player appears once, under the first role that applies, in the order
                // moderators, subscribers, followers, viewers.
                Assert.Equal(new[] { "Carla,Dave", "Alice,Bob", "Erin", "Finn" }, lists.Select(Names));
                Assert.Equal("(2)", Shown(lists[0], "numPlayersText"));
                Assert.Equal(new[] { 0f, -40f }, lists[1].GetComponentsInChildren<PlayerButton>().Select(b => b.transform.localPosition.y));

                Assert.True(Devices.Click(lists[2].GetComponentInChildren<Button>().gameObject));
                Assert.True(town.ViewerPanel.IsVisible);
                Assert.Equal("Follower", Shown(town.ViewerPanel, "subtitle"));
                hall.ToggleVisibility();
                Assert.False(hall.gameObject.activeSelf);
                // Opening the hall again and stepping still leaves two subscriber buttons, not
                // four.
                hall.ToggleVisibility();
                Engine.Step();
                Assert.Equal(2, lists[1].GetComponentsInChildren<PlayerButton>().Length);
            }
        }
    }

    /// <summary>
    /// One test's world for the T3 game tests: T1's sandbox (temp working dir, so PlayerPrefs live there; reset engine),
    /// with fed input, PlayerPrefs and the street grid put back on both ends; and small scene-building helpers.
    /// </summary>
    internal sealed class Stage : IDisposable
    {
        /// <summary>
        /// The sandbox owns the temporary working directory and the engine reset.
        /// </summary>
        private readonly CoreSandbox sandbox;

        public Stage()
        {
            sandbox = new CoreSandbox();
            // Cleaning after the sandbox starts removes anything that earlier tests left behind.
            Clean();
        }

        public void Dispose()
        {
            // The sandbox is disposed first and the shared state is cleaned after, so the next
            // test starts fresh.
            sandbox.Dispose();
            Clean();
        }

        private static void Clean()
        {
            Devices.Reset();
            PlayerPrefs.Reload();
            // The grid and the building flag are static, so they would otherwise outlive a test.
            StreetGrid.partGrid.Clear();
            StreetGrid.IsBuildingAllowed = true;
        }

        /// <summary>A scene object, built inactive so its serialized fields are set before Awake.</summary>
        public static GameObject Scene(string name, Action<GameObject> setup)
        {
            return CoreSandbox.SceneObject(name, setup);
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            // Passing false keeps the child's local transform at its defaults under the parent.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name, typeof(T)).GetComponent<T>();
        }

        public static T Set<T>(T target, string field, object value)
        {
            CoreSandbox.SetField(target, field, value);
            // Returning the target lets calls nest, as in Set(Set(component, ...), ...).
            return target;
        }

        public static T Get<T>(object target, string field)
        {
            return CoreSandbox.GetField<T>(target, field);
        }

        public static string Shown(object owner, string field)
        {
            return Get<TMP_Text>(owner, field).text;
        }

        public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            // Compares the distance between the two points, not each axis separately.
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
        }

        public static float Db(UnityEngine.Audio.AudioMixer mixer, string name)
        {
            // A missing parameter fails with its name as the message.
            Assert.True(mixer.GetFloat(name, out float value), name);
            return value;
        }

        /// <summary>The town's grid padded by a cell each side, in world units: its centre and half its diagonal.</summary>
        public static (Vector3 center, float radius) TownBounds(DistrictManager districts)
        {
            // With unit scale, min (0,0) and max (2,2) pad to (-1,-1) and (3,3), giving centre
            // (1,0,1) and radius |(4,0,4)|/2 ≈ 2.83.
            var (min, max) = districts.GetGridDimensions();
            Vector3 scale = districts.GetFirstDistrict().transform.lossyScale;
            Vector3 low = Vector3.Scale((min - Int2.one).ToVector3XZ(), scale), high = Vector3.Scale((max + Int2.one).ToVector3XZ(), scale);
            return ((low + high) / 2f, (high - low).magnitude / 2f);
        }
    }
}
