/*
 * Holds one request: the method and URI, fixed when it is built, plus the body, content type and
 * headers, which are filled in afterwards. Dispose only drops the body reference and clears the
 * headers.
 */
using System;
using System.Collections.Generic;

namespace LansaVan.Core.Internal.Networks.TransportClient
{
    /// <summary>
    /// One outgoing message as PlatformHttpRequest builds it and IHttpTransportClient sends it.
    /// </summary>
    internal sealed class HttpRequest : IDisposable
    {
        public HttpMethod Method { get; }

        public Uri RequestUri { get; }

        public byte[] Content { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// A "Content-Type" entry here is skipped by HttpTransportClient, which uses ContentType
        /// instead.
        /// </summary>
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public HttpRequest(HttpMethod method, Uri requestUri)
        {
            Method = method;
            RequestUri = requestUri;
        }

        public void Dispose()
        {
            Content = null;
            Headers.Clear();
        }
    }
}
