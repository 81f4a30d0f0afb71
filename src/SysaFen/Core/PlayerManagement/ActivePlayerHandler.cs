/*
 * Delegate type for callbacks that receive one IStreamPlayer.
 */
namespace SysaFen.Core.PlayerManagement {
   
   public delegate void ActivePlayerHandler(IStreamPlayer player);
}
