using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace SharpRaven.Data
{
    /// <summary>
    /// A Raven SDK interface.
    /// </summary>
    public struct Sdk
    {
        /// <summary>
        /// Gets or sets the name of the SDK.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Gets or sets the version of the SDK.
        /// </summary>
        /// <value>The version.</value>
        [JsonProperty("version")]
        public string Version;

        /// <summary>
        /// Gets or sets the user agent of the SDK.
        /// </summary>
        /// <value>The user agent.</value>
        public string UserAgent;
    }
}
