/*
 * Runs the A/B-test flow of the module. InitModule subscribes to config, user, people and
 * application events, refreshes the remote config, then either reactivates a stored experiment
 * marker or starts searching for a suitable experiment on each tracked event. When a search
 * matches, event reporting pauses, backend offers are requested and the activation timeout starts.
 * An accepted offer becomes a cached marker whose parameters are merged. ApplyConfig later starts
 * that experiment and resumes reporting. A refusal, timeout, backgrounding or reset marks the
 * experiments processed or refused and restarts the search. The two timeouts (ConfigTask and
 * ActivationTask) and the three bool fields are the state shared between these paths.
 */
using LansaVan.Core.External.Modules.ABTests;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Backends.Json;
using LansaVan.Core.Internal.Backends.Json.ABTests;
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Controllers;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Domain.Entities.Events;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Platforms;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.Internal.Services.ABTests;
using LansaVan.Core.Internal.Services.Base;
using LansaVan.Core.Internal.Services.Implementations;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.Internal.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Modules.ABTests
{
    internal class ABTestsModule : IABTestsModule
    {
        private readonly IActivityService                  activityService;
        private readonly IApplicationService               applicationService;
        private readonly IBounder                          bounder;
        private readonly IConfigService                    configService;
        private readonly IDeviceService                    deviceService;
        private readonly IEventsController                 eventsController;
        private readonly IInvolvedExperimentsService       involvedExperimentsService;
        private readonly IPeopleService                    peopleService;
        private readonly IProjectService                   projectService;
        private readonly IRemoteConfigService              remoteConfigService;
        private readonly IReportService                    reportService;
        private readonly IStateService                     stateService;
        private readonly ITaskQueue                        mainTaskQueue;
        private readonly ISuitableExperimentsService       suitableExperimentsService;
        private readonly IABTestsTasksService              abTestsTasksService;
        private readonly IUserConfigService                userConfigService;
        private readonly IUserService                      userService;
        private readonly IValidator                        validator;
        /// <summary>
        /// Set only by CacheTestExperiment before analytics init. When it is false, InitModule
        /// refuses and clears a stored marker whose experiment is testing instead of activating it.
        /// </summary>
        private          bool                              needCache;
        /// <summary>
        /// Set only by the config timeout callback. While it is true, UpdateAudienceState and
        /// SearchSuitableExperiment return at once.
        /// </summary>
        private          bool                              isABLogicStopped;
        /// <summary>
        /// Toggled by the activate and deactivate handlers on the main queue. The offer handlers
        /// read it to decide whether an expired activation timeout is reported as a failure and
        /// followed by a restart.
        /// </summary>
        private          bool                              isApplicationForeground = true;

        public ABTestsModule(IEventsController eventsController, IApplicationService applicationService, IConfigService configService,
            IRemoteConfigService remoteConfigService, IInvolvedExperimentsService involvedExperimentsService,
            ISuitableExperimentsService suitableExperimentsService, IUserConfigService userConfigService,
            IABTestsTasksService abTestsTasksService, IActivityService activityService, IUserService userService,
            IProjectService projectService, IReportService reportService, IDeviceService deviceService,
            IPeopleService peopleService, IStateService stateService, ITaskQueue mainTaskQueue, IValidator validator, IBounder bounder)
        {
            this.eventsController = eventsController;
            this.applicationService = applicationService;
            this.configService = configService;

            this.remoteConfigService = remoteConfigService;
            this.involvedExperimentsService = involvedExperimentsService;
            this.suitableExperimentsService = suitableExperimentsService;
            this.userConfigService = userConfigService;
            this.abTestsTasksService = abTestsTasksService;

            this.activityService = activityService;
            this.userService = userService;
            this.projectService = projectService;
            this.reportService = reportService;
            this.deviceService = deviceService;
            this.peopleService = peopleService;
            this.stateService = stateService;
            this.mainTaskQueue = mainTaskQueue;
            this.validator = validator;
            this.bounder = bounder;
        }

        #region IABTestsModule

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public bool ToInit { get; set; }

        public Action<ERemoteConfigReceiveResult> OnRemoteConfigReceive { get; set; }

        public Action<ERemoteConfigChangeResult, Error> OnRemoteConfigChange { get; set; }

        public Action OnRemoteConfigPrepare { get; set; }

        /// <summary>
        /// Reads the current merged user config on each access.
        /// </summary>
        public IDictionary<string, object> RemoteParams => userConfigService.GetUserConfig();

        public IDictionary<string, object> DefaultParams
        {
            get => userConfigService.DefaultParams;
            set => userConfigService.DefaultParams = value;
        }

        /// <summary>
        /// Timeout in seconds for getting and accepting a backend offer after a suitable experiment
        /// is found. It backs ActivationTask.
        /// </summary>
        public double GroupDefinitionWaiting
        {
            get => abTestsTasksService.ActivationTask.DelayInSeconds;
            // Changes are accepted only before analytics initialization. The value is then checked
            // by the validator against the 0.1 to double.MaxValue interval, and it is dropped if
            // the check fails.
            set
            {
                lock (this)
                {
                    if (stateService.IsAnalyticsInitialized)
                    {
                        Log.Warning(this, "[A/B-Test Module] GroupDefinitionWaiting can't be changed after SDK has been initialized");
                        return;
                    }
                    if (!validator.InInterval("SetGroupDefinitionWaiting", "newValue", value, 0.1, double.MaxValue))
                        return;
                    abTestsTasksService.ActivationTask.DelayInSeconds = value;
                }
            }
        }

        /// <summary>
        /// Timeout in seconds for receiving the A/B config at startup or on user change. It backs
        /// ConfigTask, and ConfigActualization launches no timer when it is 0.
        /// </summary>
        public double RemoteConfigWaiting
        {
            get => abTestsTasksService.ConfigTask.DelayInSeconds;
            set
            {
                lock (this)
                {
                    if (stateService.IsAnalyticsInitialized)
                    {
                        Log.Warning(this, "[A/B-Test Module] RemoteConfigWaiting can't be changed after SDK has been initialized");
                        return;
                    }
                    if (!validator.InInterval("SetRemoteConfigWaiting", "newValue", value, 0.1, double.MaxValue))
                        return;
                    abTestsTasksService.ConfigTask.DelayInSeconds = value;
                }
            }
        }

        /// <summary>
        /// Runs on the main task queue, so it is serialized with ResetConfig and the application
        /// activate/deactivate handlers. It does nothing unless a cached marker exists and no
        /// experiment is active yet.
        /// </summary>
        public async Task ApplyConfig() => await mainTaskQueue.EnqueueWithCallback(() =>
        {
            if (involvedExperimentsService.GetCacheExperimentMarker() == null)
                Log.Debug(this, "[A/B-Test Module] Current user is not involved into the experiment");
            else if (involvedExperimentsService.IsActiveExperimentStarted())
                Log.Info(this, "[A/B-Test Module] Involved experiment is already active");
            else
            {
                // The activation timeout is stopped first, because its callback would otherwise
                // cancel the experiment being started and restart the search.
                abTestsTasksService.ActivationTask.StopTask();

                involvedExperimentsService.StartActiveExperiment();
                involvedExperimentsService.ActivateExperimentMarker();
                ABTestsExperimentMarkerEntity experimentMarker = involvedExperimentsService.TryLoadExperimentMarker();
                // The events controller gets the stored marker, then reporting resumes and the
                // buffered events are flushed.
                eventsController.SetExperimentMarker(experimentMarker);
                StartReportSending();
            }

            return Task.CompletedTask;
        }, TaskPriority.Normal).ConfigureAwait(false);

        public async Task InitModule()
        {
            // Stays true for the life of the module, so user changes request backend ids each
            // time.
            userService.AlwaysNeedBackendIdsRequest = true;

            configService.OnConfigUpdate += ConfigService_OnConfigUpdate;
            configService.OnBackendUserDataUpdate += ConfigService_OnBackendUserDataUpdate;
            configService.OnOfferUpdate += ConfigService_OnOfferUpdate;
            configService.OnOfferNoConnection += ConfigService_OnOfferNoConnection;
            configService.OnOfferUserChanged += ConfigService_OnOfferUserChanged;

            userService.OnLevelChanged += UserService_OnLevelChanged;
            userService.OnUserChanged += UserService_OnUserChanged;
            userService.OnUserDeleted += UserService_OnUserDeleted;

            peopleService.OnUserCardChange += PeopleService_OnUserCardChange;

            applicationService.OnApplicationActivate += ApplicationService_OnApplicationActivate;
            applicationService.OnApplicationDeactivate += ApplicationService_OnApplicationDeactivate;

            // The initial remote-config state must exist before ConfigActualization deletes
            // expired experiments and evaluates the audience.
            remoteConfigService.PrepareInitialState();
            await ConfigActualization().ConfigureAwait(false);

            ABTestsExperimentMarkerEntity experimentMarker = involvedExperimentsService.TryLoadExperimentMarker();
            if (experimentMarker != null)
            {
                // A testing experiment is kept across launches only when CacheTestExperiment was
                // called. Otherwise its id is refused, the marker is cleared and the search starts
                // over.
                if (involvedExperimentsService.IsExperimentTesting(experimentMarker) && !needCache)
                {
                    remoteConfigService.MarkAsRefused(experimentMarker.Id);
                    involvedExperimentsService.ClearExperimentMarker();
                    StartSearchExperiment();
                }
                else
                {
                    // A stored non-testing marker, or a testing one with caching enabled, is
                    // reactivated without a new offer.
                    TryActivateExperiment(experimentMarker);
                }
            }
            else
            {
                StartSearchExperiment();
            }
        }

        public async Task ResetConfig() => await mainTaskQueue.EnqueueWithCallback(() =>
        {
            // An involved experiment takes precedence. Only when there is no marker are the
            // pending suitable experiments cancelled.
            ABTestsExperimentMarkerEntity experimentMarker = involvedExperimentsService.TryLoadExperimentMarker();
            long[] suitableExperiments = suitableExperimentsService.GetSuitableExperiments();

            if (experimentMarker != null)
            {
                // Marks the experiment processed, clears the controller's marker and restarts the
                // search.
                StopAndRestart(experimentMarker.Id);
                Log.Warning(this, $"[A/B-Test Module] Involved experiment {experimentMarker.Id} canceled!");
            }
            else if (suitableExperiments.Length != 0)
            {
                StopAndRestart(suitableExperiments);
                Log.Warning(this, $"[A/B-Test Module] Offer request aborted, suitable experiments [{string.Join(", ", suitableExperiments)}] canceled!");
            }
            else
                Log.Warning(this, $"[A/B-Test Module] Unable to reset configuration, no suitable experiments found");
            return Task.CompletedTask;
        }, TaskPriority.Normal).ConfigureAwait(false);

        #endregion

        #region Initialize components

        /// <summary>
        /// Refreshes experiments and audience, requests the A/B config and arms the config timeout.
        /// It is shared by InitModule and ChangeUser.
        /// </summary>
        private async Task ConfigActualization()
        {
            remoteConfigService.DeleteExpiredExperiments();
            await UpdateAudienceState(null).ConfigureAwait(false);
            configService.ReceiveABConfig();

            // A config timeout that is already running is left as is, so it is not armed twice.
            if (abTestsTasksService.ConfigTask.IsTimeoutValid())
                return;

            // A delay of 0 launches no timer. ConfigReceivedNotification then still reports on
            // arrival through its DelayInSeconds == 0 branch.
            if (abTestsTasksService.ConfigTask.DelayInSeconds > 0)
            {
                abTestsTasksService.ConfigTask.LaunchTask(() =>
                {
                    // If the config does not arrive in time, the A/B logic stops for good in this
                    // instance and the app is told Failure.
                    isABLogicStopped = true;
                    OnRemoteConfigReceive?.Invoke(ERemoteConfigReceiveResult.Failure);
                });
            }
        }

        /// <summary>
        /// Returns to the search state: clears the merged parameters and the marker, reinstalls the
        /// event handler, and resumes reporting with a flush.
        /// </summary>
        private void RestartSearchExperiment()
        {
            userConfigService.ClearRemoteConfigParameters();
            involvedExperimentsService.ClearExperimentMarker();
            eventsController.EventHandler = SearchSuitableExperiment;
            StartReportSending();
        }

        /// <summary>
        /// Installed as the events controller's handler and also called with null to re-check
        /// without an event. It matches experiments, then moves to the offer phase.
        /// </summary>
        private void SearchSuitableExperiment(EventEntry eventEntry)
        {
            if (isABLogicStopped || involvedExperimentsService.IsMarkedExperimentFound())
                return;

            long[] suitableExperiments = suitableExperimentsService.SearchSuitableExperiments(eventEntry);
            // Reporting is stopped while an offer is pending or an experiment is being activated.
            // In that case a match is ignored, so only one offer phase runs at a time.
            if (!eventsController.IsReportSendingEnable() || suitableExperiments.Length == 0)
                return;

            Log.Info(this, "[A/B-Test Module] Suitable experiment is found!");
            // The event that triggered the match is held back. The events already buffered are
            // sent before reporting stops, so they go out without the experiment marker.
            if (eventEntry != null)
                eventsController.FreezeEvent(eventEntry);
            reportService.SendBufferedEvents();
            eventsController.StopReportSending();
            // The handler is removed so that later events do not search again while the offer is
            // pending.
            eventsController.EventHandler = null;

            suitableExperimentsService.AddSuitableExperiments(suitableExperiments);

            // If the config timeout is still running, the match counts as config received. The
            // timeout is stopped before it can report Failure.
            if (abTestsTasksService.ConfigTask.IsTimeoutValid())
            {
                abTestsTasksService.ConfigTask.StopTask();
                OnRemoteConfigReceive?.Invoke(ERemoteConfigReceiveResult.Success);
            }

            OnRemoteConfigPrepare?.Invoke();
            // The activation timeout is armed before the offer request, so OnOfferUpdate and
            // OnOfferNoConnection see it as valid. When it fires, it marks any loaded marker's
            // experiment processed and restarts the search.
            abTestsTasksService.ActivationTask.LaunchTask(() =>
            {
                ABTestsExperimentMarkerEntity experimentMarker = involvedExperimentsService.TryLoadExperimentMarker();
                if (experimentMarker != null)
                {
                    Log.Warning(this, $"[A/B-Test Module] Involved experiment [{experimentMarker.Id}] was cancelled.\n\tReason: time is over");
                    suitableExperimentsService.MarkAsProcessed(experimentMarker.Id);
                }
                RestartSearchExperiment();
            });

            configService.ReceiveABBackendOffers();
        }

        #endregion

        #region Logic methods

        /// <summary>
        /// Releases the frozen event, re-enables reporting and flushes the buffer. This order lets
        /// the frozen event go out with the current marker state.
        /// </summary>
        private void StartReportSending()
        {
            eventsController.ClearFreezedEvent();
            eventsController.StartReportSending();
            reportService.SendBufferedEvents();
        }

        /// <summary>
        /// Checks the current audience once without an event, then lets each later event trigger a
        /// search.
        /// </summary>
        private void StartSearchExperiment()
        {
            SearchSuitableExperiment(null);
            eventsController.EventHandler = SearchSuitableExperiment;
        }

        /// <summary>
        /// Takes one or more ids. Each is marked processed so it is not matched again, and the
        /// search restarts with the marker removed from the controller.
        /// </summary>
        private void StopAndRestart(params long[] experimentIds)
        {
            abTestsTasksService.ActivationTask.StopTask();

            suitableExperimentsService.MarkAsProcessed(experimentIds);
            eventsController.SetExperimentMarker(null);

            RestartSearchExperiment();
        }

        /// <summary>
        /// Used when a marker is already known at init or after a user change. Reporting and the
        /// config timeout stop, and the activation timeout waits for ApplyConfig.
        /// </summary>
        private void TryActivateExperiment(ABTestsExperimentMarkerEntity experimentMarker)
        {
            eventsController.StopReportSending();
            abTestsTasksService.ConfigTask.StopTask();

            // Fires only if ApplyConfig does not stop it in time. It then cancels the loaded
            // experiment, or logs that none was found, and restarts the search.
            abTestsTasksService.ActivationTask.LaunchTask(() =>
            {
                ABTestsExperimentMarkerEntity experimentMarkerError = involvedExperimentsService.TryLoadExperimentMarker();
                if (experimentMarkerError != null)
                {
                    Log.Error(this, $"[A/B-Test Module] Involved experiment [{experimentMarkerError.Id}] was cancelled.\n\tReason: time is over");
                    suitableExperimentsService.MarkAsProcessed(experimentMarkerError.Id);
                }
                else
                    Log.Error(this, $"[A/B-Test Module] Init activation task error: involved experiment is loose");
                RestartSearchExperiment();
            });

            // Receive is reported as Success here, so ConfigReceivedNotification later skips
            // reporting because a marker exists.
            OnRemoteConfigReceive?.Invoke(ERemoteConfigReceiveResult.Success);
            OnRemoteConfigPrepare?.Invoke();

            TryIntersectionParameters(experimentMarker);
        }

        /// <summary>
        /// Merges the experiment's parameters into the remote config and reports the outcome
        /// through OnRemoteConfigChange.
        /// </summary>
        private void TryIntersectionParameters(ABTestsExperimentMarkerEntity experimentMarker)
        {
            if (userConfigService.ToRemoteConfigParameters(experimentMarker))
                OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Success, null);
            else
            {
                // The error is built before StopAndRestart and sent after it. The app is notified
                // once the module is already back in the search state.
                Error error = new Error($"[A/B-Test Module] Involved experiment [{experimentMarker.Id}] was cancelled.\n\tReason: remote configuration intersection error");

                StopAndRestart(experimentMarker.Id);

                OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Failure, error);
            }
        }

        /// <summary>
        /// Rebuilds the audience data that suitable-experiment matching uses. userData is passed
        /// only by the backend user-data handler, and the other callers pass null.
        /// </summary>
        private async Task UpdateAudienceState(UserDataJson userData)
        {
            if (isABLogicStopped)
                return;

            DeviceInfo deviceInfo = deviceService.GetDeviceInfo();
            int userLevel = userService.GetUserLevel();
            IReadOnlyDictionary<string, object> parameters = peopleService.GetEntireParameters();
            // Built with no session id and no inProgress: it only carries the card's parameters.
            PeopleEventEntity peopleEvent = new PeopleEventEntity(userLevel, 0, parameters, null);
            DisplayInfo displayInfo = await deviceService.GetDisplayInfo().ConfigureAwait(false);
            AudienceLocalData audienceLocalData = new AudienceLocalData
            {
                Country = remoteConfigService.GetUserProperties()?.Country,
                Language = deviceInfo.SystemLanguage,
                UserLevel = userLevel,
                DisplayDiagonal = displayInfo.Diagonal
            };

            // Old audience check marks are removed before the state is recomputed, so earlier
            // results cannot mix with the new one.
            suitableExperimentsService.RemoveAudienceCheckMarks();
            suitableExperimentsService.UpdateActiveAudienceState(audienceLocalData, peopleEvent, userData);
        }
        #endregion

        #region Actions providers

        /// <summary>
        /// Reports config arrival once, and only while no marker is stored. A stored marker means
        /// TryActivateExperiment already reported Success.
        /// </summary>
        private void ConfigReceivedNotification(bool isEmpty)
        {
            if (involvedExperimentsService.TryLoadExperimentMarker() != null)
                return;

            // With a 5-second delay, a config that comes at 3 seconds reports Success or Empty and
            // stops the timer. One that comes at 7 seconds reports nothing, because the timer
            // already reported Failure.
            if (abTestsTasksService.ConfigTask.IsTimeoutValid() || abTestsTasksService.ConfigTask.DelayInSeconds == 0)
            {
                abTestsTasksService.ConfigTask.StopTask();
                OnRemoteConfigReceive?.Invoke(isEmpty ? ERemoteConfigReceiveResult.Empty : ERemoteConfigReceiveResult.Success);
            }
        }

        /// <summary>
        /// Tears down all per-user experiment state in order, reruns the config refresh, then picks
        /// activation, a parameter reset or a fresh search for the new user.
        /// </summary>
        private async Task ChangeUser(UserEntry previousUser)
        {
            // The pending timeout is stopped first, so its callback cannot act on the new user's
            // state during the rebuild.
            abTestsTasksService.ActivationTask.StopTask();
            suitableExperimentsService.RemoveAudienceCheckMarks();

            eventsController.SetExperimentMarker(null);
            eventsController.EventHandler = null;

            involvedExperimentsService.CacheExperimentMarker(null);
            suitableExperimentsService.ClearTemporaryProcessedExperiments();

            involvedExperimentsService.StopActiveExperiment();
            remoteConfigService.CreateExperimentState();
            suitableExperimentsService.ResetAudienceState();

            await ConfigActualization().ConfigureAwait(false);
            ABTestsExperimentMarkerEntity experimentMarker = involvedExperimentsService.TryLoadExperimentMarker();
            if (experimentMarker != null)
            {
                TryActivateExperiment(experimentMarker);
            }
            else if (involvedExperimentsService.IsUserHasInvolvedGroup(previousUser))
            {
                userConfigService.ClearRemoteConfigParameters();
                OnRemoteConfigPrepare?.Invoke();
                OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Success, null);
                StartSearchExperiment();
            }
            else
            {
                StartSearchExperiment();
            }
        }

        #endregion

        #region Event providers

        /// <summary>
        /// Raised with backend user data. The data feeds the audience state and, without a marker,
        /// triggers a search.
        /// </summary>
        private async Task ConfigService_OnBackendUserDataUpdate(UserDataJson userData)
        {
            // A missing first version is taken from the running application's version before the
            // audience is evaluated.
            if (userData.FirstVersion == null)
                userData.FirstVersion = applicationService?.ApplicationVersion;

            await UpdateAudienceState(userData).ConfigureAwait(false);

            if (involvedExperimentsService.TryLoadExperimentMarker() == null)
                SearchSuitableExperiment(null);
        }

        private async Task ConfigService_OnConfigUpdate(ABTestsRemoteConfigJson json)
        {
            // An empty or null config is reported as Empty. The notification comes before
            // the timeout is stopped, since it uses whether the timeout is still valid.
            ConfigReceivedNotification(json?.Experiments == null || !json.Experiments.Any());
            abTestsTasksService.ConfigTask.StopTask();

            // The config is reapplied only when its version differs or it contains a testing
            // experiment. For example, if version 12 is applied and version 12 arrives with no
            // testing experiment, nothing is reapplied.
            long? appliedProjectVersion = remoteConfigService.GetABTestsProjectVersion();
            bool isTestingExperimentExist = json?.Experiments != null && json.Experiments.Any(x => x.IsTesting);
            if (json != null && (appliedProjectVersion != json.Version || isTestingExperimentExist))
            {
                remoteConfigService.ApplyRemoteConfig(json);
                remoteConfigService.ApplyExperiments(json.Experiments);
            }

            // The audience is evaluated again against the possibly updated experiments, and a
            // search follows if no marker is stored.
            await UpdateAudienceState(null).ConfigureAwait(false);

            ABTestsExperimentMarkerEntity experimentMarker = involvedExperimentsService.TryLoadExperimentMarker();
            if (experimentMarker == null)
                SearchSuitableExperiment(null);
        }

        /// <summary>
        /// Raised when the offer request cannot reach the backend. It retries while time remains,
        /// otherwise it gives up.
        /// </summary>
        private Task ConfigService_OnOfferNoConnection()
        {
            long[] suitableExperiments = suitableExperimentsService.GetSuitableExperiments();

            // With no pending suitable experiments there is no offer to retry.
            if (suitableExperiments.Length == 0)
                return Task.CompletedTask;

            // While the activation timeout is still running, the offer request is sent again.
            if (abTestsTasksService.ActivationTask.IsTimeoutValid())
                configService.ReceiveABBackendOffers();
            else if (isApplicationForeground)
            {
                double delayInSeconds = abTestsTasksService.ActivationTask.DelayInSeconds;
                Error error = new Error($"[A/B-Test Module] Offer from lansavan not received within the allotted {delayInSeconds} seconds");
                OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Failure, error);
                suitableExperimentsService.MarkAsProcessed(suitableExperiments);
                Log.Info(this, $"[A/B-Test Module] Suitable experiments [{string.Join(", ", suitableExperiments)}] marked as refused");
                RestartSearchExperiment();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles the backend's answer to an offer request. An empty answer refuses the
        /// experiments, one that arrives in time is accepted, and a late one in the foreground is
        /// dropped.
        /// </summary>
        private Task ConfigService_OnOfferUpdate(ABTestsInvolvedExperimentsJson involvedExperiments, ABTestsSuitableExperiment[] suitableExperiments)
        {
            if (involvedExperiments?.InvolvedExperiments == null || involvedExperiments.InvolvedExperiments.Length == 0)
            {
                Error error = new Error("[A/B-Test Module] Server refused to conduct the experiment");
                OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Failure, error);
                abTestsTasksService.ActivationTask.StopTask();
                long[] experimentsIds = suitableExperiments.Select(x => x.Id).ToArray();
                // A refusal goes through remoteConfigService.MarkAsRefused, unlike the timeout
                // paths, which use suitableExperimentsService.MarkAsProcessed.
                remoteConfigService.MarkAsRefused(experimentsIds);
                Log.Error(this, $"[A/B-Test Module] Suitable experiments [{string.Join(", ", experimentsIds)}] marked as refused");
                RestartSearchExperiment();
            }
            else if (abTestsTasksService.ActivationTask.IsTimeoutValid())
            {
                // Only the first involved experiment is used, even if the backend returns several.
                ABTestsInvolvedExperimentJson experimentData = involvedExperiments?.InvolvedExperiments?.FirstOrDefault();
                if (experimentData != null)
                {
                    ABTestsExperimentMarkerEntity experimentMarker = new ABTestsExperimentMarkerEntity
                    {
                        Id = experimentData.Id,
                        Group = experimentData.Group
                    };

                    Log.Info(this, $"[A/B-Test Module] Offer accept experiment id:[{experimentMarker.Id}] group:[{experimentMarker.Group}]");
                    // The cached marker is what ApplyConfig later looks for before starting the
                    // experiment.
                    involvedExperimentsService.CacheExperimentMarker(experimentMarker);

                    TryIntersectionParameters(experimentMarker);
                }
            }
            else if (isApplicationForeground)
            {
                double delayInSeconds = abTestsTasksService.ActivationTask.DelayInSeconds;
                Error error = new Error($"[A/B-Test Module] Offer from lansavan not received within the allotted {delayInSeconds} seconds");
                OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Failure, error);
                long[] experimentsIds = suitableExperiments.Select(x => x.Id).ToArray();
                suitableExperimentsService.MarkAsProcessed(experimentsIds);
                Log.Error(this, $"[A/B-Test Module] Suitable experiments [{string.Join(", ", experimentsIds)}] marked as refused");
                RestartSearchExperiment();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports the error and restarts the search only when no marker is stored. An experiment
        /// that is already involved is left as is.
        /// </summary>
        private Task ConfigService_OnOfferUserChanged(Error error)
        {
            if (involvedExperimentsService.TryLoadExperimentMarker() == null)
            {
                Log.Error(this, error.ToString());
                OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Failure, error);
                RestartSearchExperiment();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A user card change can alter audience membership, so the audience is re-evaluated before
        /// searching again.
        /// </summary>
        private async Task PeopleService_OnUserCardChange()
        {
            await UpdateAudienceState(null).ConfigureAwait(false);
            SearchSuitableExperiment(null);
        }

        private async Task UserService_OnLevelChanged()
        {
            await UpdateAudienceState(null).ConfigureAwait(false);
            SearchSuitableExperiment(null);
        }

        private async Task UserService_OnUserChanged(UserEntry previousUser)
        {
            // Switching users resets the experiment state only when the project counts users.
            if (projectService.IsUserCounting)
                await ChangeUser(previousUser).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the stored experiment state of the deleted users.
        /// </summary>
        private Task UserService_OnUserDeleted(long[] userIds)
        {
            remoteConfigService.DeleteInactiveExperimentsState(userIds);
            return Task.CompletedTask;
        }

        private Task ApplicationService_OnApplicationActivate()
        {
            // Queued on the main task queue, so it runs in order with ApplyConfig and ResetConfig.
            mainTaskQueue.EnqueueWithoutCallback(() =>
            {
                isApplicationForeground = true;
                // The search handler is reinstalled only when no experiment marker was found and
                // no handler is set. This leaves a pending offer or an active experiment
                // undisturbed.
                if (!involvedExperimentsService.IsMarkedExperimentFound() && eventsController.EventHandler == null)
                    eventsController.EventHandler = SearchSuitableExperiment;
            }, TaskPriority.Normal);
            return Task.CompletedTask;
        }

        private Task ApplicationService_OnApplicationDeactivate()
        {
            mainTaskQueue.EnqueueWithoutCallback(() =>
            {
                isApplicationForeground = false;
                // A running activation timeout means an offer is pending or awaiting ApplyConfig.
                // Going to the background aborts it: reporting resumes, the parameters are cleared
                // and the pending experiments are marked processed.
                if (abTestsTasksService.ActivationTask.IsTimeoutValid())
                {
                    abTestsTasksService.ActivationTask.StopTask();
                    StartReportSending();
                    userConfigService.ClearRemoteConfigParameters();
                    long[] experimentIds = suitableExperimentsService.GetSuitableExperiments();
                    suitableExperimentsService.MarkAsProcessed(experimentIds);

                    // The failure is reported only when no offer had been accepted yet. An
                    // accepted, cached marker is cleared silently.
                    if (involvedExperimentsService.GetCacheExperimentMarker() == null)
                    {
                        Error error = new Error("[A/B-Test Module] Offer refused because application enter background");
                        OnRemoteConfigChange?.Invoke(ERemoteConfigChangeResult.Failure, error);
                    }
                    involvedExperimentsService.ClearExperimentMarker();
                }
                // Events are never searched while the app is in the background.
                // ApplicationService_OnApplicationActivate reinstalls the handler.
                eventsController.EventHandler = null;
            }, TaskPriority.Normal);
            return Task.CompletedTask;
        }

        #endregion

        #region Tests

        /// <summary>
        /// Has an effect only before analytics initialization. It makes InitModule keep a stored
        /// testing experiment instead of refusing it.
        /// </summary>
        public void CacheTestExperiment()
        {
            lock (this)
            {
                if (stateService.IsAnalyticsInitialized)
                {
                    Log.Warning(this, "[A/B-Test Module] CacheTestExperiment can't be called after SDK has been initialized");
                    return;
                }
                needCache = true;
            }
        }
        #endregion
    }
}
