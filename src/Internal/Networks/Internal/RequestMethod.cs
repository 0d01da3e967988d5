/*
 * The two request methods of the network layer, with Get as zero.
 */
namespace LansaVan.Core.Internal.Networks.Internal
{
    internal enum RequestMethod
    {
        Get = 0,
        Post = 1
    }
}
