using System.Collections.Generic;
using System.Linq;
using SysaFen.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SysaFen.Tests
{
    public class MixerChatTests
    {
        [Fact]
        public void ChatAuthenticatesJoinsMessagePartsIgnoresWhispersAndSends()
        {
            using (var sandbox = new CoreSandbox())
            using (var services = new StandInServices(sandbox, "mixer"))
            {
                sandbox.StartCore(CoreSandbox.Settings());
                Assert.True(services.WaitFor("[MixerChatService] TownStreamer joined the chat of channel 10000002"));
                Assert.True(services.Has("[Routes] GET /api/v1/chats/10000002 -> 200"));
                var chat = new List<string>();
                var raw = new List<string>();
                MelraVia.StreamChat.OnChatMessage += (nick, message) => chat.Add(nick + ": " + message);
                MelraVia.StreamChat.RegisterRawMessageHandler(raw.Add);

                // The whisper reaches only the raw handler, as raw[0]. Only the public line fires
                // OnChatMessage, so the wait expects 1 chat and 2 raw entries.
                services.Type("whisper Bob psst");
                services.Type("chat Alice hi :) @Bob");
                Assert.True(StandInServices.Until(() => chat.Count == 1 && raw.Count == 2));
                Assert.True(MelraVia.StreamChat.SendChatMessage("welcome, Alice"));

                // The message arrives in parts (text and tag), which are joined back into one
                // string.
                Assert.Equal("Alice: hi :) @Bob", chat.Single());
                Assert.Contains("\"whisper\":true", raw[0]);
                Assert.Contains("\"type\":\"tag\",\"data\":\"@Bob\"", raw[1]);
                Assert.True(services.WaitFor("[MixerChatService] TownStreamer says: welcome, Alice"));

                services.Dispose();
                Assert.True(StandInServices.Until(() => CoreSandbox.Logged(LogType.Log, "[MixerChat] OnClose")));
                Assert.False(MelraVia.StreamChat.SendChatMessage("anyone there?"));
            }
        }

        [Fact]
        public void AnUnknownChannelIsTriedThreeTimesAndAWrongTokenFailsAtOnce()
        {
            // The unknown channel "99" gets 404 for its chat endpoint and is tried three times.
            // The stale token fails authentication on the first attempt with no retry.
            Assert.Equal(3, FailedConnects("99", "standin-token", "(3): Failed to fetch chat endpoint: 404", "Failed to connect to chat after 3 attempts"));
            Assert.Equal(1, FailedConnects("10000002", "stale", "[MixerChat] Authentication failed!"));
        }

        /// <summary>A Mixer game whose chat cannot connect: checks the log lines and that sending is refused; returns the attempts made.</summary>
        private static int FailedConnects(string channel, string token, params string[] logged)
        {
            using (var sandbox = new CoreSandbox())
            using (new StandInServices(sandbox, "mixer"))
            {
                sandbox.WriteConfig("mixer.json", $"{{\"MixerUserId\": \"20000000\", \"MixerOAuthToken\": \"{token}\", \"MixerChannelId\": \"{channel}\"}}");
                sandbox.StartCore(CoreSandbox.Settings());

                // Each fragment is asserted separately and used as the failure message, so a
                // failure names the missing line.
                Assert.All(logged, part => Assert.True(CoreSandbox.Logged(LogType.Log, part), part));
                Assert.False(MelraVia.StreamChat.SendChatMessage("hello"));
                // Attempts are counted by exact match on the log message.
                return Engine.LogMessages.Count(m => m.Value == "[MixerChat] Attempting to connect to chat");
            }
        }
    }
}
