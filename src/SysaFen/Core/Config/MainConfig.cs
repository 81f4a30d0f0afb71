/*
 * Loads general settings from config\main.json at construction and writes them back with
 * SaveToFile; these are the streaming platform, the audio volumes and analytics consent. Audio
 * defaults are set before the file is opened, so they survive any read failure, and each volume
 * key found in the file then overrides its own default. A missing, unreadable or invalid file is
 * logged and leaves the platform Unknown and consent false. Keys are read and written under the
 * same names, so a save and reload round-trips.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SysaFen.Core.Config
{
    public class MainConfig : IConfig
    {
        /// <summary>
        /// Unknown is 0, so it is also the value CurrentPlatform holds when nothing sets it.
        /// </summary>
        public enum Platform
        {
            Unknown = 0,
            Mixer = 1,
            Twitch = 2,
        }
        /// <summary>
        /// Plain holder of three volumes, changed one property at a time when the file is read.
        /// </summary>
        public class AudioSettings
        {
            public AudioSettings(float masterVolume, float sfxVolume, float musicVolume)
            {
                MasterVolume = masterVolume;
                SFXVolume = sfxVolume;
                MusicVolume = musicVolume;
            }

            public float MasterVolume { get; set; }
            public float SFXVolume { get; set; }
            public float MusicVolume { get; set; }
        }

        private const string FILE_NAME = "main.json";

        public Platform CurrentPlatform { get; set; }
        public AudioSettings CurrentAudioSettings { get; set; }
        /// <summary>
        /// The setter is private, so only the file read changes it, and SaveToFile writes the
        /// loaded value back unchanged.
        /// </summary>
        public bool HasAnalyticsAgreed { get; private set; }

        public MainConfig()
        {
            LoadFromFile();
        }

        private void LoadFromFile()
        {
            string fileName = $@".\config\{FILE_NAME}";
            try
            {
                // Defaults are 70 master, 100 sfx and 100 music. They are set first so
                // CurrentAudioSettings is never null after construction, even when the file cannot
                // be read.
                CurrentAudioSettings = new AudioSettings(70f, 100f, 100f);
                using (StreamReader sr = new StreamReader(fileName))
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    JObject o = JObject.Load(reader);
                    JObject audioSettings = (JObject)o["AudioSettings"];
                    // A missing AudioSettings object or a missing key keeps the matching default.
                    // For example, a file with only masterVolume 50 gives 50, 100, 100.
                    if(audioSettings != null)
                    {
                        var masterVolume = audioSettings["masterVolume"];
                        var sfxVolume = audioSettings["sfxVolume"];
                        var musicVolume = audioSettings["musicVolume"];
                        if (masterVolume != null)
                        {
                            CurrentAudioSettings.MasterVolume = (float)masterVolume;
                        }
                        if (sfxVolume != null)
                        {
                            CurrentAudioSettings.SFXVolume = (float)sfxVolume;
                        }
                        if (musicVolume != null)
                        {
                            CurrentAudioSettings.MusicVolume = (float)musicVolume;
                        }
                    }

                    string platformString = (string)o["Platform"];
                    if (platformString != null)
                    {
                        // The match is case-insensitive through ToLower, so "Twitch" and "TWITCH"
                        // both select Twitch; any other text selects Unknown.
                        switch (platformString.ToLower())
                        {
                            case "mixer":
                                CurrentPlatform = Platform.Mixer;
                                break;
                            case "twitch":
                                CurrentPlatform = Platform.Twitch;
                                break;
                            default:
                                CurrentPlatform = Platform.Unknown;
                                break;
                        }
                    } else
                    {
                        CurrentPlatform = Platform.Unknown;
                    }

                    var hasAnalyticsAgreed = o["HasAnalyticsAgreed"];
                    // Only a JSON boolean counts; a string such as "true", or a number, leaves
                    // consent false.
                    if(hasAnalyticsAgreed != null && hasAnalyticsAgreed.Type == JTokenType.Boolean)
                    {
                        HasAnalyticsAgreed = (bool)hasAnalyticsAgreed;
                    } else
                    {
                        HasAnalyticsAgreed = false;
                    }
                }
            }
            catch (JsonReaderException jsonException)
            {
                Debug.LogWarning($"[{nameof(MainConfig)}] Warning! invalid config file");
            }
            catch (FileNotFoundException notFound)
            {
                Debug.LogWarning($"[{nameof(MainConfig)}] Warning! no config file found");
            }
            catch (System.IO.IsolatedStorage.IsolatedStorageException e)
            {
                Debug.LogWarning($"[{nameof(MainConfig)}] Warning! no config file found");
            }
            // Mono raises this where Unity's runtime raises the IsolatedStorageException above: no config folder.
            catch (DirectoryNotFoundException)
            {
                Debug.LogWarning($"[{nameof(MainConfig)}] Warning! no config file found");
            }
        }

        public void SaveToFile()
        {
            string fileName = $@".\config\{FILE_NAME}";
            string platformString;
            switch (CurrentPlatform)
            {
                case Platform.Mixer:
                    platformString = "mixer";
                    break;
                case Platform.Twitch:
                    platformString = "twitch";
                    break;
                default:
                    // Unknown is saved as JSON null, which the loader maps back to Unknown.
                    platformString = null;
                    break;
            }
            JObject o = new JObject {
                    { "Platform", platformString },
                    { "AudioSettings",  new
                        JObject {
                             { "masterVolume", CurrentAudioSettings.MasterVolume },
                             { "sfxVolume", CurrentAudioSettings.SFXVolume },
                             { "musicVolume", CurrentAudioSettings.MusicVolume },
                        }
                    },
                    { "HasAnalyticsAgreed", HasAnalyticsAgreed}
                };

            // Overwrites main.json; write errors are not caught and reach the caller.
            using (StreamWriter sr = new StreamWriter(fileName))
            using (JsonTextWriter writer = new JsonTextWriter(sr))
            {
                writer.Formatting = Formatting.Indented;

                o.WriteTo(writer);
            }

        }
    }
}
