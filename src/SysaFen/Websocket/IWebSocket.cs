/*
 * WebSocket contract built on WebSocketSharp event argument types: open, close, error and message
 * events, plus setting headers, connecting, closing and sending text.
 */
using System;
using System.Collections.Specialized;

using UnityEngine;

using Newtonsoft.Json;

using WebSocketSharp;

namespace SysaFen.Websocket {

    public interface IWebSocket {

      event EventHandler OnOpen;      
      event EventHandler<CloseEventArgs> OnClose;      
      event EventHandler<ErrorEventArgs> OnError;      
      event EventHandler<MessageEventArgs> OnMessage;      

      void SetHeaders(NameValueCollection headers);

      void Connect();

      void Close();

      void Send(string data);
    }

}
