using System;
using System.Collections.Generic;
using SysaFen.Game.ViewerTown;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Game
{
    public class TownViewerTests
    {
        private const string ErinFollows = "{\"user\": {\"id\": 20000005, \"username\": \"Erin\"}, \"following\": true}";

        /// <summary>
        /// G5: a follow brings a new viewer (plot, character, highlight on it); a resubscription and a subscription queue
        /// behind it; dismiss shows the next; moving the camera to it opens the viewer panel and follows it; then it hides.
        /// </summary>
        [Fact]
        public void ViewerUpdatesAreHighlightedInTurn()
        {
            using (var town = new TownScene(cameraAndPanels: true))
            {
                town.Start();
                var updated = new List<string>();
                town.Game.StreamStatus.ViewerUpdated += v => updated.Add(v.Nickname);

                town.Constellation("OnFollower", ErinFollows);
                Engine.Step();
                var erin = town.Character("Erin");
                Assert.True(town.Viewer("Erin").IsFollower);
                Assert.True(town.Municipality.HasViewerPlot(erin.Viewer));
                Assert.True(town.HighlightTitle.transform.parent.gameObject.activeSelf);
                Assert.Equal(("New Follower", "Erin"), (town.HighlightTitle.text, town.HighlightName.text));
                Assert.True(town.HighlightCam.enabled);
                Assert.Same(erin.transform, town.HighlightCam.transform.parent);
                Assert.Equal(erin.transform.position + erin.transform.forward * 5f + Vector3.up * 2f, town.HighlightCam.transform.position);

                town.Constellation("OnSubscriber", "{\"user\": {\"id\": 20000001, \"username\": \"Alice\"}}");
                town.Constellation("OnSubscriber", "{\"user\": {\"id\": 20000006, \"username\": \"Frank\"}}");
                Assert.Equal(new[] { "Alice" }, updated);
                Engine.StepFrames(5);
                Assert.Equal("Erin", town.HighlightName.text);

                town.Highlight.DismissCurrentHighlight();
                Engine.Step();
                Assert.Equal(("New Resubscriber", "Alice"), (town.HighlightTitle.text, town.HighlightName.text));

                town.Highlight.MoveCameraToCurrentHighlight();
                Engine.Step();
                Assert.Equal("Alice", SysaFen.Tests.CoreSandbox.GetField<TMPro.TextMeshProUGUI>(town.ViewerPanel, "title").text);
                Assert.True(town.ViewerPanel.IsVisible);
                Assert.True(town.CameraManager.GetComponent<CameraMovement>().IsFollowing);
                Assert.Equal(("New Subscriber", "Frank"), (town.HighlightTitle.text, town.HighlightName.text));

                Engine.RunUntil(() => false, 5.1f);
                Assert.False(town.HighlightTitle.transform.parent.gameObject.activeSelf);
                Assert.False(town.HighlightCam.enabled);

                // The streamer, known without a character, follows: the first highlight finds none, the one queued as
                // the character comes shows; the camera leaves the character afterwards and outlives it.
                town.Constellation("OnFollower", "{\"following\": true, \"user\": {\"id\": 10000001, \"username\": \"Streamer\"}}");
                Assert.False(town.HighlightTitle.transform.parent.gameObject.activeSelf);
                town.Highlight.DismissCurrentHighlight();
                Engine.Step();
                Assert.True(town.HighlightTitle.transform.parent.gameObject.activeSelf);
                Assert.True(town.HighlightCam.enabled);
                Assert.Equal("Streamer", town.HighlightName.text);
                town.Highlight.DismissCurrentHighlight();
                Engine.Step();
                UnityEngine.Object.Destroy(town.Character("Streamer").gameObject);
                Engine.Step();
                Assert.True(town.HighlightCam != null, "the highlight camera went with the character");
            }
        }

        /// <summary>
        /// Only a change to following or subscribed is news: a known follower following again, or a viewer first seen with
        /// a follow older than ten minutes, raises nothing; a first appearance with a recent subscription raises only that.
        /// </summary>
        [Fact]
        public void OnlyNewFollowsAndSubscriptionsRaiseEvents()
        {
            using (var town = new TownScene())
            {
                town.Start();
                var events = new List<string>();
                Action<Viewer> follower = v => events.Add("follow " + v.Nickname);
                Action<Viewer> subscriber = v => events.Add("sub " + v.Nickname);
                Viewer.OnNewFollower += follower;
                Viewer.OnNewSubscriber += subscriber;
                try
                {
                    town.Constellation("OnFollower", ErinFollows);
                    town.Constellation("OnFollower", ErinFollows);
                    DateTime now = DateTime.UtcNow;
                    var old = new Viewer("30000001", "Ivy", null, now.AddMinutes(-11), null, null, null, null, null, null);
                    var both = new Viewer("30000002", "Jo", null, now.AddMinutes(-1), now.AddMinutes(-1), null, null, null, null, null);
                    foreach (var viewer in new[] { old, both })
                    {
                        town.Society.HandleViewerUpdate(town.Game.StreamStatus.UpdateViewer(viewer));
                    }
                    Assert.Equal(new[] { "follow Erin", "sub Jo" }, events);
                    Assert.True(town.Society.GetCharacterManager(old, out _));
                }
                finally
                {
                    Viewer.OnNewFollower -= follower;
                    Viewer.OnNewSubscriber -= subscriber;
                }
            }
        }
    }
}
