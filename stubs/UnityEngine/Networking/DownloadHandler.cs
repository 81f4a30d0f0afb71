// Stand-in for UnityEngine.Networking's DownloadHandler, DownloadHandlerBuffer, DownloadHandlerTexture and UnityWebRequestTexture (Unity is not available here).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Receives the response body of a UnityWebRequest.</summary>
    public abstract class DownloadHandler
    {
        private readonly object sync = new object();
        private byte[] received;
        private string contentType;

        /// <summary>The raw response body; null before the request completes.</summary>
        public byte[] data
        {
            get { lock (sync) { return received; } }
        }

        /// <summary>The body decoded with the charset of the response's Content-Type (UTF-8 when none).</summary>
        public string text
        {
            get
            {
                byte[] bytes;
                string type;
                lock (sync)
                {
                    bytes = received;
                    type = contentType;
                }
                if (bytes == null)
                {
                    return "";
                }
                return CharsetOf(type).GetString(bytes);
            }
        }

        /// <summary>Stores the body; returns an error message when the handler cannot process it, else null.</summary>
        internal string ReceiveData(byte[] body, string responseContentType)
        {
            lock (sync)
            {
                received = body;
                contentType = responseContentType;
            }
            return Process(body);
        }

        protected virtual string Process(byte[] body)
        {
            return null;
        }

        private static Encoding CharsetOf(string type)
        {
            if (type != null)
            {
                foreach (string part in type.Split(';'))
                {
                    string p = part.Trim();
                    if (p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            return Encoding.GetEncoding(p.Substring(8).Trim('"', ' '));
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }
            return new UTF8Encoding(false);
        }
    }

    /// <summary>Keeps the body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Decodes the body into a Texture2D sized from the image header (PNG, JPEG, GIF).</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private volatile Texture2D decoded;

        /// <summary>The decoded texture; null when the body was not an image or the request is not done.</summary>
        public Texture2D texture
        {
            get { return decoded; }
        }

        protected override string Process(byte[] body)
        {
            decoded = Texture2D.FromImageBytes(body);
            if (decoded == null)
            {
                return "Failed to decode texture: unknown image format";
            }
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www == null)
            {
                throw new ArgumentNullException(nameof(www));
            }
            if (!www.isDone)
            {
                throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            }
            var handler = www.downloadHandler as DownloadHandlerTexture;
            if (handler == null)
            {
                throw new InvalidOperationException("Can't get content from a UnityWebRequest without a DownloadHandlerTexture");
            }
            return handler.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
        }
    }
}
