/*
 * Manages the experiment marker through caching, loading, activating and clearing, and checks
 * whether a marked experiment was found. It starts, stops and queries an active experiment. It
 * also tests whether a user entry has an involved group and whether a marker is being tested.
 */
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal interface IInvolvedExperimentsService
    {
        void CacheExperimentMarker(ABTestsExperimentMarkerEntity experimentMarker);

        ABTestsExperimentMarkerEntity GetCacheExperimentMarker();

        ABTestsExperimentMarkerEntity TryLoadExperimentMarker();

        void ActivateExperimentMarker();

        void ClearExperimentMarker();

        bool IsMarkedExperimentFound();

        void StartActiveExperiment();

        void StopActiveExperiment();

        bool IsActiveExperimentStarted();

        bool IsUserHasInvolvedGroup(UserEntry user);

        bool IsExperimentTesting(ABTestsExperimentMarkerEntity experimentMarker);
    }
}
