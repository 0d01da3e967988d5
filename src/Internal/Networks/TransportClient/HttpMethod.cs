/*
 * HTTP verbs for the transport layer, with Get at zero.
 */
namespace LansaVan.Core.Internal.Networks.TransportClient
{
    internal enum HttpMethod
    {
        Get = 0,
        Post = 1,
        Put = 2,
        Delete = 3
    }
}
