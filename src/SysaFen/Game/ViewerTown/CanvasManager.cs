/*
 * Singleton that hands other code the scene's ViewerPanel, which is assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SysaFen.Game.ViewerTown
{
    public class CanvasManager : Singleton<CanvasManager>
    {
        [SerializeField]
        private ViewerPanel viewerPanel;
        public ViewerPanel ViewerPanel { get { return viewerPanel; } }
    }
}
