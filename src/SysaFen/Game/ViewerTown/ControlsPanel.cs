/*
 * A settings panel with nothing to save or restore, so Ok and Reset both just hide it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SysaFen.Game.ViewerTown
{
    public class ControlsPanel : SettingsPanel
    {
        public override void Ok()
        {
            Hide();
        }

        public override void Reset()
        {
            Hide();
        }
    }
}
