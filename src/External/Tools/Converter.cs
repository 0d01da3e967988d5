/*
 * Base64 helpers: one encodes a string's UTF-8 bytes, e.g. "hi" becomes "aGk=", and the other
 * encodes a byte array directly.
 */
using System;
using System.Text;

namespace LansaVan.Core.External.Tools
{
    static class Converter
    {
        public static string ToBase64WithUTF8Encoding(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string ToBase64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }
    }
}
