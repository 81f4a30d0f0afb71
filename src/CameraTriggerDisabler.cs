/*
 * Hides buildings while they are inside this trigger and shows them again when they leave. For
 * colliders on the building layer, it toggles every MeshRenderer under the collider's parent,
 * inactive children included.
 */
using UnityEngine;

public class CameraTriggerDisabler : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer == GameStatics.Layer.Building)
        {
            // The parent is searched so the whole building is hidden, not just the collider
            // object; the collider must have a parent.
            foreach (var renderer in collider.transform.parent.GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.enabled = false;
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer == GameStatics.Layer.Building)
        {
            foreach (var renderer in collider.transform.parent.GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.enabled = true;
            }
        }
    }
}
