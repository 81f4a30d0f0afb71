/*
 * Implements the stream API against the Twitch REST endpoints. Initialize reads the broadcaster id
 * and OAuth token from config and builds the headers every request sends, so it must run before
 * any query. FetchUserInfo resolves a login name to an id and avatar URL and caches the result per
 * name, failures included. GetAvatar, GetRoles and GetFallbackAvatar build on FetchUserInfo, while
 * GetCurrentViewers queries the configured broadcaster directly. Resolved ids carry a "t" prefix
 * and unresolved ones a "?" prefix, which the other methods check before making further requests.
 */
using SysaFen.Core.Config;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace SysaFen.Core.StreamAPIUtil
{
    public class TwitchAPI : AbstractStreamAPI
    {
        public const string TWITCH_API_ENDPOINT = "https://api.twitch.tv/helix";

        /// <summary>
        /// Per-instance lookup cache; failed lookups are stored too, so a user that could not be
        /// resolved is not queried again while this object lives.
        /// </summary>
        private Dictionary<string, UserInfo> nickNameToUserInfo = new Dictionary<string, UserInfo>();
        /// <summary>
        /// The configured broadcaster's id, used as the follow target and as the stream whose
        /// viewers are counted.
        /// </summary>
        private string userId;
        private string authHeader = string.Empty;
        private Dictionary<string, string> twitchHeaders;
        private WebRequestTextureResponse fallbackTexture;

        public TwitchAPI(IEngineHelper engineHelper) : base(engineHelper) { }

        internal override Task<bool> Initialize()
        {
            var twitchConfig = MelraVia.ConfigRegistry.GetConfig<TwitchConfig>();
            userId = twitchConfig.UserId;
            // The token is sent in the bearer form of the Authorization header.
            authHeader = "Bearer " + twitchConfig.OAuthToken;
            twitchHeaders = new Dictionary<string, string>()
            {
                { "Authorization", authHeader },
                { "Client-Id", "YOUR_TWITCH_CLIENT_ID" }
            };

            return Task.FromResult(true);
        }

        internal override async Task<UserInfo> GetUserInfo(string nickName)
        {
            return await FetchUserInfo(nickName);
        }

        internal override async Task<WebRequestTextureResponse> GetAvatar(string nickName)
        {
            var userInfo = await FetchUserInfo(nickName);
            // A "?" id means the user was not resolved, so no avatar request is made.
            if (userInfo.id.StartsWith("?"))
            {
                return null;
            }

            if (string.IsNullOrEmpty(userInfo.avatarUrl))
            {
                return null;
            }

            var textureResponse = await engineHelper.MakeWebRequestTexture(userInfo.avatarUrl, twitchHeaders);
            // Any status other than 200 is logged and yields null, which StreamAPIManager turns
            // into the fallback avatar.
            if (textureResponse.statusCode == 200)
            {
                return textureResponse;
            }
            else
            {
                engineHelper.LogWarning($"[TwitchAPI] api call {userInfo.avatarUrl} not successfull: {textureResponse.statusCode} - {textureResponse.statusMessage}");
                return null;
            }
        }

        private async void GetAvatarCb(string nickName, System.Action<WebRequestTextureResponse> callback)
        {
            var textureResponse = await GetAvatar(nickName);
            callback(textureResponse);
        }

        internal override async Task<WebRequestTextureResponse> GetFallbackAvatar()
        {
            // The fallback comes from a fixed account and is cached once it is non-null; a failed
            // fetch leaves it null, so the next call tries again.
            if(fallbackTexture == null)
            {
                fallbackTexture = await GetAvatar("melraviatv");
            }
            return fallbackTexture;
        }

        internal override async Task<IList<string>> GetRoles(string nickName)
        {
            IList<string> roles = new List<string>();
            var userInfo = await FetchUserInfo(nickName);

            if (userInfo.id.StartsWith("?"))
            {
                return roles;
            }

            // Strips the "t" added in FetchUserInfo before the id goes into the query; for
            // example, "t12345" becomes "12345".
            string userId = userInfo.id.Substring(1); //remove prepending "t"

            // Asks for follows from this user to the configured broadcaster; a non-empty result
            // means the user follows.
            var followResponse = await engineHelper.MakeWebRequest($"{TWITCH_API_ENDPOINT}/users/follows?from_id={userId}&to_id={this.userId}", twitchHeaders);
            if (followResponse.statusCode != 200)
            {
                engineHelper.LogWarning($"[TwitchAPI] api call to /users/follows?from_id={userId}&to_id={this.userId} not successfull: {followResponse.statusCode} - {followResponse.statusMessage}");
                return roles;
            }

            try
            {
                var doc = Newtonsoft.Json.Linq.JObject.Parse(followResponse.body);
                // total counts the matching follow records, so any value above zero adds
                // "follower"; on a failed request or unparsable body the list is returned without
                // it, which here means empty.
                if ((int)doc["total"] > 0)
                {
                    roles.Add("follower");
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                engineHelper.LogWarning("[TwitchAPI] failed to parse JSON for GetRoles: " + followResponse.body);
            }

            //only follower status is queried, other roles would require the users to authorize the app on their accounts

            return roles;
        }

        private async Task<UserInfo> FetchUserInfo(string nickName)
        {
            // A cache hit returns the stored value, including "?" placeholders from earlier
            // failures.
            if (nickNameToUserInfo.TryGetValue(nickName, out var userInfo))
            {
                return userInfo;
            }

            var response = await engineHelper.MakeWebRequest($"{TWITCH_API_ENDPOINT}/users?login={nickName}", twitchHeaders);

            if (response.statusCode != 200)
            {
                engineHelper.LogWarning($"[TwitchAPI] api call to /users?login={nickName} not successfull: {response.statusCode} - {response.statusMessage}");

                userInfo = new UserInfo()
                {
                    id = "?" + nickName,
                    name = nickName,
                    avatarUrl = null,
                };
            }
            else
            {
                try
                {
                    var doc = Newtonsoft.Json.Linq.JObject.Parse(response.body);
                    var data = (Newtonsoft.Json.Linq.JArray)doc["data"];
                    // An empty data array means the request succeeded but no account has that
                    // login.
                    if (data.Count < 1)
                    {
                        engineHelper.Log("[TwitchAPI] user not found");
                        userInfo = new UserInfo()
                        {
                            id = "?" + nickName,
                            name = nickName,
                            avatarUrl = null,
                        };
                    }
                    else
                    {
                        // The "t" prefix marks a resolved id; GetRoles strips it again before
                        // querying follows.
                        userInfo = new UserInfo()
                        {
                            id = "t" + (string)data[0]["id"],
                            name = nickName,
                            avatarUrl = (string)data[0]["profile_image_url"],
                        };
                    }
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    engineHelper.LogWarning("[TwitchAPI] failed to parse JSON for FetchUserInfo: " + response.body);
                    userInfo = new UserInfo()
                    {
                        id = "?" + nickName,
                        name = nickName,
                        avatarUrl = null,
                    };
                }
            }

            // Every branch reaches this line, so success, not-found, HTTP failure and parse
            // failure are all cached.
            nickNameToUserInfo[nickName] = userInfo;
            return userInfo;
        }

        internal override async Task<int> GetCurrentViewers()
        {
            // Stays 0 when the request fails, the body cannot be parsed or no stream entry is
            // returned.
            int currentViewers = 0;

            var response = await engineHelper.MakeWebRequest($"{TWITCH_API_ENDPOINT}/streams?user_id={userId}", twitchHeaders);
            if (response.statusCode != 200)
            {
                engineHelper.LogWarning($"[TwitchAPI] api call to /streams?user_id={userId} not successfull: {response.statusCode} - {response.statusMessage}");
                return currentViewers;
            }

            try
            {
                var doc = Newtonsoft.Json.Linq.JObject.Parse(response.body);
                var data = (Newtonsoft.Json.Linq.JArray)doc["data"];
                // The streams query returns an entry only while the broadcaster is live, so an
                // empty data array leaves the count at 0.
                if (data.Count > 0)
                {
                    currentViewers = (int)data[0]["viewer_count"];
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                engineHelper.LogWarning("[TwitchAPI] failed to parse JSON for GetCurrentViewers: " + response.body);
            }

            return currentViewers;
        }
    }
}
