// Stand-in replacement for the UnifiedIODotNET library, which is not served here. It holds only
// what ElnoNia calls: HTTPRequest.SetContent, which puts a message's bytes in a request body.
namespace UnifiedIODotNET
{
    /// <summary>An HTTP request under construction; only its body is modelled.</summary>
    public class HTTPRequest
    {
        private byte[] content;

        /// <summary>Sets the bytes sent as the request body, replacing any set before.</summary>
        public void SetContent(byte[] bytes)
        {
            content = bytes;
        }
    }
}
