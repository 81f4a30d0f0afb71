/*
 * Contract for one stream viewer acting as a player: nickname, writable group, last activity, chat
 * and command events, and Poke. User info, avatar and roles each come as a callback overload
 * returning bool and as a Task overload.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using UnityEngine;

using Microsoft.Mixer;
using SysaFen.Core.StreamAPIUtil;


namespace SysaFen.Core.PlayerManagement {
   public interface IStreamPlayer {

      string NickName { get; }
      
      string Group { get; set; }
      
      float LastActivity { get; }
      
      /// <summary>
      /// Inside this namespace, these handler names resolve to the PlayerManagement delegates, so
      /// subscribers receive the player along with each message or command.
      /// </summary>
      event ChatMessageHandler OnChatMessage;
   
      event ArrowCommandHandler OnArrowCommand;
      event CompassCommandHandler OnCompassCommand;
      event CoordinateCommandHandler OnCoordinateCommand;

      void Poke();

      /// <summary>
      /// Takes the player-aware CommandHandler from PlayerManagement, not the command-only one in
      /// Core.Commands.
      /// </summary>
      void RegisterCommandListener<T>(CommandHandler listener) where T: Core.Commands.AbstractCommandParser;

      void UnregisterCommandListener<T>(CommandHandler listener) where T: Core.Commands.AbstractCommandParser;
   
      bool GetUserInfo(UserInfoCallback callback);

      Task<Core.StreamAPIUtil.UserInfo> GetUserInfo();

      bool GetAvatarRaw(AvatarCallback callback);

      Task<WebRequestTextureResponse> GetAvatarRaw();

      bool GetRoles(RolesCallback callback);

      Task<IList<string>> GetRoles();
   }
}
