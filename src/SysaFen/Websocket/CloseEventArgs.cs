/*
 * Event data for a closed socket: the close code, the reason, and whether the close was clean,
 * copied from the library's own close event.
 */
using System;
using WebSocketSharp;

namespace SysaFen.Websocket
{
    public class CloseEventArgs : EventArgs
    {
        public ushort Code { get; }

        public string Reason { get; }

        public bool WasClean { get; }
        
        public CloseEventArgs(ushort code, string reason, bool wasClean)
        {
            Code = code;
            Reason = reason;
            WasClean = wasClean;
        }
    }
}
