/*
 * The interval for activity updates, a long constant in the same form as the configuration
 * timeouts.
 */
namespace LansaVan.Core.Internal.Parameters
{
    internal static class TimeParameters
    {
        public const long ACTIVITY_UPDATE_INTERVAL = 30000;
    }
}
