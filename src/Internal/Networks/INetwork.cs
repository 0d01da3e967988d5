/*
 * Starts GET or POST request builders from a root URL, and is disposable.
 */
using System;
using LansaVan.Core.Internal.Networks.Internal;

namespace LansaVan.Core.Internal.Networks
{
    internal interface INetwork : IDisposable
    {
        IRequestBuilder Get(string rootUrl);
        IRequestBuilder Post(string rootUrl);
    }
}
