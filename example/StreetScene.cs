// The street generation scene, built in code: StreetGeneration Settings with its part prefabs, Init, MouseExtender and a camera above.
using System;
using System.Linq;
using SysaFen.Game.ViewerTown.StreetGeneration;
using UnityEngine;
using UnityEngine.StandIn;

namespace Town
{
    internal static class StreetScene
    {
        public static void Status()
        {
            var parts = StreetGrid.partGrid.Values.Where(p => p != null).ToArray();
            var kinds = parts.GroupBy(p => p.GetType().Name).Select(g => g.Key + " " + g.Count());
            Console.WriteLine($"[streets] {parts.Length} parts: {string.Join(", ", kinds)}");
        }

        public static GameObject Build()
        {
            var scene = new GameObject("Scene");
            scene.SetActive(false);
            var settings = Kit.Add<Settings>("Settings", scene.transform);
            settings.generationDelay = 0.5f;
            foreach (var (field, type) in new[] { ("straight", typeof(Straight)), ("leftCurve", typeof(LeftCurve)), ("rightCurve", typeof(RightCurve)),
                ("tCross", typeof(TCross)), ("cross", typeof(Cross)), ("startCross", typeof(StartCross)), ("startStraight", typeof(StartStraight)) })
            {
                // A part: a 5 x 5 tile (box collider for the mouse) with its blank mesh below it.
                var part = Engine.NewPrefab(type.Name, typeof(BoxCollider), type);
                part.GetComponent<BoxCollider>().size = new Vector3(5f, 0.2f, 5f);
                Kit.Add<MeshFilter>("Mesh", part.transform).sharedMesh = new Mesh { name = type.Name };
                Kit.Set(settings, field, part.GetComponent(type));
            }
            Kit.Obj("Init", scene.transform, typeof(Init));
            Kit.Obj("MouseExtender", scene.transform, typeof(MouseExtender));
            var camera = Kit.Obj("Main Camera", scene.transform, typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 60f, 0f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Kit.Obj("Reporter", scene.transform, typeof(StreetReporter));
            scene.SetActive(true);
            return scene;
        }
    }

    /// <summary>Prints the street count once a second while it changes.</summary>
    public class StreetReporter : MonoBehaviour
    {
        private int last = -1;
        private float next;

        private void Update()
        {
            if (Time.time >= next && StreetGrid.partGrid.Count != last)
            {
                last = StreetGrid.partGrid.Count;
                next = Time.time + 1f;
                StreetScene.Status();
            }
        }
    }
}
