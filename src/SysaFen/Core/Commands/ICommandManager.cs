/*
 * Contract for command handling: typed events for coordinate, arrow and compass commands,
 * registering parsers and listeners by parser type, and setting the interaction mode.
 */
using UnityEngine;

namespace SysaFen.Core.Commands {
   /// <summary>
   /// This CommandHandler takes only the command; the same-named delegate in PlayerManagement also
   /// passes the player.
   /// </summary>
   public delegate void CommandHandler(ICommand command);

   public interface ICommandManager {

      event CoordinateCommandHandler OnCoordinateCommand;
      event ArrowCommandHandler OnArrowCommand;
      event CompassCommandHandler OnCompassCommand;

      /// <summary>
      /// Parser registration requires new() and listener registration does not, so only parser
      /// types need a parameterless constructor.
      /// </summary>
      void RegisterCommandParser<T>() where T : AbstractCommandParser, new();

      void UnregisterCommandParser<T>() where T : AbstractCommandParser, new();

      void RegisterCommandListener<T>(CommandHandler listener) where T : AbstractCommandParser;

      void UnregisterCommandListener<T>(CommandHandler listener) where T : AbstractCommandParser;

      void SetInteractionMode(Core.InteractiveUtil.InteractiveMode mode);
   }
}
