namespace SysaFen.Core {

   /// <summary>
   /// Receives elapsed, the time since the previous update.
   /// </summary>
   internal interface IUpdateable {

      void Update(float elapsed);
   }
}
