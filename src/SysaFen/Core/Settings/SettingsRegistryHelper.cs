/*
 * Registers the object in moduleSettings with the settings registry under the ModuleSettings type
 * on Awake, and removes that type's entry on OnDestroy.
 */
using UnityEngine;

namespace SysaFen.Core.Settings {
    public class SettingsRegistryHelper : MonoBehaviour {
        public ModuleSettings moduleSettings;

        void Awake() {
            MelraVia.SettingsRegistry.AddSettings<ModuleSettings>(moduleSettings);
        }

        void OnDestroy() {
            MelraVia.SettingsRegistry.RemoveSettings<ModuleSettings>();
        }
    }
}
