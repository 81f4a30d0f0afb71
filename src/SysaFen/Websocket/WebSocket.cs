/*
 * Wraps a WebSocketSharp socket behind IWebSocket, translating its close, error and message events
 * into this namespace's own event-args types. For each subscription, a wrapper delegate is created
 * and attached to the inner socket. A dictionary keyed by the caller's handler keeps those
 * wrappers so they can be detached later. Open events need no translation and are forwarded
 * directly. Connecting is asynchronous, while sending and closing go straight through to the inner
 * socket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Authentication;
using UnityEngine;
using URI = System.Uri;
using WebSocketSharp;

using WSHandler = System.EventHandler;
using CSHandler = System.EventHandler<SysaFen.Websocket.CloseEventArgs>;
using EHandler = System.EventHandler<SysaFen.Websocket.ErrorEventArgs>;
using MHandler = System.EventHandler<SysaFen.Websocket.MessageEventArgs>;
using WSCloseHandler = System.EventHandler<WebSocketSharp.CloseEventArgs>;
using WSErrorHandler = System.EventHandler<WebSocketSharp.ErrorEventArgs>;
using WSMessageHandler = System.EventHandler<WebSocketSharp.MessageEventArgs>;

namespace SysaFen.Websocket
{
    public class WebSocket : IWebSocket
    {
        WebSocketSharp.WebSocket webSocket;
        /// <summary>
        /// Each caller handler maps to a queue of its wrappers, one per subscription. The same
        /// handler added twice gets two wrappers, and each removal detaches one of them.
        /// </summary>
        Dictionary<CSHandler, Queue<WSCloseHandler>> closeDelegates = new Dictionary<CSHandler, Queue<WSCloseHandler>>();
        Dictionary<EHandler, Queue<WSErrorHandler>> errorDelegates = new Dictionary<EHandler, Queue<WSErrorHandler>>();
        Dictionary<MHandler, Queue<WSMessageHandler>> messageDelegates = new Dictionary<MHandler, Queue<WSMessageHandler>>();

        public event WSHandler OnOpen
        {
            add => webSocket.OnOpen += value;
            remove => webSocket.OnOpen -= value;
        }

        public event CSHandler OnClose
        {
            add
            {
                // The wrapper converts the library's args into this namespace's type before
                // calling the subscriber.
                WSCloseHandler del = (sender, args) =>
                {
                    value(sender, new CloseEventArgs(args.Code, args.Reason, args.WasClean));
                };

                Queue<WSCloseHandler> eventQueue;
                // The first subscription of a handler creates its queue; later ones reuse it.
                if (!closeDelegates.TryGetValue(value, out eventQueue))
                {
                    eventQueue = new Queue<WSCloseHandler>();
                    closeDelegates[value] = eventQueue;
                }
                eventQueue.Enqueue(del);
                webSocket.OnClose += del;
            }
            // Removing a handler that was never added, or was already fully removed, finds no
            // queue and does nothing.
            remove
            {
                Queue<WSCloseHandler> eventQueue;
                if (closeDelegates.TryGetValue(value, out eventQueue))
                {
                    // The oldest wrapper is removed first. All wrappers for one handler behave the
                    // same, so which one goes does not matter. The entry is dropped once its queue
                    // empties, so a later add starts fresh.
                    var del = eventQueue.Dequeue();
                    webSocket.OnClose -= del;
                    if (eventQueue.Count == 0)
                    {
                        closeDelegates.Remove(value);
                    }
                }
            }
        }

        public event EHandler OnError
        {
            add
            {
                // The same wrapper-and-queue scheme as OnClose, applied to errors.
                WSErrorHandler del = (sender, args) =>
                {
                    value(sender, new ErrorEventArgs(args.Exception, args.Message));
                };

                Queue<WSErrorHandler> eventQueue;
                if (!errorDelegates.TryGetValue(value, out eventQueue))
                {
                    eventQueue = new Queue<WSErrorHandler>();
                    errorDelegates[value] = eventQueue;
                }
                eventQueue.Enqueue(del);
                webSocket.OnError += del;
            }
            remove
            {
                Queue<WSErrorHandler> eventQueue;
                if (errorDelegates.TryGetValue(value, out eventQueue))
                {
                    var del = eventQueue.Dequeue();
                    webSocket.OnError -= del;
                    if (eventQueue.Count == 0)
                    {
                        errorDelegates.Remove(value);
                    }
                }
            }
        }
        
        public event MHandler OnMessage
        {
            add
            {
                // The same wrapper-and-queue scheme as OnClose, applied to messages.
                WSMessageHandler del = (sender, args) =>
                {
                    value(sender, new MessageEventArgs(args.Data, args.IsBinary, args.IsPing, args.IsText, args.RawData));
                };

                Queue<WSMessageHandler> eventQueue;
                if (!messageDelegates.TryGetValue(value, out eventQueue))
                {
                    eventQueue = new Queue<WSMessageHandler>();
                    messageDelegates[value] = eventQueue;
                }
                eventQueue.Enqueue(del);
                webSocket.OnMessage += del;
            }
            remove
            {
                Queue<WSMessageHandler> eventQueue;
                if (messageDelegates.TryGetValue(value, out eventQueue))
                {
                    var del = eventQueue.Dequeue();
                    webSocket.OnMessage -= del;
                    if (eventQueue.Count == 0)
                    {
                        messageDelegates.Remove(value);
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates the socket without connecting, starts it with an empty header collection, and
        /// limits TLS to version 1.2.
        /// </summary>
        public WebSocket(string url)
        {
            webSocket = new WebSocketSharp.WebSocket(url);
            webSocket.SetHeaders(new NameValueCollection());
            webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
        }

        /// <summary>
        /// Replaces the inner socket's header collection; call this before Connect for the headers
        /// to take part in the handshake.
        /// </summary>
        public void SetHeaders(NameValueCollection headers)
        {
            webSocket.SetHeaders(headers);
        }

        public void Connect()
        {
            // Starts connecting without blocking. Completion is reported through OnOpen, and
            // failures through OnError and OnClose.
            webSocket.ConnectAsync();
        }

        public void Close()
        {
            webSocket.Close();
        }

        public void Send(string data)
        {
            webSocket.Send(data);
        }
    }
}
