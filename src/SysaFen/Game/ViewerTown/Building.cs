using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// A viewer's house on a plot. Its sign shows the owner's avatar once that is loaded.
    /// </summary>
    public class Building : MonoBehaviour
    {
        public Viewer Owner { get; private set; }

        private BuildingSign sign;

        public void SetOwner(Viewer owner)
        {
            sign = GetComponentInChildren<BuildingSign>(true);
            Owner = owner;
            // Stays subscribed, so a reloaded avatar replaces the shown one.
            Owner.AvatarLoaded += AvatarLoaded;
            AvatarLoaded(Owner);
        }

        private void AvatarLoaded(Viewer viewer)
        {
            if (sign == null)
            {
                return;
            }

            if (viewer.Avatar != null)
            {
                sign.SetAvatar(viewer.Avatar);
            }
            else
            {
                sign.ResetAvatar();
            }
        }

        private void OnDestroy()
        {
            if (Owner != null)
            {
                Owner.AvatarLoaded -= AvatarLoaded;
            }
        }
    }
}
