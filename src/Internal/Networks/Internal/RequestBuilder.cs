/*
 * Fluent builder for one HTTP request: path and query calls accumulate in the IUriBuilder, while
 * SetContent goes straight to the platform request. Each setter validates its arguments and
 * returns this same builder for chaining. Build turns the accumulated parts into a Uri, stores it
 * on the platform request and wraps that request, so path and query changes take effect only at
 * Build.
 */
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Networks.Platform;
using LansaVan.Core.Internal.Networks.Utils;

namespace LansaVan.Core.Internal.Networks.Internal
{
    internal sealed class RequestBuilder : IRequestBuilder
    {
        private readonly IPlatformHttpRequest platformHttpRequest;
        private readonly IUriBuilder uriBuilder;

        public RequestBuilder(IPlatformHttpRequest platformHttpRequest, IUriBuilder uriBuilder)
        {
            Ensure.ArgumentNotNull(platformHttpRequest, nameof(platformHttpRequest));
            Ensure.ArgumentNotNull(uriBuilder, nameof(uriBuilder));

            this.platformHttpRequest = platformHttpRequest;
            this.uriBuilder = uriBuilder;
        }

        public IRequestBuilder AppendPathSegment(string segment)
        {
            Ensure.ArgumentNotNullOrEmpty(segment, nameof(segment));

            uriBuilder.AppendPathSegment(segment);
            return this;
        }

        public IRequestBuilder SetQueryParameter(string key, object value)
        {
            Ensure.ArgumentNotNullOrEmpty(key, nameof(key));
            Ensure.ArgumentNotNull(value, nameof(value));

            uriBuilder.SetQueryParameter(key, value);
            return this;
        }

        public IRequestBuilder SetContent(BaseRequestContent content)
        {
            Ensure.ArgumentNotNull(content, nameof(content));

            platformHttpRequest.SetContent(content);
            return this;
        }

        /// <summary>
        /// The returned Request shares this platform request, so a later Build or SetContent call
        /// changes what that Request sends.
        /// </summary>
        public IRequest Build()
        {
            var uri = uriBuilder.BuildUri();
            platformHttpRequest.SetUri(uri);

            return new Request(platformHttpRequest);
        }
    }
}
