/*
 * Keeps one static map from grid cells to the street part on each cell, shared by every
 * StreetPart, which checks neighbours before spawning and swaps entries when it replaces a tile.
 * IsBuildingAllowed is a global switch that parts read before extending.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class StreetGrid
    {
        public static Dictionary<(int, int), StreetPart> partGrid = new Dictionary<(int, int), StreetPart>();

        public static bool IsBuildingAllowed = true;

        /// <summary>
        /// Returns false and keeps the existing part when the cell is taken, so a replacement must
        /// be removed before it is added.
        /// </summary>
        public static bool AddToGrid((int, int) pos, StreetPart part)
        {
            if (partGrid.ContainsKey(pos))
            {
                return false;
            }
            else
            {
                partGrid.Add(pos, part);
                return true;
            }
        }

        public static StreetPart GetGridPos((int, int) pos)
        {
            if (partGrid.ContainsKey(pos))
                return partGrid[pos];
            else
                return null;
        }

        public static void RemoveFromGrid(int xPos, int yPos)
        {
            if (partGrid.ContainsKey((xPos, yPos)))
            {
                partGrid.Remove((xPos, yPos));
            }              
        }
    }
}
