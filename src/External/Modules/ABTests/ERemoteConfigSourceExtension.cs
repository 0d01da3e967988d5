/*
 * Maps each ERemoteConfigSource to a lowercase text, so Empty gives "empty". Any value outside the
 * three handled members, such as a cast integer, throws IndexOutOfRangeException.
 */
using System;

namespace LansaVan.Core.External.Modules.ABTests
{
    internal static class ERemoteConfigSourceExtension
    {
        public static string GetDescription(this ERemoteConfigSource remoteConfigSource)
        {
            switch (remoteConfigSource)
            {
                case ERemoteConfigSource.Empty: return "empty";
                case ERemoteConfigSource.Remote: return "remote";
                case ERemoteConfigSource.Defaults: return "defaults";
                default: throw new IndexOutOfRangeException();
            }
        }
    }
}
