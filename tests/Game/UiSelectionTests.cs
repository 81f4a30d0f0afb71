/*
 * Checks selection and pointer handling at three levels. A SelectionHandler is driven directly
 * inside a TownScene, and every highlight is judged by the tint that Tint reads. The example Town
 * process is driven through console commands after the repository's log data is copied in.
 * DoubleClickHandler and DragHandler are tested on a bare Stage with simulated clicks and drags.
 */
using System.IO;
using System.Linq;
using SysaFen.Game.ViewerTown;
using SysaFen.Tests;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using Xunit;
using static Tests.Game.Stage;

namespace Tests.Game
{
    public class UiSelectionTests
    {
        /// <summary>
        /// Uses a CharacterSelection child if there is one and otherwise a BuildingSelection; the
        /// Component cast lets ?? choose between the two types. Returns the _BaseColor of that
        /// selection's mesh material.
        /// </summary>
        private static Color Tint(Component owner)
        {
            var selection = (Component)owner.GetComponentInChildren<CharacterSelection>() ?? owner.GetComponentInChildren<BuildingSelection>();
            return selection.GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
        }

        /// <summary>G13: a selected character lights up with its house, hover never overrides the selection, signs show avatars.</summary>
        [Fact]
        public void SelectionLightsACharacterWithItsHouseAndHoverLeavesTheSelectionAlone()
        {
            using (var town = new TownScene())
            {
                // The handler is its own scene object, created before the town starts.
                var handler = Scene("Selection", go => go.AddComponent<SelectionHandler>()).GetComponent<SelectionHandler>();
                town.Start();
                var dave = town.Character("Dave");
                var alice = town.Character("Alice");
                town.Municipality.GetViewerPlot(dave.Viewer, out DevelopablePlot davesHouse);
                town.Municipality.GetViewerPlot(alice.Viewer, out DevelopablePlot alicesHouse);
                // Three tints are in use: transparent black when unlit, half grey on hover, and
                // white when selected.
                Color none = new Color(0f, 0f, 0f, 0f), hover = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                Assert.Equal(none, Tint(dave));

                // Selecting a character also lights the plot of its owning viewer.
                handler.Select(dave);
                Assert.Equal(Color.white, Tint(dave));
                Assert.Equal(Color.white, Tint(davesHouse));
                // Hovering another pair tints both its character and its house grey, while Dave's
                // pair stays white.
                handler.Hover(alice, alicesHouse);
                Assert.Equal(hover, Tint(alice));
                Assert.Equal(hover, Tint(alicesHouse));
                // Hover never replaces the selected white. Hover accepts either argument order,
                // character first or plot first, as the next call shows.
                handler.Hover(dave, davesHouse);
                Assert.Equal(Color.white, Tint(davesHouse));
                handler.Hover(davesHouse, dave);
                Assert.Equal(Color.white, Tint(dave));
                Assert.Equal(Color.white, Tint(davesHouse));
                // Moving the hover to Dave's pair clears Alice's grey tint.
                Assert.Equal(none, Tint(alice));
                // Selecting a house also selects its owner's character and clears the previous
                // pair.
                handler.Select(alicesHouse);
                Assert.Equal(none, Tint(dave));
                Assert.Equal(none, Tint(davesHouse));
                Assert.Equal(Color.white, Tint(alice));
                handler.UnselectCurrent();
                Assert.Equal(none, Tint(alicesHouse));

                // A hovered pair clicked keeps its selected look when the pointer moves on; a house whose owner has no
                // character (the streamer's) or an empty plot selects alone.
                handler.Hover(alice, alicesHouse);
                // Clicking the hovered character keeps both halves white after the pointer moves
                // on to Dave.
                handler.Select(alice);
                handler.Hover(dave, davesHouse);
                Assert.Equal(Color.white, Tint(alice));
                Assert.Equal(Color.white, Tint(alicesHouse));
                town.Municipality.GetViewerPlot(town.Viewer("Streamer"), out DevelopablePlot streamersHouse);
                // The streamer has no character, so only the house lights up and the previous
                // selection clears.
                handler.Select(streamersHouse);
                Assert.Equal(Color.white, Tint(streamersHouse));
                Assert.Equal(none, Tint(alice));
                // Selecting an undeveloped plot clears the streamer's house; the empty plot's own
                // tint is not checked.
                handler.Select(Object.FindObjectsOfType<DevelopablePlot>().First(plot => !plot.IsDeveloped));
                Assert.Equal(none, Tint(streamersHouse));

                var sign = davesHouse.GetComponentInChildren<BuildingSign>().GetComponent<MeshRenderer>().material;
                var avatar = Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
                // UpdateAvatar sets the sprite's texture as the sign material's _BaseMap; passing
                // null clears the main texture.
                dave.Viewer.UpdateAvatar(avatar);
                Assert.Same(avatar.texture, sign.GetTexture("_BaseMap"));
                dave.Viewer.UpdateAvatar(null);
                Assert.Null(sign.mainTexture);
            }
        }

        /// <summary>G13 in the running town (Town.exe on the local stream), through the scene's pointer wiring and its console.</summary>
        [Fact]
        public void TheTownsPointersSelectDragPanelsAndFollowAViewerOnADoubleClick()
        {
            using (var sandbox = new CoreSandbox())
            {
                // The process replays the local stream from StreamingAssets/Logdata, so the
                // repository's files are copied into the sandbox.
                string logdata = Directory.CreateDirectory(Path.Combine(sandbox.Dir, "StreamingAssets", "Logdata")).FullName;
                foreach (var file in Directory.GetFiles(ConsoleProcess.RepoFolder("StreamingAssets", "Logdata")))
                {
                    File.Copy(file, Path.Combine(logdata, Path.GetFileName(file)));
                }
                // Runs the example Town executable with the sandbox directory as its data folder.
                using (var town = new ConsoleProcess(ConsoleProcess.RepoFolder("example"), "Town", "", sandbox.Dir))
                {
                    Assert.True(town.WaitFor("[Game] Initialized", 60));
                    // Newlines separate console commands. status prints the lit objects as "path
                    // state" entries joined by ", ".
                    town.Type("click Alice\nhover Bob\nstatus");
                    Assert.True(town.WaitFor("[status] lit: "));
                    var lit = town.Line("[status] lit: ").Substring("[status] lit: ".Length).Split(new[] { ", " }, System.StringSplitOptions.None);
                    Assert.Equal(new[] { "Town/Characters/Alice selected", "Town/Characters/Bob hovered" }, lit.Where(l => l.Contains("Characters/")));
                    // Plot paths contain "/Plot", and the word after the space is the state:
                    // selected for Alice's house, hovered for Bob's.
                    Assert.Equal(new[] { "selected", "hovered" }, lit.Where(l => l.Contains("/Plot")).Select(l => l.Split(' ')[1]));
                    // Bob's house path is taken from the hovered plot entry so it can be clicked
                    // next.
                    string bobsHouse = lit.Single(l => l.Contains("/Plot") && l.EndsWith(" hovered")).Split(' ')[0];

                    // Clicking Bob's house selects him with it. The two clicks on the first list
                    // button make a double click, which opens the viewer panel for that viewer and
                    // starts camera following. Then Info is dragged by (40,-20).
                    town.Type($"click {bobsHouse}\nclick CityHallButton\nclick Subscribers/List/PlayerButton(Clone)\nclick Subscribers/List/PlayerButton(Clone)\ndrag Info 40 -20\nstatus");
                    Assert.True(town.WaitFor("[status] panel Info"));
                    // The selection stays on Bob's pair even though the panel shows Alice.
                    Assert.Equal($"[status] lit: Town/Characters/Bob selected, {bobsHouse} selected", town.Line("[status] lit: "));
                    Assert.Equal("[status] panel Info at (40.00, -20.00, 0.00)", town.Line("[status] panel Info"));
                    Assert.True(town.Has("[screen] Canvas/ViewerPanel/Info/Title: Alice"));
                    Assert.Contains("following True", town.Line("[status] camera"));
                }
            }
        }

        [Fact]
        public void QuickClicksCountAsDoubleClicksAndDraggingMovesThePanels()
        {
            using (new Stage())
            {
                int doubles = 0;
                RectTransform[] panels = null;
                // Title gets a DoubleClickHandler with a new event and a DragHandler. Its private
                // toDrag holds A, a child of Title, and B, a root object.
                var target = Scene("Title", go =>
                {
                    var handler = go.AddComponent<DoubleClickHandler>();
                    handler.OnDoubleClick = new UnityEvent();
                    handler.OnDoubleClick.AddListener(() => doubles++);
                    panels = new[] { (RectTransform)Child(go, "A", typeof(RectTransform)).transform, (RectTransform)new GameObject("B", typeof(RectTransform)).transform };
                    Set(go.AddComponent<DragHandler>(), "toDrag", panels);
                });
                // Worked timing: clicks at frames 25 and 40 are 15 frames apart, too slow to
                // count. Clicks at 41 and 42 each fall within one frame of the click before, so
                // two double clicks are counted.
                Engine.StepFrames(25);
                Devices.Click(target);
                Engine.StepFrames(15);
                Devices.Click(target);
                Assert.Equal(0, doubles);
                Engine.Step();
                Devices.Click(target);
                Engine.Step();
                Devices.Click(target);
                Assert.Equal(2, doubles);

                // The drag delta is added to each panel. B moves from (300,200) to (330,190), and
                // A's local position moves from zero to (30,-10).
                panels[1].position = new Vector3(300f, 200f, 0f);
                Devices.SetMousePosition(new Vector3(100f, 100f, 0f));
                Devices.Drag(target, new Vector2(30f, -10f));
                Assert.Equal(new Vector3(330f, 190f, 0f), panels[1].position);
                Assert.Equal(new Vector3(30f, -10f, 0f), panels[0].localPosition);
            }
        }
    }
}
