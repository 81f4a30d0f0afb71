/*
 * Event data for an incoming socket message: the text data, the raw bytes, and flags for text,
 * binary or ping frames, all copied from the library's event.
 */
using System;
using WebSocketSharp;

namespace SysaFen.Websocket
{
    public class MessageEventArgs : EventArgs
    {
        public string Data { get; }

        public bool IsText { get; }

        public bool IsPing { get; }

        public bool IsBinary { get; }

        public byte[] RawData { get; }

        public MessageEventArgs(string data, bool isBinary, bool isPing, bool isText, byte[] rawData)
        {
            Data = data;
            IsBinary = isBinary;
            IsPing = isPing;
            IsText = isText;
            RawData = rawData;
        }
    }
}
