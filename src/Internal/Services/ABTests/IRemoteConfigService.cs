/*
 * Applies A/B remote config and experiment lists from JSON types, prepares initial state and
 * creates experiment state. It removes experiments by expiry, refusal and inactivity; the last two
 * take any number of long ids.
 */
using LansaVan.Core.Internal.Backends.Json.ABTests;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal interface IRemoteConfigService
    {
        void PrepareInitialState();

        long? GetABTestsProjectVersion();

        ABTestsUserPropertiesEntity GetUserProperties();

        void ApplyRemoteConfig(ABTestsRemoteConfigJson remoteConfig);

        void ApplyExperiments(ABTestsExperimentJson[] remoteExperiments);

        void CreateExperimentState();

        void DeleteExpiredExperiments();

        void MarkAsRefused(params long[] experimentIds);

        void DeleteInactiveExperimentsState(params long[] userId);
    }
}
