/*
 * Checks ConfigRegistry's file-backed configs. Each config type is read once from its JSON file in
 * the config folder and then cached, SaveToFile writes changes back, and a missing or broken file
 * leaves the defaults in place with a warning. ForgetConfigs empties the cache so the next
 * GetConfig reads the file again, which is how these tests see what was saved.
 */
using System.IO;
using SysaFen.Core.Config;
using UnityEngine;
using Xunit;

namespace SysaFen.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigFilesAreReadOnceAndWrittenBackBySaveToFile()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.WriteConfig("main.json", "{\"Platform\": \"TWITCH\", \"AudioSettings\": {\"masterVolume\": 30}, \"HasAnalyticsAgreed\": true}");
                sandbox.WriteConfig("twitch.json", "{\"TwitchUserId\": \"7\", \"TwitchUserName\": \"host\", \"TwitchOAuthToken\": \"oauth:abc\", \"TwitchChannelName\": \"town\"}");
                sandbox.WriteConfig("mixer.json", "{\"MixerUserId\": \"9\", \"MixerChannelId\": \"55\", \"MixerOAuthToken\": \"tok\"}");
                sandbox.WriteConfig("ads.json", "{\"assets\": {\"banner\": \"http://ads/banner.png\"}}");
                var registry = ConfigRegistry.Instance;

                var main = registry.GetConfig<MainConfig>();
                // The registry hands back the same cached instance on a second call.
                Assert.Same(main, registry.GetConfig<MainConfig>());
                Assert.Equal(MainConfig.Platform.Twitch, main.CurrentPlatform);
                Assert.Equal(30f, main.CurrentAudioSettings.MasterVolume);
                // MusicVolume is absent from main.json and keeps its default of 100.
                Assert.Equal(100f, main.CurrentAudioSettings.MusicVolume);
                Assert.True(main.HasAnalyticsAgreed);
                var twitch = registry.GetConfig<TwitchConfig>();
                // The token is stored without the oauth: prefix written in the file.
                Assert.Equal("abc", twitch.OAuthToken);
                Assert.Equal("town", twitch.ChannelName);
                var mixer = registry.GetConfig<MixerConfig>();
                Assert.Equal("55", mixer.ChannelId);
                // A key missing from the file reads as an empty string.
                Assert.Equal("", mixer.UserName);

                main.CurrentPlatform = MainConfig.Platform.Mixer;
                main.CurrentAudioSettings.SFXVolume = 12.5f;
                main.SaveToFile();
                twitch.ChannelName = "city";
                twitch.SaveToFile();
                mixer.UserName = "streamer";
                mixer.SaveToFile();
                var ads = registry.GetConfig<AdsConfig>();
                Assert.Equal("http://ads/banner.png", ads.Assets["banner"]);
                ads.Assets["corner"] = "http://ads/corner.png";
                ads.SaveToFile();
                // Clearing the cache makes the following reads come from the saved files.
                CoreSandbox.ForgetConfigs();

                main = registry.GetConfig<MainConfig>();
                Assert.Equal(MainConfig.Platform.Mixer, main.CurrentPlatform);
                Assert.Equal(12.5f, main.CurrentAudioSettings.SFXVolume);
                // Values not changed before saving survive the round trip, such as MasterVolume 30
                // and the token abc.
                Assert.Equal(30f, main.CurrentAudioSettings.MasterVolume);
                Assert.True(main.HasAnalyticsAgreed);
                twitch = registry.GetConfig<TwitchConfig>();
                Assert.Equal("city", twitch.ChannelName);
                Assert.Equal("abc", twitch.OAuthToken);
                Assert.Equal("streamer", registry.GetConfig<MixerConfig>().UserName);
                Assert.Equal("9", registry.GetConfig<MixerConfig>().UserId);
                ads = registry.GetConfig<AdsConfig>();
                // The saved file now holds banner and the added corner.
                Assert.Equal(2, ads.Assets.Count);
                Assert.Equal("http://ads/corner.png", ads.Assets["corner"]);
            }
        }

        [Fact]
        public void MissingOrInvalidFilesWarnAndKeepTheDefaults()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.WriteConfig("twitch.json", "{\"TwitchUserId\": \"7\", ");
                sandbox.WriteConfig("ads.json", "not json");

                var main = ConfigRegistry.Instance.GetConfig<MainConfig>();
                // With no main.json there is a warning, and the defaults are Unknown, 70, 100 and
                // no consent.
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[MainConfig] Warning! no config file found"));
                Assert.Equal(MainConfig.Platform.Unknown, main.CurrentPlatform);
                Assert.Equal(70f, main.CurrentAudioSettings.MasterVolume);
                Assert.Equal(100f, main.CurrentAudioSettings.SFXVolume);
                Assert.False(main.HasAnalyticsAgreed);

                var twitch = ConfigRegistry.Instance.GetConfig<TwitchConfig>();
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[TwitchConfig] Warning! invalid config file"));
                // The truncated twitch.json is rejected as a whole, so even the UserId 7 it began
                // with is not read.
                Assert.Equal("", twitch.UserId);
                Assert.Equal("", twitch.OAuthToken);

                Assert.Empty(ConfigRegistry.Instance.GetConfig<AdsConfig>().Assets);
                Assert.True(CoreSandbox.Logged(LogType.Warning, "[AdsConfig] Warning! invalid config file"));

                Directory.Delete(Path.Combine(sandbox.Dir, "config"), true);
                CoreSandbox.ForgetConfigs();
                // With the whole config folder gone, a fresh read still returns the defaults.
                Assert.Equal("", ConfigRegistry.Instance.GetConfig<TwitchConfig>().ChannelName);
            }
        }

        [Fact]
        public void UnknownPlatformAndNonBooleanConsentReadAsUnknownAndNo()
        {
            using (var sandbox = new CoreSandbox())
            {
                sandbox.WriteConfig("main.json", "{\"Platform\": \"youtube\", \"HasAnalyticsAgreed\": \"true\"}");

                var main = ConfigRegistry.Instance.GetConfig<MainConfig>();
                // A platform name that is not known maps to Unknown, and consent given as the
                // string "true" reads as no.
                Assert.Equal(MainConfig.Platform.Unknown, main.CurrentPlatform);
                Assert.False(main.HasAnalyticsAgreed);

                main.SaveToFile();
                // Saving writes Unknown back as a null Platform.
                Assert.Contains("\"Platform\": null", File.ReadAllText(Path.Combine(sandbox.Dir, "config", "main.json")));
            }
        }
    }
}
