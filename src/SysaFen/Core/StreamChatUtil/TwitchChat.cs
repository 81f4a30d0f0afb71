/*
 * Connects to Twitch chat over its IRC websocket and turns PRIVMSG lines into messages for the
 * manager. Connect logs in once the socket opens. Each received frame is split into lines; chat
 * lines are queued in messageQueue, and every line is emitted raw. ParseMessage also answers PING
 * lines and clears connected when the server reports a failed login. Update drains the queue on
 * the caller's thread into NewChatMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SysaFen.Core.Config;
using SysaFen.Websocket;

namespace SysaFen.Core.StreamChatUtil {

    public class TwitchChat : AbstractStreamChat {
        private class Message {
            public string nickName;
            public string message;
        }

        private const string TWITCH_WSCHAT_URL = "wss://irc-ws.chat.twitch.tv:443/";

        private IWebSocket websocket;
        private bool connected;
        private Queue<Message> messageQueue = new Queue<Message>();
        /// <summary>
        /// Group 1 is the display-name tag and group 2 is the text after the channel on PRIVMSG
        /// lines; lines without tags do not match.
        /// </summary>
        private readonly Regex messageRE =
            new Regex(@".*display-name=([^;]+);.* :.*!.* PRIVMSG #\S* :([\S ]*)");
        /// <summary>
        /// Set when the socket opens, so SendChatMessage addresses the channel joined there.
        /// </summary>
        private String currentChannel = String.Empty;

        public TwitchChat(StreamChatManager manager, IEngineHelper engineHelper) : base(manager, engineHelper) {
        }

        /// <summary>
        /// Creates a fresh socket on every call. An incomplete config is only logged, and the
        /// connection still proceeds with those values.
        /// </summary>
        internal override Task<bool> Connect() {
            if (connected) {
                this.engineHelper.LogWarning("[TwitchChat] Already connected. Ignoring connection attempt.");
                return Task.FromResult(false);
            }

            this.websocket = WebSocketFactory.CreateWebSocket(TWITCH_WSCHAT_URL);

            var config = MelraVia.ConfigRegistry.GetConfig<TwitchConfig>();

            if (String.IsNullOrEmpty(config.OAuthToken) || string.IsNullOrEmpty(config.UserName) || String.IsNullOrEmpty(config.ChannelName)) {
                this.engineHelper.LogWarning("[TwitchChat] Configuration incomplete. Check your config file.");
            }

            // A frame may carry several IRC lines, each ended by CRLF.
            websocket.OnMessage += (sender, e) => {
                foreach (var line in e.Data.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)) {
                    var message = this.ParseMessage(line);
                    if (message != null) {
                        lock (messageQueue) {
                            messageQueue.Enqueue(message);
                        }
                    }
                    this.EmitRawMessage(line);
                }
            };

            TaskCompletionSource<bool> connectTaskSource = new TaskCompletionSource<bool>();
            websocket.OnError += (sender, e) => {
                this.engineHelper.Log("[TwitchChat] OnError: " + e.Exception.Message);
            };
            websocket.OnClose += (sender, e) => {
                this.engineHelper.Log($"[TwitchChat] OnClose: {e.Reason} ({e.Code})");
                this.connected = false;
                // A socket that never opened ends the connect with false.
                connectTaskSource.TrySetResult(false);
            };
            // The send order follows IRC login: capabilities, PASS, NICK, then JOIN. Connect
            // completes on open, before the login is confirmed, or on a close before the open.
            websocket.OnOpen += (sender, e) => {
                websocket.Send("CAP REQ :twitch.tv/tags twitch.tv/commands");
                websocket.Send("PASS oauth:" + config.OAuthToken);
                websocket.Send("NICK " + config.UserName);
                websocket.Send("JOIN #" + config.ChannelName);
                this.currentChannel = config.ChannelName;
                this.connected = true;
                // SetResult completes the Connect task here, so a later TrySetResult from OnClose
                // has no effect.
                connectTaskSource.SetResult(true);
            };

            websocket.Connect();

            return connectTaskSource.Task;
        }

        private Message ParseMessage(string rawMessage) {
            Match match = messageRE.Match(rawMessage);
            if (match.Success) {
                return new Message {
                    nickName = match.Groups[1].Value,
                    message = match.Groups[2].Value
                };
            }
            else if (rawMessage.StartsWith("PING")) {
                // Replies by swapping the command word, so "PING :abc" becomes "PONG :abc".
                this.websocket.Send(rawMessage.Replace("PING", "PONG"));
            }
            else if (rawMessage.Contains("Login authentication failed")) {
                this.engineHelper.LogWarning("[TwitchChat] twitch chat credentials are wrong");
                // Clearing connected makes SendChatMessage refuse to send; this method does not
                // close the socket.
                this.connected = false;
            }
            else {
                this.engineHelper.Log("[TwitchChat] unknown message: " + rawMessage);
            }
            return null;
        }

        /// <summary>
        /// Resets connected even when no socket exists, so a later Connect is allowed.
        /// </summary>
        internal override Task<bool> Disconnect() {
            if (this.websocket != null) {
                this.websocket.Close();
                this.websocket = null;
            }
            this.connected = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Raw handlers run before chat subscribers in the same Update.
        /// </summary>
        internal override void Update(float elapsed) {
            base.Update(elapsed);
            lock (messageQueue) {
                while (messageQueue.Count > 0) {
                    var message = messageQueue.Dequeue();
                    this.NewChatMessage(message.nickName, message.message);
                }
            }
        }

        public override bool SendChatMessage(string message) {
            if (!this.connected) {
                this.engineHelper.LogWarning("[TwitchChat] Attempting to send message while not connected.");
                return false;
            }
            // Sends to the channel joined in OnOpen, so "hi" becomes "PRIVMSG #chan :hi". Returns
            // true once the line is handed to the socket, without any server acknowledgment.
            this.websocket.Send("PRIVMSG #" + this.currentChannel + " :" + message);
            return true;
        }
    }
}
