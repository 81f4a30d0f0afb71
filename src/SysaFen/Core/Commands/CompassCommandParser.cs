/*
 * Turns a single-digit message into a CompassCommand and passes it to the command manager. The
 * digits are laid out as on a numeric keypad, with 8 up, 2 down, 4 left and 6 right, and the
 * corners 7, 9, 1 and 3 give the diagonals.
 */
using System;

namespace SysaFen.Core.Commands
{   
    /// <summary>
    /// This parser turns the following commands into CompassCommands:
    /// - `2` Aim South
    /// - `8` Aim North 
    /// - `4` Aim West
    /// - `6` Aim East 
    /// - `1` Aim South West
    /// - `9` Aim North East
    /// - `7` Aim North West 
    /// - `3` Aim South East 
    /// </summary>
    public class CompassCommandParser : AbstractCommandParser
    {
        public override void ParseCommand(string nickName, string message)
        {
            CompassCommand command = new CompassCommand();

            bool validCommand = true;

            // Lowercasing has no effect on digits. It only means the message must not be null.
            switch (message.ToLower())
            {
                case "8":
                    command.direction = CompassCommand.CompassDirection.N;
                    break;
                case "2":
                    command.direction = CompassCommand.CompassDirection.S;
                    break;
                case "4":
                    command.direction = CompassCommand.CompassDirection.W;
                    break;
                case "6":
                    command.direction = CompassCommand.CompassDirection.E;
                    break;
                case "7":
                    command.direction = CompassCommand.CompassDirection.NW;
                    break;
                case "9":
                    command.direction = CompassCommand.CompassDirection.NE;
                    break;
                case "1":
                    command.direction = CompassCommand.CompassDirection.SW;
                    break;
                case "3":
                    command.direction = CompassCommand.CompassDirection.SE;
                    break;
                // Any other text, including multi-digit input such as "88", produces no command.
                default:
                    validCommand = false;
                    break;
            }

            // The nick name is copied only for valid input, and it may be null when the sender is
            // unknown.
            if (validCommand)
            {
                command.NickName = nickName;
                NewCommand(command);
            }
        }
    }
}
