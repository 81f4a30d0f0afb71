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
            // The game version prefixed with "v", then the core version prefixed with "c".
            GetComponent<TextMeshProUGUI>().text = "v" + MelraVia.GAME_VERSION + " (c" + MelraVia.MELRAVIA_VERSION + ")";
        }
    }
}
