/*
 * Loads the town's starting state from the community state, then keeps it current. Start awaits
 * the streamer and then the initial data, feeds every viewer through StreamStatus.UpdateViewer,
 * and hands the viewer count plus the subscribers and moderators to SocietyManagement. Only then
 * does it attach the update and message handlers, so live events never reach SocietyManagement
 * before its Init. After that, each update or chat message is turned into a Viewer and passed on,
 * and OnDestroy detaches the handlers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Starts the town: takes the chosen community state, loads the streamer and the initial
    /// stream data into the stream status, gives characters to subscribers and moderators, then
    /// turns viewer updates and messages into characters and commands.
    /// </summary>
    public class Game : Singleton<Game>
    {
        [SerializeField]
        private CommunityStateInit communityStateInit;

        private ICommunityStateAPI communityState;

        public StreamStatus StreamStatus { get; } = new StreamStatus();

        /// <summary>
        /// UTC time at which the town finished starting.
        /// </summary>
        public DateTime InitializedTime { get; private set; }
        public bool IsInitialized { get; private set; }

        public event Action Initialized = () => { };
        public event Action Quit = () => { };

        /// <summary>
        /// Async void: a thrown exception, such as a failed fetch or a missing count, ends Start
        /// before the handlers are attached, leaving IsInitialized false and Initialized never
        /// raised.
        /// </summary>
        private async void Start()
        {
            communityState = communityStateInit.CommunityState;

            var streamer = JsonConvert.DeserializeObject<CommunityStateViewer>(await communityState.FetchStreamer());
            // Only the streamer is built with isStreamer true; every initial viewer below uses
            // false.
            StreamStatus.UpdateViewer(ToViewer(streamer, true));

            JObject initialData = JObject.Parse(await communityState.FetchInitialData());
            // Kept in a local because SocietyManagement.Init needs it too.
            int viewerCount = (int)initialData["viewerCount"];
            StreamStatus.UpdateViewerCount(viewerCount);
            StreamStatus.UpdateFollowerCount((int)initialData["followerCount"]);
            StreamStatus.UpdateSubscriberCount((int)initialData["subscriberCount"]);

            var subsAndMods = new List<Viewer>();
            foreach (var initialViewer in initialData["viewers"].ToObject<List<CommunityStateViewer>>())
            {
                // Known viewers, such as the streamer, keep their stored instance.
                Viewer viewer = StreamStatus.UpdateViewer(ToViewer(initialViewer, false)) ?? StreamStatus.Viewers[initialViewer.id];
                // Only subscribers and moderators are collected; every other viewer still enters
                // StreamStatus through the update above.
                if (viewer.IsSubscriber || viewer.IsModerator)
                {
                    subsAndMods.Add(viewer);
                }
            }
            SocietyManagement.Instance.Init(viewerCount, subsAndMods.ToArray());

            communityState.OnViewerUpdate += HandleViewerUpdate;
            communityState.OnViewerMessage += HandleViewerMessage;

            InitializedTime = DateTime.UtcNow;
            // Set before Initialized is raised, so its handlers already see the town as started.
            IsInitialized = true;
            Debug.Log("[Game] Initialized with " + StreamStatus.Viewers.Count + " viewers");
            Initialized();
        }

        private void OnDestroy()
        {
            // Null when the object is destroyed before Start runs; detaching handlers that were
            // never attached, as while Start is still awaiting, does nothing.
            if (communityState != null)
            {
                communityState.OnViewerUpdate -= HandleViewerUpdate;
                communityState.OnViewerMessage -= HandleViewerMessage;
            }
        }

        private void OnApplicationQuit()
        {
            Quit();
        }

        private void HandleViewerUpdate(string json)
        {
            var communityViewer = JsonConvert.DeserializeObject<CommunityStateViewer>(json);
            // Null when a known viewer did not change.
            Viewer viewer = StreamStatus.UpdateViewer(ToViewer(communityViewer, false));
            SocietyManagement.Instance.HandleViewerUpdate(viewer);
        }

        private void HandleViewerMessage(string viewerId, string message)
        {
            // Messages are forwarded only for viewers already in StreamStatus, whether loaded at
            // start or added by an update.
            if (StreamStatus.Viewers.TryGetValue(viewerId, out Viewer viewer))
            {
                SocietyManagement.Instance.HandleViewerUpdate(viewer, message);
            }
            else
            {
                Debug.LogWarning("[Game] Message from unknown viewer " + viewerId);
            }
        }

        /// <summary>
        /// The community state gives times in unix seconds.
        /// </summary>
        private static Viewer ToViewer(CommunityStateViewer viewer, bool isStreamer)
        {
            return new Viewer(
                viewer.id,
                viewer.nickname,
                viewer.avatar,
                ToDateTime(viewer.followedAt),
                ToDateTime(viewer.subscribedAt),
                ToDateTime(viewer.moderatorAt),
                ToDateTime(viewer.bannedAt),
                ToDateTime(viewer.firstActionAt),
                viewer.monthSubscribed,
                viewer.subscriptionTier,
                isStreamer);
        }

        private static DateTime? ToDateTime(long? unixSeconds)
        {
            // Null stays null; a value counts seconds from the unix epoch in UTC, so 90 becomes
            // one minute thirty seconds past it.
            return unixSeconds.HasValue ? DateTimeOffset.FromUnixTimeSeconds(unixSeconds.Value).UtcDateTime : (DateTime?)null;
        }
    }
}
