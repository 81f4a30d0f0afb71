namespace SysaFen.Core.Commands
{
    /// <summary>
    /// A map or screen position carried by a CoordinateCommand.
    /// </summary>
    public struct Coordinates
    {
        public float x;
        public float y;

        public Coordinates(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
