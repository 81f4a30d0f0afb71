/*
 * Tracks a Twitch channel's viewers for a community-state consumer, building viewer records from
 * Helix API calls and from raw IRC chat lines and reporting them as JSON strings. Setup runs in
 * Awake and loads the channel id and the request headers that every web request reuses.
 * FetchStreamer and FetchInitialData seed the shared viewerPool with the streamer, subscribers and
 * moderators. Start hooks HandleRawChat into stream chat, and each chat, sub or gift line resolves
 * its viewer through GetViewer (pool first, API on a miss) before OnViewerUpdate or
 * OnViewerMessage fires. Non-200 responses throw from CheckTwitchResponse, and most callers log
 * the error and fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SysaFen.Core;
using SysaFen.Core.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SysaFen.Game.ViewerTown {
    public class CommunityStateTwitch : MonoBehaviour, ICommunityStateAPI, ICommunityStateAPIConsole {
        /// <summary>
        /// Both events start with an empty delegate, so Invoke is safe even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<string> OnViewerUpdate = delegate { };
        public event Action<string, string> OnViewerMessage = delegate { };

        /// <summary>
        /// Twitch user id of the channel, used as broadcaster_id/to_id in queries and as the
        /// streamer's key in viewerPool.
        /// </summary>
        protected string streamerUserId;
        /// <summary>
        /// Built once in Setup and passed to every MakeWebRequest; it is null until Awake has run.
        /// </summary>
        private Dictionary<string, string> twitchHeaders;

        /// <summary>
        /// Every HTTP request goes through this helper, and a subclass can override the getter to
        /// supply another.
        /// </summary>
        protected virtual IEngineHelper EngineHelper { get => MelraVia.EngineHelper; }

        /// <summary>
        /// Cache of viewer records keyed by Twitch user id. Handlers mutate the cached objects in
        /// place, so later lookups see updated fields; entries are never removed.
        /// </summary>
        private Dictionary<string, CommunityStateViewer> viewerPool = new Dictionary<string, CommunityStateViewer>();

        protected virtual void Setup() {
            TwitchConfig config = MelraVia.ConfigRegistry.GetConfig<TwitchConfig>();
            streamerUserId = config.UserId;
            twitchHeaders = new Dictionary<string, string> {
                {"Authorization", "Bearer " + config.OAuthToken},
                {"Client-Id", "YOUR_TWITCH_CLIENT_ID"},
            };
        }

        private void Awake() {
            Setup();
        }

        /// <summary>
        /// If the core is already initialized the handler is attached at once; otherwise attaching
        /// is deferred to OnInitialized.
        /// </summary>
        private void Start() {
            if (MelraVia.IsInitialized) {
                MelraVia.StreamChat.RegisterRawMessageHandler(HandleRawChat);
            } else {
                MelraVia.OnInitialized += () => {
                    // Detaching first keeps the handler from being attached twice if OnInitialized
                    // fires more than once, assuming Unregister removes an existing registration.
                    MelraVia.StreamChat.UnregisterRawMessageHandler(HandleRawChat);
                    MelraVia.StreamChat.RegisterRawMessageHandler(HandleRawChat);
                };
            }
        }

        /// <summary>
        /// StreamChat may be null by the time this component is destroyed, so it is checked before
        /// detaching.
        /// </summary>
        private void OnDestroy() {
            if (MelraVia.StreamChat != null) {
                MelraVia.StreamChat.UnregisterRawMessageHandler(HandleRawChat);
            }
        }

        /// <summary>
        /// On any failure the method stores a placeholder record (nickname "Streamer", no avatar)
        /// instead of throwing. Either way the streamer is cached, so later GetViewer calls for
        /// this id make no request.
        /// </summary>
        public async Task<string> FetchStreamer() {
            CommunityStateViewer streamer;
            try {
                streamer = await FetchChannelViewer(streamerUserId);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to fetch streamer: " + e.Message);
                Debug.LogException(e);
                streamer = new CommunityStateViewer {
                    id = streamerUserId,
                    nickname = "Streamer",
                    avatar = null,
                    followedAt = null,
                    subscribedAt = null
                };
            }
            // Because the streamer is cached here, FetchInitialChannelViewers finds it already
            // present and skips the duplicate warning for this id only.
            viewerPool[streamerUserId] = streamer;
            return JsonConvert.SerializeObject(streamer);
        }

        /// <summary>
        /// The viewer list and the stream counts are fetched independently, and each has its own
        /// fallback, so a failure in one still returns the other.
        /// </summary>
        public async Task<string> FetchInitialData() {
            List<CommunityStateViewer> initialViewers;
            try {
                initialViewers = await FetchInitialChannelViewers(streamerUserId);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to fetch initial state viewers: " + e.Message);
                Debug.LogException(e);
                initialViewers = new List<CommunityStateViewer>();
            }

            StreamData streamData;
            try {
                streamData = await FetchStreamData(streamerUserId);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to fetch initial state streamData: " + e.Message);
                Debug.LogException(e);
                streamData = new StreamData {
                    followerCount = 0,
                    viewerCount = 0
                };
            }
            JObject state = new JObject {
                { "viewerCount", streamData.viewerCount },
                { "followerCount", streamData.followerCount },
                { "subscriberCount",
                    initialViewers.Sum((t) => t.subscriptionTier == null ? 0 : 1) },
                { "viewers", JArray.FromObject(initialViewers) }
            };
            return state.ToString();
        }

        public void MockSendMessage(string viewerName, string message) {
        }

        private void HandleRawChat(string rawMessage) {
            string tagRegEx = @"@([^ ]*) ([^ ]+) ([^ ]+) ([^ ]+) ?([ \S]*)";
            Match rawDataParts = Regex.Match(rawMessage, tagRegEx);

            if (rawDataParts.Success) {
                string tags = rawDataParts.Groups[1].Value;
                string userName = rawDataParts.Groups[2].Value;
                string command = rawDataParts.Groups[3].Value;
                string channel = rawDataParts.Groups[4].Value;
                string message = rawDataParts.Groups[5].Value;
                // Keeps only the prefix text before the first '!'.
                userName = userName.Split('!')[0];
                if (message.Length > 0) {
                    // Drops the first character of the trailing parameter, so ":hi" becomes "hi".
                    // An empty remainder is left as is.
                    message = message.Substring(1);
                }

                // Each tag is split on '=', and the value is the text between the first and second
                // '='. A tag with no '=' gets an empty value, and a repeated key keeps its last
                // value.
                string[] tagArray = tags.Split(';');
                Dictionary<string, string> tagDict = new Dictionary<string, string>();
                foreach (string tag in tagArray) {
                    string[] parts = tag.Split('=');
                    string left = parts[0];
                    string right = parts.Length > 1 ? parts[1] : string.Empty;
                    tagDict[left] = right;
                }

                if (command == "PRIVMSG") {
                    HandleChat(userName, message, tagDict);
                } else if (command == "USERNOTICE") {
                    // The indexer throws KeyNotFoundException when a USERNOTICE has no msg-id tag,
                    // and that exception leaves this handler.
                    string msgId = tagDict["msg-id"];
                    // Any other msg-id is ignored.
                    if (msgId == "sub" || msgId == "resub") {
                        HandleSubscription(userName, message, tagDict);
                    } else if (msgId == "subgift" || msgId == "anonsubgift") {
                        HandleSubscriptionGift(userName, message, tagDict);
                    }
                }
            }
        }

        /// <summary>
        /// Not awaited by HandleRawChat, so the raw handler returns before the lookup finishes. The
        /// first message seen for a pooled viewer also announces the viewer through OnViewerUpdate.
        /// </summary>
        private async void HandleChat(
            string nickName,
            string message,
            Dictionary<string, string> tagDict) {
            CommunityStateViewer viewer;
            try {
                viewer = await GetViewer(tagDict["user-id"]);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to get viewer " +
                    nickName + " from chatmessage");
                Debug.LogException(e);
                return;
            }

            // A set firstActionAt means the viewer was already announced, so only the text is
            // forwarded.
            if (viewer.firstActionAt.HasValue) {
                OnViewerMessage.Invoke(viewer.id, message);
                return;
            }

            // A failed follower check is logged and the viewer is still announced, just without
            // followedAt.
            try {
                var followStatus = await GetFollowerStatus(viewer.id);
                if (followStatus.isFollower) {
                    viewer.followedAt = followStatus.followedAt.ToUnixTimeSeconds();
                }
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to check follower status");
                Debug.LogException(e);
            }

            // Set before the events fire, so the next message from this viewer takes the short
            // path above.
            viewer.firstActionAt = DateTimeOffset.Now.ToUnixTimeSeconds();
            OnViewerUpdate.Invoke(JsonConvert.SerializeObject(viewer));
            OnViewerMessage.Invoke(viewer.id, message);
        }

        /// <summary>
        /// Uses the sender's user-id. A months value that is missing or not a number leaves 0, and
        /// a missing plan leaves an empty tier.
        /// </summary>
        private async void HandleSubscription(
            string nickName,
            string message,
            Dictionary<string, string> tagDict
        ) {
            CommunityStateViewer viewer;
            try {
                viewer = await GetViewer(tagDict["user-id"]);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Error while getting user for subscription event");
                Debug.LogException(e);
                return;
            }

            int monthSubscribed = 0;
            try {
                // A missing key throws KeyNotFoundException and a non-numeric value throws
                // FormatException; both are caught and leave monthSubscribed at 0.
                monthSubscribed = Int32.Parse(tagDict["msg-param-cumulative-months"]);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to parse monthSubscribed");
                Debug.LogException(e);
            }

            string subscriptionTier = string.Empty;
            try {
                // On a missing key the tier stays string.Empty, which is non-null and so counts as
                // subscribed in the subscriberCount sum.
                subscriptionTier = tagDict["msg-param-sub-plan"];
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to parse subscription plan");
                Debug.LogException(e);
            }

            // Stores the local time the event arrived, not a start date from Twitch.
            viewer.subscribedAt = DateTimeOffset.Now.ToUnixTimeSeconds();
            viewer.monthSubscribed = monthSubscribed;
            viewer.subscriptionTier = subscriptionTier;
            OnViewerUpdate.Invoke(JsonConvert.SerializeObject(viewer));
        }

        /// <summary>
        /// Both subgift and anonsubgift arrive here. The record updated belongs to the recipient
        /// (msg-param-recipient-id), not the gifter, and the months come from msg-param-months.
        /// </summary>
        private async void HandleSubscriptionGift(
            string nickName,
            string message,
            Dictionary<string, string> tagDict
        ) {
            CommunityStateViewer viewer;
            try {
                viewer = await GetViewer(tagDict["msg-param-recipient-id"]);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Error while getting user for subscription event");
                Debug.LogException(e);
                return;
            }

            int monthSubscribed = 0;
            try {
                monthSubscribed = Int32.Parse(tagDict["msg-param-months"]);
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to parse monthSubscribed");
                Debug.LogException(e);
            }

            string subscriptionTier = string.Empty;
            try {
                subscriptionTier = tagDict["msg-param-sub-plan"];
            } catch (Exception e) {
                Debug.LogWarning("[CommunityStateTwitch] Failed to parse subscription plan");
                Debug.LogException(e);
            }

            viewer.subscribedAt = DateTimeOffset.Now.ToUnixTimeSeconds();
            viewer.monthSubscribed = monthSubscribed;
            viewer.subscriptionTier = subscriptionTier;
            OnViewerUpdate.Invoke(JsonConvert.SerializeObject(viewer));
        }

        /// <summary>
        /// A failed fetch throws before anything is cached, so the next lookup for the same id
        /// tries the API again.
        /// </summary>
        private async Task<CommunityStateViewer> GetViewer(string userId) {
            CommunityStateViewer viewer;
            if (!viewerPool.TryGetValue(userId, out viewer)) {
                viewer = await FetchChannelViewer(userId);
                viewerPool[userId] = viewer;
            }
            return viewer;
        }

        /// <summary>
        /// Asks for follows from userId to the streamer. Exactly one result (total == 1) counts as
        /// following, and its followed_at is returned; anything else returns (false, default).
        /// </summary>
        private async Task<(bool isFollower, DateTimeOffset followedAt)> GetFollowerStatus(string userId) {
            WebRequestResponse twitchResponse = await EngineHelper.MakeWebRequest(
                $"https://api.twitch.tv/helix/users/follows?from_id={userId}&to_id={streamerUserId}",
                twitchHeaders,
                WebRequestMethods.Http.Get
            );
            CheckTwitchResponse(twitchResponse);
            JObject json = JObject.Parse(twitchResponse.body);
            if ((int)json["total"] == 1) {
                return (true, (DateTimeOffset)json["data"][0]["followed_at"]);
            }

            return (false, default(DateTimeOffset));
        }

        /// <summary>
        /// Expects exactly one user. For zero results, a warning is logged and
        /// ViewerNotFoundException is thrown with the count, e.g. "results.Count=0".
        /// </summary>
        private async Task<CommunityStateViewer> FetchChannelViewer(string userId) {
            WebRequestResponse twitchResponse = await EngineHelper.MakeWebRequest(
                $"https://api.twitch.tv/helix/users?id={userId}",
                twitchHeaders,
                WebRequestMethods.Http.Get
            );

            CheckTwitchResponse(twitchResponse);
            JObject parsedResponse = JObject.Parse(twitchResponse.body);
            JArray results = (JArray)parsedResponse["data"];

            if (results.Count == 1) {
                return ParseViewer((JObject)results[0]);
            } else {
                Debug.LogWarning("[CommunityStateTwitch] User " + userId + " not found on twitch");
                throw new ViewerNotFoundException(
                    $"Viewer not found. results.Count={results.Count}");
            }
        }


        /// <summary>
        /// Sends ids in batches of 90. For example, 200 ids give requests for 90, 90 and 20 users.
        /// An empty list sends no request and returns an empty list. Ids Twitch does not return are
        /// simply absent.
        /// </summary>
        private async Task<List<CommunityStateViewer>> FetchChannelViewers(
            List<string> userIds) {
            List<CommunityStateViewer> channelViewers = new List<CommunityStateViewer>();
            //Twitch only allows querying of 100 channels at once via the API.
            // https://dev.twitch.tv/docs/api/reference#get-users
            for (int i = 0; i < userIds.Count; i += 90) {
                // Joining with "&id=" after the leading "id=" yields a query like
                // users?id=a&id=b&id=c.
                string queryIdString = string.Join(
                    "&id=",
                    userIds.GetRange(i, Mathf.Min(userIds.Count - i, 90))
                );

                WebRequestResponse twitchResponse = await EngineHelper.MakeWebRequest(
                    $"https://api.twitch.tv/helix/users?id={queryIdString}",
                    twitchHeaders,
                    WebRequestMethods.Http.Get
                );

                CheckTwitchResponse(twitchResponse);
                JObject parsedResponse = JObject.Parse(twitchResponse.body);
                JArray results = (JArray)parsedResponse["data"];

                foreach (JObject result in results) {
                    CommunityStateViewer viewer = ParseViewer(result);
                    channelViewers.Add(viewer);
                }
            }
            return channelViewers;
        }

        /// <summary>
        /// Maps the users-endpoint fields onto a record. The follow and subscription timestamps
        /// start null and are filled in by callers.
        /// </summary>
        private CommunityStateViewer ParseViewer(JObject user) {
            return new CommunityStateViewer {
                id = (string)user["id"],
                nickname = (string)user["display_name"],
                avatar = (string)user["profile_image_url"],
                followedAt = null,
                subscribedAt = null
            };
        }

        /// <summary>
        /// Pages through all subscribers and moderators of the streamer, merges their ids in a
        /// HashSet so someone who is both is fetched once, and loads their profiles. Each profile
        /// is cached unless already present, then tagged with a subscription tier or moderator
        /// time. Returns every pooled viewer, including the streamer and anyone cached earlier from
        /// chat.
        /// </summary>
        private async Task<List<CommunityStateViewer>> FetchInitialChannelViewers(string channelId) {
            JArray subscribers = await FetchMultiPage(
                $"https://api.twitch.tv/helix/subscriptions?broadcaster_id={streamerUserId}"
            );
            JArray moderators = await FetchMultiPage(
                $"https://api.twitch.tv/helix/moderation/moderators?broadcaster_id={streamerUserId}"
            );

            HashSet<string> userIds = new HashSet<string>();
            foreach (JObject subscriber in subscribers) {
                userIds.Add((string)subscriber["user_id"]);
            }
            foreach (JObject moderator in moderators) {
                userIds.Add((string)moderator["user_id"]);
            }

            foreach (CommunityStateViewer viewer in await FetchChannelViewers(userIds.ToList())) {
                // Existing entries are kept, so fields set earlier survive. The warning is skipped
                // for the streamer, who is expected to be cached already by FetchStreamer.
                if (!viewerPool.ContainsKey(viewer.id)) {
                    viewerPool[viewer.id] = viewer;
                } else if(viewer.id != streamerUserId) {
                    Debug.LogWarning("[CommunityStateTwitch] Viewer "+viewer.id+" already in viewerPool");
                }
            }

            foreach (JObject subscriber in subscribers) {
                string subscriberId = (string)subscriber["user_id"];
                string tier = (string)subscriber["tier"];

                CommunityStateViewer viewer;
                if (viewerPool.TryGetValue(subscriberId, out viewer)) {
                    viewer.subscriptionTier = tier;
                    // Records the time of this load, not when the subscription began.
                    viewer.subscribedAt = DateTimeOffset.Now.ToUnixTimeSeconds();
                }
            }

            foreach (JObject moderator in moderators) {
                string moderatorId = (string)moderator["user_id"];

                CommunityStateViewer viewer;
                if (viewerPool.TryGetValue(moderatorId, out viewer)) {
                    viewer.moderatorAt = DateTimeOffset.Now.ToUnixTimeSeconds();
                }
            }

            // Returns a new list, but the viewer objects in it are the same instances held by the
            // pool.
            return new List<CommunityStateViewer>(viewerPool.Values);
        }

        /// <summary>
        /// Keeps requesting 100 items per page while the previous page was full and returned a
        /// cursor. With 250 items, pages of 100, 100 and 50 are read, and the short third page ends
        /// the loop. With exactly 200 items, a third request returns 0 and stops. The first request
        /// sends an empty after= value.
        /// </summary>
        private async Task<JArray> FetchMultiPage(string url) {
            JArray multiPageData = new JArray();
            int perPage = 100;
            int viewersOnPage = perPage;
            string cursor = string.Empty;

            // Chooses '&' when the base URL already has a query string, else '?'.
            string firstSeperator = url.Contains("?") ? "&" : "?";

            while (viewersOnPage == perPage) {
                WebRequestResponse twitchResponse = await EngineHelper.MakeWebRequest(
                    $"{url}{firstSeperator}first={perPage}&after={cursor}",
                    twitchHeaders,
                    WebRequestMethods.Http.Get
                );
                
                CheckTwitchResponse(twitchResponse);
                
                JObject parsedResponse = JObject.Parse(twitchResponse.body);
                JArray data = (JArray)parsedResponse["data"];
                viewersOnPage = data.Count;
                foreach (JObject dataElement in data) {  
                    multiPageData.Add(dataElement);
                }
                // No cursor means no further page, so the loop is forced to end even after a full
                // page.
                if (parsedResponse.SelectToken("pagination.cursor") !=
                    null) {
                    cursor = (string)parsedResponse["pagination"]["cursor"];
                } else {
                    viewersOnPage = 0;
                }
            }
            return multiPageData;
        }

        /// <summary>
        /// Two requests: viewer_count, which is present only while the stream is live and otherwise
        /// 0, and the follows total to this user. If either request fails the exception propagates,
        /// and FetchInitialData then uses zero for both counts.
        /// </summary>
        private async Task<StreamData> FetchStreamData(string userId) {
            WebRequestResponse twitchResponse = await EngineHelper.MakeWebRequest(
                $"https://api.twitch.tv/helix/streams?user_id={userId}",
                twitchHeaders,
                WebRequestMethods.Http.Get
            );

            CheckTwitchResponse(twitchResponse);
            JObject parsedResponse = JObject.Parse(twitchResponse.body);

            int viewerCount = 0;
            if (parsedResponse.SelectToken("data[0].viewer_count") != null) {
                viewerCount = (int)parsedResponse["data"][0]["viewer_count"];
            }

            twitchResponse = await EngineHelper.MakeWebRequest(
                $"https://api.twitch.tv/helix/users/follows?to_id={userId}",
                twitchHeaders,
                WebRequestMethods.Http.Get
            );
            CheckTwitchResponse(twitchResponse);
            parsedResponse = JObject.Parse(twitchResponse.body);

            int followerCount = 0;

            if (parsedResponse.SelectToken("total") != null) {
                followerCount = (int)parsedResponse["total"];
            }
            return new StreamData {
                viewerCount = viewerCount,
                followerCount = followerCount
            };
        }

        /// <summary>
        /// Any status other than exactly 200, including other 2xx codes, is logged with the body
        /// and thrown as a plain Exception. The callers' catch blocks rely on this to reach their
        /// fallbacks.
        /// </summary>
        private void CheckTwitchResponse(WebRequestResponse response) {
            if (response.statusCode != 200) {
                Debug.LogWarning($"[CommunityStateTwitch] Unexpected status code " +
                    $"{response.statusCode} from twitch: {response.body}");
                throw new Exception(
                    $"Request to twitch api failed with status code {response.statusCode}."
                );
            }
        }

        /// <summary>
        /// Pair of counts returned by FetchStreamData and copied into the FetchInitialData JSON.
        /// </summary>
        struct StreamData {
            public int viewerCount;
            public int followerCount;
        }
    }
}
