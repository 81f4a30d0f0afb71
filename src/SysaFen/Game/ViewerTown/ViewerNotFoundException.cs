/*
 * Declares a serializable exception type that adds no state of its own; each constructor hands its
 * arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SysaFen.Game.ViewerTown
{
    [Serializable]
    class ViewerNotFoundException : Exception
    {
        public ViewerNotFoundException()
        {
        }

        public ViewerNotFoundException(string message) : base(message) { }
        public ViewerNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Deserialization constructor that lets this serializable type be rebuilt from
        /// SerializationInfo, restoring the base Exception fields.
        /// </summary>
        public ViewerNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
