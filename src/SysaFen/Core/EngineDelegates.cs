namespace SysaFen.Core {

   public delegate void OnDestroyedDelegate();
   public delegate void OnInitializedDelegate();
   /// <summary>
   /// elapsed is the engine time since start, on the clock of IEngineHelper.Time.
   /// </summary>
   public delegate void OnUpdateDelegate(float elapsed);
   /// <summary>
   /// timerId tells apart several timers that share a single handler.
   /// </summary>
   public delegate void TimerDelegate(int timerId);
   public delegate void WebRequestResponseDelegate(WebRequestResponse response);
   public delegate void WebRequestTextureResponseDelegate(WebRequestTextureResponse response);
}
