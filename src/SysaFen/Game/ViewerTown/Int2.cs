using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// A cell of the district grid. Grid y maps to world Z. A class, so an Int2[] can be passed
    /// where an object[] is expected; equality is by value, so cells work as dictionary keys.
    /// </summary>
    public class Int2
    {
        public static Int2 one => new Int2(1, 1);
        public static Int2 forward => new Int2(0, 1);
        public static Int2 right => new Int2(1, 0);
        public static Int2 back => new Int2(0, -1);
        public static Int2 left => new Int2(-1, 0);

        public readonly int x;
        public readonly int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Int2 operator +(Int2 a, Int2 b)
        {
            return new Int2(a.x + b.x, a.y + b.y);
        }

        public static Int2 operator -(Int2 a, Int2 b)
        {
            return new Int2(a.x - b.x, a.y - b.y);
        }

        public Vector3 ToVector3XZ()
        {
            return new Vector3(x, 0f, y);
        }

        public override bool Equals(object obj)
        {
            return obj is Int2 other && other.x == x && other.y == y;
        }

        public override int GetHashCode()
        {
            return x * 397 ^ y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
