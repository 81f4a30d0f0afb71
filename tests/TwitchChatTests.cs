using System.Collections.Generic;
using SysaFen.Core;
using UnityEngine;
using Xunit;

namespace SysaFen.Tests
{
    public class TwitchChatTests
    {
        [Fact]
        public void ChatLogsInDeliversLinesOnUpdateAnswersPingAndSends()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.StartCore(CoreSandbox.Settings());
                Assert.True(services.WaitFor("townbot joined #townstreamer"));
                var chat = new List<string>();
                var raw = new List<string>();
                MelraVia.StreamChat.OnChatMessage += (nick, message) => chat.Add(nick + ": " + message);
                MelraVia.StreamChat.RegisterRawMessageHandler(raw.Add);

                services.Type("chat Alice hello town");
                // "batch" sends two chat lines and a ping in one go. The client must split them
                // into separate messages and answer the ping with PONG, which the next waits
                // check.
                services.Type("batch chat Bob hi :) there; ping; chat Carla two");
                Assert.True(StandInServices.Until(() => chat.Count == 3));
                Assert.True(services.WaitFor("townbot: PONG :tmi.twitch.tv"));
                Assert.True(MelraVia.StreamChat.SendChatMessage("welcome, Alice"));

                Assert.Equal(new[] { "Alice: hello town", "Bob: hi :) there", "Carla: two" }, chat);
                // The raw handler receives the full IRC line, while OnChatMessage receives only
                // the nick and the text.
                Assert.Contains(raw, line => line.Contains("PRIVMSG #townstreamer :hello town"));
                Assert.True(services.WaitFor("townbot says in #townstreamer: welcome, Alice"));
            }
        }

        [Fact]
        public void AWrongTokenFailsTheLoginAndSendingIsRefused()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "twitch"))
            {
                sandbox.WriteConfig("twitch.json", "{\"TwitchUserName\": \"townbot\", \"TwitchOAuthToken\": \"oauth:stale\", \"TwitchChannelName\": \"townstreamer\"}");
                sandbox.StartCore(CoreSandbox.Settings());

                // A refused login is logged as a warning and leaves the client unable to send.
                Assert.True(StandInServices.Until(() => CoreSandbox.Logged(LogType.Warning, "[TwitchChat] twitch chat credentials are wrong")));
                Assert.True(services.Has("townbot: login refused"));
                Assert.False(MelraVia.StreamChat.SendChatMessage("hello"));
            }
        }

        [Fact]
        public void AnUnreachableChatAndRelayStillLetTheCoreStart()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.WriteConfig("main.json", "{\"Platform\": \"twitch\"}");
                sandbox.StartCore(CoreSandbox.Settings(interactive: true));

                Assert.False(MelraVia.StreamChat.SendChatMessage("hello"));
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[TwitchChat] Attempting to send message while not connected."));
            }
        }
    }
}
