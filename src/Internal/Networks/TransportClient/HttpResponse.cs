/*
 * Immutable transport-level reply holding the numeric status, reason phrase and body, both as text
 * and as bytes, with no mapping to ResponseStatusCode.
 */
namespace LansaVan.Core.Internal.Networks.TransportClient
{
    internal class HttpResponse
    {
        public int StatusCode { get; }

        public string ReasonPhrase { get; }

        public string ContentAsString { get; }

        public byte[] ContentAsBytes { get; }

        public HttpResponse(int statusCode, string reasonPhrase, string contentAsString, byte[] contentAsBytes)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            ContentAsString = contentAsString;
            ContentAsBytes = contentAsBytes;
        }
    }
}
