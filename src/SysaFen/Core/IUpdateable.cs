namespace SysaFen.Core {

   /// <summary>
   /// Receives elapsed, the engine time since start, on the clock of IEngineHelper.Time.
   /// </summary>
   internal interface IUpdateable {

      void Update(float elapsed);
   }
}
