/*
 * Plain result objects for text and texture web requests; texture is held as object and cast back
 * by ExtractTexture.
 */
namespace SysaFen.Core
{
    public class WebRequestResponse
    {
        public int statusCode;
        public string statusMessage;
        public string body;
    }

    public class WebRequestTextureResponse
    {
        public int statusCode;
        public string statusMessage;
        public object texture;
    }
}
