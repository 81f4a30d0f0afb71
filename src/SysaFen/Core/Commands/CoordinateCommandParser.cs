/*
 * Turns a chat message into a CoordinateCommand when the message begins with a coordinate pair.
 * World-coordinate patterns are tried first and the screen-space pattern last. The first match
 * wins, and a message matching none produces no command.
 */
using System.Text.RegularExpressions;

namespace SysaFen.Core.Commands
{
    public class CoordinateCommandParser : AbstractCommandParser
    {
        /// <summary>
        /// Order matters here. The four-digit form is tried first, so "1234,5" reads as x 12, y 34
        /// and the trailing ",5" is ignored. Messages such as "5,7" or "123 45" fall through to the
        /// second pattern.
        /// </summary>
        private Regex[] coordinatesRE =
        {
            new Regex(@"^(\d\d)(\d\d)"), // Backwards compatibility
            new Regex(@"^(\d{1,3})[,;\.:/ -]+(\d{1,3})") // X/Y normal
        };
        private Regex screenCoordinatesRE = new Regex(@"^s(\d{4}),(\d{4})"); // Screen space coordinates (ie s4000,4000). Divide by 100
        public override void ParseCommand(string nickName, string message)
        {
            foreach(Regex regex in coordinatesRE)
            {
                Match match = regex.Match(message);
                if (match.Success)
                {
                    float x = float.Parse(match.Groups[1].Value);
                    float y = float.Parse(match.Groups[2].Value);
                    CoordinateCommand command = new CoordinateCommand()
                    {
                        NickName = nickName,
                        coordinates = new Coordinates(x, y),
                        isScreenSpace = false
                    };
                    NewCommand(command);
                    return;
                }
            }
            Match screenCoordinatesMatch = screenCoordinatesRE.Match(message);
            if (screenCoordinatesMatch.Success)
            {
                // Example: "s4000,2550" yields screen coordinates 40 and 25.5; exactly four digits
                // are required on each side.
                float x = float.Parse(screenCoordinatesMatch.Groups[1].Value) / 100f;
                float y = float.Parse(screenCoordinatesMatch.Groups[2].Value) / 100f;
                CoordinateCommand command = new CoordinateCommand()
                {
                    NickName = nickName,
                    coordinates = new Coordinates(x, y),
                    isScreenSpace = true
                };
                NewCommand(command);
                return;
            }
        }
    }
}
