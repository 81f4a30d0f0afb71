/*
 * Chooses where a character appears. It first tries a point two units in front of the viewer's own
 * plot, then one in front of a random plot, each snapped to the NavMesh within one unit. Failing
 * both, it falls back to a random point around this object's sphere.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    [RequireComponent(typeof(SphereCollider))]
    public class CharacterSpawn : MonoBehaviour
    {
        private SphereCollider spawnSphere;
        public Vector3 GetSpawnPosition(Viewer spawningViewer = null)
        {
            if (spawningViewer != null)
            {
                if (Municipality.Instance.GetViewerPlot(spawningViewer, out DevelopablePlot plot))
                {
                    if (UnityEngine.AI.NavMesh.SamplePosition(plot.transform.position + plot.transform.forward * 2f, out var hit, 1f, UnityEngine.AI.NavMesh.AllAreas))
                    {
                        return hit.position;
                    }
                }
            }

            if (Municipality.Instance.GetRandomPlot(out DevelopablePlot randomPlot))
            {
                if (UnityEngine.AI.NavMesh.SamplePosition(randomPlot.transform.position + randomPlot.transform.forward * 2f, out var hit, 1f, UnityEngine.AI.NavMesh.AllAreas))
                {
                    return hit.position;
                }
            }

            if (spawnSphere == null)
                spawnSphere = GetComponent<SphereCollider>();

            // The radius is scaled by lossyScale.x only, and y is set to world height 0 rather
            // than sampled on the NavMesh.
            Vector3 spawnPosition = transform.position + Random.insideUnitSphere * Random.Range(0f, spawnSphere.radius * transform.lossyScale.x);
            spawnPosition.y = 0f;

            return spawnPosition;
        }

        private void OnDrawGizmosSelected()
        {
            // Also fetched here because the editor can draw gizmos before any spawn request has
            // run.
            if (spawnSphere == null)
                spawnSphere = GetComponent<SphereCollider>();

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, spawnSphere.radius);
        }
    }
}
