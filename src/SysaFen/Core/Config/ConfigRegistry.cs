using System;
using System.Collections.Generic;

namespace SysaFen.Core.Config
{
    /// <summary>
    /// Builds each config once, which reads its file, and hands back that same object after, so
    /// SaveToFile writes what the callers changed.
    /// </summary>
    public class ConfigRegistry : IConfigRegistry
    {
        public static ConfigRegistry Instance { get; } = new ConfigRegistry();

        private readonly Dictionary<Type, IConfig> configs = new Dictionary<Type, IConfig>();

        public T GetConfig<T>() where T : IConfig, new()
        {
            if (!configs.TryGetValue(typeof(T), out IConfig config))
            {
                config = new T();
                configs[typeof(T)] = config;
            }

            return (T)config;
        }
    }
}
