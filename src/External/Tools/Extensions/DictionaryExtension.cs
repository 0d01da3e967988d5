/*
 * Builds a shallow copy of a dictionary: a new instance whose entries refer to the same key and
 * value objects.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System.Collections.Generic;

    internal static class DictionaryExtension
    {
        internal static Dictionary<TKey, TValue> ShallowCopy<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            // Reusing the source comparer keeps key matching the same, so a case-insensitive
            // source gives a case-insensitive copy.
            var shallowCopyDict = new Dictionary<TKey, TValue>(dictionary.Count, dictionary.Comparer);
            foreach (var element in dictionary)
            {
                shallowCopyDict.Add(element.Key, element.Value);
            }

            return shallowCopyDict;
        }
    }
}
