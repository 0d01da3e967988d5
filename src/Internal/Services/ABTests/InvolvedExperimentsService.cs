/*
 * Tracks which A/B experiment the active user is involved in by keeping one marker cached in
 * memory and persisting it onto that user's experiment state records. A caller caches a marker,
 * then ActivateExperimentMarker writes it to the user's state whose ExperimentId equals the
 * marker's Id. TryLoadExperimentMarker refills an empty cache from storage, and
 * ClearExperimentMarker empties the cache and wipes the stored involvement. A separate in-memory
 * flag records whether an active experiment has been started, independent of the marker.
 */
using System.Linq;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.Internal.Services.ABTests
{
    internal class InvolvedExperimentsService : IInvolvedExperimentsService
    {
        #region Ctor

        public InvolvedExperimentsService(IStateManager stateManager, IABTestsManager abTestsManager,
            IRepository<ABTestsExperimentEntity> abTestsExperimentRepository,
            IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(abTestsManager, nameof(abTestsManager));
            Ensure.ArgumentNotNull(abTestsExperimentRepository, nameof(abTestsExperimentRepository));
            Ensure.ArgumentNotNull(abTestsExperimentStateRepository, nameof(abTestsExperimentStateRepository));

            this.stateManager = stateManager;
            this.abTestsManager = abTestsManager;
            this.abTestsExperimentRepository = abTestsExperimentRepository;
            this.abTestsExperimentStateRepository = abTestsExperimentStateRepository;
        }

        #endregion

        #region Public

        /// <summary>
        /// Writes nothing without a cached marker or when the user has no state for that
        /// experiment; the cache is kept afterwards, so repeated calls rewrite the same
        /// involvement.
        /// </summary>
        public void ActivateExperimentMarker()
        {
            if (experimentMarker == null)
            {
                return;
            }

            var user = stateManager.GetActiveUser();
            var experimentState = GetExperimentStates(user).FirstOrDefault(x => x.ExperimentId == experimentMarker.Id);
            if (experimentState == null)
            {
                return;
            }

            experimentState.Involvement = experimentMarker;
            abTestsExperimentStateRepository.Update(experimentState);
        }

        public void CacheExperimentMarker(ABTestsExperimentMarkerEntity experimentMarker)
        {
            this.experimentMarker = experimentMarker;
        }

        public void ClearExperimentMarker()
        {
            experimentMarker = null;
            // The stored involvement must also be removed, otherwise TryLoadExperimentMarker would
            // restore the marker from storage. Only the first involved state found is reset, so
            // other involved states of the same user stay.
            ResetSearchInvolvedExperiment();
        }

        public ABTestsExperimentMarkerEntity GetCacheExperimentMarker()
        {
            return experimentMarker;
        }

        public bool IsActiveExperimentStarted()
        {
            return isExperimentActivated;
        }

        public bool IsMarkedExperimentFound()
        {
            return SearchInvolvedExperimentState() != null;
        }

        public bool IsUserHasInvolvedGroup(UserEntry user)
        {
            return GetExperimentStates(user).Any(x => x.Involvement != null);
        }

        public void StartActiveExperiment()
        {
            isExperimentActivated = true;
        }

        public void StopActiveExperiment()
        {
            isExperimentActivated = false;
        }

        /// <summary>
        /// When nothing is cached, the involvement of the user's first state that has one becomes
        /// the cached marker. If no state has one, null is returned and the cache stays empty, so
        /// the next call searches storage again.
        /// </summary>
        public ABTestsExperimentMarkerEntity TryLoadExperimentMarker()
        {
            if (experimentMarker == null)
            {
                var state = SearchInvolvedExperimentState();
                experimentMarker = state?.Involvement;
            }

            return experimentMarker;
        }

        /// <summary>
        /// The parameter hides the cached field, so only the passed marker's Id is matched, and the
        /// matching stored experiment must also have IsTesting set.
        /// </summary>
        public bool IsExperimentTesting(ABTestsExperimentMarkerEntity experimentMarker)
        {
            return abTestsExperimentRepository.GetAll().Any(x => x.ExperimentId == experimentMarker.Id && x.IsTesting);
        }

        #endregion

        #region Private

        private void ResetSearchInvolvedExperiment()
        {
            var state = SearchInvolvedExperimentState();
            if (state == null)
            {
                return;
            }

            state.Involvement = null;
            abTestsExperimentStateRepository.Update(state);
        }

        private ABTestsExperimentStateEntity SearchInvolvedExperimentState()
        {
            var user = stateManager.GetActiveUser();
            return GetExperimentStates(user).FirstOrDefault(x => x.Involvement != null);
        }

        /// <summary>
        /// Reads every stored state and filters by the user's Id in memory; an empty result makes
        /// callers' FirstOrDefault return null.
        /// </summary>
        private ABTestsExperimentStateEntity[] GetExperimentStates(UserEntry user)
        {
            return abTestsExperimentStateRepository.GetAll()
                                                   .Where(x => x.UserId == user.Id)
                                                   .ToArray();
        }
        #endregion

        #region Fields

        private readonly IStateManager stateManager;
        private readonly IABTestsManager abTestsManager;
        private readonly IRepository<ABTestsExperimentEntity> abTestsExperimentRepository;
        /// <summary>
        /// Null means no marker is cached.
        /// </summary>
        private ABTestsExperimentMarkerEntity experimentMarker;
        private readonly IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository;
        /// <summary>
        /// Starts false and is never persisted.
        /// </summary>
        private bool isExperimentActivated;

        #endregion
    }
}
