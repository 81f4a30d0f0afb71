/*
 * A tab of the viewer panel that evaluates every BadgeBase among its children against the selected
 * character. This happens once when the tab is enabled and again whenever that character's
 * statistics raise OnStatisticsChanged. BadgeColors holds the tints for locked, bronze, silver and
 * gold, which can be edited in the inspector and are exposed through BagdeColors.
 */
using System;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Shows the badges of a viewer
    /// </summary>
    public class ViewerStatBadge : ViewerStatBase
    {
        [Serializable]
        public class BadgeColors
        {
            [SerializeField]
            private Color locked = Color.gray;
            [SerializeField]
            private Color bronze = new Color(0.8f, 0.5f, 0.2f);
            [SerializeField]
            private Color silver = new Color(0.75f, 0.75f, 0.75f);
            [SerializeField]
            private Color gold = new Color(1.0f, 0.84f, 0.0f);

            public Color Locked { get => locked; }
            public Color Bronze { get => bronze; }
            public Color Silver { get => silver; }
            public Color Gold { get => gold; }
        }

        [SerializeField]
        private BadgeColors badgeColors = new BadgeColors();
        public BadgeColors BagdeColors { get => badgeColors; }

        private BadgeBase[] badges;

        public override void Enable(CharacterManager viewer)
        {
            // Enable can run again without Disable when another character is chosen. Removing the
            // handler from the previous character first stops badges from refreshing on that
            // character's changes.
            if (this.viewer != null)
            {
                this.viewer.Statistics.OnStatisticsChanged -= StatisticsChanged;
            }

            base.Enable(viewer);

            viewer.Statistics.OnStatisticsChanged += StatisticsChanged;

            RefreshBadges();
        }

        public override void Disable()
        {
            if (viewer != null)
            {
                viewer.Statistics.OnStatisticsChanged -= StatisticsChanged;
            }

            base.Disable();
        }

        private void StatisticsChanged()
        {
            RefreshBadges();
        }

        private void RefreshBadges()
        {
            // Badges are looked up only once and cached, and each is handed this panel before its
            // first evaluation.
            if (badges == null)
            {
                badges = GetComponentsInChildren<BadgeBase>();

                foreach(var b in badges)
                {
                    b.SetBadgePanel(this);
                }
            }

            if (badges != null && badges.Length > 0)
            {
                foreach (var badge in badges)
                {
                    badge.Evaluate(viewer);
                }
            }
        }
    }
}
