/*
 * A command value holding the sender's nickname, a coordinate pair and whether that pair is in
 * screen space.
 */
namespace SysaFen.Core.Commands
{
    public struct CoordinateCommand : ICommand
    {
        #region ICommand

        public string NickName { get; set; }

        #endregion ICommand
        public Coordinates coordinates;
        public bool isScreenSpace;
    }
}
