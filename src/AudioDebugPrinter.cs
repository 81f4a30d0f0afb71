/*
 * Logs the distance between character and the main camera every frame, with Camera.main looked up
 * once in Awake.
 */
using UnityEngine;

public class AudioDebugPrinter : MonoBehaviour
{
    [SerializeField]
    public Transform character;
    Camera cam;

    void Awake()
    {
        cam = Camera.main;
    }

    private void Update()
    {
        Debug.Log(Vector3.Distance(character.position, cam.transform.position));
    }
}
