/*
 * Waiting values of 0 and 10, typed double like IABTestsModule's waiting properties.
 */
namespace LansaVan.Core.Internal.Domain.Constants
{
    internal static class SDKConstants
    {
        public const double ABConfigWaiting = 0d;
        public const double ABGroupWaiting = 10d;
    }
}
