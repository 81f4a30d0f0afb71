// Stand-in for websocket-sharp's WebSocketSharp.Net.ClientSslConfiguration: holds the TLS protocols the wrapper sets.
using System.Security.Authentication;

namespace WebSocketSharp.Net
{
    public class ClientSslConfiguration
    {
        /// <summary>
        /// Kept for the caller; System.Net.WebSockets.ClientWebSocket on .NET Framework takes its TLS versions
        /// from ServicePointManager, so the stand-in servers (plain ws://) never use this.
        /// </summary>
        public SslProtocols EnabledSslProtocols { get; set; } = SslProtocols.None;
    }
}
