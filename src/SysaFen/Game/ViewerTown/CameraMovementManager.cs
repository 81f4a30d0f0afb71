/*
 * Coordinates two camera behaviours on the same object, manual player movement and idle movement,
 * and hands out the viewer and highlight cameras. A countdown starts the idle movement after
 * idleStarttime seconds without following or looking. Setting the countdown to zero pauses it, and
 * setting it back to idleStarttime restarts it. LateUpdate reads the mouse and keyboard, while
 * GotoTransform and StartFollowCam switch the camera to a position or to a followed character.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class CameraMovementManager : Singleton<CameraMovementManager>
    {
        [SerializeField] private float idleStarttime = 5f; 

        [SerializeField] private Camera viewerCam = null;

        [SerializeField] private Camera highlightCam = null;

        private CameraMovement playerMovement;
        private CameraMovementIdle idleMovement;

        /// <summary>
        /// Remaining seconds before idle movement starts; 0 means the countdown is off. Once it
        /// runs out it stays at 0, so idle starts at most once until something resets it.
        /// </summary>
        [SerializeField] private float currentIdleStartTime = 0f;

        public bool IsIdleMovementActive => idleMovement.IsRunning;

        protected override void Awake()
        {
            currentIdleStartTime = idleStarttime;
            playerMovement = GetComponent<CameraMovement>();
            idleMovement = GetComponent<CameraMovementIdle>();
        }

        public void GotoTransform(Vector3 lookAtPosition)
        {
            GotoTransform(lookAtPosition, Vector3.zero);
        }
        /// <summary>
        /// Ends following and idle movement and restarts the countdown, so idle resumes
        /// idleStarttime seconds after the camera arrives unless the player acts.
        /// </summary>
        public void GotoTransform(Vector3 lookAtPosition, Vector3 cameraOffset)
        {
            playerMovement.StopFollowing();

            if (idleMovement.IsRunning)
            {
                currentIdleStartTime = 0f;

                if (idleMovement.IsRunning)
                    idleMovement.Deactivate();
            }

            currentIdleStartTime = idleStarttime;

            playerMovement.GotoTransform(lookAtPosition, cameraOffset);
            
        }

        public void StartIdleCam()
        {
            if (!idleMovement.IsRunning)
                idleMovement.Activate();
        }
        
        public void StopIdleCam()
        {
            if (idleMovement.IsRunning)
            {
                idleMovement.Deactivate();
                currentIdleStartTime = idleStarttime;
            }
        }

        public void StartFollowCam()
        {
            StopIdleCam();
            playerMovement.StartFollowing();
        }

        public Camera GetViewerCamera() => viewerCam;
        public Camera GetHighlightCamera() => highlightCam;

        void Update()
        {
            // Counts down only while not following; e.g. with idleStarttime 5, idle starts five
            // seconds after the countdown was last reset.
            if(!idleMovement.IsRunning && currentIdleStartTime > 0 && !playerMovement.IsFollowing)
            {
                currentIdleStartTime -= Time.deltaTime;

                if(currentIdleStartTime <= 0)
                {
                    idleMovement.Activate();
                }
            }
        }

        void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Mouse1))
            {
                // Holding the right mouse button pauses the countdown, and releasing it restarts
                // the countdown.
                currentIdleStartTime = 0f;
                playerMovement.StartLooking();
                if (idleMovement.IsRunning)
                    idleMovement.Deactivate();
            }
            else if (Input.GetKeyUp(KeyCode.Mouse1))
            {
                playerMovement.StopLooking();
                currentIdleStartTime = idleStarttime;
            }

            if (Input.GetKeyDown(KeyCode.I))
            {
                playerMovement.StopFollowing();
                StartIdleCam();
            }

            playerMovement.SetFastMode(Input.GetKey(KeyCode.LeftShift) ||
                Input.GetKey(KeyCode.RightShift));

        }

        public void LockSpySatelliteOnInhabitant(CharacterManager inhabitant)
        {
            playerMovement.SetFollowTarget(inhabitant.transform);
        }
    }
}
