/*
 * Listens to one channel's follow and subscription events over a websocket. Connect opens the
 * socket, and once it opens, Subscribe asks for the followed, subscribed and resubscribed
 * channels. HandleMessage then parses each incoming frame and raises OnFollower or OnSubscriber
 * with its payload. Callbacks go through the SynchronizationContext captured in the constructor,
 * so the object must be built on the thread that should receive the events.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaFen.Websocket;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Mixer's constellation websocket for one channel: subscribes to its followed, subscribed and
    /// resubscribed events and raises their payloads. Events are raised on the thread that built
    /// this object, the main thread, like everything else in the town.
    /// </summary>
    public class MixerConstellation : IConstellation
    {
        private const string CONSTELLATION_URL = "wss://constellation.mixer.com";

        /// <summary>
        /// Start with empty handlers, so raising them needs no null check.
        /// </summary>
        public event Action<JObject> OnFollower = delegate { };
        public event Action<JObject> OnSubscriber = delegate { };

        private readonly string channelId;
        private readonly SynchronizationContext mainThread;
        private IWebSocket websocket;
        /// <summary>
        /// Request id sent with each method call, increased after every send.
        /// </summary>
        private int messageId;

        public MixerConstellation(string channelId)
        {
            this.channelId = channelId;
            // Null when built on a thread without a context; Post then raises events on the
            // socket's own thread.
            mainThread = SynchronizationContext.Current;
        }

        public void Connect()
        {
            websocket = WebSocketFactory.CreateWebSocket(CONSTELLATION_URL);
            // Handlers are attached before Connect, so an open that happens at once is not missed.
            websocket.OnOpen += (sender, e) => Subscribe();
            websocket.OnMessage += (sender, e) => HandleMessage(e.Data);
            websocket.OnError += (sender, e) => Debug.LogWarning("[MixerConstellation] OnError: " + e.Message);
            websocket.OnClose += (sender, e) => Debug.Log($"[MixerConstellation] OnClose: {e.Reason} ({e.Code})");
            websocket.Connect();
        }

        private void Subscribe()
        {
            // With channelId 123, these are channel:123:followed and so on, the same strings
            // HandleMessage compares against.
            var events = new JArray { Channel("followed"), Channel("subscribed"), Channel("resubscribed") };
            var message = new JObject
            {
                { "type", "method" },
                { "method", "livesubscribe" },
                { "params", new JObject { { "events", events } } },
                { "id", messageId++ }
            };
            websocket.Send(message.ToString(Formatting.None));
        }

        /// <summary>
        /// Live events look like {"type":"event","event":"live","data":{"channel":...,
        /// "payload":{...}}}; replies and the hello event are only logged.
        /// </summary>
        private void HandleMessage(string data)
        {
            JObject message;
            try
            {
                message = JObject.Parse(data);
            }
            catch (JsonReaderException)
            {
                Debug.LogWarning("[MixerConstellation] Failed to parse message: " + data);
                return;
            }

            if ((string)message["type"] != "event" || (string)message["event"] != "live")
            {
                Debug.Log("[MixerConstellation] " + data);
                return;
            }

            string channel = (string)message["data"]["channel"];
            var payload = (JObject)message["data"]["payload"];
            // Subscribed and resubscribed both raise OnSubscriber; any other channel is dropped.
            if (channel == Channel("followed"))
            {
                // The payload is captured by the closure, so the handler still gets it when it
                // runs later on the main thread.
                Post(() => OnFollower(payload));
            }
            else if (channel == Channel("subscribed") || channel == Channel("resubscribed"))
            {
                Post(() => OnSubscriber(payload));
            }
        }

        private string Channel(string eventName)
        {
            return "channel:" + channelId + ":" + eventName;
        }

        private void Post(Action action)
        {
            if (mainThread != null)
            {
                mainThread.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        public void Destroy()
        {
            if (websocket != null)
            {
                websocket.Close();
                // Cleared so Destroy can be called twice and Connect can build a fresh socket.
                websocket = null;
            }
        }
    }
}
