/*
 * Player management contract: delegates that pair an IStreamPlayer with a command, and an
 * interface whose events report new, active and inactive players and chat messages. It also lists
 * current players, resets, and sets the interaction mode.
 */
using System.Collections.Generic;
using System.Numerics;

using UnityEngine;

namespace SysaFen.Core.PlayerManagement {
   /// <summary>
   /// These share names with the delegates in SysaFen.Core.Commands but add the player, so code
   /// that imports both namespaces must qualify them.
   /// </summary>
   public delegate void ArrowCommandHandler(IStreamPlayer player, Core.Commands.ArrowCommand command);
   public delegate void CommandHandler(IStreamPlayer player, Core.Commands.ICommand command);
   public delegate void CoordinateCommandHandler(IStreamPlayer player, Core.Commands.CoordinateCommand command);
   public delegate void CompassCommandHandler(IStreamPlayer player, Core.Commands.CompassCommand command) ;
   public delegate void NewPlayerHandler(IStreamPlayer player);

   public interface IPlayerManager {

      event NewPlayerHandler OnNewPlayer;
      event ActivePlayerHandler OnActivePlayer;
      event InactivePlayerHandler OnInactivePlayer;
      event ChatMessageHandler OnChatMessage;

      IList<IStreamPlayer> GetCurrentPlayers();

      void Reset();

      void SetInteractionMode(Core.InteractiveUtil.InteractiveMode mode);
   }
}
