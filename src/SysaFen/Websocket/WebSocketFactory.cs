/*
 * Creates sockets as IWebSocket, currently always the WebSocketSharp-backed WebSocket, so callers
 * depend only on the interface.
 */
using System;
using URI = System.Uri;

namespace SysaFen.Websocket
{
    public static class WebSocketFactory
    {
        public static IWebSocket CreateWebSocket(String url)
        {
            return new WebSocket(url);
        }
    }
}
