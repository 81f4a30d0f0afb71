// Stand-in for UnityEngine's Texture and Texture2D (Unity is not available here): size holders; downloaded textures take their size from the image header.
namespace UnityEngine
{
    /// <summary>Base of all textures: a size and the object's name.</summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Builds a texture from encoded image bytes (PNG, JPEG or GIF), sized from the image header;
        /// null when the bytes are not such an image.
        /// </summary>
        internal static Texture2D FromImageBytes(byte[] data)
        {
            int w, h;
            if (!TryReadImageSize(data, out w, out h))
            {
                return null;
            }
            return new Texture2D(w, h);
        }

        /// <summary>Reads width and height from a PNG IHDR chunk, a JPEG SOF segment or a GIF header.</summary>
        internal static bool TryReadImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null)
            {
                return false;
            }

            // PNG: 8-byte signature, then the IHDR chunk (length, "IHDR", width, height; big-endian).
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G'
                && d[4] == 0x0D && d[5] == 0x0A && d[6] == 0x1A && d[7] == 0x0A
                && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
            {
                width = ReadInt32BE(d, 16);
                height = ReadInt32BE(d, 20);
                return width > 0 && height > 0;
            }

            // GIF: "GIF87a"/"GIF89a", then the logical screen width and height (little-endian).
            if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F' && d[3] == '8'
                && (d[4] == '7' || d[4] == '9') && d[5] == 'a')
            {
                width = d[6] | (d[7] << 8);
                height = d[8] | (d[9] << 8);
                return width > 0 && height > 0;
            }

            // JPEG: SOI, then segments up to a start-of-frame marker holding height and width.
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 1 < d.Length)
                {
                    if (d[i] != 0xFF)
                    {
                        return false;
                    }
                    byte marker = d[i + 1];
                    if (marker == 0xFF)
                    {
                        i++; // fill byte
                        continue;
                    }
                    i += 2;
                    if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                    {
                        continue; // markers without a length
                    }
                    if (marker == 0xD9 || marker == 0xDA || i + 1 >= d.Length)
                    {
                        return false; // end of image or scan data before any frame header
                    }
                    int length = (d[i] << 8) | d[i + 1];
                    bool startOfFrame = marker >= 0xC0 && marker <= 0xCF
                        && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (startOfFrame)
                    {
                        if (length < 7 || i + 6 >= d.Length)
                        {
                            return false;
                        }
                        height = (d[i + 3] << 8) | d[i + 4];
                        width = (d[i + 5] << 8) | d[i + 6];
                        return width > 0 && height > 0;
                    }
                    if (length < 2)
                    {
                        return false;
                    }
                    i += length;
                }
            }
            return false;
        }

        private static int ReadInt32BE(byte[] d, int offset)
        {
            return (d[offset] << 24) | (d[offset + 1] << 16) | (d[offset + 2] << 8) | d[offset + 3];
        }
    }
}
