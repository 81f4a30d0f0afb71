/*
 * Adds, gets and removes settings objects by type T, which must implement ISettings.
 */
namespace SysaFen.Core.Settings {
   
   public interface ISettingsRegistry {

      void AddSettings<T>(T settings) where T : ISettings;

      T GetSettings<T>() where T : ISettings;

      void RemoveSettings<T>() where T : ISettings;

   }
}
