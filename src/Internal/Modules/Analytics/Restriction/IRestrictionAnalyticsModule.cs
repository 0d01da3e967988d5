using LansaVan.Core.External.Modules.Analytics;

namespace LansaVan.Core.Internal.Modules.Analytics.Restriction
{
    /// <summary>
    /// The restriction layer of the analytics stack: checks each call before the logic layer.
    /// </summary>
    internal interface IRestrictionAnalyticsModule : IAnalyticsModule
    {
    }
}
