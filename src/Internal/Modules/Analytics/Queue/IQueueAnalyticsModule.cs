using LansaVan.Core.External.Modules.Analytics;

namespace LansaVan.Core.Internal.Modules.Analytics.Queue
{
    /// <summary>
    /// The queue layer of the analytics stack: the module that callers get.
    /// </summary>
    internal interface IQueueAnalyticsModule : IAnalyticsModule
    {
    }
}
