/*
 * Wraps the transport client: CreateRequest gives each new PlatformHttpRequest this class's
 * private Send as its send delegate, so every request goes through the one transport. Send logs
 * any exception from the transport at debug level and turns it into a Response with status 0 and
 * the exception message as its description. Both CreateRequest and Send refuse to run after
 * Dispose.
 */
using System;
using System.Threading.Tasks;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Networks.TransportClient;

namespace LansaVan.Core.Internal.Networks.Platform
{
    internal sealed class PlatformHttpClient : IPlatformHttpClient
    {
        private readonly IHttpTransportClient httpTransportClient;

        private bool disposed;

        public PlatformHttpClient(IHttpTransportClient httpTransportClient)
        {
            this.httpTransportClient = httpTransportClient;
        }

        public IPlatformHttpRequest CreateRequest(Internal.RequestMethod method)
        {
            EnsureNotDisposed();

            return new PlatformHttpRequest(Send, method);
        }

        public void Dispose()
        {
            httpTransportClient.Dispose();
            disposed = true;
        }

        private async Task<Response> Send(HttpRequest httpRequestMessage)
        {
            // Checked outside the try, so a send after Dispose throws ObjectDisposedException
            // instead of becoming a status 0 Response.
            EnsureNotDisposed();

            try
            {
                return await httpTransportClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Debug(this, e);
                return new Response(0, e.Message, null, null);
            }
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
