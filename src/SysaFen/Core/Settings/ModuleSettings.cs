using UnityEngine;

namespace SysaFen.Core.Settings
{
    [CreateAssetMenu(fileName = "ModuleSettings", menuName = "MelraVia/ModuleSettings", order = 1)]
    public class ModuleSettings : ISettings
    {
        public bool DisableChatModule = false;
        /// <summary>
        /// Interactive is off by default, so MelraVia.Interactive is null unless this is cleared.
        /// </summary>
        public bool DisableInteractiveModule = true;

        public bool InitializeOnAwake = true;

        /// <summary>
        /// Shown in the version label and sent as tags to error tracking.
        /// </summary>
        [Space]
        public string GameVersion = string.Empty;
        public string GameName = string.Empty;
        public bool ShowVersion = true;
    }
}
