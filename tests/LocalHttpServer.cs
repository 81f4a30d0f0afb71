/*
 * Runs a throwaway HTTP listener on a loopback port so a test can answer requests as if it were a
 * remote backend, and builds small PNG files to use in replies. The constructor picks a port,
 * starts the listener and launches a background loop. For each request the loop reads the body,
 * records a one-line summary in Received, passes the request to the caller's responder, and closes
 * the response whether or not the responder throws. Dispose closes the listener, which makes the
 * pending accept throw and ends the loop. Png builds the image from IHDR, IDAT and IEND chunks,
 * and Chunk writes each one with its length and CRC.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SysaFen.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 (free port) for one test: answers each request with what Respond gives and
    /// keeps what it received ("METHOD path header body" lines).
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        public delegate void Responder(HttpListenerRequest request, string body, HttpListenerResponse response);

        private readonly HttpListener listener = new HttpListener();
        private readonly Responder respond;

        public string Url { get; }
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

        public LocalHttpServer(Responder respond)
        {
            this.respond = respond;
            // Binding to port 0 makes the OS pick a free port, and the probe is stopped right away
            // so HttpListener can bind that same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            // HttpListener prefixes must end with a slash, while Url has none so tests can append
            // paths such as "/v1/fetch".
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose closes the listener, this await throws and the loop returns.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                // The input stream is read in full here, so the recorded line and the responder
                // see the same body text; the responder gets it as a string because the stream is
                // already consumed.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var request = context.Request;
                // If X-Test is absent, its segment is empty and two spaces sit between path and
                // body. The loyalty test matches "GET /v1/fetch?streamid=m20000000 " with a
                // trailing space for this reason.
                Received.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["X-Test"]} {body}");
                try
                {
                    respond(request, body, context.Response);
                }
                finally
                {
                    // Closing in finally always finishes the reply, so the client never waits
                    // forever. An exception from the responder still leaves Serve after this block
                    // and stops the loop.
                    context.Response.Close();
                }
            }
        }

        public static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            // The length must be set before anything is written to OutputStream.
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>A valid RGBA PNG of the given size (all pixels transparent).</summary>
        public static byte[] Png(int width, int height)
        {
            // Each scanline is one filter byte (0 means no filter) plus 4 RGBA bytes per pixel,
            // all zero, so every pixel is transparent black. A 2x2 image needs 2 * (1 + 8) = 18
            // bytes.
            var raw = new byte[height * (1 + width * 4)];
            var output = new MemoryStream();
            output.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)width);
            WriteBigEndian(header, (uint)height);
            // These bytes are bit depth 8, colour type 6 (RGBA), then compression, filter and
            // interlace all 0.
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(output, "IHDR", header.ToArray());
            var zlib = new MemoryStream();
            // DeflateStream emits raw deflate, so the zlib header 0x78 0x9C is written by hand and
            // the Adler-32 trailer is added below. leaveOpen keeps zlib usable after the using
            // block disposes deflate and flushes the last block.
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            // Adler-32 over the uncompressed bytes, modulo 65521. For all-zero input a stays 1 and
            // b ends as the byte count, so 18 bytes give (18 << 16) | 1.
            uint a = 1, b = 0;
            foreach (byte x in raw)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            WriteBigEndian(zlib, (b << 16) | a);
            Chunk(output, "IDAT", zlib.ToArray());
            Chunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        private static void Chunk(Stream output, string type, byte[] data)
        {
            // The CRC covers the type and the data but not the length, so the two are joined in
            // one buffer.
            var typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);
            WriteBigEndian(output, (uint)data.Length);
            output.Write(typed, 0, typed.Length);
            // Bitwise CRC-32 with the reflected polynomial 0xEDB88320, starting from all ones and
            // inverted at the end, as PNG specifies. For IEND the CRC covers only the four type
            // letters.
            uint crc = 0xFFFFFFFF;
            foreach (byte x in typed)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            WriteBigEndian(output, crc ^ 0xFFFFFFFF);
        }

        private static void WriteBigEndian(Stream output, uint value)
        {
            // PNG stores integers big-endian, so the value is shifted and truncated high byte
            // first.
            output.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }
    }
}
