/*
 * Contract for analytics: logging a player's interaction and sending a named event with a JSON
 * object payload.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaFen.Core.PlayerManagement;

namespace SysaFen.Core.Analytics {
   public interface IAnalyticsManager {

      void LogInteraction(IStreamPlayer player);

      void SendRawAnalytic(string eventName, JObject payload);
   }
}
