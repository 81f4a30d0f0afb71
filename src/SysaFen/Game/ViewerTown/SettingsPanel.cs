using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Base of the settings dialogs: a panel that shows and hides itself. Ok applies or closes,
    /// Reset restores the defaults.
    /// </summary>
    public abstract class SettingsPanel : MonoBehaviour
    {
        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        public abstract void Ok();

        public abstract void Reset();
    }
}
