/*
 * Tracks a Mixer channel's community for the game: initial viewers and stream counts, chat
 * senders, followers and subscribers, all reported as serialized viewer records. Setup fills
 * channelId and the constellation in Awake, Start wires the chat and constellation events and
 * connects, and OnDestroy undoes this. Viewer records are cached by nickname in a shared pool, so
 * a user already pooled is not fetched again and later events update the same record. Every web
 * response passes CheckMixerResponse before its JSON is parsed. Subclasses can replace the engine
 * helper, the chat source, the setup and the two initial-state fetches.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaFen.Core;
using SysaFen.Core.StreamChatUtil;
using Debug = UnityEngine.Debug;
using System.Linq;
using SysaFen.Core.Config;

namespace SysaFen.Game.ViewerTown
{

    public class CommunityStateMixer : MonoBehaviour, ICommunityStateAPI, ICommunityStateAPIConsole
    {
        /// <summary>
        /// Set in Setup, which Awake calls, and used as the channel in every channel-scoped
        /// request.
        /// </summary>
        protected string channelId;
        protected IConstellation mixerConstellation;

        protected virtual IEngineHelper EngineHelper
        {
            get
            {
                return MelraVia.EngineHelper;
            }
        }

        protected virtual IStreamChat StreamChat
        {
            get
            {
                return MelraVia.StreamChat;
            }
        }

        /// <summary>
        /// Known viewers keyed by nickname, filled by FetchStreamer, FetchChannelViewers and
        /// HandleChat. Records are changed in place when follow, subscribe or first-chat data
        /// arrive.
        /// </summary>
        private Dictionary<string, CommunityStateViewer> viewerPool = new Dictionary<string, CommunityStateViewer>();

        /// <summary>
        /// Both events start with an empty handler, so they can be invoked with no null check when
        /// nobody has subscribed.
        /// </summary>
        public event Action<string> OnViewerUpdate = (json) => { };
        public event Action<string, string> OnViewerMessage = (nick, msg) => { };

        protected virtual void Setup()
        {
            channelId = MelraVia.ConfigRegistry.GetConfig<MixerConfig>().ChannelId;
            mixerConstellation = new MixerConstellation(channelId);
        }

        private void Awake()
        {
            Setup();
        }

        /// <summary>
        /// Runs after Awake, so mixerConstellation and StreamChat are already set up; the handlers
        /// are attached before Connect starts the constellation.
        /// </summary>
        private void Start()
        {
            StreamChat.OnChatMessage += HandleChat;
            mixerConstellation.OnFollower += OnFollower;
            mixerConstellation.OnSubscriber += OnSubscriber;
            mixerConstellation.Connect();
        }

        private void OnDestroy()
        {
            if (MelraVia.StreamChat != null)
            {
                StreamChat.OnChatMessage -= HandleChat;
            }
            mixerConstellation.OnFollower -= OnFollower;
            mixerConstellation.OnSubscriber -= OnSubscriber;
            mixerConstellation.Destroy();
        }

        /// <summary>
        /// Looks up the configured streamer through user search and falls back, on any failure, to
        /// a record built from config with only id and nickname. Either way the record is pooled,
        /// so the streamer's later chat is treated as coming from a known viewer.
        /// </summary>
        public async Task<string> FetchStreamer()
        {
            var config = MelraVia.ConfigRegistry.GetConfig<MixerConfig>();
            CommunityStateViewer streamer;
            try
            {
                string streamerName = config.UserName;

                streamer = await FetchMixerViewer(streamerName);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[CommunityStateMixer] Failed to fetch streamer: " + e.Message);
                Debug.LogException(e);
                streamer = new CommunityStateViewer
                {
                    id = config.UserId,
                    nickname = config.UserName,
                    avatar = null,
                    followedAt = null,
                    subscribedAt = null,
                };
            }

            viewerPool[streamer.nickname] = streamer;

            return JsonConvert.SerializeObject(streamer);
        }

        /// <summary>
        /// The two fetches fail independently: a viewer failure yields an empty list and a
        /// stream-data failure yields zero counts, so a result is always returned.
        /// </summary>
        public async Task<string> FetchInitialData()
        {
            JArray viewers;
            StreamData streamData;
            try
            {
                viewers = await FetchChannelViewers(channelId);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[CommunityStateMixer] Failed to fetch initial state viewers: " + e.Message);
                Debug.LogException(e);
                viewers = new JArray();
            }
            try
            {
                streamData = await FetchStreamData(channelId);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[CommunityStateMixer] Failed to fetch initial state streamData: " + e.Message);
                Debug.LogException(e);
                streamData = new StreamData
                {
                    followerCount = 0,
                    viewerCount = 0
                };
            }
            var initialData = new JObject();
            initialData.Add("viewerCount", streamData.viewerCount);
            initialData.Add("followerCount", streamData.followerCount);
            // Counts viewers whose serialized subscribedAt is a number rather than null; viewers
            // pooled before this call are not in the array, so they are not counted.
            initialData.Add("subscriberCount", viewers.Sum(t => t["subscribedAt"].Type == JTokenType.Integer ? 1 : 0));
            initialData.Add("viewers", viewers);

            return initialData.ToString(Formatting.Indented);
        }

        public void MockSendMessage(string viewerName, string message)
        {
            HandleChat(viewerName, message);
        }

        /// <summary>
        /// Resolves a chat sender to a viewer before forwarding the message. A pooled viewer that
        /// has already acted is forwarded at once. Otherwise lookup tries the channel user list,
        /// then the global user search, and pools the first record found. On the first action the
        /// follow status is added, firstActionAt is stamped, and OnViewerUpdate is raised before
        /// OnViewerMessage, so listeners get the record ahead of the message.
        /// </summary>
        private async void HandleChat(string nickName, string message)
        {
            CommunityStateViewer viewer;
            if (viewerPool.TryGetValue(nickName, out viewer) && viewer.firstActionAt.HasValue)
            {
                OnViewerMessage(viewer.id, message);
                return;
            }

            // Skipped when the viewer was pooled but has not acted yet, for example the streamer
            // added by FetchStreamer, so no refetch happens.
            if (viewer is null)
            {
                try
                {
                    viewer = await FetchChannelViewer(channelId, nickName);
                    viewerPool[viewer.nickname] = viewer;
                }
                catch (ViewerNotFoundException)
                {
                    // Failed to fetch because the user is not subscribed
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[CommunityStateMixer] Failed to fetch user: " + e.Message);
                }
            }
            if (viewer is null)
            {
                try
                {
                    viewer = await FetchMixerViewer(nickName);
                    viewerPool[viewer.nickname] = viewer;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[CommunityStateMixer] Failed to fetch stranger: " + e.Message);
                }
            }
            if (viewer is null)
            {
                // The message is dropped: no event is raised for a sender that could not be
                // resolved.
                Debug.LogWarning("[CommunityStateMixer] Unable to fetch user '" + nickName + "' from api");
            }
            else
            {
                try
                {
                    var followStatus = await GetFollowerStatus(channelId, viewer.id);

                    // Any other token type leaves followedAt unchanged.
                    if (followStatus.Type == JTokenType.Object)
                    {
                        viewer.followedAt = ((DateTimeOffset)((JObject)followStatus)["createdAt"]).ToUnixTimeSeconds();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[CommunityStateMixer] Failed to check follower status: " + e.Message);
                }

                viewer.firstActionAt = DateTimeOffset.Now.ToUnixTimeSeconds();
                OnViewerUpdate(JsonConvert.SerializeObject(viewer));
                OnViewerMessage(viewer.id, message);
                return;
            }
        }

        private void OnFollower(JObject payload)
        {
            // Events whose following flag is false change nothing.
            if (!(bool)payload["following"])
            {
                return;
            }

            var viewer = GetViewerFromEvent((JObject)payload["user"]);
            viewer.followedAt = DateTimeOffset.Now.ToUnixTimeSeconds();
            OnViewerUpdate(JsonConvert.SerializeObject(viewer));
        }

        private void OnSubscriber(JObject payload)
        {
            var viewer = GetViewerFromEvent((JObject)payload["user"]);
            viewer.subscribedAt = DateTimeOffset.Now.ToUnixTimeSeconds();
            OnViewerUpdate(JsonConvert.SerializeObject(viewer));
        }

        /// <summary>
        /// Prefers the pooled record, so the update lands on the same object that later chat uses;
        /// an unknown user gets a freshly parsed record that is not stored in the pool.
        /// </summary>
        private CommunityStateViewer GetViewerFromEvent(JObject user)
        {
            string name = (string)user["username"];

            CommunityStateViewer viewer;
            if (viewerPool.TryGetValue(name, out viewer))
            {
                return viewer;
            }
            return ParseViewer(user);
        }

        /// <summary>
        /// Returns the status.follows token of the relationship response, which HandleChat uses
        /// only when it is an object carrying createdAt.
        /// </summary>
        private async Task<JToken> GetFollowerStatus(string channelId, string userId)
        {
            var response = await EngineHelper.MakeWebRequest($"https://mixer.com/api/v1/channels/{channelId}/relationship?user={userId}");

            CheckMixerResponse(response);

            var json = JObject.Parse(response.body);

            return json["status"]["follows"];
        }

        /// <summary>
        /// Queries the channel's user list filtered by username. Zero or several matches throw
        /// ViewerNotFoundException, which HandleChat treats as a silent miss before trying the
        /// global search.
        /// </summary>
        private async Task<CommunityStateViewer> FetchChannelViewer(string channelId, string userName)
        {
            var response = await EngineHelper.MakeWebRequest($"https://mixer.com/api/v1/channels/{channelId}/users?where=username:eq:{userName}");

            CheckMixerResponse(response);

            var json = JArray.Parse(response.body);
            if (json.Count == 1)
            {
                return ParseViewer((JObject)json[0]);
            }
            throw new ViewerNotFoundException($"Viewer not found. json.Count={json.Count}");
        }

        private async Task<CommunityStateViewer> FetchMixerViewer(string userName)
        {
            var response = await EngineHelper.MakeWebRequest($"https://mixer.com/api/v1/users/search?query={userName}");

            CheckMixerResponse(response);

            var json = JArray.Parse(response.body);
            // The search may match several users; only the one with this name is taken.
            var user = json.FirstOrDefault(u => string.Equals((string)u["username"], userName, StringComparison.OrdinalIgnoreCase));
            if (user != null)
            {
                return ParseViewer((JObject)user);
            }
            throw new ViewerNotFoundException("[CommunityStateMixer] Stranger not found.");
        }

        /// <summary>
        /// Builds a viewer from a user object, with followedAt always starting null. For each
        /// group, Banned, Mod and Subscriber set bannedAt, moderatorAt and subscribedAt to that
        /// group's createdAt in Unix seconds; other group names are ignored.
        /// </summary>
        private CommunityStateViewer ParseViewer(JObject user)
        {
            var viewer = new CommunityStateViewer
            {
                id = (string)user["id"],
                nickname = (string)user["username"],
                avatar = (string)user["avatarUrl"],
                followedAt = null,
                subscribedAt = null,
            };

            // Check the groups the user belongs to
            // https://github.com/mixer/mixer-api-resources/blob/master/data/groups.md#application
            var groups = (JArray)user["groups"];
            if (groups != null)
            {
                foreach (JObject group in groups)
                {
                    switch ((string)group["name"])
                    {
                        case "Banned":
                            viewer.bannedAt = ((DateTimeOffset)group["createdAt"]).ToUnixTimeSeconds();
                            break;
                        case "Mod":
                            viewer.moderatorAt = ((DateTimeOffset)group["createdAt"]).ToUnixTimeSeconds();
                            break;
                        case "Subscriber":
                            viewer.subscribedAt = ((DateTimeOffset)group["createdAt"]).ToUnixTimeSeconds();
                            break;
                    }
                }
            }

            return viewer;
        }

        /// <summary>
        /// Returns only the users not already pooled and adds each of them to the pool. A user
        /// listed as both subscriber and mod appears twice in the input; the subscriber entry comes
        /// first and is kept, and the mod entry is skipped.
        /// </summary>
        private async Task<JArray> FetchChannelViewers(string channelId)
        {
            var users = await FetchChannelUsersFromApi(channelId);

            var newUsers = new JArray();

            foreach (JObject user in users)
            {
                var viewer = ParseViewer(user);
                if (viewerPool.ContainsKey(viewer.nickname))
                    continue;
                newUsers.Add(JToken.FromObject(viewer));
                viewerPool[viewer.nickname] = viewer;
            }
            return newUsers;
        }

        protected virtual async Task<JArray> FetchChannelUsersFromApi(string channelId)
        {
            var subscribers = await FetchMultiPage($"https://mixer.com/api/v1/channels/{channelId}/users/subscriber");
            var mods = await FetchMultiPage($"https://mixer.com/api/v1/channels/{channelId}/users/mod");

            var users = new JArray();
            foreach (var u in subscribers.Concat(mods))
            {
                users.Add(u);
            }
            return users;
        }

        /// <summary>
        /// Requests pages 0, 1, 2 and so on with limit 100 until a page comes back empty; lastCount
        /// starts at 1 so page 0 is always requested. For example, 150 users take three requests
        /// returning 100, 50 and 0. A failing page throws, and the rows gathered so far are lost.
        /// </summary>
        private async Task<JArray> FetchMultiPage(string url)
        {
            var data = new JArray();
            int lastCount = 1;
            for (int page = 0; lastCount > 0; page++)
            {
                var response = await EngineHelper.MakeWebRequest(String.Format("{0}?page={1}&limit=100", url, page));

                CheckMixerResponse(response);

                var jarray = JArray.Parse(response.body);
                lastCount = jarray.Count;
                foreach (JObject item in jarray)
                {
                    data.Add(item);
                }
            }
            return data;
        }

        /// <summary>
        /// Maps viewersCurrent and numFollowers of the channel object to the two counts; a missing
        /// field throws on the int cast, which FetchInitialData catches.
        /// </summary>
        private async Task<StreamData> FetchStreamData(string userId)
        {
            var json = await FetchStreamDataFromApi(userId);
            return new StreamData
            {
                viewerCount = (int)json["viewersCurrent"],
                followerCount = (int)json["numFollowers"],
            };
        }

        protected virtual async Task<JObject> FetchStreamDataFromApi(string userId)
        {
            var response = await EngineHelper.MakeWebRequest($"https://mixer.com/api/v1/channels/{userId}");

            CheckMixerResponse(response);

            return JObject.Parse(response.body);
        }

        /// <summary>
        /// Only status 200 counts as success. Any other code, 204 included, is logged with its body
        /// and thrown as an exception for the calling fetch's catch.
        /// </summary>
        private void CheckMixerResponse(WebRequestResponse response)
        {
            if (response.statusCode != 200)
            {
                Debug.LogWarning($"[CommunityStateMixer] Unexpected status code {response.statusCode} from mixer: {response.body}");
                throw new Exception($"Request to mixer api failed with status code {response.statusCode}.");
            }
        }

        private struct StreamData
        {
            public int viewerCount;
            public int followerCount;
        }
    }
}
