using System;
using System.Collections.Generic;

namespace SysaFen.Core.Settings
{
    /// <summary>
    /// Keeps at most one settings object for each type; adding another of a type replaces the
    /// first.
    /// </summary>
    public class SettingsRegistry : ISettingsRegistry
    {
        public static SettingsRegistry Instance { get; } = new SettingsRegistry();

        private readonly Dictionary<Type, ISettings> settings = new Dictionary<Type, ISettings>();

        public void AddSettings<T>(T settings) where T : ISettings
        {
            this.settings[typeof(T)] = settings;
        }

        /// <summary>
        /// Returns null when no settings of that type are registered.
        /// </summary>
        public T GetSettings<T>() where T : ISettings
        {
            return settings.TryGetValue(typeof(T), out ISettings found) ? (T)found : null;
        }

        public void RemoveSettings<T>() where T : ISettings
        {
            settings.Remove(typeof(T));
        }
    }
}
