/*
 * Holds the ad asset map, from id to URL, read from config\ads.json relative to the working
 * directory when constructed and written back by SaveToFile. The file is expected to hold an
 * "assets" object whose members become dictionary entries. Read failures for a bad, absent or
 * unreachable file are logged as warnings and leave Assets as the empty dictionary it starts with.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SysaFen.Core.Config
{
    public class AdsConfig : IConfig
    {
        private const string FILE_NAME = "ads.json";

        public Dictionary<string, string> Assets { get; set; } = new Dictionary<string, string>();

        public AdsConfig()
        {
            LoadFromFile();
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
                    ParseJson(o);
                }
            }
            catch (JsonReaderException jsonException)
            {
                Debug.LogWarning($"[{nameof(AdsConfig)}] Warning! invalid config file");
            }
            catch (FileNotFoundException notFound)
            {
                Debug.LogWarning($"[{nameof(AdsConfig)}] Warning! no config file found");
            }
            catch(System.IO.IsolatedStorage.IsolatedStorageException e)
            {
                Debug.LogWarning($"[{nameof(AdsConfig)}] Warning! no config file found");
            }
            // Mono raises this where Unity's runtime raises the IsolatedStorageException above: no config folder.
            catch (DirectoryNotFoundException)
            {
                Debug.LogWarning($"[{nameof(AdsConfig)}] Warning! no config file found");
            }
        }

        private void ParseJson(JObject o)
        {
            JObject assetObject = (JObject)o["assets"];
            // A fresh dictionary replaces the initial one, so only keys from the file remain; each
            // value is cast to a string.
            Assets = new Dictionary<string, string>();
            foreach (var item in assetObject)
            {
                Assets[item.Key] = (string)item.Value;
            }
        }

        public void SaveToFile()
        {
            string fileName = $@".\config\{FILE_NAME}";
            // Writes the same "assets" shape that ParseJson reads, so a save followed by a load
            // gives back the same map.
            JObject o = new JObject {
                    { "assets", JObject.FromObject(Assets) },
                };

            // StreamWriter overwrites any existing file; exceptions here, such as a missing config
            // folder, are not caught.
            using (StreamWriter sr = new StreamWriter(fileName))
            using (JsonTextWriter writer = new JsonTextWriter(sr))
            {
                writer.Formatting = Formatting.Indented;

                o.WriteTo(writer);
            }
        }
    }
}
