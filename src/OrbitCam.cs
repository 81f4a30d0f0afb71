/*
 * Orbits a child camera around a focus target. The rig moves to the focus each frame and turns by
 * mouse pitch and yaw, and the scroll wheel slides the camera along the rig's local z axis.
 */
using UnityEngine;

public class OrbitCam : MonoBehaviour
{
    public Transform focus;
    public float speed = 1f;
    Vector3 myEulerRotation = Vector3.zero;
    private Transform cameraTransform;
    /// <summary>
    /// Negative, so the camera starts 3 units behind the pivot.
    /// </summary>
    private float distance = -3f;
    // Start is called before the first frame update
    void Start()
    {
        cameraTransform = GetComponentInChildren<Camera>().transform;
    }

    // Update is called once per frame
    void Update()
    {

        // Moving the mouse up lowers pitch, which is kept within 0 to 100 degrees.
        myEulerRotation.x = Mathf.Clamp(myEulerRotation.x - Input.GetAxis("Mouse Y") * speed, 0, 100);
        myEulerRotation.y += Input.GetAxis("Mouse X") * speed;
        distance += Input.GetAxis("Mouse ScrollWheel");
        transform.rotation = Quaternion.Euler(myEulerRotation);
        cameraTransform.localPosition = new Vector3(0, 0, distance);
        transform.position = focus.position;
    }


}
