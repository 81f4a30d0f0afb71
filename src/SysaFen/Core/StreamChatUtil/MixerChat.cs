/*
 * Connects to Mixer chat over a websocket and turns its JSON chat events into messages for the
 * manager. Connect checks the config and calls AttemptConnect up to three times. Each attempt
 * fetches an auth key and endpoint list over HTTP, opens a socket, sends an auth method call and
 * waits for the matching reply. Only after that reply does the socket swap its handshake handler
 * for one that parses chat events into messageBuffer. Update drains that buffer on the caller's
 * thread into NewChatMessage, so socket callbacks never call the manager directly.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SysaFen.Core.Config;
using SysaFen.Websocket;
using System.Collections.Generic;
using System.Text;

namespace SysaFen.Core.StreamChatUtil {
    public class MixerChat : AbstractStreamChat {
        private class Message {
            public Message() {
            }
            public string nickName;
            public string message;
        }

        private class ConnectException : Exception {
            public ConnectException(string message) : base(message) {
            }

            public ConnectException(string message, Exception innerException) : base(message, innerException) {
            }
        }

        private const string CHAT_API = "https://mixer.com/api/v1/chats/";
        private const string MIXER_CLIENT_ID = "YOUR_MIXER_CLIENT_ID";
        private const int MAX_CONNECT_RETRIES = 3;

        private IWebSocket websocket;
        /// <summary>
        /// Set only after a successful authentication, and cleared by Disconnect or a socket close.
        /// SendChatMessage and SendRawMessage refuse to send while it is false.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Set by Connect and cleared by Disconnect. A Disconnect during a connect therefore stops
        /// further attempts and makes a pending attempt close its socket.
        /// </summary>
        private bool shouldRetry;
        /// <summary>
        /// Shared counter for method call ids, used by the auth call and chat messages alike. The
        /// auth reply is matched by the id this counter hands out.
        /// </summary>
        private int messageId;
        private Queue<Message> messageBuffer = new Queue<Message>();

        public MixerChat(StreamChatManager manager, IEngineHelper engineHelper) : base(manager, engineHelper) {
        }

        internal async override Task<bool> Connect() {

            if (connected) {
                engineHelper.LogWarning("[MixerChat] Already connected. Ignoring connection attempt.");
                return false;
            }

            shouldRetry = true;
            var config = MelraVia.ConfigRegistry.GetConfig<MixerConfig>();
            // All three values are needed: the token for the HTTP request, the channel id for its
            // URL, and both ids for the auth arguments.
            if (String.IsNullOrEmpty(config.OAuthToken) || string.IsNullOrEmpty(config.UserId) || string.IsNullOrEmpty(config.ChannelId)) {
                engineHelper.LogWarning("[MixerChat] Configuration incomplete. Check your config file.");
                return false;
            }

            int attempt = 0;
            // Only a ConnectException leads to another pass; any result AttemptConnect returns,
            // true or false, leaves Connect at once. With MAX_CONNECT_RETRIES at 3, three failed
            // attempts leave attempt at 4, and the log reports 3.
            while (attempt++ < MAX_CONNECT_RETRIES && shouldRetry) {
                try {
                    return await AttemptConnect(config);
                } catch (ConnectException e) {
                    engineHelper.Log($"[MixerChat] Failed connection attempt ({attempt}): {e.Message}");
                }
                if (attempt < MAX_CONNECT_RETRIES) {
                    engineHelper.Log($"[MixerChat] Retrying....");
                }
            }
            // A cancelled loop also reaches here. The loop check counts one past the last real try.
            engineHelper.Log($"[MixerChat] Failed to connect to chat after {attempt - 1} attempts");
            return false;
        }

        /// <summary>
        /// Returns false without a retry when the response has no authkey or when Disconnect ran
        /// during the wait. Throws ConnectException for a non-200 status, unparsable JSON, a close
        /// before the auth reply, or a refused auth. The socket is stored in the field only on
        /// success.
        /// </summary>
        private async Task<bool> AttemptConnect(MixerConfig config) {
            Dictionary<string, string> headers = new Dictionary<string, string>() {
                { "Authorization", "Bearer " + config.OAuthToken },
                { "Client-ID", MIXER_CLIENT_ID }
            };

            engineHelper.Log("[MixerChat] Attempting to connect to chat");
            var chatResponse = await this.engineHelper.MakeWebRequest(CHAT_API + config.ChannelId, headers, "GET", "");
            if (chatResponse.statusCode != 200) {
                throw new ConnectException($"Failed to fetch chat endpoint: {chatResponse.statusCode} - {chatResponse.statusMessage}");
            }

            // parse the response body JSON.
            JObject response;
            try {
                response = JObject.Parse(chatResponse.body);
            }
            catch (JsonReaderException e) {
                this.engineHelper.LogWarning($"[MixerChat] Failed to parse JSON from chat api response: {e.Data}");
                throw new ConnectException("Failed to parse JSON: " + chatResponse.body, e);
            }

            string authkey = (String)response["authkey"];

            if (authkey == null) {
                this.engineHelper.Log("[MixerChat] Authentication failed!");
                return false;
            }

            // Only the first advertised endpoint is tried.
            string endpoint = (String)response["endpoints"][0];
            this.engineHelper.Log("[MixerChat] Connecting to: " + endpoint);

            TaskCompletionSource<bool> connectTaskSource = new TaskCompletionSource<bool>();

            var websocket = WebSocketFactory.CreateWebSocket(endpoint);

            // Written by the OnOpen handler and read by connectHandler; -1 means the auth call has
            // not been sent yet.
            int authMessageId = -1;
            websocket.OnOpen += (sender, e) => {
                JObject msg = new JObject();
                msg["type"] = "method";
                msg["method"] = "auth";
                // Gives the same new id to the message and to authMessageId, and advances the
                // shared counter.
                msg["id"] = authMessageId = this.messageId++;

                JArray args = new JArray();
                // Argument order is channel id, user id, then the auth key.
                args.Add(config.ChannelId);
                args.Add(config.UserId);
                args.Add(authkey);

                msg["arguments"] = args;
                websocket.Send(msg.ToString());
            };

            websocket.OnClose += (sender, e) => {
                engineHelper.Log($"[MixerChat] OnClose: {e.Reason} ({e.Code})");
                // A close before authentication fails the wait and triggers a retry; after
                // success, TrySetException does nothing and the chat is no longer connected.
                this.connected = false;
                connectTaskSource.TrySetException(new ConnectException($"Connection closed unexpected: {e.Reason} ({e.Code})"));
            };

            websocket.OnError += (sender, e) => {
                engineHelper.Log($"[MixerChat] OnError: {e.Exception.Message}");
            };

            // Completes the wait only for the reply whose id matches the auth call. Every other
            // frame during the handshake is ignored, apart from a warning when it is not JSON.
            EventHandler<MessageEventArgs> connectHandler = (sender, e) => {
                JObject root;
                try {
                    root = JObject.Parse(e.Data);
                }
                catch (JsonReaderException) {
                    engineHelper.LogWarning("[MixerChat] Failed to parse JSON in connectHandler: " + e.Data);
                    return;
                }

                if (authMessageId == -1) {
                    engineHelper.LogWarning("[MixerChat] invalid authMessageId");
                    return;
                }

                // the auth reply counts as success only when its error is null; an error fails the
                // attempt, which closes its socket
                if ((string)root["type"] == "reply" && (int)root["id"] == authMessageId) {
                    if (root["error"].Type == JTokenType.Null) {
                        connectTaskSource.TrySetResult(true);
                    }
                    else {
                        websocket.Close();
                        connectTaskSource.TrySetException(new ConnectException("Authentication refused: " + root["error"].ToString(Formatting.None)));
                    }
                }
            };

            websocket.OnMessage += connectHandler;
            websocket.Connect();

            // Wait till connect okay
            await connectTaskSource.Task;
            // A Disconnect during the wait could not reach this socket.
            if (!shouldRetry) {
                websocket.Close();
                return false;
            }
            // The handshake handler is removed before the chat handler is added, so later frames
            // no longer go through the auth check.
            websocket.OnMessage -= connectHandler;

            // Every frame goes to EmitRawMessage, whether or not it parsed as a chat message.
            // Parsed messages are queued under the lock that Update also takes.
            websocket.OnMessage += (sender, e) => {
                var message = this.ParseMessage(e.Data);
                if (message != null) {
                    lock (messageBuffer) {
                        messageBuffer.Enqueue(message);
                    }
                }
                this.EmitRawMessage(e.Data);
            };
            engineHelper.Log("[MixerChat] successfully connected!");
            this.connected = true;
            this.websocket = websocket;

            return true;
        }

        /// <summary>
        /// Returns a Message only for ChatMessage events that are not whispers. Other events and
        /// method replies are logged in full and yield null, as does unparsable JSON.
        /// </summary>
        private Message ParseMessage(string rawString) {
            JObject root;
            try {
                root = JObject.Parse(rawString);
            }
            catch (JsonReaderException) {
                engineHelper.LogWarning("[MixerChat] Failed to parse JSON in ParseMessage: " + rawString);
                return null;
            }

            if ((string)root["type"] == "event" && (string)root["event"] == "ChatMessage") {

                // ignore whispers
                var isPM = root.SelectToken("data.message.meta.whisper");
                // The whisper flag is optional; a missing token counts as a public message.
                if (isPM != null && (bool)isPM) {
                    return null;
                }

                JArray messageObj = (JArray)root["data"]["message"]["message"];

                StringBuilder message = new StringBuilder();
                // Joins the text of text, emoticon and tag segments in order and skips other
                // segment types. For example, segments "hi " (text) and ":)" (emoticon) give "hi
                // :)".
                foreach (JObject content in messageObj) {
                    string tag = (string)content["type"];
                    if (tag == "text" || tag == "emoticon" || tag == "tag") {
                        message.Append((string)content["text"]);
                    }
                }

                string messageStr = message.ToString();
                string nickName = (string)root["data"]["user_name"];

                return new Message {
                    message = messageStr,
                    nickName = nickName
                };
            }
            else {
                engineHelper.Log("[MixerChat] " + rawString);
            }
            return null;
        }

        /// <summary>
        /// Clearing shouldRetry first also stops a Connect that is still in its retry loop or
        /// waiting on an attempt. When nothing is connected, it only resets the flags.
        /// </summary>
        internal override Task<bool> Disconnect() {
            this.shouldRetry = false;
            if (this.websocket != null) {
                this.websocket.Close();
                this.websocket = null;
            }
            this.connected = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Raw handlers from the base class run first, then chat messages go to the manager, both
        /// on the caller's thread.
        /// </summary>
        internal override void Update(float elapsed) {
            base.Update(elapsed);
            lock (messageBuffer) {
                while (messageBuffer.Count > 0) {
                    var message = messageBuffer.Dequeue();
                    this.NewChatMessage(message.nickName, message.message);
                }
            }
        }

        /// <summary>
        /// Returns true once the frame is handed to the socket; the server's reply to the msg call
        /// is not awaited. That reply reaches ParseMessage, which logs it.
        /// </summary>
        public override bool SendChatMessage(string message) {
            if (!this.connected) {
                this.engineHelper.LogWarning("[MixerChat] Attempting to send message while not connected.");
                return false;
            }
            JObject msg = new JObject();
            msg["type"] = "method";
            msg["method"] = "msg";
            msg["id"] = this.messageId++;

            JArray args = new JArray();
            args.Add(message);

            msg["arguments"] = args;
            this.websocket.Send(msg.ToString());
            return true;
        }

        // Intended to be used for sending raw Like messages (https://dev.mixer.com/reference/chat/events/messages/like)
        public bool SendRawMessage(string message) {
            // Unlike SendChatMessage, it logs nothing when not connected and sends the text
            // unchanged, without adding a type or id.
            if (!this.connected) {
                return false;
            }
            this.websocket.Send(message);
            return true;
        }

    }
}
