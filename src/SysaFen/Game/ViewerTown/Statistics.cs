/*
 * Builds two snapshot types that StatisticsSender serialises for analytics. CycleStatistic
 * combines elapsed time and the viewer count with per-character totals from GameStatistics.
 * StartEndStatistic holds elapsed time and the viewer, follower and subscriber counts. Both copy
 * the values at the moment GetCurrent is called.
 */
using Newtonsoft.Json.Linq;
using SysaFen.Core;
using System;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// JObject.FromObject turns these public fields into the JSON that is sent, so renaming a field
    /// changes its key in the payload.
    /// </summary>
    public class CycleStatistic
    {
        /// <summary>
        /// Milliseconds since Game.Instance.InitializedTime, rounded to a whole number by
        /// Convert.ToInt32.
        /// </summary>
        public int duration;

        public int viewers;
        public int playingFollowers;
        public int playingSubscribers;
        public int playingModerators;
        /// <summary>
        /// All registered characters, including any without a Viewer.
        /// </summary>
        public int players;

        public int messages;
        public int waves;
        public int destinations;
        public int clickedOnCharacters;

        /// <summary>
        /// Not measured here: GetCurrent always leaves both at 0.
        /// </summary>
        public float cameraMovementIdleTime;
        public float cameraMovementStreamerTime;

        public static CycleStatistic GetCurrent()
        {
            var characters = GameStatistics.GetCharacterStats();

            CycleStatistic stat = new CycleStatistic()
            {
                duration = Convert.ToInt32((DateTime.UtcNow - Game.Instance.InitializedTime).TotalMilliseconds),
                viewers = GameStatistics.ViewerCount,
                players = characters.Count,
                cameraMovementIdleTime = 0f,
                cameraMovementStreamerTime = 0f,
                playingSubscribers = 0,
                playingFollowers = 0,
                waves = 0,
                messages = 0,
                destinations = 0,
                clickedOnCharacters = 0,
            };

            // Characters with no Viewer add to players but to no other count. Two followers, one
            // of whom is also a moderator, give playingFollowers 2 and playingModerators 1.
            foreach (var character in characters)
            {
                if (character.Viewer != null)
                {
                    stat.playingFollowers += character.Viewer.IsFollower ? 1 : 0;
                    stat.playingSubscribers += character.Viewer.IsSubscriber ? 1 : 0;
                    stat.playingModerators += character.Viewer.IsModerator ? 1 : 0;

                    stat.waves += character.Statistics.Waves;
                    stat.messages += character.Statistics.Messages;
                    stat.destinations += character.Statistics.Destinations;
                    stat.clickedOnCharacters += character.Statistics.ClickedOn;
                }

            }
            return stat;
        }

        /// <summary>
        /// The verbatim string keeps the source indentation, so each field line after the header
        /// starts with those spaces.
        /// </summary>
        public override string ToString()
        {
            return $@"== STATISTIC ==
                duration: {duration}
                viewers: {viewers}
                players: {players}
                playingFollowers: {playingFollowers}
                playingSubscribers: {playingSubscribers}
                playingModerators: {playingModerators}
                messages: {messages}
                waves: {waves}
                destinations: {destinations}
                clickedOnCharacters: {clickedOnCharacters}
                cameraMovementIdleTime: {cameraMovementIdleTime}
                cameraMovementStreamerTime: {cameraMovementStreamerTime}";
        }
    }

    /// <summary>
    /// Smaller snapshot, used for both the start and the end event.
    /// </summary>
    public class StartEndStatistic
    {
        public int duration;
        public int viewers;
        public int followers;
        public int subscribers;

        /// <summary>
        /// The totals come from the counts last pushed to GameStatistics, not from the characters.
        /// </summary>
        public static StartEndStatistic GetCurrent()
        {
            return new StartEndStatistic()
            {
                duration = Convert.ToInt32((DateTime.UtcNow - Game.Instance.InitializedTime).TotalMilliseconds),
                viewers = GameStatistics.ViewerCount,
                followers = GameStatistics.FollowerCount,
                subscribers = GameStatistics.SubscriberCount,
            };
        }

        public override string ToString()
        {
            return $@"== STATISTIC ==
                duration: {duration}
                viewers: {viewers}
                followers: {followers}
                subscribers: {subscribers}";
        }
    }
}
