/*
 * Creates platform requests for a given method. The client is disposable, so its owner disposes it
 * when done.
 */
using System;
using LansaVan.Core.Internal.Networks.Internal;

namespace LansaVan.Core.Internal.Networks.Platform
{
    internal interface IPlatformHttpClient : IDisposable
    {
        IPlatformHttpRequest CreateRequest(RequestMethod method);
    }
}
