/*
 * Keeps a static registry of enabled points of interest: OnEnable adds a point and OnDisable
 * removes it. The static helpers then pick points from this set at random, by nearness, or by
 * excluding a given point.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PointOfInterest : MonoBehaviour {

    public static HashSet<PointOfInterest> Collection { get; private set; } = new HashSet<PointOfInterest>();

    public Vector3 Position { get { return transform.position; } }

    private void OnEnable() {
        Collection.Add(this);
    }

    private void OnDisable() {
        Collection.Remove(this);
    }

    /// <summary>
    /// Returns null when no point is registered; otherwise ElementAt walks the set to a random
    /// index.
    /// </summary>
    public static PointOfInterest GetPOI() {
        if (Collection.Count == 0) { return null; }
        return Collection.ElementAt(Random.Range(0, Collection.Count));
    }

    /// <summary>
    /// Needs at least two points. It returns true with the point closest to oldPOI, skipping oldPOI
    /// itself; the first candidate seeds the distance that later points must beat.
    /// </summary>
    public static bool GetNearestOtherPOI(PointOfInterest oldPOI, out PointOfInterest newPOI){
        if (Collection.Count > 1){
            newPOI = null;
            var dist = 0f;
            foreach (var poi in Collection){
                if (poi != oldPOI){
                    if (newPOI == null){
                        newPOI = poi;
                        dist = Vector3.Distance(newPOI.Position, oldPOI.Position);
                    }
                    else{
                        var newDist = Vector3.Distance(oldPOI.Position, poi.Position);
                        if (newDist < dist){
                            dist = newDist;
                            newPOI = poi;
                        }
                    }
                }
            }
            return true;
        }
        newPOI = null;
        return false;
    }

    /// <summary>
    /// With no points it returns null and false; with one it returns oldPOI and false. Otherwise it
    /// keeps drawing at random until the pick differs from oldPOI, then returns true.
    /// </summary>
    public static bool GetOtherPOI(PointOfInterest oldPOI, out PointOfInterest newPOI) {
        if (Collection.Count == 0) {
            newPOI = null;
            return false;
        }
        else if (Collection.Count == 1) {
            newPOI = oldPOI;
            return false;
        }

        do {
            newPOI = GetPOI();
        } while (newPOI == oldPOI);

        return true;
    }

    public static bool IsPOI(PointOfInterest poi) {
        return Collection.Contains(poi);
    }

    public static Vector3 GetPosition(PointOfInterest poi) {
        return poi.Position;
    }
}
