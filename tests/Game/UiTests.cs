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

namespace Tests.Game
{
    public class UiTests
    {
        private static Sprite NewSprite()
        {
            return Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        }

        private static string Text(object owner, string field)
        {
            return ((TMP_Text)Stage.Get(owner, field)).text;
        }

        /// <summary>A list entry as CityHall_Playerlist makes it: a PlayerButton with its Button and label, Init for the viewer.</summary>
        private static GameObject PlayerButtonFor(Viewer viewer)
        {
            var go = Stage.Scene("PlayerButton", entry =>
            {
                var button = Stage.Child(entry, "Button", typeof(Button));
                Stage.Set(entry.AddComponent<PlayerButton>(), "button", button.GetComponent<Button>());
                Stage.Child(entry, "Name", typeof(TextMeshProUGUI));
            });
            go.GetComponent<PlayerButton>().Init(viewer);
            return go.GetComponentInChildren<Button>().gameObject;
        }

        /// <summary>
        /// The viewer panel parts TownScene leaves out: default avatar, a separate viewer camera, the chat text, two badges
        /// (the badge tab is shown in the scene, under the hidden stats panel) and the buttons' scene listeners.
        /// </summary>
        private static ViewerStatsPanel CompletePanel(TownScene town, Sprite defaultAvatar, Camera viewerCam)
        {
            var panel = town.ViewerPanel;
            var stats = (ViewerStatsPanel)Stage.Get(panel, "viewerStatsPanel");
            Stage.Set(panel, "defaultAvatar", defaultAvatar);
            Stage.Set(town.CameraManager, "viewerCam", viewerCam);
            var chat = (ViewerStatChat)Stage.Get(stats, "chatPanel");
            Stage.Set(chat, "chatHistory", Stage.Child(chat.gameObject, "History", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            var badges = (ViewerStatBadge)Stage.Get(stats, "badgePanel");
            badges.gameObject.SetActive(true);
            Badge<BadgeChosenOne>(badges);
            Badge<BadgeSubscriber>(badges);
            ((Button)Stage.Get(panel, "houseButton")).onClick.AddListener(panel.MoveCameraToHouse);
            ((Button)Stage.Get(panel, "locateButton")).onClick.AddListener(panel.MoveCameraToViewer);
            ((Button)Stage.Get(panel, "badgesButton")).onClick.AddListener(stats.ToggleBadges);
            ((Button)Stage.Get(panel, "chatButton")).onClick.AddListener(stats.ToggleChat);
            ((Button)Stage.Get(panel, "camButton")).onClick.AddListener(stats.ToggleCamera);
            return stats;
        }

        private static void Badge<T>(ViewerStatBadge tab) where T : BadgeBase
        {
            var badge = Stage.Child(tab.gameObject, typeof(T).Name, typeof(Image), typeof(T), typeof(BadgeProgessbar));
            Stage.Set(badge.GetComponent<BadgeProgessbar>(), "progressText", Stage.Child(badge, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            Stage.Set(badge.GetComponent<BadgeProgessbar>(), "progressbarBG", Stage.Child(badge, "Bar", typeof(Image)).GetComponent<Image>());
        }

        private static void Click(ViewerPanel panel, string button)
        {
            Assert.True(Devices.Click(((Button)Stage.Get(panel, button)).gameObject), button);
        }

        private static string ChatText(ViewerStatsPanel stats)
        {
            return Text(Stage.Get(stats, "chatPanel"), "chatHistory");
        }

        /// <summary>G8: a character chosen in a player list shows in the viewer panel; its buttons and tabs work.</summary>
        [Fact]
        public void APlayerButtonOpensTheViewerPanelWithItsTabsAndCameraButtons()
        {
            using (var town = new TownScene(cameraAndPanels: true))
            {
                Devices.Reset();
                var defaultAvatar = NewSprite();
                var viewerCam = new GameObject("ViewerCam", typeof(Camera)).GetComponent<Camera>();
                viewerCam.enabled = false;
                var stats = CompletePanel(town, defaultAvatar, viewerCam);
                var panel = town.ViewerPanel;
                town.Start();
                Engine.Step();
                Assert.False(panel.IsVisible);
                var dave = town.Character("Dave");
                town.Chat("Dave", "hello town");

                Assert.True(Devices.Click(PlayerButtonFor(dave.Viewer)));
                Assert.True(panel.IsVisible);
                Assert.Equal("Dave", Text(panel, "title"));
                Assert.Equal("Moderator", Text(panel, "subtitle"));
                var avatar = (Image)Stage.Get(panel, "avatar");
                Assert.Same(defaultAvatar, avatar.sprite);
                Assert.True(((Button)Stage.Get(panel, "houseButton")).interactable);
                Assert.Equal(1, dave.Statistics.ClickedOn);
                var loaded = NewSprite();
                dave.Viewer.UpdateAvatar(loaded);
                Assert.Same(loaded, avatar.sprite);
                town.Chat("Dave", "!cheer");
                Assert.Equal("Cheering!", Text(panel, "currentAbility"));

                Click(panel, "badgesButton");
                var chosen = stats.GetComponentInChildren<BadgeChosenOne>();
                Assert.Equal("1 / 2", chosen.GetComponentInChildren<TextMeshProUGUI>().text);
                Assert.Equal(Color.gray, chosen.GetComponent<Image>().color);
                var sub = stats.GetComponentInChildren<BadgeSubscriber>();
                Assert.Equal("4 / 4", sub.GetComponentInChildren<TextMeshProUGUI>().text);
                Assert.Equal(new Color(1.0f, 0.84f, 0.0f), sub.GetComponent<Image>().color);

                Click(panel, "chatButton");
                Assert.False(chosen.gameObject.activeInHierarchy);
                Assert.EndsWith("] hello town", ChatText(stats));
                town.Chat("Dave", "second line");
                Assert.Matches(@"^\[.+\] second line\n\[.+\] hello town$", ChatText(stats));

                Click(panel, "camButton");
                Assert.True(viewerCam.enabled);
                Assert.Same(dave.transform, viewerCam.transform.parent);
                StreetTests.Near(dave.transform.position + dave.transform.forward * 5f + Vector3.up * 2f, viewerCam.transform.position);
                Click(panel, "camButton");
                Assert.False(stats.gameObject.activeSelf);
                Assert.False(viewerCam.enabled);
                Assert.Null(viewerCam.transform.parent);

                Click(panel, "locateButton");
                Assert.True(town.CameraManager.GetComponent<CameraMovement>().IsFollowing);
                Engine.Step();
                StreetTests.Near(dave.transform.position, town.CameraManager.transform.position);
                Click(panel, "houseButton");
                Assert.False(town.CameraManager.GetComponent<CameraMovement>().IsFollowing);
                Assert.True(town.Municipality.GetViewerPlot(dave.Viewer, out DevelopablePlot plot));
                Vector3 target = plot.transform.position + Vector3.up * 4f;
                StreetTests.Near(target + plot.transform.forward * 7f + plot.transform.up * 2f, town.CameraManager.transform.position);
                StreetTests.Near((target - town.CameraManager.transform.position).normalized, town.CameraManager.transform.forward);
            }
        }

        /// <summary>G8 rules: a new selection unhooks the old character, re-opens the last tab for the new one and counts once.</summary>
        [Fact]
        public void ChoosingAnotherCharacterLeavesTheFirstOnesUpdatesOut()
        {
            using (var town = new TownScene(cameraAndPanels: true))
            {
                Devices.Reset();
                var stats = CompletePanel(town, NewSprite(), new GameObject("ViewerCam", typeof(Camera)).GetComponent<Camera>());
                var panel = town.ViewerPanel;
                town.Start();
                Engine.Step();
                var dave = town.Character("Dave");
                var alice = town.Character("Alice");
                town.Chat("Dave", "hi");
                town.Chat("Alice", "hello");
                Devices.Click(PlayerButtonFor(dave.Viewer));
                Click(panel, "chatButton");
                var aliceButton = PlayerButtonFor(alice.Viewer);
                Devices.Click(aliceButton);
                Engine.Step();
                Devices.Click(aliceButton);

                Assert.Equal("Subscriber", Text(panel, "subtitle"));
                Assert.Equal(1, alice.Statistics.ClickedOn);
                Assert.True(stats.gameObject.activeSelf);
                Assert.EndsWith("] hello", ChatText(stats));
                string activity = Text(panel, "currentAbility");
                var avatar = ((Image)Stage.Get(panel, "avatar")).sprite;
                town.Chat("Dave", "!cheer");
                town.Chat("Dave", "still here");
                dave.Viewer.UpdateAvatar(NewSprite());
                Assert.Equal(activity, Text(panel, "currentAbility"));
                Assert.EndsWith("] hello", ChatText(stats));
                Assert.Same(avatar, ((Image)Stage.Get(panel, "avatar")).sprite);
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
                town.Constellation("OnFollower", "{\"following\": true, \"user\": {\"id\": 30000001, \"username\": \"Erin\", \"groups\": []}}");
                var raise = (Delegate)Stage.Get(town.LocalState, "OnViewerUpdate");
                raise.DynamicInvoke("{\"id\": \"30000002\", \"nickname\": \"Finn\"}");
                Engine.Step();

                var entry = Engine.NewPrefab("PlayerButton", typeof(RectTransform), typeof(PlayerButton));
                ((RectTransform)entry.transform).sizeDelta = new Vector2(200f, 40f);
                Stage.Child(entry, "Button", typeof(Button));
                Stage.Child(entry, "Name", typeof(TextMeshProUGUI));
                CityHallPanel hall = null;
                var lists = new CityHall_Playerlist[4];
                Stage.Scene("CityHall", go =>
                {
                    hall = go.AddComponent<CityHallPanel>();
                    foreach (var stat in new[] { "citizens", "talkers", "buildings" })
                    {
                        var statEntry = Stage.Child(go, stat, typeof(CityHall_StatisticEntry));
                        Stage.Set(statEntry.GetComponent<CityHall_StatisticEntry>(), "value", Stage.Child(statEntry, "Value", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                        Stage.Set(hall, stat, statEntry.GetComponent<CityHall_StatisticEntry>());
                    }
                    var names = new[] { "moderatorList", "subscriberList", "followerList", "viewerList" };
                    for (int i = 0; i < 4; i++)
                    {
                        var list = Stage.Child(go, names[i], typeof(CityHall_Playerlist));
                        lists[i] = list.GetComponent<CityHall_Playerlist>();
                        Stage.Set(lists[i], "playerButtonPrefab", entry.GetComponent<PlayerButton>());
                        Stage.Set(lists[i], "numPlayersText", Stage.Child(list, "Count", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                        Stage.Set(lists[i], "playerListPanel", Stage.Child(list, "Content"));
                        Stage.Set(hall, names[i], lists[i]);
                    }
                });
                Engine.Step();
                Assert.False(hall.gameObject.activeSelf);

                hall.ToggleVisibility();
                Assert.True(hall.gameObject.activeSelf);
                Assert.Equal(town.Society.CitizenCount.ToString(), Text(Stage.Get(hall, "citizens"), "value"));
                Assert.Equal("6", Text(Stage.Get(hall, "talkers"), "value"));
                Assert.Equal("7", Text(Stage.Get(hall, "buildings"), "value"));
                string[] Names(CityHall_Playerlist list) => list.GetComponentsInChildren<PlayerButton>().Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
                Assert.Equal(new[] { "Carla", "Dave" }, Names(lists[0]).OrderBy(n => n));
                Assert.Equal(new[] { "Alice", "Bob" }, Names(lists[1]).OrderBy(n => n));
                Assert.Equal(new[] { "Erin" }, Names(lists[2]));
                Assert.Equal(new[] { "Finn" }, Names(lists[3]));
                Assert.Equal("(2)", Text(lists[0], "numPlayersText"));
                Assert.Equal(new[] { 0f, -40f }, lists[1].GetComponentsInChildren<PlayerButton>().Select(b => b.transform.localPosition.y));

                Assert.True(Devices.Click(lists[2].GetComponentInChildren<Button>().gameObject));
                Assert.True(town.ViewerPanel.IsVisible);
                Assert.Equal("Erin", Text(town.ViewerPanel, "title"));
                Assert.Equal("Follower", Text(town.ViewerPanel, "subtitle"));

                hall.ToggleVisibility();
                Assert.False(hall.gameObject.activeSelf);
                hall.ToggleVisibility();
                Engine.Step();
                Assert.Equal(2, lists[1].GetComponentsInChildren<PlayerButton>().Length);
            }
        }
    }

    /// <summary>
    /// One test's world for the T3 game tests: T1's sandbox (temp working dir, so PlayerPrefs live there; reset engine),
    /// plus fed input, PlayerPrefs and the street grid put back on both ends.
    /// </summary>
    internal sealed class Stage : IDisposable
    {
        private readonly CoreSandbox sandbox;

        public Stage()
        {
            sandbox = new CoreSandbox();
            Clean();
        }

        public void Dispose()
        {
            sandbox.Dispose();
            Clean();
        }

        private static void Clean()
        {
            Devices.Reset();
            PlayerPrefs.Reload();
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
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>Sets a serialized field (private ones of base classes too), as the scene file would.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static bool Logged(LogType type, string part)
        {
            return Engine.LogMessages.Any(m => m.Key == type && m.Value.Contains(part));
        }
    }
}
