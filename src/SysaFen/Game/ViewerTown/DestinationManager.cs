using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Picks walking destinations for characters, either viewer plots or the spawn park.
    /// </summary>
    public class DestinationManager : Singleton<DestinationManager>
    {
        [SerializeField] private CharacterSpawn characterSpawn;
        [SerializeField] private Municipality municipality;

        private List<(float probability, Func<Vector3> method)> probabilities = new List<(float probability, Func<Vector3> method)>();

        protected override void Awake()
        {
            base.Awake();
            // Weights are relative: 1 and 0 send every character to a building, never to the park.
            probabilities.Add((1, GetBuildingPosition));
            probabilities.Add((0f, GetSpawnParkPosition));
        }

        public Vector3 GetSpawnParkPosition()
        {
            return characterSpawn.GetSpawnPosition();
        }

        public Vector3 GetNewDestinationForNPC()
        {
            // Calculate probability sum
            float probabilitySum = 0f;
            foreach (var option in probabilities)
            {
                probabilitySum += option.probability;
            }

            // Choose an option
            float randomValue = Random.Range(0f, probabilitySum);
            foreach (var (probability, method) in probabilities)
            {
                // With weights 1 and 0 and a roll of 0.4, the first option matches at once. A
                // zero-weight option can still win when the roll is exactly 0 and it comes first.
                if (probability >= randomValue)
                {
                    return method.Invoke();
                }
                else
                {
                    randomValue -= probability;
                }
            }

            // Reached only when rounding leaves the roll above every remaining weight.
            return GetSpawnParkPosition();
        }

        /// <summary>
        /// Chooses a random position from the list of all viewer building entries.
        /// </summary>
        private Vector3 GetBuildingPosition()
        {
            if (municipality != null)
            {
                List<DevelopablePlot> plots = municipality.GetViewerPlots();
                if (plots.Count > 0)
                {
                    return plots[Random.Range(0, plots.Count)].transform.position;
                }
            }
            // Falls back to the spawn when there is no municipality or no viewer plot.
            return characterSpawn.GetSpawnPosition();
        }

        /// <summary>
        /// Tries to find a navmesh position for a given position and radius. In case no position is found it retries
        /// to find a position with a higher radius for a given amount of tries.
        /// </summary>
        /// <param name="position">Position from which a navmesh position should be searched</param>
        /// <param name="radius">Max radius to sample navmesh positions</param>
        /// <param name="navMeshPos">out parameter containing the navmesh position or Vector3.zero if no navmesh pos was found</param>
        /// <param name="triesLeft">Amount of times the method should retry increasing the radius</param>
        /// <returns>True if a navmesh position was found, false otherwise</returns>
        public bool GetNavMeshPosWithRetries(Vector3 position, float radius, out Vector3 navMeshPos, int triesLeft = 10)
        {
            // Default of 10 tries grows the radius by 1.5 each time; starting at 2, the last try
            // samples about 76.9.
            if (triesLeft == 0)
            {
                navMeshPos = Vector3.zero;
                return false;
            }

            if (NavMesh.SamplePosition(position, out NavMeshHit hit, radius, NavMesh.AllAreas))
            {
                navMeshPos = hit.position;
                return true;
            }
            else
            {
                // Recursion depth is bounded by triesLeft; a negative start would never reach
                // zero.
                return GetNavMeshPosWithRetries(position, radius * 1.5f, out navMeshPos, triesLeft - 1);
            }
        }

        private IEnumerator DrawDebugSphere(Vector3 position)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.transform.position = position;
            yield return new WaitForSeconds(3);
            Destroy(go);
        }
    }
}
