/*
 * Flies the camera rig with keyboard and mouse, or orbits a chosen target. Update reads input into
 * shared fields: the rotation, the movement direction and a short scroll window. FixedUpdate turns
 * them into Rigidbody velocity in free mode, or into an orbit distance in follow mode. Both steps
 * are skipped while CameraMovementManager reports idle movement. In follow mode the rig sits on
 * the target and Camera.main is pushed back along local Z; StopFollowing folds that offset back
 * into the rig's position.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class CameraMovement : MonoBehaviour
    {
        public bool IsFollowing { get; private set; }

        [SerializeField]
        float movementSpeed = 10f;
        [SerializeField]
        float fastMovementSpeed = 100f;
        [SerializeField]
        float freeLookSensitivity = 3f;
        /// <summary>
        /// Seconds needed to reach full speed, and also the divisor for the speed fraction.
        /// </summary>
        [SerializeField]
        float acceleration = 0.3f;
        [SerializeField]
        bool moveOnlyWhileLooking = true;
        [SerializeField]
        float startOrbitDistance = 3f;
        [SerializeField]
        float minOrbitDistance = 2f;
        [SerializeField]
        float zoomSpeed = 2f;

        Vector3 lastMovementNormalized = Vector3.zero;
        float currentAcceleration = 0f;
        float orbitDistance = -3f;
        Vector3 currentEulerRotation = Vector3.zero;
        /// <summary>
        /// A scroll tick sets a direction of ±1 and a 0.1 s window, which FreeMovement or OrbitCam
        /// use up over the next fixed steps.
        /// </summary>
        float scrollMovementDirection = 0;
        float scrollMovementTime = 0;
        Vector3 movement = Vector3.zero;
        Camera cam;
        Rigidbody rigbody;
        bool looking = false;
        bool fastMode = false;
        Transform focus;
        Transform currentFocus;

        void Awake()
        {
            cam = Camera.main;
            rigbody = GetComponent<Rigidbody>();
            AlignCameraRotation();            
        }

        void Update()
        {

            // F stops any idle camera and starts following the target set by SetFollowTarget, if
            // there is one.
            if(Input.GetKeyDown(KeyCode.F))
            {
                CameraMovementManager.Instance.StopIdleCam();
                StartFollowing();
            }
            if (!CameraMovementManager.Instance.IsIdleMovementActive)
            {
                CalculateRotation();
                CalculateMovement();
            }
        }

        void FixedUpdate()
        {
            if (CameraMovementManager.Instance.IsIdleMovementActive)
                return;

            if (IsFollowing)
            {
                OrbitCam();
            }
            else
            {
                FreeMovement();
            }
        }

        void CalculateRotation()
        {
            if (looking)
            {
                currentEulerRotation.x -= Input.GetAxis("Mouse Y") * freeLookSensitivity; //Calculate rotation in Pitch and Yaw local axis
                currentEulerRotation.x = (currentEulerRotation.x % 360 + 360) % 360; //feed back so its in range 0-360
                currentEulerRotation.y += Input.GetAxis("Mouse X") * freeLookSensitivity;
                currentEulerRotation.y = (currentEulerRotation.y % 360 + 360) % 360;

                // Angles are wrapped to [0,360), so pitch from 0 to 90 looks down and from 270 to
                // 360 looks up. Following keeps pitch between level and straight down: values just
                // past 90 clamp to 90, and anything from 180 up clamps to 0. For example, a pitch
                // of -5 wraps to 355 and becomes 0.
                if (IsFollowing)
                {
                    float newX = currentEulerRotation.x;
                    if (newX > 90 && newX <= 180)
                    {
                        newX = 90;
                    }
                    else if (newX > 180 && newX < 360)
                    {
                        newX = 0;
                    }
                    currentEulerRotation.x = newX;


                }
                else
                {
                    // Free flight allows up to 90 degrees up or down and snaps to the limit on
                    // that side of 180. For example, 355 stays, 100 becomes 90 and 200 becomes
                    // 270.
                    float newX = currentEulerRotation.x;
                    if (newX > 90 && newX <= 180)
                    {
                        newX = 90;
                    }
                    else if (newX > 180 && newX < 270)
                    {
                        newX = 270;
                    }
                    currentEulerRotation.x = newX;
                }

                transform.localRotation = Quaternion.Euler(currentEulerRotation);
                
            }
        }

        /// <summary>
        /// Ramps currentAcceleration up by fixedDeltaTime while a direction is held and down by the
        /// same amount otherwise, so speed grows linearly to full over acceleration seconds. With
        /// acceleration 0.3 and a 0.02 s step, five held steps give one third of full speed. After
        /// input stops, the rig coasts along lastMovementNormalized until the ramp reaches 0.
        /// </summary>
        void FreeMovement()
        {
            if (looking || !moveOnlyWhileLooking)
            {
                if (movement.magnitude > 0)
                {
                    currentAcceleration = Mathf.Min(currentAcceleration + Time.fixedDeltaTime, acceleration);

                    lastMovementNormalized = movement.normalized;
                }
                else
                {
                    currentAcceleration = Mathf.Max(currentAcceleration - Time.fixedDeltaTime, 0);
                }
            }
            else
            {
                currentAcceleration = Mathf.Max(currentAcceleration - Time.fixedDeltaTime, 0);
            }
            if (currentAcceleration > 0)
            {
                float speed = fastMode ? fastMovementSpeed : movementSpeed;
                rigbody.velocity = lastMovementNormalized * speed * (currentAcceleration / acceleration);
            }
            else
            {
                rigbody.velocity = Vector3.zero;
            }
            if (scrollMovementTime > 0)
            {
                scrollMovementTime -= Time.fixedDeltaTime;

                // Scrolling adds a push along the view direction on top of the movement velocity
                // for the rest of the window.
                rigbody.velocity += transform.forward * scrollMovementDirection * zoomSpeed;
            }
            else
            {
                scrollMovementDirection = 0;

            }
        }

        void OrbitCam() //Zoom cam in and out when following a target
        {
            if (scrollMovementTime > 0)
            {
                scrollMovementTime -= Time.fixedDeltaTime;

                // Scrolling forward moves toward zero, bringing the camera closer, capped at
                // -minOrbitDistance. From -3 with zoomSpeed 2 and a 0.02 s step, each step adds
                // 0.04, so one 0.1 s window ends near -2.8. Scrolling back has no limit.
                orbitDistance = Mathf.Min(orbitDistance + scrollMovementDirection * zoomSpeed * Time.fixedDeltaTime, -minOrbitDistance);
            }
            else
            {
                scrollMovementDirection = 0;

            }
            cam.transform.localPosition = new Vector3(0, 0, orbitDistance);
            // The rig snaps to the target on each fixed step, so rotation from CalculateRotation
            // swings the camera around it.
            transform.position = currentFocus.position;
        }

        void CalculateMovement() //Calculate the movement direction
        {
            Vector3 move = Vector3.zero;

            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                move += transform.forward;
            }

            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                move += transform.right * -1;
            }

            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                move += transform.forward * -1;
            }

            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                move += transform.right;
            }

            if (Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.Space))
            {
                move += transform.up;
            }

            if (Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.LeftShift))
            {
                move += transform.up * -1;
            }

            // Any movement key leaves follow mode.
            if (move.magnitude > 0)
                StopFollowing();

            if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
            {
                scrollMovementDirection = 1;
                scrollMovementTime = 0.1f;

            }
            else if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
            {
                scrollMovementDirection = -1;
                scrollMovementTime = 0.1f;
            }
            movement = move;
        }

        /// <summary>
        /// Copies the current orientation into the stored angles and drops roll, so the next mouse
        /// delta starts from where the rig actually faces, for example after GotoTransform.
        /// </summary>
        void AlignCameraRotation()
        {

            currentEulerRotation = transform.localRotation.eulerAngles;
            currentEulerRotation.z = 0;
            transform.localRotation = Quaternion.Euler(currentEulerRotation);

        }

        void OnDisable()
        {
            StopLooking();
        }

        public void GotoTransform(Vector3 lookAtPosition, Vector3 cameraOffset)
        {
            transform.position = lookAtPosition + cameraOffset;
            transform.LookAt(lookAtPosition);
        }

        public void SetFastMode(bool isFastMode)
        {
            fastMode = isFastMode;
        }

        public void StartLooking()
        {
            AlignCameraRotation();
            looking = true;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            
            
        }

        public void StopLooking()
        {
            looking = false;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        public void SetFollowTarget(Transform target)
        {
            focus = target;
        }

        /// <summary>
        /// Needs a target from SetFollowTarget. Resets the orbit to startOrbitDistance, stops any
        /// drift and disables the rig's collider while following; StopFollowing turns the collider
        /// back on.
        /// </summary>
        public void StartFollowing()
        {
            if(focus == null)
            {
                Debug.Log("No target to follow");
                return;
            }
            currentFocus = focus;
            AlignCameraRotation();
            orbitDistance = -startOrbitDistance;
            rigbody.velocity = Vector3.zero;

            GetComponent<Collider>().enabled = false;
            IsFollowing = true;
        }

        public void StopFollowing()
        {
            if (!IsFollowing)
                return;
            IsFollowing = false;
            // Captures the camera's world position before zeroing its local offset, so the view
            // does not jump when the rig moves there.
            Vector3 position = cam.transform.position;
            cam.transform.localPosition = Vector3.zero;
            transform.position = position;
            GetComponent<Collider>().enabled = true;
        }
    }
}
