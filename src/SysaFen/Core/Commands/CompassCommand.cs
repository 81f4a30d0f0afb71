/*
 * A command value carrying the sender's nickname and one of eight compass directions, four
 * cardinal and four intercardinal.
 */
namespace SysaFen.Core.Commands
{
    public struct CompassCommand : ICommand
    {
        #region ICommand

        public string NickName { get; set; }

        #endregion ICommand

        public enum CompassDirection
        {
            N,
            S,
            W,
            E,
            NE,
            NW,
            SE,
            SW
        }

        public CompassDirection direction;
    }
}
