/*
 * Mutable static limit that starts at the configuration default and can be changed at runtime.
 */
namespace LansaVan.Core.Internal.Parameters
{
    internal static class RestrictionParameters
    {
        public static long CustomEventParametersMaxCount = ConfigurationParameters.DEFAULT_CUSTOM_EVENT_PARAMETERS_MAX_COUNT;
    }
}
