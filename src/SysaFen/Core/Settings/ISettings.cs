/*
 * Empty ScriptableObject base type for settings assets such as ModuleSettings.
 */
using UnityEngine;

namespace SysaFen.Core.Settings
{
    public abstract class ISettings : ScriptableObject
    {
    }
}
