using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Displays all panels that can be turned on when a viewer is selected.
    /// </summary>
    public class ViewerStatsPanel : MonoBehaviour
    {
        [SerializeField]
        private ViewerPanel viewerPanel;

        [SerializeField]
        private ViewerStatBadge badgePanel;

        [SerializeField]
        private ViewerStatChat chatPanel;

        [SerializeField]
        private ViewerStatCamera cameraFootagePanel;

        /// <summary>
        /// The panel which is currently active
        /// </summary>
        private ViewerStatBase currentPanel;

        /// <summary>
        /// Display the chat panel.
        /// </summary>
        public void ToggleChat()
        {
            HandleRects(chatPanel);
        }

        /// <summary>
        /// Display the camera footage of the viewer
        /// </summary>
        public void ToggleCamera()
        {
            HandleRects(cameraFootagePanel);
        }

        /// <summary>
        /// Display the badges of a viewer.
        /// </summary>
        public void ToggleBadges()
        {
            HandleRects(badgePanel);
        }

        /// <summary>
        /// Changes the component that is displayed.
        /// </summary>
        /// <param name="newPanel"></param>
        private void HandleRects(ViewerStatBase newPanel)
        {
            // Choosing the tab that is already open closes the whole stats panel, so the buttons
            // work as toggles.
            bool disable = currentPanel == newPanel;

            if (currentPanel != null)
            {
                // The old tab is always disabled first, so its subscriptions and camera are
                // released before the next tab takes them.
                currentPanel.Disable();
                currentPanel.gameObject.SetActive(false);
            }

            if (disable)
            {
                gameObject.SetActive(false);
                currentPanel = null;
            }
            else
            {
                gameObject.SetActive(true);
                currentPanel = newPanel;
                if (currentPanel != null)
                {
                    currentPanel.Enable(viewerPanel.GetCurrentCharacter());
                    currentPanel.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Re-opens the last selected tab for the current character. If no tab was ever selected,
        /// the panel stays hidden.
        /// </summary>
        internal void Show()
        {
            if (currentPanel != null)
            {
                currentPanel.Enable(viewerPanel.GetCurrentCharacter());
                currentPanel.gameObject.SetActive(true);
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Disables every tab except the current one. The current tab is left for Hide, or kept so
        /// Show can restore it.
        /// </summary>
        internal void Reset()
        {
            if (currentPanel != badgePanel) badgePanel.Disable();
            if (currentPanel != chatPanel) chatPanel.Disable();
            if (currentPanel != cameraFootagePanel) cameraFootagePanel.Disable();
        }

        internal void Hide()
        {
            Reset();
            if (currentPanel != null) currentPanel.Disable();
            gameObject.SetActive(false);
        }
    }
}
