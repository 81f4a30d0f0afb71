/*
 * Chat contract: OnChatMessage delivers a nickname and text, SendChatMessage returns a bool, and
 * handlers can register for raw message strings.
 */
using UnityEngine;

namespace SysaFen.Core.StreamChatUtil {
   public delegate void ChatRawMessageHandler(string message);
   public delegate void ChatMessageHandler(string nickName, string message);

   public interface IStreamChat {

      event ChatMessageHandler OnChatMessage;

      bool SendChatMessage(string message);

      void RegisterRawMessageHandler(ChatRawMessageHandler handler);

      void UnregisterRawMessageHandler(ChatRawMessageHandler handler);
   }
}
