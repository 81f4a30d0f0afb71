using System.Linq;
using SysaFen.Core;
using SysaFen.Game.ViewerTown;
using SysaFen.Tests;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Tests.Game.Stage;

namespace Tests.Game
{
    public class DevTests
    {
        private static int Count(string line)
        {
            return Engine.LogMessages.Count(m => m.Value == line);
        }

        /// <summary>G16: the developer scripts log what they find; G draws the town's bounds, I fetches the initial state.</summary>
        [Fact]
        public void DeveloperScriptsLogTheirFindingsAndTheirKeysRunTheirChecks()
        {
            using (var town = new TownScene())
            {
                Devices.Reset();
                var version = Scene("Version", go => go.AddComponent<TextMeshProUGUI>().gameObject.AddComponent<VersionDisplay>());
                var character = new GameObject("Character").transform;
                character.position = town.MainCamera.transform.position + new Vector3(3f, 4f, 0f);
                Scene("Dev", go =>
                {
                    go.AddComponent<JsonTest>();
                    go.AddComponent<ShortCircuit>();
                    go.AddComponent<SingletonFun>();
                    go.AddComponent<DateTimeFun>();
                    go.AddComponent<IxmelixConsole>();
                    go.AddComponent<AudioDebugPrinter>().character = character;
                    go.AddComponent<CommunityStateTwitch>();
                    go.AddComponent<CommunityStateTest>();
                });
                town.Start();

                Assert.Equal("v" + MelraVia.GAME_VERSION + " (c1.5.1)", version.GetComponent<TextMeshProUGUI>().text);
                Assert.Equal(1, Count("False"));
                Assert.Equal(2, Count("I got called"));
                Assert.Equal(2, Count("True"));
                Assert.Equal(1, Count("Unspecified"));
                Assert.Equal(2, Count("Local"));
                Assert.True(Count("5") > 2, "the distance printer logs every frame");

                Devices.PressKey(KeyCode.G);
                Engine.Step();
                var (center, radius) = TownBounds(town.Districts);
                var cube = Object.FindObjectsOfType<BoxCollider>().Single(box => box.name == "Cube");
                Near(center, cube.transform.position);
                Near(Vector3.one * radius * 2f, cube.transform.localScale);

                Devices.PressKey(KeyCode.I);
                Assert.True(Engine.RunUntil(() => CoreSandbox.Logged(LogType.Log, "\"viewerCount\": 0"), 2f));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "Failed to fetch initial state viewers"));
            }
        }

        [Fact]
        public void PointsOfInterestPickOthersAmongTheEnabledAndOneCeilingStays()
        {
            using (new Stage())
            {
                PointOfInterest Poi(float x) => Scene("Poi", go => go.transform.position = new Vector3(x, 0f, 0f)).AddComponent<PointOfInterest>();
                PointOfInterest a = Poi(0f), b = Poi(4f), c = Poi(1f);
                Assert.True(PointOfInterest.GetNearestOtherPOI(a, out var nearest));
                Assert.Same(c, nearest);
                c.enabled = false;
                Assert.False(PointOfInterest.IsPOI(c));
                Assert.True(PointOfInterest.GetOtherPOI(a, out var other));
                Assert.Same(b, other);
                b.gameObject.SetActive(false);
                Assert.False(PointOfInterest.GetNearestOtherPOI(a, out nearest));
                Assert.Null(nearest);
                Assert.False(PointOfInterest.GetOtherPOI(a, out other));
                Assert.Same(a, other);
                Assert.Same(a, PointOfInterest.GetPOI());

                var ceiling = Scene("Ceiling", go =>
                {
                    go.transform.localScale = new Vector3(1f, 2f, 1f);
                    go.AddComponent<CeilingCollider>().height = 50f;
                }).GetComponent<CeilingCollider>();
                Assert.Equal(new Vector3(0f, 51f, 0f), ceiling.transform.position);
                Assert.Equal(new Vector3(10000f, 1f, 10000f), ceiling.GetComponent<BoxCollider>().size);
                var second = Scene("Ceiling2", go => go.AddComponent<CeilingCollider>()).GetComponent<CeilingCollider>();
                Engine.Step();
                Assert.True(second == null);
                Assert.Same(ceiling, CeilingCollider.Instance);
                Assert.True(CoreSandbox.Logged(LogType.Warning, "More than one CeilingColliders in scene!"));

                // Singletons woken in another order than the scene lists them: the first awake stays, the other goes.
                var holder = new GameObject("Holder");
                holder.SetActive(false);
                var listedFirst = new GameObject("Listed first");
                listedFirst.SetActive(false);
                var later = listedFirst.AddComponent<SelectionHandler>();
                var awakeFirst = Child(holder, "Awake first").AddComponent<SelectionHandler>();
                listedFirst.transform.SetParent(holder.transform);
                listedFirst.SetActive(true);
                holder.SetActive(true);
                Engine.Step();
                Assert.True(later == null);
                Assert.Same(awakeFirst, SelectionHandler.Instance);
            }
        }
    }
}
