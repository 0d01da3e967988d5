/*
 * The delegate shape for sending a transport-layer HttpRequest and awaiting its Response.
 */
using System.Threading.Tasks;
using LansaVan.Core.Internal.Networks.TransportClient;

namespace LansaVan.Core.Internal.Networks.Platform
{
    internal delegate Task<Response> PlatformHttpRequestSendDelegate(HttpRequest httpRequestMessage);
}
