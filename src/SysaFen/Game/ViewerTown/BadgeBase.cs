/*
 * Base for badge icons. A subclass computes a level and a progress value from a viewer in Evaluate
 * and reports them through SetBadgeLevel and SetBadgeProgressbar. Each helper looks up its
 * component on this object once and caches it. The level colour comes from the ViewerStatBadge
 * palette, found through SetBadgePanel or else the parent hierarchy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SysaFen.Game.ViewerTown
{
    public abstract class BadgeBase : MonoBehaviour
    {
        private Image badgeBGImage;
        private ViewerStatBadge badgePanel;
        private BadgeProgessbar badgeProgessbar;

        public abstract void Evaluate(CharacterManager viewer);

        public void SetBadgePanel(ViewerStatBadge badgePanel)
        {
            this.badgePanel = badgePanel;
        }

        /// <summary>
        /// If no Image is on this object, the level is not shown and no warning is given.
        /// </summary>
        protected void SetBadgeLevel(int level)
        {
            if (badgeBGImage == null)
            {
                badgeBGImage = GetComponent<Image>();
            }
            if (badgeBGImage != null)
            {
                badgeBGImage.color = BadgeLevelToColor(level);
            }
        }

        protected void SetBadgeProgressbar(int currentValue, int maxValue)
        {
            if (badgeProgessbar == null)
            {
                badgeProgessbar = GetComponent<BadgeProgessbar>();
            }
            if (badgeProgessbar != null)
            {
                badgeProgessbar.SetProgressbar(currentValue, maxValue);
            }
        }

        /// <summary>
        /// Levels 0 to 3 map to Locked, Bronze, Silver and Gold. Any other value, such as 4 or -1,
        /// falls back to Locked. Without a panel it logs a warning and returns white.
        /// </summary>
        private Color BadgeLevelToColor(int level)
        {
            if (badgePanel == null)
            {
                badgePanel = GetComponentInParent<ViewerStatBadge>();
            }
            if (badgePanel == null)
            {
                Debug.LogWarning("No BadgePanel set! Can't get colors");
                return Color.white;
            }

            switch (level)
            {
                case 0: return badgePanel.BagdeColors.Locked;
                case 1: return badgePanel.BagdeColors.Bronze;
                case 2: return badgePanel.BagdeColors.Silver;
                case 3: return badgePanel.BagdeColors.Gold;
                default: return badgePanel.BagdeColors.Locked;
            }
        }
    }
}
