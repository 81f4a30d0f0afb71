/*
 * Contract that raises follower and subscriber events as JSON objects, with explicit Connect and
 * Destroy calls.
 */
using System;

using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SysaFen.Core.StreamChatUtil;

namespace SysaFen.Game.ViewerTown {
   public interface IConstellation {
      event Action<JObject> OnFollower;      
      event Action<JObject> OnSubscriber;      

      void Connect();

      void Destroy();
   }
}
