// Stand-in services' websocket side (no original): the joined clients of one service and sending to them.
using System;
using System.Collections.Generic;
using System.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StreamServices
{
    /// <summary>
    /// A websocket client of one stand-in service (T). A client that joined stays in its service's list until it
    /// closes; SendAll sends a text to the joined clients that take it.
    /// </summary>
    public abstract class ServiceSocket<T> : WebSocketBehavior where T : ServiceSocket<T>
    {
        private static readonly List<T> clients = new List<T>();

        protected void Join()
        {
            lock (clients)
            {
                clients.Add((T)this);
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            lock (clients)
            {
                clients.Remove((T)this);
            }
        }

        /// <summary>Sends the text to each joined client that takes it (every one without a filter); returns how many got it.</summary>
        protected static int SendAll(string text, Func<T, bool> takes = null)
        {
            List<T> receivers;
            lock (clients)
            {
                receivers = clients.Where(c => takes == null || takes(c)).ToList();
            }
            foreach (var client in receivers)
            {
                client.Send(text);
            }
            return receivers.Count;
        }
    }
}
