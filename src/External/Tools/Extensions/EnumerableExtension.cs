/*
 * Reports null or empty by advancing a fresh enumerator at most one step, so the sequence is never
 * fully walked.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System.Collections.Generic;

    internal static class EnumerableExtension
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.GetEnumerator().MoveNext();
        }
    }
}
