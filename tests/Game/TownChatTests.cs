/*
 * Tests how chat lines drive town characters. Each line goes through TownScene.Chat, then
 * Engine.RunUntil advances engine time until an ability ends or a set time has passed. The
 * assertions read positions, NavMeshAgent settings, animator flags, the text and size of the
 * speech bubble, the static chat history and per-character statistics.
 */
using System.Linq;
using SysaFen.Game.ViewerTown;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Game
{
    public class TownChatTests
    {
        /// <summary>
        /// The point half a unit in front of the owner's plot is the target that !goto checks
        /// against, within 1.01 units.
        /// </summary>
        private static Vector3 PlotFront(TownScene town, string owner)
        {
            // The test fails here if the owner has no plot.
            Assert.True(town.Municipality.GetViewerPlot(owner, out DevelopablePlot plot));
            return plot.transform.position + plot.transform.forward * 0.5f;
        }

        private static float Distance(CharacterManager character, Vector3 point)
        {
            return Vector3.Distance(character.transform.position, point);
        }

        /// <summary>
        /// G6: chat lines reach the viewer's character: !goto &lt;name&gt; and !goto house walk to the plots, !cheer
        /// cheers, !follow &lt;name&gt; trails the other character until !follow stop, other text is speech; the chat
        /// history and the character statistics count them.
        /// </summary>
        [Fact]
        public void ChatCommandsDriveTheCharacters()
        {
            using (var town = new TownScene())
            {
                town.Start();
                var bob = town.Character("Bob");
                // "@Carla" and the upper-case "!GOTO" below show that an @ prefix and upper-case
                // commands are both accepted.
                town.Chat("Bob", "!goto @Carla");
                Assert.Equal("Going to the house of Carla", bob.GetCurrentAbility().GetDescription());
                // The ability clears when the walk ends, so waiting for null means waiting for
                // arrival.
                Assert.True(Engine.RunUntil(() => bob.GetCurrentAbility() == null, 5f));
                Assert.True(Distance(bob, PlotFront(town, "Carla")) <= 1.01f);
                town.Chat("Bob", "!GOTO house");
                Assert.True(Engine.RunUntil(() => bob.GetCurrentAbility() == null, 5f));
                Assert.True(Distance(bob, PlotFront(town, "Bob")) <= 1.01f);
                // Both completed gotos are counted in Destinations.
                Assert.Equal(2, bob.Statistics.Destinations);

                var alice = town.Character("Alice");
                var aliceAgent = alice.GetComponent<NavMeshAgent>();
                // The lower-case "bob" still resolves to Bob's character.
                town.Chat("Alice", "!follow bob");
                Assert.Equal("Following Bob", alice.GetCurrentAbility().GetDescription());
                town.Chat("Bob", "!goto Dave");
                Assert.True(Engine.RunUntil(() => bob.GetCurrentAbility() == null, 10f));
                // Two more seconds after Bob stops let Alice close in, and she halts near the
                // 2-unit stopping distance, which the 1.5 to 2.75 range allows for.
                Engine.RunUntil(() => false, 2f);
                Assert.InRange(Vector3.Distance(alice.transform.position, bob.transform.position), 1.5f, 2.75f);
                Assert.Equal(2f, aliceAgent.stoppingDistance);
                town.Chat("Alice", "!follow stop");
                // Stopping the follow halts the agent and resets its stopping distance to 0.
                Assert.True(aliceAgent.isStopped);
                Assert.Equal(0f, aliceAgent.stoppingDistance);

                var carla = town.Character("Carla");
                var animator = carla.GetComponentInChildren<Animator>();
                town.Chat("Carla", "!cheer");
                Assert.True(animator.GetBool("isCheering"));
                // The cheer ends within 1.1 s, clears the animator flag and counts one wave.
                Assert.True(Engine.RunUntil(() => carla.GetCurrentAbility() == null, 1.1f));
                Assert.False(animator.GetBool("isCheering"));
                Assert.Equal(1, carla.Statistics.Waves);

                var dave = town.Character("Dave");
                town.Chat("Dave", "nice houses here");
                var bubble = dave.GetComponentInChildren<SpeechBubble>(true);
                Assert.True(bubble.gameObject.activeSelf);
                // The 16-character line is wrapped onto two rows after "houses".
                Assert.Equal("nice houses\nhere", bubble.GetComponentInChildren<TextMeshProUGUI>().text);
                // Integer division gives 50 + 8 * 9 = 122 wide and 60 + 2 * 18 = 96 high for this
                // 16-character, two-row text.
                Assert.Equal(new Vector2(50 + 16 / 2 * 9, 60 + 2 * 18), bubble.GetComponent<RectTransform>().sizeDelta);
                // The history keeps the unwrapped message text.
                Assert.Equal(new[] { "nice houses here" }, ChatHistoryManager.GetChatHistoryFromViewer(dave.Viewer).Select(m => m.message));
                Assert.Equal(1, dave.Statistics.Messages);
                // Bob's command lines do not count as messages.
                Assert.Equal(0, bob.Statistics.Messages);
            }
        }

        /// <summary>
        /// Speech waits its turn: a text shown is kept 0.6 s a character within 3..7 s, texts said meanwhile follow in order,
        /// a single long word is cut into rows of ten, and the bubble hides when nothing is left.
        /// </summary>
        [Fact]
        public void SpeechBubbleQueuesWrapsAndHides()
        {
            using (var town = new TownScene())
            {
                town.Start();
                // "hi" needs 2 * 0.6 = 1.2 s, which is raised to the 3 s minimum, so it is still
                // shown at 2.9 s and replaced by 3.1 s.
                town.Chat("Dave", "hi");
                town.Chat("Dave", "supercalifragilistic");
                var bubble = town.Character("Dave").GetComponentInChildren<SpeechBubble>(true);
                var text = bubble.GetComponentInChildren<TextMeshProUGUI>(true);
                Engine.RunUntil(() => false, 2.9f);
                Assert.Equal("hi", text.text);
                Engine.RunUntil(() => false, 0.2f);
                // The 20-letter word gets 20 * 0.6 = 12 s, capped at 7 s, and is cut into two rows
                // of ten.
                Assert.Equal("supercalif\nragilistic", text.text);
                // Shown from 3 s, the word lasts until 10 s: the bubble is still up at 10.0 s and
                // hidden at 10.2 s once the queue is empty.
                Engine.RunUntil(() => false, 6.9f);
                Assert.True(bubble.gameObject.activeSelf);
                Engine.RunUntil(() => false, 0.2f);
                Assert.False(bubble.gameObject.activeSelf);
            }
        }

        /// <summary>A viewer's chat history keeps the last 15 lines, oldest first; other viewers' lines stay apart.</summary>
        [Fact]
        public void ChatHistoryKeepsLastFifteenLines()
        {
            using (var town = new TownScene())
            {
                town.Start();
                town.Chat("Carla", "hello");
                for (int i = 1; i <= 16; i++)
                {
                    town.Chat("Dave", "line " + i);
                }
                var lines = ChatHistoryManager.GetChatHistoryFromViewer(town.Viewer("Dave")).Select(m => m.message).ToArray();
                Assert.Equal(Enumerable.Range(2, 15).Select(i => "line " + i), lines);
                Assert.Equal(new[] { "hello" }, ChatHistoryManager.GetChatHistoryFromViewer(town.Viewer("Carla")).Select(m => m.message));
                // Statistics count all 16 messages, including the one that fell out of the
                // history.
                Assert.Equal(16, town.Character("Dave").Statistics.Messages);
            }
        }
    }
}
