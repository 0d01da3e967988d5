/*
 * Keeps the locally stored A/B test data for the active project and active user in step with the
 * remote config. ApplyRemoteConfig saves the project version and user properties and copies the
 * version into the manager. ApplyExperiments adds, updates and deletes local experiments against
 * the remote list, and creates or re-enables the matching states. Every query reads the whole
 * repository and filters by the state manager's current project or user id, so results depend on
 * who is active at call time. In both deletion paths, states are removed before their experiments.
 */
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Backends.Json.ABTests;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Services.ABTests
{
	internal class RemoteConfigService : IRemoteConfigService
	{
		private readonly IStateManager stateManager;
		private readonly IABTestsManager abTestsManager;
		private readonly IRepository<ABTestsProjectEntity> abTestsProjectRepository;
		private readonly IRepository<ABTestsExperimentEntity> abTestsExperimentRepository;
		private readonly IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository;

		public RemoteConfigService(
			IStateManager stateManager,
			IABTestsManager abTestsManager,
			IRepository<ABTestsProjectEntity> abTestsProjectRepository,
			IRepository<ABTestsExperimentEntity> abTestsExperimentRepository,
			IRepository<ABTestsExperimentStateEntity> abTestsExperimentStateRepository)
		{
			Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
			Ensure.ArgumentNotNull(abTestsManager, nameof(abTestsManager));
			Ensure.ArgumentNotNull(abTestsProjectRepository, nameof(abTestsProjectRepository));
			Ensure.ArgumentNotNull(abTestsExperimentRepository, nameof(abTestsExperimentRepository));
			Ensure.ArgumentNotNull(abTestsExperimentStateRepository, nameof(abTestsExperimentStateRepository));

			this.stateManager = stateManager;
			this.abTestsManager = abTestsManager;
			this.abTestsProjectRepository = abTestsProjectRepository;
			this.abTestsExperimentRepository = abTestsExperimentRepository;
			this.abTestsExperimentStateRepository = abTestsExperimentStateRepository;
		}

		/// <summary>
		/// Experiments are matched by id against a snapshot taken before the loop. A matched
		/// experiment is updated, and its active-user state is re-enabled when UpdateExperiment
		/// returns an id. An unmatched experiment is added with a state for the active user only.
		/// Local ids that never appear remotely are deleted; an empty remote array therefore
		/// deletes every experiment of the project.
		/// </summary>
		public void ApplyExperiments(ABTestsExperimentJson[] remoteExperiments)
		{
			ProjectEntry project = stateManager.GetActiveProject();
			UserEntry user = stateManager.GetActiveUser();

			ABTestsExperimentEntity[] localExperiments = GetAllExperiments();

			// Starts with every local id; each id seen in the remote list is struck out, and
			// whatever remains is deleted.
			var experimentIdsForDelete = localExperiments.Select(x => x.ExperimentId).ToList();

			foreach (var remoteExperiment in remoteExperiments)
			{
				experimentIdsForDelete.Remove(remoteExperiment.Id);
				
				ABTestsExperimentEntity localExperiment = localExperiments.FirstOrDefault(x => x.ExperimentId == remoteExperiment.Id);

				if (localExperiment != null)
				{
					long? updateByExperimentId = UpdateExperiment(localExperiment, remoteExperiment);
					if (updateByExperimentId != null)
						UpdateExperimentState((long) updateByExperimentId);
				}
				else
				{
					SaveExperiment(project.Id, remoteExperiment);
					SaveExperimentState(user.Id, remoteExperiment.Id);
				}
			}

			var experimentForDeleting = localExperiments.Where(x => experimentIdsForDelete.Contains(x.ExperimentId))
														.ToArray();

			// Filtered by experiment id only, so states of every user are removed, not just the
			// active user's.
			var experimentStatesForDeleting = abTestsExperimentStateRepository.GetAll()
																	.Where(x => experimentIdsForDelete.Contains(x.ExperimentId))
																	.ToArray();

			DeleteExperimentStates(experimentStatesForDeleting);
			DeleteExperiments(experimentForDeleting);
		}

		public void ApplyRemoteConfig(ABTestsRemoteConfigJson remoteConfig)
		{
			ProjectEntry project = stateManager.GetActiveProject();
			UserEntry user = stateManager.GetActiveUser();
			ABTestsProjectEntity projectEntity = GetAbTestsProject();

			if (projectEntity != null)
			{
				// A null UserProperties in the remote config clears the stored properties instead
				// of keeping the old ones.
				projectEntity.UserProperties = remoteConfig.UserProperties?.ToEntity();
				projectEntity.Version = remoteConfig.Version;

				abTestsProjectRepository.Update(projectEntity);
			}
			else
			{
				projectEntity = new ABTestsProjectEntity
				{
					ProjectId = project.Id,
					Version = remoteConfig.Version,
					UserProperties = remoteConfig.UserProperties?.ToEntity()
				};

				abTestsProjectRepository.Add(projectEntity);
			}

			// Runs in both the update and insert branches, so the manager's version always matches
			// what was just persisted.
			abTestsManager.ConfigVersion = remoteConfig.Version;

			Log.Debug(this, DebugLogs.AbTestsRemoteConfigReceived(user.CrossPlatformId, remoteConfig.Version,
																  remoteConfig.Experiments));
		}

		/// <summary>
		/// Adds a state for each experiment of the active project that the active user lacks. This
		/// covers experiments saved while a different user was active, since ApplyExperiments
		/// creates states only for the user active at that time.
		/// </summary>
		public void CreateExperimentState()
		{
			UserEntry user = stateManager.GetActiveUser();

			var userExperimentIds = GetExperimentStatesForActiveUser().Select(x => x.ExperimentId).ToArray();

			ABTestsExperimentEntity[] allExperiments = GetAllExperiments();

			foreach (var experiment in allExperiments)
			{
				if (!userExperimentIds.Contains(experiment.ExperimentId))
					SaveExperimentState(user.Id, experiment.ExperimentId);
			}
		}

		public void DeleteExpiredExperiments()
		{
			long now = Time.GetTimestampInMilliseconds();

			// A CompletionDate of 0 means no end date and is never expired. With now = 1500 ms, an
			// experiment completing at 1000 is deleted, while one at 0 or 2000 stays.
			var completedExperiments = GetAllExperiments()
				.Where(x => now >= x.CompletionDate && x.CompletionDate != 0)
				.ToArray();

			var completedExperimentsIds = completedExperiments.Select(x => x.ExperimentId).ToArray();

			// Collects the states of all users, so no orphaned state outlives its deleted
			// experiment.
			var statesOfCompletedExperiments = abTestsExperimentStateRepository.GetAll()
				.Where(x => completedExperimentsIds.Contains(x.ExperimentId))
				.ToArray();

			DeleteExperimentStates(statesOfCompletedExperiments);
			DeleteExperiments(completedExperiments);
		}

		/// <summary>
		/// Removes the given users' states for every experiment; a null or empty list does nothing.
		/// </summary>
		public void DeleteInactiveExperimentsState(params long[] userIds)
		{
			if (userIds.IsNullOrEmpty())
				return;

			var experimentStatesForDelete = abTestsExperimentStateRepository
				.GetAll()
				.Where(x => userIds.Contains(x.UserId))
				.ToArray();

			DeleteExperimentStates(experimentStatesForDelete);
		}

		public long? GetABTestsProjectVersion()
		{
			return GetAbTestsProject()?.Version;
		}

		public ABTestsUserPropertiesEntity GetUserProperties()
		{
			return GetAbTestsProject()?.UserProperties;
		}

		/// <summary>
		/// Only the active user's states are switched off. The refused ids are also dropped from
		/// the manager's SuitableExperiments by assigning a new filtered list.
		/// </summary>
		public void MarkAsRefused(params long[] experimentIds)
		{
			if (experimentIds.IsNullOrEmpty())
				return;

			ABTestsExperimentStateEntity[] states = GetExperimentStatesForActiveUser()
				.Where(x => experimentIds.Contains(x.ExperimentId))
				.ToArray();

			foreach (var experimentState in states)
			{
				experimentState.RunAbility = false;
				abTestsExperimentStateRepository.Update(experimentState);
			}

			abTestsManager.SuitableExperiments =
				abTestsManager.SuitableExperiments.Where(x => !experimentIds.Contains(x)).ToList();
		}

		/// <summary>
		/// Restores the persisted version into the manager; this is null when no project entity
		/// exists yet.
		/// </summary>
		public void PrepareInitialState()
		{
			abTestsManager.ConfigVersion = GetAbTestsProject()?.Version;
		}

		private ABTestsProjectEntity GetAbTestsProject()
		{
			ProjectEntry project = stateManager.GetActiveProject();

			// Returns the first entity whose ProjectId matches, or null when none does.
			return abTestsProjectRepository.GetAll().FirstOrDefault(x => x.ProjectId == project.Id);
		}

		private void SaveExperiment(long projectId, ABTestsExperimentJson json)
		{
			ABTestsExperimentEntity entity = json.ToEntity(projectId);
			abTestsExperimentRepository.Add(entity);
		}

		private void SaveExperimentState(long userId, long experimentId)
		{
			ABTestsExperimentStateEntity experimentState = new ABTestsExperimentStateEntity
			{
				UserId = userId,
				ExperimentId = experimentId
			};

			abTestsExperimentStateRepository.Add(experimentState);
		}

		/// <summary>
		/// Returns the experiment id when the active user's state should be re-enabled, otherwise
		/// null. Testing on either side forces a full update. Example: equal dates and no testing
		/// give null with no write. A changed CompletionDate alone writes the entity but still
		/// returns null. A changed UpdateDate writes the entity and returns the id.
		/// </summary>
		private long? UpdateExperiment(ABTestsExperimentEntity localExperiment,
			ABTestsExperimentJson remoteExperiment)
		{
			bool isTesting = localExperiment.IsTesting || remoteExperiment.IsTesting;

			// no changes for this experiment
			if (localExperiment.CompletionDate == remoteExperiment.CompletionDate &&
			    localExperiment.UpdateDate == remoteExperiment.UpdateDate && !isTesting)
			{
				return null;
			}

			long? updateByExperimentId = null;

			if (localExperiment.UpdateDate != remoteExperiment.UpdateDate || isTesting)
				updateByExperimentId = localExperiment.ExperimentId;

			localExperiment.CompletionDate = remoteExperiment.CompletionDate;
			localExperiment.UpdateDate = remoteExperiment.UpdateDate;
			// Conditions and parameters are replaced wholesale with the remote lists, not merged.
			localExperiment.Conditions = remoteExperiment.Conditions.Select(x => x.ToEntity()).ToList();
			localExperiment.Parameters = remoteExperiment.Parameters.Select(x => x.ToEntity()).ToList();
			// Takes the remote flag, so a local testing flag forces one update and is then cleared
			// if the remote one is false.
			localExperiment.IsTesting = remoteExperiment.IsTesting;

			abTestsExperimentRepository.Update(localExperiment);

			return updateByExperimentId;
		}

		/// <summary>
		/// Sets RunAbility back to true so a changed experiment can run again even if the user
		/// refused it earlier; does nothing when the active user has no state for it.
		/// </summary>
		private void UpdateExperimentState(long experimentId)
		{
			ABTestsExperimentStateEntity experimentState = GetExperimentStatesForActiveUser()
															.FirstOrDefault(x => x.ExperimentId == experimentId);

			if (experimentState == null)
				return;

			experimentState.RunAbility = true;

			abTestsExperimentStateRepository.Update(experimentState);
		}

		/// <summary>
		/// Null or empty input is a no-op; otherwise each entity is removed one by one.
		/// </summary>
		private void DeleteExperiments(ABTestsExperimentEntity[] experiments)
		{
			if (experiments.IsNullOrEmpty())
				return;

			foreach (var experiment in experiments)
			{
				abTestsExperimentRepository.Remove(experiment);
			}
		}

		private void DeleteExperimentStates(ABTestsExperimentStateEntity[] experimentStates)
		{
			if (experimentStates.IsNullOrEmpty())
				return;

			foreach (var state in experimentStates)
			{
				abTestsExperimentStateRepository.Remove(state);
			}
		}

		/// <summary>
		/// Limited to the active project, so experiments of other projects are never touched by
		/// ApplyExperiments or expiry.
		/// </summary>
		private ABTestsExperimentEntity[] GetAllExperiments()
		{
			ProjectEntry project = stateManager.GetActiveProject();

			return abTestsExperimentRepository.GetAll().Where(x => x.ProjectId == project.Id).ToArray();
		}

		private ABTestsExperimentStateEntity[] GetExperimentStatesForActiveUser()
		{
			UserEntry user = stateManager.GetActiveUser();

			return abTestsExperimentStateRepository
				.GetAll()
				.Where(x => x.UserId == user.Id)
				.ToArray();
		}
	}
}
