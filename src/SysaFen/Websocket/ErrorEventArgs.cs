/*
 * Event data for a socket error, carrying the exception and the message copied from the library's
 * error event.
 */
using System;
using WebSocketSharp;

namespace SysaFen.Websocket
{
    public class ErrorEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public string Message { get; }

        public ErrorEventArgs(Exception exception, string message)
        {
            Message = message;
            Exception = exception;
        }
    }
}
