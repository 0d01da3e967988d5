/*
 * Immutable result of a send, returned by the transport or built by PlatformHttpClient when the
 * transport throws.
 */
using System;

namespace LansaVan.Core.Internal.Networks
{
    public sealed class Response
    {
        /// <summary>
        /// Status code received from the server. <see cref="ResponseStatusCode"/>
        /// </summary>
        public ResponseStatusCode StatusCode { get; }

        /// <summary>
        /// Actual status code received from the server.
        /// </summary>
        public int StatusCodeValue { get; }

        /// <summary>
        /// On a transport failure this holds the exception message.
        /// </summary>
        public string StatusCodeDescription { get; }

        public string ContentAsString { get; }

        public byte[] ContentAsBytes { get; }

        public Response(int statusCode, string statusCodeDescription, string contentAsString, byte[] contentAsBytes)
        {
            StatusCodeValue = statusCode;
            StatusCodeDescription = statusCodeDescription;
            ContentAsString = contentAsString;
            ContentAsBytes = contentAsBytes;

            // Enum.IsDefined checks the raw number against the ResponseStatusCode members; any
            // number without a member becomes Unexpected, while StatusCodeValue still keeps the
            // original value.
            if (Enum.IsDefined(typeof(ResponseStatusCode), statusCode))
            {
                StatusCode = (ResponseStatusCode)statusCode;
            }
            else
            {
                StatusCode = ResponseStatusCode.Unexpected;
            }
        }
    }
}
