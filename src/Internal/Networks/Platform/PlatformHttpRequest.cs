/*
 * Holds one HTTP request's method, URI and optional content, and sends it through the delegate
 * supplied by PlatformHttpClient. SetUri and SetContent only store values. Send builds a fresh
 * HttpRequest from them, copies body, content type and headers, awaits the delegate and returns
 * its Response. Along the way Send collects a multi-line trace of method, URL, headers, content
 * and response body, and logs it at debug level once the response arrives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Networks.Internal;
using LansaVan.Core.Internal.Networks.TransportClient;

namespace LansaVan.Core.Internal.Networks.Platform
{
    internal sealed class PlatformHttpRequest : IPlatformHttpRequest
    {
        private const string CONTENT_TYPE_HEADER_NAME = "Content-Type";

        private readonly PlatformHttpRequestSendDelegate httpRequestSendDelegate;

        private readonly HttpMethod httpMethod;
        private Uri requestUri;
        private BaseRequestContent requestContent;

        public PlatformHttpRequest(PlatformHttpRequestSendDelegate httpRequestSendDelegate, RequestMethod method)
        {
            Ensure.ArgumentNotNull(httpRequestSendDelegate, nameof(httpRequestSendDelegate));

            this.httpRequestSendDelegate = httpRequestSendDelegate;

            // Only Get and Post are mapped; any other RequestMethod value throws
            // ArgumentOutOfRangeException here, when the request is created.
            switch (method)
            {
                case RequestMethod.Get:
                    httpMethod = HttpMethod.Get;
                    break;

                case RequestMethod.Post:
                    httpMethod = HttpMethod.Post;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(method), method, null);
            }
        }

        public void SetUri(Uri uri)
        {
            Ensure.ArgumentNotNull(uri, nameof(uri));
            requestUri = uri;
        }

        public void SetContent(BaseRequestContent content)
        {
            Ensure.ArgumentNotNull(content, nameof(content));
            // Headers are checked for null up front so Send can loop over them without a null
            // check of its own.
            Ensure.ArgumentNotNull(content.GetHeaders(), nameof(content.GetHeaders));
            requestContent = content;
        }

        /// <summary>
        /// Expects SetUri to have been called first; RequestBuilder.Build does so before wrapping
        /// this object. Without content, only method, URL and response are traced.
        /// </summary>
        public async Task<Networks.Response> Send()
        {
            using (var httpRequestMessage = new HttpRequest(httpMethod, requestUri))
            {
                var traceMessageBuilder = new StringBuilder();
                traceMessageBuilder.AppendLine("[Network Module]");
                traceMessageBuilder.AppendLine($"Method: {httpMethod}");
                traceMessageBuilder.AppendLine($"URL: {requestUri}");

                if (requestContent != null)
                {
                    traceMessageBuilder.AppendLine($"{CONTENT_TYPE_HEADER_NAME}: {requestContent.Content.ContentType}");
                    traceMessageBuilder.AppendLine($"Headers:");
                    httpRequestMessage.Content = requestContent.Content.Data;
                    httpRequestMessage.ContentType = requestContent.Content.ContentType;
                    List<RequestHeader> requestHeaders = requestContent.GetHeaders();
                    foreach (var requestHeader in requestHeaders)
                    {
                        traceMessageBuilder.AppendLine("\t" + $"{requestHeader.Key}: {requestHeader.Value}");
                    }

                    // Headers flagged IsNeedBase64Encode are sent as the Base64 of their UTF-8
                    // bytes; the trace shows raw values above and the values actually sent here.
                    traceMessageBuilder.AppendLine($"EncodedHeaders:");
                    foreach (var requestHeader in requestHeaders)
                    {
                        string value = (requestHeader.IsNeedBase64Encode)
                                           ? Converter.ToBase64WithUTF8Encoding(requestHeader.Value)
                                           : requestHeader.Value;
                        httpRequestMessage.Headers.Add(requestHeader.Key, value);
                        traceMessageBuilder.AppendLine("\t" + $"{requestHeader.Key}: {value}");
                    }

                    // Done after the header loop so that any Content-Type entry from GetHeaders
                    // gives way to the content's own ContentType.
                    httpRequestMessage.Headers.Remove(CONTENT_TYPE_HEADER_NAME);
                    httpRequestMessage.Headers.Add(CONTENT_TYPE_HEADER_NAME, requestContent.Content.ContentType);
                    if (!string.IsNullOrEmpty(requestContent.ContentUuid))
                    {
                        traceMessageBuilder.AppendLine($"Content UUID: {requestContent.ContentUuid}");
                    }

                    traceMessageBuilder.AppendLine($"RequestContent: {requestContent.PrettyJson}");
                }

                // The delegate is PlatformHttpClient.Send, which reports transport failures as a
                // status 0 Response with null content rather than throwing; hence the null check
                // below.
                Response response = await httpRequestSendDelegate(httpRequestMessage).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(response.ContentAsString))
                {
                    traceMessageBuilder.AppendLine($"ResponseContent: {response.ContentAsString.PrettifyIfJson()}");
                }

                // Logged after the send so request and response appear in one entry; the using
                // block then disposes the HttpRequest.
                Log.Debug(this, traceMessageBuilder.ToString().TabNotFirstLines());
                return response;
            }
        }
    }
}
