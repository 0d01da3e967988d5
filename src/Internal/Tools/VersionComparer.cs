/*
 * Compares two version strings component by component as numbers. For example, 1.2 against 1.10
 * gives a negative result. Returns false with result 0 if either string fails to parse, as a
 * one-part string such as 1 does.
 */
using System;

namespace LansaVan.Core.Internal.Tools
{
    static class VersionComparer
    {
        public static bool Compare(string leftVersion, string rightVersion, out int result)
        {
            if(Version.TryParse(leftVersion, out var left) && Version.TryParse(rightVersion, out var right))
            {
                result = left.CompareTo(right);
                return true;
            }
            
            result = 0;
            return false;
        }
    }
}
