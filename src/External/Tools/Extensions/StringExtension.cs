/*
 * String helpers for multi-line text output: trimming trailing line breaks, indenting lines with
 * tabs, and reformatting JSON object text. Null or empty input is returned as is.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System;
    using Newtonsoft.Json.Linq;

    internal static class StringExtension
    {
        public static string RemoveNewLineSymbolFromEnd(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            // Removes every trailing CR and LF, so "a\r\n\r\n" becomes "a".
            return source.TrimEnd('\r', '\n');
        }

        public static string TabAllLines(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            // Only \n is matched, so "x\r\ny" becomes "\tx\r\n\ty".
            return "\t" + source.Replace("\n", "\n\t");
        }

        public static string TabNotFirstLines(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            // Same as TabAllLines, except the first line keeps no leading tab.
            return source.Replace("\n", "\n\t");
        }

        public static string PrettifyIfJson(this string source)
        {
            try
            {
                // JObject.Parse accepts only an object, so array or non-JSON text throws and the
                // catch returns the source unchanged.
                return string.IsNullOrEmpty(source) ? source : JObject.Parse(source).ToString();
            }
            catch
            {
                return source;
            }
        }
    }
}
