/*
 * Static store for stream-wide counts and the set of active characters, read whenever a statistics
 * snapshot is built. StreamStatus overwrites the counts through the Update methods. Callers
 * register and remove characters, and CycleStatistic and StartEndStatistic read both to build
 * snapshots.
 */
using Newtonsoft.Json.Linq;
using SysaFen.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class GameStatistics : MonoBehaviour
    {
        public static int ViewerCount { get; private set; } = 0;
        public static int FollowerCount { get; private set; } = 0;
        public static int SubscriberCount { get; private set; } = 0;

        /// <summary>
        /// A character added twice is held only once, and removing one that is absent does nothing.
        /// </summary>
        private static HashSet<CharacterManager> characters = new HashSet<CharacterManager>();

        public static void UpdateFollowerCount(int numFollowers)
        {
            FollowerCount = numFollowers;
        }

        public static void UpdateSubscriberCount(int numSubscribers)
        {
            SubscriberCount = numSubscribers;
        }

        public static void UpdateViewerCount(int numViewers)
        {
            ViewerCount = numViewers;
        }

        public static void AddCharacter(CharacterManager character)
        {
            if (!characters.Contains(character))
            {
                characters.Add(character);
            }
        }

        public static void RemoveCharacter(CharacterManager character)
        {
            if (characters.Contains(character))
            {
                characters.Remove(character);
            }
        }

        /// <summary>
        /// Returns a new list, so callers can iterate over it while characters join or leave.
        /// </summary>
        public static List<CharacterManager> GetCharacterStats()
        {
            return characters.ToList();
        }

        public static CycleStatistic GetCurrentCycleStatistic()
        {
            return CycleStatistic.GetCurrent();
        }

        /// <summary>
        /// Start and end statistics are both snapshots taken at the moment of the call.
        /// </summary>
        public static StartEndStatistic GetStartStatistic()
        {
            return StartEndStatistic.GetCurrent();
        }

        public static StartEndStatistic GetEndStatistic()
        {
            return StartEndStatistic.GetCurrent();
        }
    }
}
