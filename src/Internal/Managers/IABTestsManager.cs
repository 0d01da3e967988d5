/*
 * Holds A/B test state as settable properties: a nullable config version, a list of suitable
 * experiment ids, and maps of remote and default parameters.
 */
using System.Collections.Generic;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Managers
{
    internal interface IABTestsManager
    {
        long? ConfigVersion { get; set; }

        List<long> SuitableExperiments { get; set; }

        IDictionary<string, object> RemoteParams { get; set; }

        IDictionary<string, object> DefaultParams { get; set; }
    }
}
