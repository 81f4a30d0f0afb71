/*
 * Returns config by type; T must implement IConfig and have a parameterless constructor.
 */
namespace SysaFen.Core.Config {
   public interface IConfigRegistry {
      T GetConfig<T>() where T : IConfig, new();
   }
}
