using SysaFen.Core;
using TMPro;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Display the version on the start screen.
    /// </summary>
    public class VersionDisplay : MonoBehaviour
    {
        private void Start()
        {
            // The label is built from the core version constant prefixed with "v".
            GetComponent<TextMeshProUGUI>().text = "v" + MelraVia.GAME_VERSION + " (c1.5.1)";
        }
    }
}
