/*
 * Appends a value by building a new array one element longer and copying the original elements
 * first; the input array is left unchanged.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System;

    internal static class ArrayExtension
    {
        public static T[] Add<T>(this T[] array, T value)
        {
            var destinationArray = new T[array.Length + 1];
            Array.Copy(array, destinationArray, array.Length);
            destinationArray[array.Length] = value;
            return destinationArray;
        }
    }
}
