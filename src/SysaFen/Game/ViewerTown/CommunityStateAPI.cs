/*
 * Community state contracts: a one-string viewer update event, a two-string viewer message event,
 * async fetches of streamer and initial data, and a console interface that mocks a viewer message.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaFen.Core;
using SharpRaven.Data;
using SysaFen.Core.Analytics;

namespace SysaFen.Game.ViewerTown {
   public interface ICommunityStateAPI {
      
      event Action<string> OnViewerUpdate;      

      event Action<string,string> OnViewerMessage; 

      Task<string> FetchStreamer();
      Task<string> FetchInitialData();
   }
  
   public interface ICommunityStateAPIConsole {
      void MockSendMessage(string viewerName, string message);
   }
}
