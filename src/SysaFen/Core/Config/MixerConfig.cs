/*
 * Loads Mixer account and channel settings from config\mixer.json at construction, normalizes
 * them, and writes them back with SaveToFile. Each property maps to a file key with a Mixer
 * prefix. Read failures are logged as warnings, and Verify still runs afterwards. Every property
 * therefore comes out as an empty string rather than null when the file or a key is absent.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SysaFen.Core.Config
{
    public class MixerConfig : IConfig
    {
        private const string FILE_NAME = "mixer.json";

        public string UserId { get; set; }
        public string UserName { get; set; }

        public string OAuthToken { get; set; }

        public string ChannelId { get; set; }

        public string ChannelName { get; set; }

        public MixerConfig()
        {
            // Verify must follow the load so that values missing from the file, still null at this
            // point, become empty strings.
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
                    UserId = (string)o["MixerUserId"];
                    UserName = (string)o["MixerUserName"];
                    OAuthToken = (string)o["MixerOAuthToken"];
                    ChannelId = (string)o["MixerChannelId"];
                    ChannelName = (string)o["MixerChannelName"];
                }
            }
            catch (JsonReaderException jsonException)
            {
                Debug.LogWarning($"[{nameof(MixerConfig)}] Warning! invalid config file");
            }
            catch (FileNotFoundException notFound)
            {
                Debug.LogWarning($"[{nameof(MixerConfig)}] Warning! no config file found");
            }
            catch(System.IO.IsolatedStorage.IsolatedStorageException e)
            {
                Debug.LogWarning($"[{nameof(MixerConfig)}] Warning! no config file found");
            }
            // Mono raises this where Unity's runtime raises the IsolatedStorageException above: no config folder.
            catch (DirectoryNotFoundException)
            {
                Debug.LogWarning($"[{nameof(MixerConfig)}] Warning! no config file found");
            }
        }

        private void Verify()
        {
            UserId = VerifyString(UserId, string.Empty);
            UserName = VerifyString(UserName, string.Empty);
            OAuthToken = VerifyString(OAuthToken, string.Empty);

            ChannelId = VerifyString(ChannelId, string.Empty);
            ChannelName = VerifyString(ChannelName, string.Empty);
        }

        /// <summary>
        /// Null and empty both give the fallback, and any other string, whitespace included, is
        /// kept as is. Every caller passes string.Empty, so in practice this only turns null into
        /// an empty string.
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
            // Uses the same keys that LoadFromFile reads, so saved values load back into the same
            // properties; the token is written as held in memory.
            JObject o = new JObject {
                    { "MixerUserId", UserId },
                    { "MixerUserName", UserName },
                    { "MixerOAuthToken", OAuthToken },
                    { "MixerChannelId", ChannelId },
                    { "MixerChannelName", ChannelName },
                };

            // Overwrites mixer.json; IO errors here are not caught.
            using (StreamWriter sr = new StreamWriter(fileName))
            using (JsonTextWriter writer = new JsonTextWriter(sr))
            {
                writer.Formatting = Formatting.Indented;

                o.WriteTo(writer);
            }
        }
    }
}
