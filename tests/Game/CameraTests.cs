using SysaFen.Game.ViewerTown;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Tests.Game.Stage;

namespace Tests.Game
{
    public class CameraTests
    {
        /// <summary>G12: free look and flight, orbit around a followed character, the idle district tour, the town boundary.</summary>
        [Fact]
        public void TheCameraFliesFollowsToursWhenIdleAndStaysAroundTheTown()
        {
            using (var town = new TownScene(plotsPerDistrict: 1, cameraAndPanels: true))
            {
                Devices.Reset();
                var rig = town.CameraManager.transform;
                rig.gameObject.AddComponent<CameraBoundary>();
                town.Start();
                var movement = rig.GetComponent<CameraMovement>();
                var body = rig.GetComponent<Rigidbody>();
                var cam = town.MainCamera.transform;

                Devices.MouseButton(1, true);
                Engine.Step();
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
                Devices.MoveMouse(10f, 0f);
                Engine.Step();
                Near(Quaternion.Euler(0f, 30f, 0f) * Vector3.forward, rig.forward);
                Vector3 start = rig.position;
                Devices.HoldKey(KeyCode.W);
                Engine.StepFrames(30);
                Near(rig.forward * 10f, body.velocity);
                Near(rig.forward, (rig.position - start).normalized);
                Devices.ReleaseKey(KeyCode.W);
                Devices.MouseButton(1, false);
                Engine.StepFrames(20);
                Assert.Equal(Vector3.zero, body.velocity);
                Assert.True(Cursor.visible);

                var carla = town.Character("Carla");
                town.CameraManager.LockSpySatelliteOnInhabitant(carla);
                town.CameraManager.StartFollowCam();
                Devices.Scroll(-0.1f);
                Engine.StepFrames(8);
                Assert.True(movement.IsFollowing);
                Assert.False(rig.GetComponent<Collider>().enabled);
                Near(carla.transform.position, rig.position, 0.2f);
                Assert.InRange(cam.localPosition.z, -3.25f, -3.15f);
                Devices.PressKey(KeyCode.A);
                Engine.Step();
                Assert.False(movement.IsFollowing);
                Assert.True(rig.GetComponent<Collider>().enabled);
                Near(Vector3.zero, cam.localPosition);

                Set(town.CameraManager, "idleStarttime", 0.5f);
                Set(town.CameraManager, "currentIdleStartTime", 0.5f);
                Assert.True(Engine.RunUntil(() => town.CameraManager.IsIdleMovementActive, 1f));
                Engine.StepFrames(10);
                Assert.Equal(100f, body.velocity.magnitude, 1);
                Assert.Equal(20f, rig.position.y, 2);
                Devices.MouseButton(1, true);
                Engine.Step();
                Devices.MouseButton(1, false);
                Assert.False(town.CameraManager.IsIdleMovementActive);
                Assert.Equal(Vector3.zero, body.velocity);

                rig.position = new Vector3(1000f, 7f, 0f);
                Engine.Step();
                var (center, radius) = TownBounds(town.Districts);
                Assert.Equal(radius, Vector3.Distance(new Vector3(rig.position.x, 0f, rig.position.z), center), 2);
                Assert.Equal(7f, rig.position.y);
            }
        }

        [Fact]
        public void TheIdleTourStopsWhileItWaitsForTheDistricts()
        {
            using (var town = new TownScene(cameraAndPanels: true))
            {
                town.CameraManager.StartIdleCam();
                town.CameraManager.StopIdleCam();
                Assert.False(town.CameraManager.IsIdleMovementActive);
                town.Start();
                town.CameraManager.StartIdleCam();
                Assert.True(town.CameraManager.IsIdleMovementActive);
            }
        }

        [Fact]
        public void OrbitCamBuildingHiderAndNameLabelFollowTheCamera()
        {
            using (new Stage())
            {
                var focus = new GameObject("Focus").transform;
                focus.position = new Vector3(5f, 1f, 5f);
                var orbit = Scene("Orbit", go =>
                {
                    go.AddComponent<OrbitCam>().focus = focus;
                    Add<Camera>(go, "Camera").transform.position = new Vector3(10f, 5f, 0f);
                });
                var camera = orbit.GetComponentInChildren<Camera>().transform;
                Devices.MoveMouse(20f, -200f);
                Devices.Scroll(0.5f);
                Engine.Step();
                Near(Quaternion.Euler(100f, 20f, 0f) * Vector3.forward, orbit.transform.forward);
                Near(new Vector3(0f, 0f, -2.5f), camera.localPosition);
                Near(focus.position, orbit.transform.position);

                // A name label turns to the camera about the vertical axis only; an empty name hides it.
                var label = Scene("Label", go => Set(go.AddComponent<CharacterUI>(), "viewerName", Add<TextMeshProUGUI>(go, "Name")).gameObject.AddComponent<Canvas>());
                var ui = label.GetComponent<CharacterUI>();
                ui.Initialize();
                Assert.False(label.GetComponent<Canvas>().enabled);
                ui.SetName("Zed");
                Assert.True(label.GetComponent<Canvas>().enabled);
                label.transform.position = camera.position + new Vector3(-4f, -6f, -3f);
                Engine.Step();
                Near(new Vector3(0.8f, 0f, 0.6f), label.transform.forward);

                // The camera's trigger hides every renderer of a building it enters (inactive parts too), nothing else.
                var house = new GameObject("House");
                house.transform.position = new Vector3(50f, 0f, 0f);
                var walls = Child(house, "Walls", typeof(BoxCollider), typeof(MeshRenderer));
                walls.layer = GameStatics.Layer.Building;
                walls.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
                var roof = Add<MeshRenderer>(house, "Roof");
                roof.gameObject.SetActive(false);
                var tree = new GameObject("Tree", typeof(BoxCollider), typeof(MeshRenderer));
                tree.transform.position = house.transform.position;
                var eye = new GameObject("Eye", typeof(Rigidbody), typeof(SphereCollider), typeof(CameraTriggerDisabler));
                eye.GetComponent<SphereCollider>().isTrigger = true;
                Engine.Step();
                eye.transform.position = house.transform.position;
                Engine.Step();
                Assert.False(walls.GetComponent<MeshRenderer>().enabled || roof.enabled);
                Assert.True(tree.GetComponent<MeshRenderer>().enabled);
                eye.transform.position = Vector3.zero;
                Engine.Step();
                Assert.True(walls.GetComponent<MeshRenderer>().enabled && roof.enabled);
            }
        }
    }
}
