/*
 * Collects a root URL, ordered path segments and query parameters, and joins them into a Uri in
 * BuildUri. Segments are checked against a small character set; query values become strings when
 * set and are URL-encoded only when the query is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.Internal.Networks.Utils
{
    internal sealed class UriBuilder : IUriBuilder
    {
        private readonly Dictionary<string, string> queryParameters = new Dictionary<string, string>();
        private readonly List<string> pathSegments = new List<string>();

        private string rootUrl;

        public UriBuilder(string rootUrl)
        {
            Ensure.ArgumentNotNullOrEmpty(rootUrl, nameof(rootUrl));
            this.rootUrl = rootUrl;
        }

        public void SetRootUrl(string rootUrl)
        {
            Ensure.ArgumentNotNullOrEmpty(rootUrl, nameof(rootUrl));
            this.rootUrl = rootUrl;
        }

        public void AppendPathSegment(string pathSegment)
        {
            Ensure.ArgumentNotNullOrEmpty(pathSegment, nameof(pathSegment));

            // Slash is allowed, so one segment may hold several levels such as "v1/events"; a
            // space, dot or '?' throws.
            var regex = new Regex("^[a-zA-Z0-9_/=-]+$");
            if (!regex.IsMatch(pathSegment))
            {
                throw new ArgumentException($"The path segment '{pathSegment}' contains restricted symbol!");
            }

            pathSegments.Add(pathSegment);
        }

        public void SetQueryParameter(string key, object value)
        {
            Ensure.ArgumentNotNullOrEmpty(key, nameof(key));
            Ensure.ArgumentNotNull(value, nameof(value));

            // IConvertible values use the invariant culture, so 1.5 becomes "1.5" even where the
            // current culture writes "1,5". Dictionary.Add throws ArgumentException if the key is
            // already set.
            if (value is IConvertible converter)
            {
                queryParameters.Add(key, converter.ToString(CultureInfo.InvariantCulture));
                return;
            }

            queryParameters.Add(key, value.ToString());
        }

        public Uri BuildUri()
        {
            // Assigning Path replaces any path already in rootUrl; "v1" then "events" give the
            // path v1/events.
            var uriBuilder = new System.UriBuilder(rootUrl)
            {
                Path = BuildPath(),
                Query = BuildQuery()
            };
            return uriBuilder.Uri;
        }

        private string BuildPath()
        {
            return string.Join("/", pathSegments);
        }

        private string BuildQuery()
        {
            // HttpUtility.UrlEncode writes a space as '+' and '&' as %26, so key "a b" with value
            // "c&d" gives a+b=c%26d.
            var encodedQueryParameters = queryParameters.Select(x => HttpUtility.UrlEncode(x.Key) + "=" + HttpUtility.UrlEncode(x.Value));
            return string.Join("&", encodedQueryParameters);
        }
    }
}
