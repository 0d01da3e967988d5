/*
 * Selects experiments that suit the user. It updates the audience state from local data, a people
 * event and backend user data, and searches an event entry for matching experiment ids. Found ids
 * can be added, read back and marked processed, and reset and clear calls drop audience and
 * temporary processing state.
 */
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Domain.Entities.Events;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal interface ISuitableExperimentsService
    {
        ABTestsAudienceStateEntity AudienceState { get; set; }

        void UpdateActiveAudienceState(AudienceLocalData localData, PeopleEventEntity peopleData, UserDataJson backendUserData);

        void RemoveAudienceCheckMarks();

        long[] SearchSuitableExperiments(Storages.Entries.EventEntry eventEntry);

        void AddSuitableExperiments(long[] suitableExperimentIds);

        long[] GetSuitableExperiments();

        void MarkAsProcessed(params long[] experimentIds);

        void ResetAudienceState();

        void ClearTemporaryProcessedExperiments();
    }
}
