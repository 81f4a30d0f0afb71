using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Sets the camera and shows the viewer from the viewers perspective
    /// </summary>
    public class ViewerStatCamera : ViewerStatBase
    {
        private Camera viewerCam;

        /// <summary>
        /// Position and direct the camera towards the viewer
        /// </summary>
        /// <param name="viewer"></param>
        public override void Enable(CharacterManager viewer)
        {
            base.Enable(viewer);

            viewerCam = CameraMovementManager.Instance.GetViewerCamera();
            if (viewer != null)
            {
                // Parenting the camera to the character makes it follow the character while the
                // tab stays open.
                viewerCam.transform.parent = viewer.transform;
                // Places the camera 5 units in front of the character and 2 units up, then turns
                // it back toward the character.
                viewerCam.transform.position = viewer.transform.position + viewer.transform.forward * 5.0f + viewer.transform.up * 2.0f;
                viewerCam.transform.LookAt(viewer.transform.position);
                viewerCam.enabled = true;
            }
        }

        /// <summary>
        /// Deactivate the viewer camera
        /// </summary>
        public override void Disable()
        {
            if (viewerCam != null)
            {
                viewerCam.enabled = false;
                // Detaching the camera keeps it from being carried along with, or destroyed
                // together with, this character.
                viewerCam.transform.parent = null;
            }

            base.Disable();
        }
    }
}
