/*
 * Lets the core run on a game engine without depending on it directly. It covers a per-frame
 * update event, logging, HTTP requests for text or textures, a clock, and an awaitable delay. Each
 * request comes in two forms, one with a callback and one returning a task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using UnityEngine;
using UnityEngine.Networking;

namespace SysaFen.Core {
   public interface IEngineHelper {

      /// <summary>
      /// MelraVia.Initialize subscribes to this event and fans each tick out to its updateable
      /// modules.
      /// </summary>
      event OnUpdateDelegate OnUpdate;

      #region System Funtions

      void Log(object message);

      void LogWarning(object message);
      
      void LogError(object message);

      void MakeWebRequest(
         string url, 
         Dictionary<string,string> headers, 
         string method, 
         string body, 
         WebRequestResponseDelegate callback
      );

      /// <summary>
      /// This overload returns a task that completes with the response, instead of taking a
      /// callback; defaults give a GET with no headers and no body.
      /// </summary>
      Task<WebRequestResponse> MakeWebRequest(string url, Dictionary<string,string> headers = null, string method = "GET", string body = null);

      void MakeWebRequestTexture(
         string url, 
         Dictionary<string,string> headers, 
         string method, 
         string body,
         WebRequestTextureResponseDelegate callback
      );

      Task<WebRequestTextureResponse> MakeWebRequestTexture(string url, Dictionary<string,string> headers = null, string method = "GET", string body = null);

      /// <summary>
      /// UnityEngineHelper returns UnityEngine.Time.time here, the seconds since the game started.
      /// </summary>
      float Time { get; }

      Task WaitForSeconds(float seconds);
      #endregion
   }
}
