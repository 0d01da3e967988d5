/*
 * Collects a root URL, path segments and query parameters, then BuildUri assembles them into a
 * Uri.
 */
using System;

namespace LansaVan.Core.Internal.Networks.Utils
{
    internal interface IUriBuilder
    {
        void SetRootUrl(string rootUrl);
        void AppendPathSegment(string pathSegment);
        void SetQueryParameter(string key, object value);
        Uri BuildUri();
    }
}
