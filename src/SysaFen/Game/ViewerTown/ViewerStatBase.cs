using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Base class of viewer tabs in the viewer panel.
    /// </summary>
    public abstract class ViewerStatBase : MonoBehaviour
    {
        /// <summary>
        /// The character whose tab is shown. It is null while the tab is disabled.
        /// </summary>
        protected CharacterManager viewer;

        /// <summary>
        /// Enable the component when its tab is selected
        /// </summary>
        /// <param name="viewer"></param>
        public virtual void Enable(CharacterManager viewer)
        {
            this.viewer = viewer;
        }

        /// <summary>
        /// Disable the component when not selected
        /// </summary>
        public virtual void Disable()
        {
            // Subclasses unsubscribe before calling this, because they need the viewer reference
            // to do it.
            viewer = null;
        }
    }
}
