// Stand-in for SharpRaven's Unity RavenErrorLogger (the Sentry server is not reachable here): keeps tags, captures logged errors and prints the JSON events it would send.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SharpRaven.Data;
using UnityEngine;
using UnityEngine.StandIn;

namespace SharpRaven
{
    public class RavenErrorLogger : MonoBehaviour
    {

        private static RavenErrorLogger instance;

        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        /// <summary>The project's DSN; without one (or with an invalid one) events are only printed.</summary>
        [SerializeField]
        private string dsn;

        /// <summary>Tags set in the inspector, added on Awake.</summary>
        [SerializeField]
        private TagEntry[] defaultTags = new TagEntry[0];

        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        private bool listening;

        /// <summary>The logger in the scene; one is created (on its own GameObject) when there is none.</summary>
        public static RavenErrorLogger Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<RavenErrorLogger>();
                }
                if (instance == null)
                {
                    instance = new GameObject("RavenErrorLogger").AddComponent<RavenErrorLogger>();
                }
                return instance;
            }
        }

        /// <summary>True when a logger exists, without creating one.</summary>
        public static bool HasInstance()
        {
            return instance != null;
        }

        public string Dsn
        {
            get { return dsn; }
            set { dsn = value; }
        }

        /// <summary>The tags sent with every event.</summary>
        public IDictionary<string, string> Tags
        {
            get { return new Dictionary<string, string>(tags); }
        }

        public void SetTag(string key, string value)
        {
            tags[key] = value;
        }

        /// <summary>The tag's value, or null when it is not set.</summary>
        public string GetTag(string key)
        {
            string value;
            return tags.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Captures a message as an event with the current tags; returns the event's JSON.</summary>
        public string CaptureMessage(string message, ErrorLevel level = ErrorLevel.error, string stackTrace = null)
        {
            var payload = new Dictionary<string, object>
            {
                { "event_id", Guid.NewGuid().ToString("N") },
                { "timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") },
                { "level", level },
                { "logger", "unity" },
                { "platform", "csharp" },
                { "message", message },
                { "sdk", new Sdk { Name = "SharpRaven.Unity", Version = "stand-in" } },
                { "tags", Tags }
            };
            if (stackTrace != null)
            {
                payload["culprit"] = stackTrace;
            }
            var json = JsonConvert.SerializeObject(payload, jsonSettings);
            Debug.Log($"[Raven] would send to {StoreUri()}: {json}");
            return json;
        }

        private string StoreUri()
        {
            if (string.IsNullOrEmpty(dsn))
            {
                return "(no DSN set)";
            }
            try
            {
                return new Dsn(dsn).SentryURI;
            }
            catch (ArgumentException)
            {
                return "(invalid DSN)";
            }
        }

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (!ReferenceEquals(instance, this))
            {
                Debug.LogWarning("[Raven] more than one RavenErrorLogger; the first one is used");
            }
            foreach (var tag in defaultTags ?? new TagEntry[0])
            {
                if (!string.IsNullOrEmpty(tag.key))
                {
                    SetTag(tag.key, tag.value);
                }
            }
        }

        /// <summary>Errors, asserts and exceptions from the log become events; its own lines are plain logs, so they are not captured again.</summary>
        private void OnLogged(LogType type, string message)
        {
            if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)
            {
                CaptureMessage(message, ErrorLevel.error);
            }
        }

        void OnEnable()
        {
            if (!listening)
            {
                Engine.Logged += OnLogged;
                listening = true;
            }
        }

        void OnDisable()
        {
            StopListening();
        }

        private void StopListening()
        {
            if (listening)
            {
                Engine.Logged -= OnLogged;
                listening = false;
            }
        }

        void OnDestroy()
        {
            StopListening();
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }
    }
}
