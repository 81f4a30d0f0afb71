/*
 * Forwards analytics events raised by an IAnalyticsReporter to a remote HTTP endpoint as JSON. The
 * constructor subscribes to game start, game end and raw events. Each handler builds a payload and
 * hands it to SendAnalytic, which wraps it with the event name and a platform-tagged user id and
 * POSTs it to the store path with bearer-token headers. The user id is worked out from the config
 * registry on first use and kept in a field shared across sends. Failures are logged as warnings
 * and never reach the caller.
 */
using SysaFen.Core.Config;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

namespace SysaFen.Core.Analytics
{
    public class AnalyticsApiReporter
    {
        private const string API_ENDPOINT = "https://api.analytics-service.example/v1/analytics";
        private const string API_KEY = "<API_KEY>";

        private const string GAME_STARTED = "GAME_STARTED";
        private const string GAME_ENDED = "GAME_ENDED";

        IEngineHelper engineHelper;
        string userId;
        /// <summary>
        /// Built once in the constructor and reused as the headers of every POST.
        /// </summary>
        Dictionary<string, string> sbHeaders;

        public AnalyticsApiReporter(IAnalyticsReporter reporter, IEngineHelper engineHelper)
        {
            this.engineHelper = engineHelper;
            // Sending starts as soon as this object is constructed, and this class never
            // unsubscribes these handlers.
            reporter.ReportGameStart += Reporter_ReportGameStart;
            reporter.ReportGameEnd += Reporter_ReportGameEnd;
            reporter.ReportRawEvent += Reporter_ReportRawEvent;
            sbHeaders = new Dictionary<string, string> {
                { "Authorization", $"Bearer {API_KEY}" },
                { "Content-Type", "application/json" }
            };
        }

        /// <summary>
        /// This is async void because event handlers return nothing; errors inside SendAnalytic are
        /// caught there, not here.
        /// </summary>
        async void Reporter_ReportGameStart(DateTimeOffset timestamp, int viewersAtStart)
        {
            JObject obj = new JObject
            {
                {"game", MelraVia.GAME_NAME },
                {"game_version", MelraVia.GAME_VERSION },
                {"core_version", MelraVia.MELRAVIA_VERSION  },
                {"viewers", viewersAtStart }
            };
            await SendAnalytic(GAME_STARTED, obj);

        }

        /// <summary>
        /// The two timestamps are not put in the payload; only the version fields and counts are
        /// sent.
        /// </summary>
        async void Reporter_ReportGameEnd(DateTimeOffset startTimestamp, DateTimeOffset endTimestamp, int viewersAtStart, int viewersAtEnd, int playerCount, int totalInteractions)
        {
            JObject obj = new JObject
            {
                    {"game", MelraVia.GAME_NAME },
                    {"game_version", MelraVia.GAME_VERSION },
                    {"core_version", MelraVia.MELRAVIA_VERSION  },
                    {"viewersAtStart" , viewersAtStart },
                    { "viewersAtEnd", viewersAtEnd },
                    { "playerCount" , playerCount },
                    { "totalInteractions", totalInteractions }
            };
            await SendAnalytic(GAME_ENDED, obj);
        }

        async void Reporter_ReportRawEvent(string eventName, JObject payload)
        {
            await SendAnalytic(eventName, payload);
        }

        async Task SendAnalytic(string eventName, JObject payload)
        {
            try
            {
                // Wire shape is {"event": name, "userid": id, "payload": {...}}, serialized
                // without indentation into one line.
                JObject sentData = new JObject
                {
                    { "event", eventName },
                    { "userid", GetUserId() }, // mixer/twitch ident
                    { "payload", payload }
                };
                string message = sentData.ToString(Newtonsoft.Json.Formatting.None);

                WebRequestResponse response = await engineHelper.MakeWebRequest($"{API_ENDPOINT}/store", sbHeaders, "POST", message);

                // Any status other than exactly 200, other 2xx codes included, counts as a failure
                // and logs the whole message.
                if(response.statusCode != 200)
                {
                    engineHelper.LogWarning($"[Analytics] failed to send analytic: {response.statusCode} - {response.body}. Payload was: {message}");
                }
            }
            catch(Exception ex)
            {
                // Exceptions from the request or from GetUserId end here, so nothing propagates
                // out of the async void handlers.
                engineHelper.LogWarning($"[Analytics] failed to send analytic due to an exception: {ex.Message}");
            }
        }

        string GetUserId()
        {

            // caching this since its not going to change between analytic events
            if (!string.IsNullOrEmpty(userId))
            {
                return userId;
            }

            // Example: on Twitch with a configured UserId of 42 this yields "t42"; on Mixer the
            // prefix is "m" instead.
            var config = MelraVia.ConfigRegistry.GetConfig<MainConfig>();

            switch (config.CurrentPlatform)
            {
                case MainConfig.Platform.Mixer:
                    MixerConfig mixerConfig = MelraVia.ConfigRegistry.GetConfig<MixerConfig>();
                    userId = $"m{mixerConfig.UserId}";
                    break;
                case MainConfig.Platform.Twitch:
                    TwitchConfig twitchConfig = MelraVia.ConfigRegistry.GetConfig<TwitchConfig>();
                    userId = $"t{twitchConfig.UserId}";
                    break;
                default:
                    // An empty id fails the IsNullOrEmpty check above. For an unknown platform the
                    // config is therefore read again on every send, and the event goes out with an
                    // empty userid.
                    userId = string.Empty;
                    break;
            }

            return userId;
        }
    }
}
