/*
 * Loads Twitch account settings from config\twitch.json at construction, normalizes them, and
 * writes them back with SaveToFile. Properties map to file keys prefixed with Twitch. Read
 * failures are logged. Verify then turns any missing value into an empty string and strips the
 * oauth: marker from the token.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SysaFen.Core.Config
{
    public class TwitchConfig : IConfig
    {
        private const string FILE_NAME = "twitch.json";

        public string UserId { get; set; }
        public string UserName { get; set; }

        public string OAuthToken { get; set; }

        public string ChannelName { get; set; }

        public TwitchConfig()
        {
            // Verify has to run after the load so that absent keys, null at that point, are
            // replaced before the token is edited.
            LoadFromFile();
            Verify();
        }

        private void LoadFromFile()
        {
            string fileName = $@".\config\{FILE_NAME}";
            try
            {
                using (StreamReader sr = new StreamReader(fileName))
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    JObject o = JObject.Load(reader);
                    UserId = (string)o["TwitchUserId"];
                    UserName = (string)o["TwitchUserName"];
                    OAuthToken = (string)o["TwitchOAuthToken"];
                    ChannelName = (string)o["TwitchChannelName"];
                }
            }
            catch (JsonReaderException jsonException)
            {
                Debug.LogWarning($"[{nameof(TwitchConfig)}] Warning! invalid config file");
            }
            catch (FileNotFoundException notFound)
            {
                Debug.LogWarning($"[{nameof(TwitchConfig)}] Warning! no config file found");
            }
            catch(System.IO.IsolatedStorage.IsolatedStorageException e)
            {
                Debug.LogWarning($"[{nameof(TwitchConfig)}] Warning! no config file found");
            }
            // Mono raises this where Unity's runtime raises the IsolatedStorageException above: no config folder.
            catch (DirectoryNotFoundException)
            {
                Debug.LogWarning($"[{nameof(TwitchConfig)}] Warning! no config file found");
            }
        }

        private void Verify()
        {
            UserId = VerifyString(UserId, string.Empty);
            UserName = VerifyString(UserName, string.Empty);
            OAuthToken = VerifyString(OAuthToken, string.Empty);
            // This must come after VerifyString, because Replace on a null token would throw. It
            // removes every occurrence, not only a leading one; for example "oauth:abc123" becomes
            // "abc123".
            OAuthToken = OAuthToken.Replace("oauth:", "");
            ChannelName = VerifyString(ChannelName, string.Empty);
        }

        /// <summary>
        /// Null or empty gives the fallback; otherwise the string is returned unchanged.
        /// </summary>
        private string VerifyString(string str, string fallback)
        {
            if (string.IsNullOrEmpty(str))
            {
                return fallback;
            }
            return str;
        }

        public void SaveToFile()
        {
            string fileName = $@".\config\{FILE_NAME}";
            // The token is written after stripping, so a saved file no longer carries the oauth:
            // marker; keys match those that LoadFromFile reads.
            JObject o = new JObject {
                    { "TwitchUserId", UserId },
                    { "TwitchUserName", UserName },
                    { "TwitchOAuthToken", OAuthToken },
                    { "TwitchChannelName", ChannelName },
                };

            using (StreamWriter sr = new StreamWriter(fileName))
            using (JsonTextWriter writer = new JsonTextWriter(sr))
            {
                writer.Formatting = Formatting.Indented;

                o.WriteTo(writer);
            }
        }
    }
}
