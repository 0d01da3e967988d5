/*
 * Entry point that starts GET and POST requests over one shared PlatformHttpClient, built around
 * the transport client given to the constructor. Each Get or Post creates a fresh platform request
 * and a fresh UriBuilder seeded with rootUrl, then hands both to a RequestBuilder. Dispose
 * disposes the platform client, and with it the transport client, and marks this instance so later
 * Get or Post calls throw ObjectDisposedException.
 */
using System;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Networks.Internal;
using LansaVan.Core.Internal.Networks.Platform;
using LansaVan.Core.Internal.Networks.TransportClient;
using LansaVan.Core.Internal.Networks.Utils;

namespace LansaVan.Core.Internal.Networks
{
    internal sealed class Network : INetwork
    {
        private readonly IPlatformHttpClient platformHttpClient;

        /// <summary>
        /// Set by Dispose and never cleared; checked before each new request is created.
        /// </summary>
        private bool disposed;

        public Network(IHttpTransportClient httpClient)
        {
            platformHttpClient = new PlatformHttpClient(httpClient);
        }

        public IRequestBuilder Get(string rootUrl)
        {
            Ensure.ArgumentNotNullOrEmpty(rootUrl, nameof(rootUrl));
            EnsureNotDisposed();

            var platformHttpRequest = platformHttpClient.CreateRequest(RequestMethod.Get);
            var uriBuilder = new Utils.UriBuilder(rootUrl);
            return new RequestBuilder(platformHttpRequest, uriBuilder);
        }

        public IRequestBuilder Post(string rootUrl)
        {
            Ensure.ArgumentNotNullOrEmpty(rootUrl, nameof(rootUrl));
            EnsureNotDisposed();

            var platformHttpRequest = platformHttpClient.CreateRequest(RequestMethod.Post);
            var uriBuilder = new Utils.UriBuilder(rootUrl);
            return new RequestBuilder(platformHttpRequest, uriBuilder);
        }

        public void Dispose()
        {
            platformHttpClient.Dispose();
            disposed = true;
        }

        private void EnsureNotDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PlatformHttpClient));
            }
        }
    }
}
