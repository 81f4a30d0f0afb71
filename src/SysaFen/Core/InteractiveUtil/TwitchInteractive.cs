/*
 * Connects to a relay over a WebSocket with a bearer token and registers the default scenes. It
 * then switches scenes to match the requested interactive mode. Incoming command messages are
 * parsed on the socket's callback thread and queued under a lock. Update drains that queue and
 * forwards each entry to NewInteraction, so handlers run on the thread that calls Update. A mode
 * set before the connection is ready is remembered and applied once the scenes exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaFen.Core.Config;
using SysaFen.Websocket;

namespace SysaFen.Core.InteractiveUtil
{
    public class TwitchInteractive : AbstractInteractiveHandler
    {
        /// <summary>
        /// The WebSocket address every Connect call opens.
        /// </summary>
        private const string TWITCH_GBS = "wss://test.ebs.relay.example/game";
        private IWebSocket websocket;
        private bool connected;
        /// <summary>
        /// Remembered even while disconnected, so OnOpen can reapply it after the scenes are
        /// created.
        /// </summary>
        private InteractiveMode currentInteractiveMode;

        private class Message
        {
            public string nickName;
            public string message;
        }

        /// <summary>
        /// Shared between the socket callback thread and Update. Every access takes a lock on this
        /// queue.
        /// </summary>
        private Queue<Message> messageBuffer = new Queue<Message>();

        public TwitchInteractive(InteractiveManager manager, IEngineHelper engineHelper) : base(manager, engineHelper)
        {
        }

        /// <summary>
        /// Returns false without reconnecting when already connected. The returned task completes
        /// with true from OnOpen, or with false when the socket closes first.
        /// </summary>
        internal override async Task<bool> Connect()
        {
            if (connected)
            {
                engineHelper.LogWarning("[TwitchInteractive] Already connected. Ignoring connection attempt.");
                return false;
            }

            var config = MelraVia.ConfigRegistry.GetConfig<TwitchConfig>();

            // Missing settings only log a warning. The connection is still attempted, with
            // whatever token value is there.
            if (string.IsNullOrEmpty(config.OAuthToken) || string.IsNullOrEmpty(config.UserId))
            {
                engineHelper.LogWarning("[TwitchInteractive] Configuration incomplete. Check your config file.");
            }

            // Bridges the socket's open and close events to the awaited result of Connect. OnError
            // does not settle it.
            TaskCompletionSource<bool> connectTaskSource = new TaskCompletionSource<bool>();

            websocket = WebSocketFactory.CreateWebSocket(TWITCH_GBS);

            // Scenes are created and the 1-second wait finishes before connected becomes true.
            // Until then, SetInteractiveMode only records the mode, and the recorded mode is
            // applied right after.
            websocket.OnOpen += async (sender, e) =>
            {
                engineHelper.Log("[TwitchInteractive] OnOpen");

                await TempCreateScenes();

                connected = true;

                SetInteractiveMode(currentInteractiveMode);

                // TrySetResult lets the first of open or close decide the result. A close after a
                // successful open does not throw.
                connectTaskSource.TrySetResult(true);
            };

            websocket.OnClose += (sender, e) =>
            {
                engineHelper.Log("[TwitchInteractive] OnClose: " + e.Reason + " (" + e.Code + ")");

                connected = false;
                connectTaskSource.TrySetResult(false);
            };

            websocket.OnError += (sender, e) =>
            {
                engineHelper.Log("[TwitchInteractive] OnError: " + e.Message);
            };

            // Messages that ParseMessage rejects are dropped. Accepted ones wait in the buffer
            // until the next Update.
            websocket.OnMessage += (sender, e) =>
            {
                var message = ParseMessage(e.Data);

                if (message != null)
                {
                    lock (messageBuffer)
                    {
                        messageBuffer.Enqueue(message);
                    }
                }
            };

            // Headers are set before Connect so that the handshake carries the token.
            websocket.SetHeaders(new NameValueCollection { { "Authorization", "Bearer " + config.OAuthToken } });
            websocket.Connect();

            return await connectTaskSource.Task;
        }

        /// <summary>
        /// This can be called repeatedly. Without a socket it only clears the connected flag.
        /// </summary>
        internal override Task<bool> Disconnect()
        {
            if (websocket != null)
            {
                websocket.Close();
                websocket = null;
            }

            connected = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sends the three scenes in one request with id 1. No reply is read, so the fixed 1000 ms
        /// delay is the only wait before scenes are used.
        /// </summary>
        private async Task<bool> TempCreateScenes()
        {
            var message = new JObject
            {
                { "method", "createScenes" },
                {
                    "params", new JObject
                    {
                        {
                            "scenes", new JArray
                            {
                                TwitchDefaultScenes.Default,
                                TwitchDefaultScenes.ArrowScene,
                                TwitchDefaultScenes.Coordinates
                            }
                        }
                    }
                },
                { "id", 1 }
            };

            websocket.Send(message.ToString(Formatting.None));

            await Task.Delay(1000);

            return true;
        }

        private Message ParseMessage(string data)
        {
            // Text that does not start with "{" is ignored before any parsing, and malformed JSON
            // is logged and dropped.
            if (!data.StartsWith("{"))
            {
                return null;
            }

            JObject jsonData;

            try
            {
                jsonData = JObject.Parse(data);
            }
            catch (JsonReaderException)
            {
                engineHelper.LogWarning("[TwitchInteractive] failed to parse JSON in ParseMessage: " + data);
                return null;
            }

            string message = string.Empty;

            // Only "onCommand" messages become interactions. For an ordinary button the message is
            // its controlId, for example "w".
            if ((string)jsonData["method"] == "onCommand")
            {
                message = (string)jsonData["params"]["control"]["controlId"];

                if (message == "screen")
                {
                    int x = (int)jsonData["params"]["control"]["coordinates"]["x"];
                    int y = (int)jsonData["params"]["control"]["coordinates"]["y"];

                    // Each coordinate is zero-padded to four digits. For example, x=12 and y=345
                    // give "s0012,0345".
                    message = string.Format("s{0:0000},{1:0000}", x, y);
                }
            }
            else
            {
                // unknown command, dunno what to do
                return null;
            }

            // The name is preferred and the user ID is the fallback. If neither is present, the
            // nick name becomes null.
            var userIdToken = jsonData["params"]["userName"];
            if (userIdToken == null)
            {
                userIdToken = jsonData["params"]["userId"];
            }
            return new Message
            {
                nickName = (string)userIdToken,
                message = message
            };
        }

        /// <summary>
        /// Grouping, custom modes, progress and cooldowns are accepted but do nothing for this
        /// handler.
        /// </summary>
        public override void AddGroup(string groupName)
        {
        }

        public override void AssignGroup(string userName, string groupName)
        {
        }

        public override void SetCustomInteractiveMode(string customMode)
        {
        }

        /// <summary>
        /// Always records the mode. Scenes are sent only when connected.
        /// </summary>
        public override void SetInteractiveMode(InteractiveMode mode)
        {
            currentInteractiveMode = mode;

            if (!connected)
            {
                engineHelper.Log("[TwitchInteractive] SetInteractiveMode: not ready, will set on successful connect");
                return;
            }

            SetScene(mode);
        }

        /// <summary>
        /// Maps the mode to a scene ID, with any other mode mapping to "default". It sends
        /// setDefaultScene first and then assignScene targeting "everyone", so both current and
        /// later viewers get the scene.
        /// </summary>
        private void SetScene(InteractiveMode mode)
        {
            String sceneId;
            switch (mode)
            {
                case InteractiveMode.Coordinates:
                    sceneId = "coordinates";
                    break;
                case InteractiveMode.Arrow:
                    sceneId = "arrow";
                    break;
                default:
                    sceneId = "default";
                    break;
            }

            // Set the default scene
            var setDefaultSceneMessage = new JObject
            {
                { "method", "setDefaultScene" },
                {
                    "params", new JObject
                    {
                        { "sceneId", sceneId }
                    }
                }
            };

            websocket.Send(setDefaultSceneMessage.ToString(Formatting.None));

            // Assign the scene
            var assignMessage = new JObject
            {
                { "method", "assignScene" },
                {
                    "params", new JObject
                    {
                        { "sceneId", sceneId },
                        {
                            "targets", new JArray
                            {
                                "everyone"
                            }
                        }
                    }
                }
            };

            websocket.Send(assignMessage.ToString(Formatting.None));
        }

        public override void SetProgress(string controlId, float progress)
        {
        }

        public override void SetSceneForGroup(string groupName, string sceneId)
        {
        }

        public override void TriggerCooldown(string controlId, float cooldown)
        {
        }

        /// <summary>
        /// The whole buffer is drained in one pass. NewInteraction runs while the lock is held, so
        /// socket callbacks that try to enqueue wait until dispatch ends.
        /// </summary>
        internal override void Update(float elapsed)
        {
            // Dispatch any messages buffered from the websocket.OnMessage handler inside
            // its background thread, dispatching it here on the main thread.

            lock (messageBuffer)
            {
                while (messageBuffer.Count > 0)
                {
                    var message = messageBuffer.Dequeue();
                    NewInteraction(message.nickName, message.message);
                }
            }
        }
    }
}
