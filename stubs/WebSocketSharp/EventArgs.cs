// Stand-in for websocket-sharp's event arguments (CloseEventArgs, ErrorEventArgs, MessageEventArgs): the members the SysaFen wrapper reads.
using System;
using System.Text;

namespace WebSocketSharp
{
    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason, bool wasClean)
        {
            Code = code;
            Reason = reason ?? "";
            WasClean = wasClean;
        }

        /// <summary>The close status code (1005 when none was given, 1006 when the connection was lost).</summary>
        public ushort Code { get; }

        public string Reason { get; }

        /// <summary>Whether the closing handshake completed.</summary>
        public bool WasClean { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }

    public class MessageEventArgs : EventArgs
    {
        private readonly bool binary;

        internal MessageEventArgs(bool binary, byte[] rawData)
        {
            this.binary = binary;
            RawData = rawData;
            if (!binary)
            {
                Data = Encoding.UTF8.GetString(rawData);
            }
        }

        /// <summary>The text of a text message; null for binary messages.</summary>
        public string Data { get; }

        public byte[] RawData { get; }

        public bool IsText
        {
            get { return !binary; }
        }

        public bool IsBinary
        {
            get { return binary; }
        }

        /// <summary>Pings are answered by the socket itself and never raised, so this is always false.</summary>
        public bool IsPing
        {
            get { return false; }
        }
    }
}
