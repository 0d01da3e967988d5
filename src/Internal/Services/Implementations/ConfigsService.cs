/*
 * Fetches the SDK configuration, the user's backend identifiers, the A/B test configuration and
 * A/B offers from the backend, then applies each result and raises events. Each request snapshots
 * state from the state manager, runs its backend call on the network queue (identification uses
 * the thread pool instead), and hands the result to the main queue at high priority, where it
 * updates repositories and invokes handlers. Flags and an operation token held in fields stop
 * duplicate SDK and A/B config requests and cancel stale identification work. Failed requests are
 * retried through delayed re-entry, and every stage checks the released flag so nothing runs after
 * Release.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Backends.Json;
using LansaVan.Core.Internal.Backends.Json.ABTests;
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Backends.Responses;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Backends.Responses.Identification;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.Internal.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal sealed class ConfigsService: IConfigService, IReleasable
    {
        /// <summary>
        /// Step for the SDK config retry delay, which grows by this amount on each failure. It is
        /// also the fixed retry delay for the A/B config request.
        /// </summary>
        private const int SDK_CONFIG_RECEIVING_REPEAT_PROGRESSION_DELAY = 60000;// 1 minutes

        private IStateManager stateManager;
        private IABTestsManager abTestsManager;
        private IRepository<ProjectEntry> projectRepository;
        private IRepository<UserEntry> userRepository;
        private IBackend backend;
        private ITaskQueue mainTaskQueue;
        private ITaskQueue networkTaskQueue;
        private IValidator validator;

        /// <summary>
        /// Set by Release, which nulls the dependencies. Pending work checks it before and after
        /// each awaited backend call and before queueing delayed actions, so it never reaches a
        /// nulled field.
        /// </summary>
        private bool released;
        /// <summary>
        /// Set when an SDK config request starts and cleared only at the end of a successful apply.
        /// It stays true through retries, so public calls made during retries are ignored.
        /// </summary>
        private bool sdkConfigReceiving;
        /// <summary>
        /// Token of the latest identification operation. Each call to ReceivingUserBackendIds
        /// replaces it, so older requests, retries and queued updates see a mismatch and stop.
        /// </summary>
        private string userIdsReceivingOperationGuid;
        /// <summary>
        /// True from the start of an A/B config request until its response reaches the main queue.
        /// </summary>
        private bool abRemoteConfigRequestInProcess;

        /// <summary>
        /// Every dependency is checked with Ensure.ArgumentNotNull before any field is assigned.
        /// </summary>
        public ConfigsService(IStateManager stateManager, IABTestsManager abTestsManager, IRepository<ProjectEntry> projectRepository, IRepository<UserEntry> userRepository,
            IBackend backend, ITaskQueue mainTaskQueue, ITaskQueue networkTaskQueue, IValidator validator)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(abTestsManager, nameof(abTestsManager));
            Ensure.ArgumentNotNull(projectRepository, nameof(projectRepository));
            Ensure.ArgumentNotNull(userRepository, nameof(userRepository));
            Ensure.ArgumentNotNull(backend, nameof(backend));
            Ensure.ArgumentNotNull(mainTaskQueue, nameof(mainTaskQueue));
            Ensure.ArgumentNotNull(networkTaskQueue, nameof(networkTaskQueue));
            Ensure.ArgumentNotNull(validator, nameof(validator));

            this.stateManager = stateManager;
            this.abTestsManager = abTestsManager;
            this.projectRepository = projectRepository;
            this.userRepository = userRepository;
            this.backend = backend;
            this.mainTaskQueue = mainTaskQueue;
            this.networkTaskQueue = networkTaskQueue;
            this.validator = validator;
        }

        /// <summary>
        /// Drops the references to the manager, repositories, backend and queues, and marks the
        /// service released. Queued and delayed work reads the flag and exits instead of using
        /// them.
        /// </summary>
        public void Release()
        {
            stateManager = null;
            abTestsManager = null;
            projectRepository = null;
            userRepository = null;
            backend = null;
            mainTaskQueue = null;
            networkTaskQueue = null;

            released = true;
        }

        public event Func<Task> OnSdkConfigUpdate;
        public event Func<Task> OnUserCountingTypeChange;
        public event Func<Task> OnIdentifiersUpdate;
        // External
        // AB
        public event Func<ABTestsRemoteConfigJson, Task> OnConfigUpdate;
        public event Func<ABTestsInvolvedExperimentsJson, ABTestsSuitableExperiment[], Task> OnOfferUpdate;
        public event Func<Task> OnOfferNoConnection;
        public event Func<Error, Task> OnOfferUserChanged;
        // External end
        public event Func<UserDataJson, Task> OnBackendUserDataUpdate;

        #region Sdk Config

        /// <summary>
        /// Public entry point. A second call while a request or its retry chain is running only
        /// logs and returns.
        /// </summary>
        public void ReceivingSdkConfig()
        {
            if (sdkConfigReceiving)
            {
                Log.Debug(this, "SDK config receiving already in process!");
                return;
            }

            sdkConfigReceiving = true;
            ReceivingSdkConfig(0);
        }

        /// <summary>
        /// Project, identifiers and version are read here on the calling thread and captured by the
        /// closures. The same project object is later updated and saved on the main queue. Each
        /// retry calls this method again, so the state is read afresh. previousRepeatDelay is 0 on
        /// the first call and sets the next retry delay.
        /// </summary>
        private void ReceivingSdkConfig(int previousRepeatDelay)
        {
            ProjectEntry activeProject = stateManager.GetActiveProject();
            Identifiers identifiers = stateManager.GetIdentifiers();
            Versions version = stateManager.GetVersion();

            networkTaskQueue.EnqueueWithoutCallback(async () =>
            {
                if (released)
                {
                    return;
                }

                Log.Debug(this, DebugLogs.TryingToGetAnalyticsConfigurationFromServer());

                // The request runs on the network queue at normal priority. Released is checked
                // again afterwards, because the service may have been released while it waited.
                var baseConfig = await backend.RequestConfig(activeProject.ApplicationId, identifiers, version);
                if (released)
                {
                    return;
                }

                // Only a ResultConfig counts as success. Every other response goes to the retry
                // branch.
                if (baseConfig is ResultConfig resultConfig)
                {
                    Log.Debug(this, DebugLogs.SdkConfigHasBeenReceived(resultConfig.RawConfig));
                    mainTaskQueue.EnqueueWithoutCallback(async () =>
                    {
                        // UserCounting changed
                        bool userCountingTypeChanged = activeProject.IsUserCounting != resultConfig.UserCounting;

                        // Project info update
                        activeProject.TimeForRequest = resultConfig.TimeForRequest;
                        // The new limits and timeouts are copied onto the captured project entry.
                        // The user-counting comparison above has to use the old value, so it must
                        // run before IsUserCounting is overwritten below.
                        activeProject.CountForRequest = resultConfig.CountForRequest;
                        activeProject.EventParamsCount = resultConfig.EventParamsCount;
                        activeProject.SessionTimeout = resultConfig.SessionTimeout;
                        activeProject.LansaVanIdTimeout = resultConfig.LansaVanIdTimeout;
                        activeProject.ServerTime = resultConfig.ServerTime;
                        activeProject.AliveTimeout = resultConfig.AliveTimeout;
                        activeProject.CurrencyAggregationTimeout = resultConfig.CurrencyAggregationTimeout;
                        activeProject.NumberOfCurrencies = resultConfig.NumberOfCurrencies;
                        activeProject.UserCardKeysCount = resultConfig.UserCardKeysCount;
                        // After this assignment, the old and new counting modes can no longer be
                        // compared. That is why the change flag is computed first.
                        activeProject.IsUserCounting = resultConfig.UserCounting;

                        if (resultConfig.Exclude != null)
                        {
                            // The stored exclude JSON is parsed only to read its version. The
                            // project's copy is replaced only when the server sends a different
                            // version, so an unchanged list is not rewritten.
                            ExcludeEvents exEvents = new ExcludeEvents(activeProject.ExcludeJson);
                            if (exEvents.Version != resultConfig.Exclude.Version)
                            {
                                activeProject.ExcludeJson = resultConfig.Exclude.GetJson().ToString();
                            }
                        }

                        // The validator takes its currency limit from the updated project,
                        // converted to int.
                        validator.NumberOfCurrencies = Convert.ToInt32(activeProject.NumberOfCurrencies);
                        // The project is saved before either event is raised.
                        projectRepository.Update(activeProject);

                        if (OnSdkConfigUpdate != null)
                        {
                            // Handlers are awaited one after another on the main queue. The
                            // user-counting event is raised only when the mode actually changed.
                            await OnSdkConfigUpdate().ConfigureAwait(false);
                        }

                        if (userCountingTypeChanged && OnUserCountingTypeChange != null)
                        {
                            await OnUserCountingTypeChange().ConfigureAwait(false);
                        }

                        // Cleared only after both handlers finish, which lets a later
                        // ReceivingSdkConfig call start a new request.
                        sdkConfigReceiving = false;
                    }, TaskPriority.High);
                }
                else
                {
                    // The delay grows linearly. The first failure gives 0 + 60000 = 60000 ms, so
                    // the log says 60 seconds. The next failure gives 120000 ms, then 180000 ms,
                    // and so on, with no upper limit in this code.
                    int repeatDelay = previousRepeatDelay + SDK_CONFIG_RECEIVING_REPEAT_PROGRESSION_DELAY;
                    Log.Debug(this, DebugLogs.TryingToGetAnalyticsConfigurationUsingDefaultAndRetryingAfter(repeatDelay / 1000));
                    // After the delay, the retry goes through the main queue and then enqueues a
                    // new network request.
                    RunInMainTaskQueueWithDelay(repeatDelay, () =>
                    {
                        ReceivingSdkConfig(repeatDelay);
                    });
                }
            }, TaskPriority.Normal);
        }

        #endregion

        #region User Backend Ids

        /// <summary>
        /// The token is replaced before the tracking check. So even when tracking is off and
        /// nothing is requested, any operation already running is cancelled.
        /// </summary>
        public void ReceivingUserBackendIds()
        {
            userIdsReceivingOperationGuid = Guid.NewGuid().ToString();
            ProjectEntry activeProject = stateManager.GetActiveProject();
            UserEntry activeUser = stateManager.GetActiveUser();
            Identifiers identifiers = stateManager.GetIdentifiers();

            if (!activeProject.TrackingAvailable)
            {
                return;
            }

            Log.Debug(this, DebugLogs.ReceivingOperationForUserBackendIdentifiersIsStarting(userIdsReceivingOperationGuid));
            // Attempt numbering starts at 1 and is sent to the backend with each request.
            TryRequestUserBackendIds(activeProject.ApplicationId, activeUser.Id, identifiers, 1, userIdsReceivingOperationGuid);
        }

        /// <summary>
        /// Stops if the service is released or a newer operation has replaced this token. The
        /// request then runs on the thread pool instead of the network queue.
        /// </summary>
        private void TryRequestUserBackendIds(string applicationId, long userId, Identifiers identifiers, int attempt, string guid)
        {
            if (released)
            {
                return;
            }

            if (userIdsReceivingOperationGuid != guid)
            {
                Log.Debug(this, DebugLogs.ReceivingOperationForUserBackendIdentifiersHasBeenCanceled(guid));
                return;
            }

            Task.Run(async () =>
            {
                if (released)
                {
                    return;
                }

                // Released and the token are checked again after the await, because either can
                // change while the request is in flight.
                BaseResponse response = await backend.RequestIdentification(applicationId, attempt, identifiers);

                if (released)
                {
                    return;
                }

                if (userIdsReceivingOperationGuid != guid)
                {
                    Log.Debug(this, DebugLogs.ReceivingOperationForUserBackendIdentifiersHasBeenCanceled(guid));
                    return;
                }

                // A success updates the identifiers. Retry-after schedules another attempt,
                // do-not-retry ends the operation, and an error body is still searched for a
                // lansavanId. Anything else is logged as an error.
                switch (response)
                {
                    case SuccessResponse<UserDataJson> successResponse:
                        UpdateIdentifiers(userId, guid, successResponse);
                        break;
                    case SuccessResponse<RetryAfterJson> retryAfterResponse:
                        // The server value is used directly as milliseconds. For example,
                        // RetryAfter 5000 waits 5000 ms, logs 5 seconds, and then sends attempt 2.
                        int milliseconds = (int)retryAfterResponse.Json.RetryAfter;
                        RunInMainTaskQueueWithDelay(milliseconds, () =>
                        {
                            if (userIdsReceivingOperationGuid != guid)
                            {
                                Log.Debug(this, DebugLogs.ReceivingOperationForUserBackendIdentifiersHasBeenCanceled(guid));
                                return;
                            }

                            // The retry only happens if the active user is still the one this
                            // operation started for. Otherwise the operation ends quietly.
                            if (stateManager.GetActiveUser().Id == userId)
                            {
                                TryRequestUserBackendIds(applicationId, userId, identifiers, attempt + 1, guid);
                            }
                        });
                        Log.Debug(this, DebugLogs.BackendIdentifiersRequestRetryAfter(milliseconds / 1000));
                        break;
                    // The operation ends with no update and no further attempts.
                    case IdentificationDoNotRetryResponse _:
                        Log.Debug(this, DebugLogs.BackendIdentifiersDoNotRetry());
                        break;
                    // An error response can still carry a lansavanId, which the helper below tries
                    // to apply.
                    case ErrorResponse errorResponse:
                        UpdateIdentifiersManually(userId, guid, errorResponse);
                        break;
                    default:
                        Log.Error(this, DebugLogs.BackendIdentifiersUnknownError());
                        break;
                }
            });
        }

        /// <summary>
        /// This reads lansavanId out of an error body and wraps it as a success, so it can go
        /// through the same checks as a normal response. Only LansavanId is filled in, so the
        /// cross-platform id and timestamp get their default values. A body that does not parse, or
        /// has no lansavanId, is logged and dropped.
        /// </summary>
        private void UpdateIdentifiersManually(long userId, string guid, ErrorResponse response)
        {
            try
            {
                JObject responseJson = JObject.Parse(response.StringContent);

                var userDataJson = new UserDataJson {LansavanId = (long) responseJson["lansavanId"]};

                var fakeResponse = new SuccessResponse<UserDataJson> {Json = userDataJson};

                UpdateIdentifiers(userId, guid, fakeResponse);
            }
            catch (Exception e)
            {
                // The log entry joins the standard error text, the exception message and the
                // serialized error response.
                Log.Error(this, DebugLogs.BackendIdentifiersUnknownError() + e.Message + "\n" + JsonConvert.SerializeObject(response));
            }
        }

        /// <summary>
        /// Applies a success on the main queue. Tracking, the token and the user id are all checked
        /// again there, because any of them can change while the update waits in the queue.
        /// </summary>
        private void UpdateIdentifiers(long userId, string guid, SuccessResponse<UserDataJson> userDataResponse)
        {
            mainTaskQueue.EnqueueWithoutCallback(async () =>
            {
                ProjectEntry projectEntry = stateManager.GetActiveProject();
                UserEntry userEntry = stateManager.GetActiveUser();

                if (!projectEntry.TrackingAvailable)
                {
                    Log.Debug(this, DebugLogs.BackendIdentifiersHasNotBeenUpdatedBecauseTrackingIsDisabled());
                    Log.Debug(this, DebugLogs.ReceivingOperationForUserBackendIdentifiersHasBeenCanceled(guid));
                    return;
                }

                // A newer operation or a user switch since the request began means this result
                // belongs to stale state and is dropped.
                if (userIdsReceivingOperationGuid != guid || userEntry.Id != userId)
                {
                    Log.Debug(this, DebugLogs.ReceivingOperationForUserBackendIdentifiersHasBeenCanceled(guid));
                    return;
                }

                UserDataJson json = userDataResponse.Json;
                // Three backend fields are copied onto the active user entry and saved before any
                // event is raised.
                userEntry.LansavanId = json.LansavanId;
                userEntry.CrossPlatformLansavanId = json.CrossPlatformLansavanId;
                userEntry.LansavanIdTimestamp = json.LansavanIdTimestamp;

                userRepository.Update(userEntry);
                Log.Debug(this, DebugLogs.UpdatedBackendIdentifiersAre(userEntry.CrossPlatformId, userEntry.LansavanId, userEntry.CrossPlatformLansavanId, userEntry.LansavanIdTimestamp));
                Log.Debug(this, DebugLogs.ReceivingOperationForUserBackendIdentifiersHasBeenCompleted(guid));

                // OnIdentifiersUpdate is raised first, then the user data is logged, then
                // OnBackendUserDataUpdate receives the raw JSON.
                if (OnIdentifiersUpdate != null)
                {
                    await OnIdentifiersUpdate().ConfigureAwait(false);
                }

                Log.Info(this, InfoLogs.UserDataUpdated(userEntry.CrossPlatformId, json));

                if (OnBackendUserDataUpdate != null)
                {
                    await OnBackendUserDataUpdate(json).ConfigureAwait(false);
                }
            }, TaskPriority.High);
        }

        #endregion

        #region ABTests

        /// <summary>
        /// The active user is captured before the in-progress check. It is used in the cancel log
        /// and compared later with the user active when the response arrives.
        /// </summary>
        public void ReceiveABConfig()
        {
            UserEntry activeUser = stateManager.GetActiveUser();

            if (abRemoteConfigRequestInProcess)
            {
                Log.Debug(this, $"[A/B-Test Module] Receiving operation for A/B Test configuration [{activeUser.CrossPlatformId}] has been canceled");
                return;
            }

            // Blocks further requests until the response reaches the main queue.
            abRemoteConfigRequestInProcess = true;

            ProjectEntry activeProject = stateManager.GetActiveProject();
            Identifiers identifiers = stateManager.GetIdentifiers();
            Versions version = stateManager.GetVersion();
            // The manager's current A/B config version is written into the versions sent with the
            // request.
            version.ABTestsConfigVersion = abTestsManager.ConfigVersion;

            Log.Debug(this, "[A/B-Test Module] Trying to get A/B Test configuration from server");
            networkTaskQueue.EnqueueWithoutCallback(async () =>
            {
                if (released)
                {
                    return;
                }

                // The backend call runs on the network queue at normal priority. Its result is
                // then handled on the main queue at high priority.
                var response = await backend.RequestABTestsRemoteConfig(activeProject.ApplicationId, identifiers, version).ConfigureAwait(false);

                if (released)
                {
                    return;
                }

                mainTaskQueue.EnqueueWithoutCallback(async () =>
                {
                    // The flag is cleared before the released and tracking checks, so every path
                    // reopens the request. It must be cleared before ReceiveABConfig is called
                    // below, or that call would be rejected as already in progress.
                    abRemoteConfigRequestInProcess = false;
                    if (released)
                    {
                        return;
                    }

                    // If tracking is off, the response is dropped and no retry is scheduled.
                    if (!ValidateTrackingForABTests())
                    {
                        return;
                    }

                    if (response is SuccessResponse<ABTestsRemoteConfigJson> successResponse)
                    {
                        var user = stateManager.GetActiveUser();
                        // When the user has changed during the request, the config is requested
                        // again at once instead of being applied.
                        if (activeUser != user)
                        {
                            Log.Debug(this, "[A/B-Test Module] Failed to get A/B Test configurationIn the process of receiving A/B Test configuration from the server, the user was changed. Request the configuration again.");
                            ReceiveABConfig();
                            return;
                        }

                        if (OnConfigUpdate != null)
                        {
                            await OnConfigUpdate(successResponse.Json).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // Unlike the SDK config retry, this delay stays at 60000 ms. Each retry
                        // enters ReceiveABConfig again and reads fresh state.
                        const int delay = SDK_CONFIG_RECEIVING_REPEAT_PROGRESSION_DELAY;
                        Log.Error(this, $"[A/B-Test Module] Failed to get A/B Test configurationFailed to get A/B Test configuration, retrying after {delay / 1000} seconds");
                        RunInMainTaskQueueWithDelay(delay, ReceiveABConfig);
                        return;
                    }

                }, TaskPriority.High);
            }, TaskPriority.Normal);
        }

        /// <summary>
        /// There is no in-progress guard, so each call sends its own request. The experiment ids
        /// are read from the manager now and wrapped as ABTestsSuitableExperiment.
        /// </summary>
        public void ReceiveABBackendOffers()
        {
            ProjectEntry activeProject = stateManager.GetActiveProject();
            UserEntry activeUser = stateManager.GetActiveUser();
            Identifiers identifiers = stateManager.GetIdentifiers();
            // The same array is sent to the backend and later passed to OnOfferUpdate, so handlers
            // see exactly the ids that were requested.
            var suitableExperiments = abTestsManager.SuitableExperiments
                .Select(x => new ABTestsSuitableExperiment { Id = x })
                .ToArray();

            Log.Debug(this, "[A/B-Test Module] Trying get A/B Test offer from server");
            networkTaskQueue.EnqueueWithoutCallback(async () =>
            {
                if (released)
                {
                    return;
                }

                var response = await backend.RequestABTestsInvolvedExperiments(activeProject.ApplicationId, identifiers, suitableExperiments);

                if (released)
                {
                    return;
                }

                mainTaskQueue.EnqueueWithoutCallback(async () =>
                {
                    if (released)
                    {
                        return;
                    }

                    if (!ValidateTrackingForABTests())
                    {
                        return;
                    }

                    switch (response)
                    {
                        case SuccessResponse<ABTestsInvolvedExperimentsJson> successResponse:
                            {
                                var user = stateManager.GetActiveUser();
                                // If the user changed during the request, handlers receive an
                                // Error through OnOfferUserChanged and no offer is applied or
                                // requested again.
                                if (activeUser != user)
                                {
                                    Error error = new Error("[A/B-Test Module] In the process of receiving offer from the server, the user was changed. Offer has been canceled.");
                                    if (OnOfferUserChanged != null)
                                    {
                                        await OnOfferUserChanged(error).ConfigureAwait(false);
                                    }
                                    return;
                                }

                                if (OnOfferUpdate != null)
                                {
                                    await OnOfferUpdate(successResponse.Json, suitableExperiments).ConfigureAwait(false);
                                }
                                break;
                            }
                        default:
                            {
                                // On any non-success response, OnOfferNoConnection is raised on
                                // the main queue after 2000 ms. No new request is made here.
                                Log.Error(this, $"[A/B-Test Module] Failed to get offer, retrying after {2} seconds");
                                RunInMainTaskQueueWithDelay(2000, async () =>
                                {
                                    if (OnOfferNoConnection != null)
                                    {
                                        await OnOfferNoConnection().ConfigureAwait(false);
                                    }
                                });
                            }
                            break;
                    }
                }, TaskPriority.High);
            }, TaskPriority.Normal);
        }

        #endregion

        #region Delays

        /// <summary>
        /// Runs the action on a thread-pool thread after the delay. It has no released check and
        /// does not use the main queue.
        /// </summary>
        private void RunWithDelay(int milliseconds, Action action)
        {
            Task.Run(async () =>
            {
                await Task.Delay(milliseconds).ConfigureAwait(false);
                action();
            });
        }

        /// <summary>
        /// The delay runs on the thread pool, and the action is then queued at high priority on the
        /// main queue. This means it starts no sooner than the delay, plus however long the queue
        /// takes. Once the service is released, nothing is queued.
        /// </summary>
        private void RunInMainTaskQueueWithDelay(int milliseconds, Action action)
        {
            Task.Run(async () =>
            {
                await Task.Delay(milliseconds).ConfigureAwait(false);
                if (released)
                {
                    return;
                }

                mainTaskQueue.EnqueueWithoutCallback(() => action(), TaskPriority.High);
            });
        }

        /// <summary>
        /// Same as the Action overload, except the queued work awaits the task the action returns.
        /// Async lambdas bind to this overload, while block lambdas and ReceiveABConfig bind to the
        /// Action one.
        /// </summary>
        private void RunInMainTaskQueueWithDelay(int milliseconds, Func<Task> action)
        {
            Task.Run(async () =>
            {
                await Task.Delay(milliseconds).ConfigureAwait(false);
                if (released)
                {
                    return;
                }

                mainTaskQueue.EnqueueWithoutCallback(async () => await action().ConfigureAwait(false), TaskPriority.High);
            });
        }

        #endregion

        /// <summary>
        /// Reads the active project when called, not when the request was sent. So an A/B result
        /// that arrives after tracking was switched off is logged at info level and dropped.
        /// </summary>
        private bool ValidateTrackingForABTests()
        {
            var activeProject = stateManager.GetActiveProject();
            if (!activeProject.TrackingAvailable)
            {
                Log.Info(this, $"[A/B-Test Module] The query result was not applied. Tracking is Disabled");
                return false;
            }

            return true;
        }
    }
}
