/*
 * Contract for a configuration object that can write itself to a file.
 */
using Newtonsoft.Json;

namespace SysaFen.Core.Config {
   public interface IConfig {

      void SaveToFile();
   }
}
