/*
 * Player-based chat delegate; the same-named one in StreamChatUtil takes a nickname string
 * instead.
 */
namespace SysaFen.Core.PlayerManagement {
   
   public delegate void ChatMessageHandler(IStreamPlayer player, string message);
}
