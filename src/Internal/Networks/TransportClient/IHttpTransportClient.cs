/*
 * Sends HttpRequest objects asynchronously. Dispose is declared directly rather than through
 * IDisposable, so a using statement cannot take this type.
 */
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Networks.TransportClient
{
    internal interface IHttpTransportClient
    {
        Task<Response> SendAsync(HttpRequest request);
        void Dispose();
    }
}
