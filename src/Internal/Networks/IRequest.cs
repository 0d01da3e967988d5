/*
 * Sends a built request asynchronously and yields a Response.
 */
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Networks
{
    internal interface IRequest
    {
        Task<Response> Send();
    }
}
