/*
 * Replays a recorded event log from streaming assets as if it were a live chat and channel-event
 * feed. Connect sets isActive and starts ParseLog, which reads Logdata/<channelId>-log.log line by
 * line. Each line is a millisecond timestamp, a space and a JSON payload. The events go to
 * OnChatMessage, OnFollower or OnSubscriber, spaced to match the gaps between their timestamps,
 * until Destroy clears isActive. Sending and raw handlers have no connection behind them and only
 * log warnings.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using SysaFen.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static SysaFen.Core.MelraVia;
using SysaFen.Core.StreamChatUtil;

namespace SysaFen.Game.ViewerTown
{
    public class LocalConstellation : IConstellation, IStreamChat
    {
        public event Action<JObject> OnFollower = delegate { };
        public event Action<JObject> OnSubscriber = delegate { };
        public event ChatMessageHandler OnChatMessage = delegate { };

        private struct EventInfo
        {
            public long timestamp;
            public JObject payload;
        }

        /// <summary>
        /// Used with Split(..., 2), so only the first space separates the timestamp and spaces
        /// inside the JSON are kept.
        /// </summary>
        private char[] timestampSeparator = new char[] { ' ' };

        private IEngineHelper engineHelper;
        private string channelId;
        private bool isActive;

        public LocalConstellation(string channelId, IEngineHelper  helper)
        {
            this.engineHelper = helper;
            this.channelId = channelId;
        }

        public void Connect()
        {
            isActive = true;
            ParseLog();
        }

        /// <summary>
        /// Connect returns at the first await. A missing file or a malformed line is caught and
        /// logged here, which ends the replay.
        /// </summary>
        async void ParseLog()
        {
            try
            {
                using (StreamReader sr = new StreamReader(Path.Combine(Application.streamingAssetsPath, "Logdata", channelId + "-log.log")))
                {
                    string line = sr.ReadLine();
                    // An empty file dispatches nothing.
                    if (line == null) return;
                    EventInfo eventinfo = ParseLine(line);
                    // The first event fires immediately whatever its timestamp, and its time
                    // becomes the starting clock.
                    HandleEvent(eventinfo);
                    // Polls in 100 ms steps and advances the clock by the wall time measured.
                    // Example: lines at 1000 and 1350 need four steps (1100, 1200, 1300, 1400)
                    // before the second event fires.
                    long baseStepTime = 100;
                    long elapsedTime = eventinfo.timestamp;
                    // Destroy clears isActive, which stops reading before the next line and ends a
                    // wait already underway without dispatching its event.
                    while (((line = sr.ReadLine()) != null) && isActive)
                    {
                        EventInfo eventInfo = ParseLine(line);
                        // A line whose timestamp is at or below the clock fires right away, so
                        // out-of-order or equal times replay back to back.
                        while (elapsedTime < eventInfo.timestamp && isActive)
                        {
                            long realtime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            await engineHelper.WaitForSeconds((float)baseStepTime / 1000);
                            elapsedTime += DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - realtime;
                        }
                        if (isActive)
                            HandleEvent(eventInfo);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("The file could not be read:");
                Debug.LogException(e);
            }
        }

        private EventInfo ParseLine(string eventLine)
        {
            string[] splittedEventLine = eventLine.Split(timestampSeparator, 2);
            // A non-numeric timestamp throws here, and a line without a space fails on the index
            // below. Both end the replay through ParseLog's catch.
            long timestamp = Convert.ToInt64(splittedEventLine[0]);
            JObject payload = JObject.Parse(splittedEventLine[1]);
            return new EventInfo
            {
                timestamp = timestamp,
                payload = payload
            };
        }

        /// <summary>
        /// Event names other than "ChatMessage" and "live" are ignored.
        /// </summary>
        void HandleEvent(EventInfo eventinfo)
        {
            string eventName = (string)eventinfo.payload["event"];
            if (eventName == "ChatMessage")
            {
                HandleChatMessage(eventinfo.payload);
            }
            else if (eventName == "live")
            {
                HandleLiveEvent(eventinfo.payload);
            }
        }

        private void HandleChatMessage(JObject jsonMessage)
        {
            // Only "text" and "emoticon" parts are concatenated; parts of any other type are
            // dropped.
            JArray messageParts = (JArray)jsonMessage["data"]["message"]["message"];
            StringBuilder sb = new StringBuilder();
            foreach (JObject part in messageParts)
            {
                string partType = (string)part["type"];
                if (partType == "text" || partType == "emoticon")
                {
                    sb.Append((string)part["text"]);
                }
            }
            string message = sb.ToString();
            string userName = (string)jsonMessage["data"]["user_name"];

            OnChatMessage(userName, message);
        }

        /// <summary>
        /// Matches the channel string against names built from this channelId. A follow raises
        /// OnFollower, and a subscribe or resubscribe raises OnSubscriber with the raw payload
        /// object.
        /// </summary>
        private void HandleLiveEvent(JObject json)
        {
            JToken data = json["data"];
            string channelValue = (string)data["channel"];

            string followEvent = "channel:" + channelId + ":followed";
            if (channelValue == followEvent)
            {
                OnFollower(((JObject)data["payload"]));
            }
            string subscribedEvent = "channel:" + channelId + ":subscribed";
            string resubscribedEvent = "channel:" + channelId + ":resubscribed";
            if (channelValue == subscribedEvent || channelValue == resubscribedEvent)
            {
                OnSubscriber(((JObject)data["payload"]));
            }

        }

        public void Destroy()
        {
            isActive = false;
        }

        public bool SendChatMessage(string message)
        {
            Debug.LogWarning("SendChatMessage not supported");
            return true;
        }

        public void RegisterRawMessageHandler(ChatRawMessageHandler handler)
        {
            Debug.LogWarning("RegisterRawMessageHandler not supported");
        }

        public void UnregisterRawMessageHandler(ChatRawMessageHandler handler)
        {
            Debug.LogWarning("RegisterRawMessageHandler not supported");
        }

    }
}
