/*
 * Tracks the stream's viewers by Id, along with the latest viewer, follower and subscriber counts.
 * Each count is stored in GameStatistics before its event fires, so handlers that read
 * GameStatistics already see the new value. UpdateViewer merges incoming data into the stored
 * Viewer and raises ViewerJoined for a new Id or ViewerUpdated for a changed viewer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class StreamStatus
    {
        public Dictionary<string, Viewer> Viewers { get; private set; } = new Dictionary<string, Viewer>();

        /// <summary>
        /// Each event starts with an empty handler, so Invoke never meets a null delegate.
        /// </summary>
        public event System.Action<int> ViewerCountUpdated = (a) => { };
        public event System.Action<int> FollowerCountUpdated = (a) => { };
        public event System.Action<int> SubscriberCountUpdated = (a) => { };

        public event System.Action<Viewer> ViewerJoined = (a) => { };
        public event System.Action<Viewer> ViewerUpdated = (a) => { };

        public void UpdateViewerCount(int numViewers)
        {
            GameStatistics.UpdateViewerCount(numViewers);
            ViewerCountUpdated.Invoke(numViewers);
        }

        public void UpdateFollowerCount(int numFollowers)
        {
            GameStatistics.UpdateFollowerCount(numFollowers);
            FollowerCountUpdated.Invoke(numFollowers);
        }

        public void UpdateSubscriberCount(int numSubscribers)
        {
            GameStatistics.UpdateSubscriberCount(numSubscribers);
            SubscriberCountUpdated.Invoke(numSubscribers);
        }

        /// <summary>
        /// Returns the stored instance when it changed and the passed viewer when its Id was new.
        /// It returns null when a known viewer brought no change.
        /// </summary>
        public Viewer UpdateViewer(Viewer viewer)
        {
            if (Viewers.ContainsKey(viewer.Id))
            {
                Viewer updatedViewer = Viewers[viewer.Id];
                // The non-short-circuit | runs every Update call, so all fields are merged even
                // after one returns true; with || the later fields would be skipped.
                if (
                    updatedViewer.UpdateAvatarUrl(viewer.AvatarUrl) |
                    updatedViewer.UpdateFollowedAt(viewer.FollowedAt) |
                    updatedViewer.UpdateSubscribedAt(viewer.SubscribedAt) |
                    updatedViewer.UpdateModeratorAt(viewer.ModeratorAt) |
                    updatedViewer.UpdateBannedAt(viewer.BannedAt) |
                    updatedViewer.UpdateFirstActionAt(viewer.FirstActionAt) |
                    updatedViewer.UpdateNumOfMonthSubscribed(viewer.NumOfMonthSubscribed) |
                    updatedViewer.UpdateSubscriptionTier(viewer.SubscriptionTier)
                    )
                {
                    ViewerUpdated.Invoke(updatedViewer);
                    return updatedViewer;
                }
            }
            else
            {
                return AddViewer(viewer);
            }
            return null;
        }

        private Viewer AddViewer(Viewer viewer)
        {
            // Reached only for an Id not yet in Viewers, so Add never meets a duplicate key.
            Viewers.Add(viewer.Id, viewer);
            ViewerJoined.Invoke(viewer);
            return viewer;
        }

        /// <summary>
        /// Lists the counts from GameStatistics first, then one Print line per viewer.
        /// </summary>
        public string PrintCurrentStatus()
        {
            string result = "";
            result += $"Viewer: {GameStatistics.ViewerCount}\nFollowers: {GameStatistics.FollowerCount}\nSubscribers: {GameStatistics.SubscriberCount}\n";
            foreach (var viewer in Viewers)
            {
                result += $"{viewer.Value.Print()}\n";
            }
            return result;
        }
    }
}
