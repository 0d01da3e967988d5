/*
 * A platform request takes a URI and content, then is sent to yield a Response.
 */
using System;
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Networks.Platform
{
    internal interface IPlatformHttpRequest
    {
        void SetUri(Uri uri);

        void SetContent(BaseRequestContent content);

        Task<Response> Send();
    }
}
