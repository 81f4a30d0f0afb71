/*
 * Shows the game and core versions in two UI texts, each with a one-letter prefix. The texts are
 * refreshed once per second for as long as the component lives, so a version changed later, for
 * example by a postfix, shows up within a second.
 */
using System.Collections;
using SysaFen.Core;
using UnityEngine;
using UnityEngine.UI;

namespace SysaFen.Core.Version
{
    public class VersionDisplay : MonoBehaviour
    {
        [SerializeField] private Text gameVersion;
        [SerializeField] private Text coreVersion;

        void Start()
        {
            StartCoroutine(UpdateDisplay());
        }

        IEnumerator UpdateDisplay()
        {
            while (true)
            {
                gameVersion.text = "g" + MelraVia.GAME_VERSION;
                coreVersion.text = "c" + MelraVia.MELRAVIA_VERSION;
                yield return new WaitForSeconds(1);
            }
        }
    }
}
