/*
 * Reports game results to a remote loyalty API and reads back points and highscores for the
 * configured streamer. Initialize takes an OAuth token, a platform label and a prefixed streamer
 * id from the platform config; these values fill the POST headers and the fetch query. The result
 * methods look up each player's user info, build a JSON report, post it, and map the returned
 * points back to the players by user name. Non-200 responses, unparsable bodies and non-success
 * statuses are logged and produce an empty dictionary or list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaFen.Core.Config;
using SysaFen.Core.PlayerManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SysaFen.Core.Loyalty
{
    public class LoyaltyManager : Module, ILoyalty
    {
        private const string API_ENDPOINT = "https://api.gamebackend.example/loyalty/v1";

        /// <summary>
        /// Filled by Initialize. They stay empty when the platform is neither Mixer nor Twitch, and
        /// every request then carries those empty values.
        /// </summary>
        private string authorization = string.Empty;
        private string platform = string.Empty;
        private string streamerId = string.Empty;

        public LoyaltyManager(IEngineHelper engineHelper) : base(engineHelper) { }

        internal override Task<bool> Initialize()
        {
            var platform = MelraVia.ConfigRegistry.GetConfig<MainConfig>().CurrentPlatform;
            switch (platform)
            {
                case MainConfig.Platform.Mixer:
                    var mixerConfig = MelraVia.ConfigRegistry.GetConfig<MixerConfig>();
                    this.authorization = mixerConfig.OAuthToken;
                    this.platform = "mixer";
                    // The prefix keeps ids from the two platforms apart: user id 42 becomes "m42"
                    // here and "t42" for Twitch.
                    this.streamerId = "m" + mixerConfig.UserId;
                    break;
                case MainConfig.Platform.Twitch:
                    var twitchConfig = MelraVia.ConfigRegistry.GetConfig<TwitchConfig>();
                    this.authorization = twitchConfig.OAuthToken;
                    this.platform = "twitch";
                    this.streamerId = "t" + twitchConfig.UserId;
                    break;
                default:
                    engineHelper.LogError("[LoyaltyManager] Platform from config unknown");
                    break;
            }
            return Task.FromResult(true);
        }

        internal override Task<bool> Destroy()
        {
            return Task.FromResult(true);
        }

        internal override Task<bool> Reinitialize()
        {
            return Task.FromResult(true);
        }

        private Task<StreamAPIUtil.UserInfo> GetUserInfo(IStreamPlayer player)
        {
            // Turns the callback-style GetUserInfo into an awaitable task. The task completes only
            // when the callback runs and holds the info that callback passes; its player argument
            // is ignored.
            var taskCompletionSource = new TaskCompletionSource<StreamAPIUtil.UserInfo>();

            player.GetUserInfo((p, userInfo) =>
            {
                taskCompletionSource.SetResult(userInfo);
            });

            return taskCompletionSource.Task;
        }

        public async Task<Dictionary<IStreamPlayer, int>> SendGameResult(List<IStreamPlayer> rankedGameResult)
        {

            var ranking = new JArray();
            var playerDict = new Dictionary<string, IStreamPlayer>();

            // Players are looked up one after another, so the ranking order matches the input
            // list.
            foreach (var player in rankedGameResult)
            {
                var userInfo = await GetUserInfo(player);
                ranking.Add(new JObject
                {
                    { "userId", userInfo.id },
                    { "userName", userInfo.name },
                    { "userAvatar", userInfo.avatarUrl }
                });
                // Keyed by nickname so TransformResultResponse can match the returned userName
                // values. A repeated nickname keeps the last player.
                playerDict[player.NickName] = player;
            }

            var report = new JObject
            {
                { "game", MelraVia.GAME_NAME },
                { "gameType", "highscore" },
                { "result", ranking }
            };

            return await SendReport(report, playerDict);
        }

        public async Task<Dictionary<IStreamPlayer, int>> SendTeamGameResult(List<IStreamPlayer> winners, List<IStreamPlayer> losers)
        {
            var winnerTeam = new JArray();
            var loserTeam = new JArray();
            var playerDict = new Dictionary<string, IStreamPlayer>();

            foreach (var player in winners)
            {
                var userInfo = await GetUserInfo(player);
                winnerTeam.Add(new JObject
                {
                    { "userId", userInfo.id },
                    { "userName", userInfo.name },
                    { "userAvatar", userInfo.avatarUrl }
                });
                playerDict[player.NickName] = player;
            }

            // Winners and losers share one dictionary, so a nickname that appears in both lists
            // maps to the loser entry.
            foreach (var player in losers)
            {
                var userInfo = await GetUserInfo(player);
                loserTeam.Add(new JObject
                {
                    { "userId", userInfo.id },
                    { "userName", userInfo.name },
                    { "userAvatar", userInfo.avatarUrl }
                });
                playerDict[player.NickName] = player;
            }

            var report = new JObject
            {
                { "game", MelraVia.GAME_NAME },
                {
                    "gameType", "team"
                },
                {
                    "result", new JObject
                    {
                        { "winnerTeam", winnerTeam },
                        { "loserTeam", loserTeam }
                    }
                }
            };

            return await SendReport(report, playerDict);
        }

        private async Task<Dictionary<IStreamPlayer, int>> SendReport(JObject report, Dictionary<string, IStreamPlayer> playerDict)
        {
            JObject response;
            try
            {
                // Only RequestException is caught. CheckAndParseResponse throws it for non-200
                // statuses and for bodies that cannot be parsed.
                response = await this.PostRequest("/add", report);
            }
            catch (RequestException re)
            {
                engineHelper.LogWarning($"[LoyaltyManager] Posting game results failed: {re.Message}");
                return new Dictionary<IStreamPlayer, int>();
            }

            return this.TransformResultResponse(response, playerDict);
        }

        private Dictionary<IStreamPlayer, int> TransformResultResponse(JObject response, Dictionary<string, IStreamPlayer> playerDict)
        {
            // A missing status reads as null and counts as a failure.
            string status = (string)response["status"];
            if (status != "success")
            {
                engineHelper.LogWarning("[LoyaltyManager] Api responded with non success status, but status code 200");
                return new Dictionary<IStreamPlayer, int>();
            }
            var pointsDict = new Dictionary<IStreamPlayer, int>();
            foreach (var result in response["data"])
            {
                // Entries whose userName matches no nickname that was sent are skipped, and a
                // repeated userName overwrites the earlier points. For example, data
                // [{userName:"ann",points:5}] with ann sent gives ann's player 5 points.
                if (playerDict.TryGetValue((string)result["userName"], out IStreamPlayer player))
                {
                    pointsDict[player] = (int)result["points"];
                }
            }
            return pointsDict;
        }

        public Task<List<IHighscoreEntry>> GetHighscore(DateTimeOffset from, DateTimeOffset to)
        {
            // Both values are converted to seconds since the Unix epoch in UTC, so the offset of
            // each argument does not change the query.
            var fromTimestamp = from.ToUnixTimeSeconds();
            var toTimestamp = to.ToUnixTimeSeconds();

            var path = $"/fetch?streamid={streamerId}&from={fromTimestamp}&to={toTimestamp}";
            return GetHighscoreRequest(path);
        }

        public Task<List<IHighscoreEntry>> GetHighscore()
        {
            // Same request without the from and to parameters.
            var path = $"/fetch?streamid={streamerId}";
            return GetHighscoreRequest(path);
        }

        private async Task<List<IHighscoreEntry>> GetHighscoreRequest(string path)
        {
            var highscoreList = new List<IHighscoreEntry>();
            JObject response;
            try
            {
                response = await GetRequest(path);
            }
            catch (RequestException re)
            {
                engineHelper.LogWarning($"[LoyaltyManager] Fetching highscores failed: {re.Message}");
                return highscoreList;
            }
            string status = (string)response["status"];
            if (status != "success")
            {
                engineHelper.LogWarning("[LoyaltyManager] Api responded with non success status, but status code 200");
                return highscoreList;
            }

            // Each data entry becomes one HighscoreEntry, in the order the API returned them.
            foreach (var entry in response["data"])
            {
                highscoreList.Add(new HighscoreEntry
                {
                    PlayerId = (string)entry["playerId"],
                    PlayerName = (string)entry["playerName"],
                    PlayerAvatar = (string)entry["playerAvatar"],
                    LoyaltyPoints = (int)entry["points"]
                });
            }
            return highscoreList;
        }

        private async Task<JObject> PostRequest(string path, JObject payload)
        {
            // The bearer token and platform label come from Initialize. The body is sent as
            // compact single-line JSON.
            var headerDict = new Dictionary<string, string>
            {
                { "Authorization", $"Bearer {authorization}" },
                { "Content-Type", "application/json" },
                { "SB-Platform",  platform }
            };
            var response = await engineHelper.MakeWebRequest(API_ENDPOINT + path, headerDict, "POST", payload.ToString(Formatting.None));

            return CheckAndParseResponse(response);

        }

        private async Task<JObject> GetRequest(string path)
        {
            // Fetch requests send no headers, so the token and platform label are not used here.
            var response = await engineHelper.MakeWebRequest(API_ENDPOINT + path, null, "GET", null);

            return CheckAndParseResponse(response);
        }

        private JObject CheckAndParseResponse(WebRequestResponse response)
        {
            // Any status other than 200 throws, including other 2xx codes. The exception text
            // includes the status, message and body.
            if (response.statusCode != 200)
            {
                throw new RequestException($"Request was not successful, server responded with: {response.statusCode}: {response.statusMessage} - {response.body}");
            }

            try
            {
                return JObject.Parse(response.body);
            }
            catch (JsonReaderException e)
            {
                // Parse errors are wrapped so callers only need to catch RequestException. The raw
                // body is kept in the message.
                throw new RequestException("Got a malformed response: " + response.body, e);
            }
        }

        private class HighscoreEntry : IHighscoreEntry
        {
            public string PlayerName { get; set; }
            public string PlayerId { get; set; }
            public string PlayerAvatar { get; set; }
            public int LoyaltyPoints { get; set; }
        }

        private class RequestException : Exception
        {
            public RequestException(string message) : base(message)
            {
            }

            public RequestException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }
    }
}
