/*
 * Contract for ads: a string-to-string map of resources and an async texture fetch by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace SysaFen.Core.Ads {
   public interface IAdsManager {

      Dictionary<string, string> GetAdRessources();

      Task<WebRequestTextureResponse> GetAdTextureRaw(string id);
   }
}
