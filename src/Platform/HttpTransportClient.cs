/*
 * Turns each HttpRequest into an HttpRequestMessage, sends it and reads the reply into a Response.
 * The method is mapped, the headers are copied, and the body and its content type are attached.
 * One HttpClient serves every request and is disposed together with this client. A non-success
 * status code is returned in the Response, not thrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Networks;
using LansaVan.Core.Internal.Networks.TransportClient;
using HttpMethod = LansaVan.Core.Internal.Networks.TransportClient.HttpMethod;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// Sends each HttpRequest through one System.Net.Http.HttpClient; the Content-Type header goes
    /// on the body.
    /// </summary>
    internal sealed class HttpTransportClient : IHttpTransportClient
    {
        private const string CONTENT_TYPE_HEADER_NAME = "Content-Type";

        private readonly HttpClient httpClient = new HttpClient();

        public async Task<Response> SendAsync(HttpRequest request)
        {
            Ensure.ArgumentNotNull(request, nameof(request));

            using (var message = new HttpRequestMessage(ToSystemMethod(request.Method), request.RequestUri))
            {
                foreach (var header in request.Headers)
                {
                    // In System.Net.Http, Content-Type belongs on the content headers, so it is
                    // kept out of the request headers. It is set from ContentType below instead.
                    if (header.Key != CONTENT_TYPE_HEADER_NAME)
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                // With no body, no content is attached, and ContentType is then ignored.
                if (request.Content != null)
                {
                    message.Content = new ByteArrayContent(request.Content);
                    if (!string.IsNullOrEmpty(request.ContentType))
                    {
                        // MediaTypeHeaderValue.Parse throws a FormatException on a value it cannot
                        // parse.
                        message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
                    }
                }

                using (var response = await httpClient.SendAsync(message).ConfigureAwait(false))
                {
                    // The response content is buffered by default, so it can be read twice: once
                    // as bytes and once as text decoded by its charset.
                    var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return new Response((int)response.StatusCode, response.ReasonPhrase, text, bytes);
                }
            }
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }

        /// <summary>
        /// Only Get, Post, Put and Delete are mapped. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static System.Net.Http.HttpMethod ToSystemMethod(HttpMethod method)
        {
            switch (method)
            {
                case HttpMethod.Get: return System.Net.Http.HttpMethod.Get;
                case HttpMethod.Post: return System.Net.Http.HttpMethod.Post;
                case HttpMethod.Put: return System.Net.Http.HttpMethod.Put;
                case HttpMethod.Delete: return System.Net.Http.HttpMethod.Delete;
                default: throw new ArgumentOutOfRangeException(nameof(method), method, null);
            }
        }
    }
}
