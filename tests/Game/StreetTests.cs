/*
 * Tests street generation on the static StreetGrid, where each part sits in a 5-unit cell
 * addressed by integer (x, y), with (0, 1) lying north of the origin at z = 5. Streets builds a
 * Settings object that holds one collider-and-mesh prefab per part type. The first test lets Init
 * grow streets over engine frames and drives MouseExtender with a click and the Space key. The
 * second places parts by hand and calls Extend, then checks what each reached part becomes. Each
 * test runs inside a Stage using block, and the helpers read the grid and Settings.Instance after
 * the Stage is set up.
 */
using System.Linq;
using SysaFen.Game.ViewerTown.StreetGeneration;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Tests.Game.Stage;

namespace Tests.Game
{
    public class StreetTests
    {
        /// <summary>The street scene's Settings, a prefab per part (5x5 collider, mesh child); allStraight makes growth predictable.</summary>
        private static Settings Streets(float delay, bool allStraight)
        {
            // One Straight prefab is built here and reused for every other slot when allStraight
            // is set, so every grown part is a Straight whatever the generator chooses.
            StreetPart straight = Part<Straight>();
            Scene("Settings", go =>
            {
                var settings = go.AddComponent<Settings>();
                settings.generationDelay = delay;
                // The prefab slots are filled by field name, so these strings must match the field
                // names on Settings.
                Set(settings, "straight", straight);
                Set(settings, "leftCurve", allStraight ? straight : Part<LeftCurve>());
                Set(settings, "rightCurve", allStraight ? straight : Part<RightCurve>());
                Set(settings, "tCross", allStraight ? straight : Part<TCross>());
                Set(settings, "cross", allStraight ? straight : ActiveCross());
                Set(settings, "startCross", Part<StartCross>());
                Set(settings, "startStraight", Part<StartStraight>());
            });
            // Settings.Instance is read back instead of the local component, so the component
            // added in the callback must be the instance once Scene returns.
            return Settings.Instance;
        }

        private static StreetPart Part<T>() where T : StreetPart
        {
            // The 5x5 footprint matches the grid spacing the tests check, where the part at (0, 1)
            // sits at z = 5.
            var go = Engine.NewPrefab(typeof(T).Name, typeof(T), typeof(BoxCollider));
            go.GetComponent<BoxCollider>().size = new Vector3(5f, 0.2f, 5f);
            // The mesh carries the part type's name, which lets a test tell which mesh a part
            // shows, as with the "Cross" check at the end.
            Add<MeshFilter>(go, "Mesh").sharedMesh = new Mesh { name = typeof(T).Name };
            return go.GetComponent<T>();
        }

        /// <summary>
        /// Stand-in prefabs sit under an inactive holder, where GetComponentInChildren (GetCrossMesh) finds nothing, so the
        /// cross "prefab" is a scene object with its script off (never instantiated here).
        /// </summary>
        private static StreetPart ActiveCross()
        {
            var go = new GameObject("Cross", typeof(Cross));
            go.GetComponent<Cross>().enabled = false;
            Add<MeshFilter>(go, "Mesh").sharedMesh = new Mesh { name = "Cross" };
            return go.GetComponent<Cross>();
        }

        /// <summary>
        /// Assert.IsType checks the exact type of the part in that cell and returns it typed, and
        /// it fails on an empty cell because the lookup gives null.
        /// </summary>
        private static T At<T>(int x, int y) where T : StreetPart
        {
            return Assert.IsType<T>(StreetGrid.GetGridPos((x, y)));
        }

        /// <summary>G15</summary>
        [Fact]
        public void StreetsGrowFromTheStartCrossAClickExtendsAndSpaceRebuilds()
        {
            using (new Stage())
            {
                // A delay of 0.1 s with all-straight prefabs makes growth land at fixed frame
                // counts, and every grown part is a Straight.
                Streets(0.1f, true);
                Scene("Camera", go =>
                {
                    go.AddComponent<Camera>();
                    // The camera hangs above z = 5 and looks straight down, so the centre-screen
                    // mouse position used below falls on the north arm at cell (0, 1).
                    go.transform.position = new Vector3(0f, 50f, 5f);
                    go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                });
                // Init starts the generation, and MouseExtender handles the click and the Space
                // key later in the test.
                Scene("Streets", go => go.AddComponent<Init>().gameObject.AddComponent<MouseExtender>());
                Engine.Step();
                var start = At<StartCross>(0, 0);
                Assert.Single(StreetGrid.partGrid);
                // Six frames open all four endings of the start cross and place a straight on each
                // arm: the north arm lands at z = 5 and the west arm faces Vector3.left.
                Engine.StepFrames(6);
                Assert.True(start.endings.All(open => open));
                var north = At<Straight>(0, 1);
                Near(new Vector3(0f, 0f, 5f), north.transform.position);
                Near(Vector3.left, At<Straight>(-1, 0).transform.forward);
                Engine.StepFrames(6);
                Assert.NotNull(StreetGrid.GetGridPos((0, 2)));

                // A click on the north arm, whose north is taken: a start straight goes east and, growing back west, turns
                // the arm into a junction (here the T prefab is the straight one) open north, east and south.
                Devices.SetMousePosition(new Vector3(960f, 540f, 0f));
                // Press, one step and release make a single click that the extender handles within
                // that step.
                Devices.MouseButton(0, true);
                Engine.Step();
                Devices.MouseButton(0, false);
                Near(Vector3.right, At<StartStraight>(1, 1).transform.forward);
                Engine.StepFrames(7);
                // The old north straight was destroyed, which Unity's == null reports, and a new
                // part now fills (0, 1).
                Assert.True(north == null);
                var junction = At<Straight>(0, 1);
                // Direction 3 with endings [true, true, true, false] means north, east and south
                // are open, so nothing grows west and (-1, 1) stays empty below.
                Assert.Equal(3, junction.partInfo.direction);
                Assert.Equal(new[] { true, true, true, false }, junction.endings);
                Assert.NotNull(StreetGrid.GetGridPos((2, 1)));
                Engine.StepFrames(7);
                Assert.Null(StreetGrid.GetGridPos((-1, 1)));

                // The parts are collected before Space so the test can prove that every one of
                // them is destroyed by the rebuild.
                var old = Object.FindObjectsOfType<StreetPart>();
                Devices.PressKey(KeyCode.Space);
                Engine.Step();
                Assert.All(old, part => Assert.True(part == null));
                Assert.Single(StreetGrid.partGrid);
                // One step after the rebuild, the new start cross has only its third ending open.
                Assert.Equal(new[] { false, false, true, false }, At<StartCross>(0, 0).endings);
            }
        }

        [Fact]
        public void AStreetArrivingAtAPartTurnsItIntoWhatItsOpenSidesMake()
        {
            using (new Stage())
            {
                // A delay of 100 s holds off timed growth, so only the explicit Extend calls
                // change the grid.
                var settings = Streets(100f, false);
                var straight = Get<StreetPart>(settings, "straight");
                StreetPart Place(StreetPart prefab, int x, int y, int direction)
                {
                    // Place bypasses the generator: it instantiates the prefab, initializes it
                    // with its cell and direction, and registers it in the grid.
                    var part = Object.Instantiate(prefab);
                    part.Initialize(new StreetPart.PartInfo { xPos = x, yPos = y, direction = direction });
                    StreetGrid.AddToGrid((x, y), part);
                    return part;
                }

                var feeder = Place(settings.GetInitPart(), 0, 0, 0);
                // Open to the east only: right of a road going north, ahead of one going east, left of one going south.
                Place(straight, 0, 1, 3);
                Place(straight, 1, 0, 3);
                Place(straight, 0, -1, 3);
                // Open north and south, reached going west.
                var shared = Place(straight, -1, 0, 0).endings;
                shared[0] = true;
                // Extend sends a street from the origin into all four neighbours, and the step
                // lets the destroyed originals disappear.
                feeder.Extend();
                Engine.Step();

                // The north part, open east only and reached going north, becomes a right curve
                // with direction 0 in the same cell.
                Assert.Equal(0, At<RightCurve>(0, 1).partInfo.direction);
                Near(new Vector3(0f, 0f, 5f), At<RightCurve>(0, 1).transform.position);
                // Reached going east with its open side ahead, the east part stays a Straight and
                // now has east and west open.
                Assert.Equal(new[] { false, true, false, true }, At<Straight>(1, 0).endings);
                // Reached going south, with east on its left, the south part becomes a left curve
                // with direction 2.
                Assert.Equal(2, At<LeftCurve>(0, -1).partInfo.direction);
                var junction = At<TCross>(-1, 0);
                Assert.Same(shared, junction.endings);
                Assert.Equal(new[] { true, true, true, false }, junction.endings);
                Near(Vector3.left, junction.transform.forward);
                Assert.Equal(5, StreetGrid.partGrid.Count);
                // The one extra object beyond the five grid entries is the Cross scene object that
                // ActiveCross made.
                Assert.Equal(6, Object.FindObjectsOfType<StreetPart>().Length);

                // Open on three sides: the part stays and takes the cross mesh.
                var third = Place(straight, 5, 1, 0);
                // Two open sides plus the side the street arrives from give three open sides,
                // which calls for a cross.
                third.endings[0] = third.endings[1] = true;
                // A direction-0 part at (5, 0) extends north into (5, 1), and the step is not
                // needed because the part stays in place.
                Place(straight, 5, 0, 0).Extend();
                Assert.Same(third, StreetGrid.GetGridPos((5, 1)));
                Assert.True(third.endings.All(open => open));
                Assert.Equal("Cross", third.GetComponentInChildren<MeshFilter>().sharedMesh.name);
            }
        }
    }
}
