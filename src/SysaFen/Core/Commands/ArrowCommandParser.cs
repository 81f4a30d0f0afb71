/*
 * Turns a single-key message into an ArrowCommand and passes it to the command manager. Keys that
 * are not recognised produce nothing.
 */
using System;

namespace SysaFen.Core.Commands
{
    /// <summary>
    /// This parser turns the following commands into ArrowCommands:
    /// - `w` Up Arrow
    /// - `s` Down Arrow 
    /// - `a` Left Arrow
    /// - `d` Right Arrow 
    /// - `x` X 
    /// - `y` Y 
    /// </summary>
    public class ArrowCommandParser : AbstractCommandParser
    {
        public override void ParseCommand(string nickName, string message)
        {
            ArrowCommand command = new ArrowCommand();

            bool validCommand = true;
            // The message is lowercased, so "W" and "w" both give Up. A null message would throw
            // here, because ToLower is called on it.
            switch (message.ToLower())
            {
                case "w":
                    command.direction = ArrowCommand.ArrowDirection.Up;
                    break;
                case "s":
                    command.direction = ArrowCommand.ArrowDirection.Down;
                    break;
                case "a":
                    command.direction = ArrowCommand.ArrowDirection.Left;
                    break;
                case "d":
                    command.direction = ArrowCommand.ArrowDirection.Right;
                    break;
                // The key "x" gives the enum value A and "y" gives B, so a listener sees A or B,
                // not X or Y.
                case "x":
                    command.direction = ArrowCommand.ArrowDirection.A;
                    break;
                case "y":
                    command.direction = ArrowCommand.ArrowDirection.B;
                    break;
                default:
                    validCommand = false;
                    break;
            }

            // For unknown text no command is emitted, and other registered parsers still get their
            // own chance at the same message.
            if ( validCommand )
            {
                command.NickName = nickName;
                NewCommand(command);
            }
        }
    }

    /// <summary>
    /// Because this is a struct, each command is boxed when it is passed as ICommand, and each
    /// listener gets that boxed copy.
    /// </summary>
    public struct ArrowCommand : ICommand
    {
        public string NickName { get; set; }
        public ArrowDirection direction;

        public enum ArrowDirection
        {
            Up,
            Down,
            Left,
            Right,
            A,
            B
        }
    }
}
