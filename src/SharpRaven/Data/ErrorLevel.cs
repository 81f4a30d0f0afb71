using SharpRaven;
using SharpRaven.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SharpRaven.Data;

namespace SharpRaven.Data
{
    /// <summary>
    /// The sentry event's level.
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// The fatal level.
        /// </summary>
        fatal,

        /// <summary>
        /// The error level.
        /// </summary>
        error,

        /// <summary>
        /// The warning level.
        /// </summary>
        warning,

        /// <summary>
        /// The info level.
        /// </summary>
        info,

        /// <summary>
        /// The debug level.
        /// </summary>
        debug
    }
}
