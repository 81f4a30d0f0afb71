using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public static class Utilities
    {
        /// <summary>
        /// Shuffles an array. This method works inplace.
        /// </summary>
        /// <param name="array"></param>
        public static void Shuffle(this object[] array)
        {
            // Knuth shuffle algorithm
            for (int t = array.Length - 1; t >= 1; t--)
            {
                // The range includes t, since the int overload's upper bound is exclusive. This
                // lets an element stay where it is, which keeps every ordering equally likely.
                int r = Random.Range(0, t + 1);
                object tmp = array[t];
                array[t] = array[r];
                array[r] = tmp;
            }
        }
    }
}
