/*
 * Queries the Mixer REST API for user details, avatars, channel roles and viewer counts through
 * the engine helper's web request calls. Initialize must run first, since it reads the channel id
 * from MixerConfig and builds the Client-ID header that every request sends. FetchUserInfo sits
 * under the user-based calls. It resolves a nickname once through user search, caches the result
 * and encodes the outcome in the id prefix, so GetAvatar and GetRoles can tell unknown users apart
 * without another request. Failed status codes and unparsable JSON are logged and turned into
 * null, empty or zero results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SysaFen.Core.Config;

namespace SysaFen.Core.StreamAPIUtil {
    public class MixerAPI : AbstractStreamAPI {

        public const string MIXER_API_ENDPOINT = "https://mixer.com/api/v1";

        private const string MIXER_CLIENT_ID = "YOUR_MIXER_CLIENT_ID";

        private string channelId;
        private Dictionary<string, string> mixerHeaders;
        /// <summary>
        /// Every lookup result is stored per nickname, including failed and not-found ones. After
        /// the first completed lookup, that nickname is never searched again for the life of this
        /// instance.
        /// </summary>
        private Dictionary<string, UserInfo> nickNameToUserInfo = new Dictionary<string, UserInfo>();
        /// <summary>
        /// Holds the first non-null fallback avatar. It stays null, and is fetched again on the
        /// next call, as long as the lookup keeps failing.
        /// </summary>
        private WebRequestTextureResponse fallbackTexture = null;

        public MixerAPI(IEngineHelper engineHelper) : base(engineHelper) {
        }

        /// <summary>
        /// Must run before the request methods, which read the channelId and mixerHeaders set here.
        /// </summary>
        internal override Task<bool> Initialize() {
            this.channelId = MelraVia.ConfigRegistry.GetConfig<MixerConfig>().ChannelId;
            this.mixerHeaders = new Dictionary<string, string>() {
                { "Client-ID", MIXER_CLIENT_ID }
            };

            return Task.FromResult(true);
        }

        internal async override Task<UserInfo> GetUserInfo(string nickName) {
            return await FetchUserInfo(nickName);
        }

        /// <summary>
        /// Returns null in three cases: the id starts with '?' (the search failed or found nobody),
        /// the user has no avatar URL, or the image request does not return 200. Only the last case
        /// costs a request beyond the cached lookup.
        /// </summary>
        internal async override Task<WebRequestTextureResponse> GetAvatar(string nickName) {
            UserInfo userInfo = await FetchUserInfo(nickName);

            // if the user was not found we do not have an avatar.
            if (userInfo.id.StartsWith("?")) {
                return null;
            }

            // According to our interface no avatarUrl -> no avatar
            if (string.IsNullOrEmpty(userInfo.avatarUrl)) {
                return null;
            }

            var avatarTexture = await this.engineHelper.MakeWebRequestTexture(userInfo.avatarUrl, mixerHeaders, "GET", "");
            if (avatarTexture.statusCode != 200) {
                this.engineHelper.LogWarning($"[MixerAPI] api call to {userInfo.avatarUrl} not successfull: {avatarTexture.statusCode} - {avatarTexture.statusMessage}");
                return null;
            }

            return avatarTexture;
        }

        internal async override Task<WebRequestTextureResponse> GetFallbackAvatar() {
            // we cache the result of our fallback avatar in the api instance.
            if (this.fallbackTexture == null) {
                // A null result is not stored, so the next call tries again. The nickname lookup
                // inside is cached, so at most the image request repeats.
                this.fallbackTexture = await this.GetAvatar("MelraVia");
            }
            return this.fallbackTexture;
        }

        internal async override Task<IList<string>> GetRoles(string nickName) {

            List<string> roles = new List<string>();

            UserInfo userInfo = await this.FetchUserInfo(nickName);

            if (userInfo.id.StartsWith("?")) {
                return roles;
            }

            // Drops the one-character prefix, so a cached id of "m123" becomes "123" in the query.
            string userId = userInfo.id.Substring(1);

            var relationshipResponse = await this.engineHelper.MakeWebRequest(
                $"{MIXER_API_ENDPOINT}/channels/{channelId}/relationship?user={userId}", mixerHeaders, "GET", "");

            if (relationshipResponse.statusCode != 200) {
                this.engineHelper.LogWarning($"[MixerAPI] api call to /channels/{channelId}/relationship?user={userId} not successfull: {relationshipResponse.statusCode} - {relationshipResponse.statusMessage}");
                return roles;
            }

            // Example: a body of {"status":{"roles":["User","Mod"],"follows":{...}}} yields
            // ["User","Mod","follower"], and a null or missing follows adds nothing. On unparsable
            // JSON the list stays empty, because nothing is added before the parse succeeds.
            try {
                JObject relationship = JObject.Parse(relationshipResponse.body);

                roles.AddRange(relationship["status"]["roles"].Select(p => (string)p));

                var follows = relationship["status"]["follows"];

                if (follows != null && follows.Type != JTokenType.Null) {
                    roles.Add("follower");
                }
            }
            catch (JsonReaderException) {
                this.engineHelper.LogWarning("[MixerAPI] failed to parse JSON for GetRoles: " + relationshipResponse.body);
            }

            return roles;
        }

        /// <summary>
        /// The outcome is encoded in the id. It is "?" plus the nickname when the request fails,
        /// the body is not JSON, or the search returns no results, and "m" plus the first result's
        /// id otherwise. Only the first search result is used, and name keeps the nickname that was
        /// asked for, not the one returned.
        /// </summary>
        private async Task<UserInfo> FetchUserInfo(string nickName) {
            if (nickNameToUserInfo.TryGetValue(nickName, out UserInfo userInfo)) {
                return userInfo;
            }

            var searchResponse = await this.engineHelper.MakeWebRequest($"{MIXER_API_ENDPOINT}/users/search?query={nickName}", mixerHeaders, "GET", "");

            if (searchResponse.statusCode != 200) {
                this.engineHelper.LogWarning($"[MixerAPI] api call to /users/search?query={nickName} not successfull: {searchResponse.statusCode} - {searchResponse.statusMessage}");
                // upon failed api calls we leave the user without an avatar
                userInfo = new UserInfo {
                    id = $"?{nickName}",
                    name = nickName,
                    avatarUrl = null
                };
                nickNameToUserInfo[nickName] = userInfo;
                return userInfo;
            }


            try {
                JArray results = JArray.Parse(searchResponse.body);
                if (results.Count < 1) {
                    engineHelper.Log("[MixerAPI] user not found");
                    userInfo = new UserInfo {
                        id = $"?{nickName}",
                        name = nickName,
                        avatarUrl = null
                    };
                }
                else {
                    // A first result with id 42 gives id "m42". A missing avatarUrl casts to null,
                    // which GetAvatar treats as no avatar.
                    userInfo = new UserInfo {
                        id = $"m{results[0]["id"]}",
                        name = nickName,
                        avatarUrl = (string)results[0]["avatarUrl"]
                    };
                }
            }
            catch (JsonReaderException) {
                this.engineHelper.LogWarning("[MixerAPI] failed to parse JSON for FetchUserInfo: " + searchResponse.body);
                // upon failed api calls we leave the user without an avatar
                userInfo = new UserInfo {
                    id = $"?{nickName}",
                    name = nickName,
                    avatarUrl = null
                };
            }
            // Reached by the not-found, parse-failure and success paths; the failed-status path
            // stores its own entry above.
            nickNameToUserInfo[nickName] = userInfo;
            return userInfo;
        }

        /// <summary>
        /// Returns 0 on a non-200 status, on unparsable JSON, or when the body has no
        /// viewersCurrent field; otherwise that field is cast to int.
        /// </summary>
        internal async override Task<int> GetCurrentViewers() {
            int currentViewers = 0;
            var currentViewersResult = await this.engineHelper.MakeWebRequest($"{MIXER_API_ENDPOINT}/channels/{channelId}", mixerHeaders, "GET", "");

            if (currentViewersResult.statusCode != 200) {
                this.engineHelper.LogWarning($"[MixerAPI] api call to /channels/{channelId} not successfull: {currentViewersResult.statusCode} - {currentViewersResult.statusMessage}");
                return currentViewers;
            }
            try {
                JToken token = JObject.Parse(currentViewersResult.body)["viewersCurrent"];

                if (token != null) {
                    currentViewers = (int)token;
                }
            }
            catch (JsonReaderException) {
                this.engineHelper.LogWarning("[MixerAPI] failed to parse JSON for GetCurrentViewers: " + currentViewersResult.body);
            }
            return currentViewers;
        }
    }
}
