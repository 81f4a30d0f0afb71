using System.Linq;
using SysaFen.Game.ViewerTown.StreetGeneration;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Game
{
    public class StreetTests
    {
        /// <summary>The street scene's Settings with a prefab per part (a 5x5 collider, a mesh child); allStraight makes growth predictable.</summary>
        private static Settings Streets(float delay, bool allStraight)
        {
            StreetPart straight = Part<Straight>();
            Stage.Scene("Settings", go =>
            {
                var settings = go.AddComponent<Settings>();
                settings.generationDelay = delay;
                Stage.Set(settings, "straight", straight);
                Stage.Set(settings, "leftCurve", allStraight ? straight : Part<LeftCurve>());
                Stage.Set(settings, "rightCurve", allStraight ? straight : Part<RightCurve>());
                Stage.Set(settings, "tCross", allStraight ? straight : Part<TCross>());
                Stage.Set(settings, "cross", allStraight ? straight : ActiveCross());
                Stage.Set(settings, "startCross", Part<StartCross>());
                Stage.Set(settings, "startStraight", Part<StartStraight>());
            });
            return Settings.Instance;
        }

        /// <summary>
        /// The stand-in's prefabs sit under an inactive holder, where GetComponentInChildren (GetCrossMesh) finds nothing;
        /// the cross "prefab" is a scene object with its script off instead (never instantiated in these tests).
        /// </summary>
        private static StreetPart ActiveCross()
        {
            var go = new GameObject("Cross", typeof(Cross));
            go.GetComponent<Cross>().enabled = false;
            Stage.Child(go, "Mesh", typeof(MeshFilter)).GetComponent<MeshFilter>().sharedMesh = new Mesh { name = "Cross" };
            return go.GetComponent<Cross>();
        }

        private static StreetPart Part<T>() where T : StreetPart
        {
            var go = Engine.NewPrefab(typeof(T).Name, typeof(T), typeof(BoxCollider));
            go.GetComponent<BoxCollider>().size = new Vector3(5f, 0.2f, 5f);
            Stage.Child(go, "Mesh", typeof(MeshFilter)).GetComponent<MeshFilter>().sharedMesh = new Mesh { name = typeof(T).Name };
            return go.GetComponent<T>();
        }

        internal static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
        }

        private static T At<T>(int x, int y) where T : StreetPart
        {
            return Assert.IsType<T>(StreetGrid.GetGridPos((x, y)));
        }

        [Fact]
        public void StreetsGrowFromTheStartCrossAClickExtendsAndSpaceRebuilds()
        {
            using (new Stage())
            {
                Streets(0.1f, true);
                Stage.Scene("Camera", go =>
                {
                    go.AddComponent<Camera>();
                    go.transform.position = new Vector3(0f, 50f, 5f);
                    go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                });
                Stage.Scene("Streets", go =>
                {
                    go.AddComponent<Init>();
                    go.AddComponent<MouseExtender>();
                });
                Engine.Step();
                var start = At<StartCross>(0, 0);
                Assert.Single(StreetGrid.partGrid);

                Engine.StepFrames(6);
                Assert.True(start.endings.All(open => open));
                var north = At<Straight>(0, 1);
                Near(new Vector3(0f, 0f, 5f), north.transform.position);
                Near(Vector3.left, At<Straight>(-1, 0).transform.forward);
                Near(new Vector3(5f, 0f, 0f), At<Straight>(1, 0).transform.position);
                Assert.Equal(2, At<Straight>(0, -1).partInfo.direction);

                Engine.StepFrames(6);
                Assert.NotNull(StreetGrid.GetGridPos((0, 2)));
                Assert.NotNull(StreetGrid.GetGridPos((-2, 0)));

                // A click on the north arm: its north cell is taken, so a start straight goes east and, growing back
                // west, turns the arm into a junction (here the T prefab is the straight one) open north, east and south.
                Devices.SetMousePosition(new Vector3(960f, 540f, 0f));
                Devices.MouseButton(0, true);
                Engine.Step();
                Devices.MouseButton(0, false);
                var east = At<StartStraight>(1, 1);
                Near(new Vector3(5f, 0f, 5f), east.transform.position);
                Near(Vector3.right, east.transform.forward);
                Engine.StepFrames(7);
                Assert.True(north == null);
                var junction = At<Straight>(0, 1);
                Assert.Equal(3, junction.partInfo.direction);
                Assert.Equal(new[] { true, true, true, false }, junction.endings);
                Assert.NotNull(StreetGrid.GetGridPos((2, 1)));
                // A replacement does not grow on its own.
                Engine.StepFrames(7);
                Assert.Null(StreetGrid.GetGridPos((-1, 1)));

                var old = Object.FindObjectsOfType<StreetPart>();
                Devices.PressKey(KeyCode.Space);
                Engine.Step();
                Assert.All(old, part => Assert.True(part == null));
                var rebuilt = At<StartCross>(0, 0);
                Assert.Equal(new[] { false, false, true, false }, rebuilt.endings);
            }
        }

        [Fact]
        public void AStreetArrivingAtAPartTurnsItIntoWhatItsOpenSidesMake()
        {
            using (new Stage())
            {
                var settings = Streets(100f, false);
                StreetPart Place(StreetPart prefab, int x, int y, int direction)
                {
                    var part = Object.Instantiate(prefab);
                    part.Initialize(new StreetPart.PartInfo { xPos = x, yPos = y, direction = direction });
                    StreetGrid.AddToGrid((x, y), part);
                    return part;
                }

                var straightPrefab = (StreetPart)Stage.Get(settings, "straight");
                var feeder = Place(settings.GetInitPart(), 0, 0, 0);
                // One open side, east: right of a road going north, ahead of one going east, left of one going south.
                Place(straightPrefab, 0, 1, 3);
                Place(straightPrefab, 1, 0, 3);
                Place(straightPrefab, 0, -1, 3);
                // Two open sides, north and south, reached going west.
                var straight = Place(straightPrefab, -1, 0, 0);
                straight.endings[0] = true;
                var shared = straight.endings;
                feeder.Extend();
                Engine.Step();

                Assert.Equal(0, At<RightCurve>(0, 1).partInfo.direction);
                Near(new Vector3(0f, 0f, 5f), At<RightCurve>(0, 1).transform.position);
                Near(Vector3.right, At<Straight>(1, 0).transform.forward);
                Assert.Equal(new[] { false, true, false, true }, At<Straight>(1, 0).endings);
                Assert.Equal(2, At<LeftCurve>(0, -1).partInfo.direction);
                var junction = At<TCross>(-1, 0);
                Assert.Same(shared, junction.endings);
                Assert.Equal(new[] { true, true, true, false }, junction.endings);
                Near(Vector3.left, junction.transform.forward);
                Assert.Equal(5, StreetGrid.partGrid.Count);
                Assert.Equal(6, Object.FindObjectsOfType<StreetPart>().Length);

                // Three open sides: the part stays and takes the cross mesh.
                var third = Place(straightPrefab, 5, 1, 0);
                third.endings[0] = third.endings[1] = true;
                Place(straightPrefab, 5, 0, 0).Extend();
                Assert.Same(third, StreetGrid.GetGridPos((5, 1)));
                Assert.True(third.endings.All(open => open));
                Assert.Equal("Cross", third.GetComponentInChildren<MeshFilter>().sharedMesh.name);
            }
        }
    }
}
