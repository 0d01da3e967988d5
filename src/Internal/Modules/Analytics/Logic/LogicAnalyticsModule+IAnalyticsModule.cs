/*
 * Implements the public analytics API on top of injected services. Most public calls first check
 * state with the Assert helpers (initialized, session active, tracking available). They then build
 * an event entity stamped with the active user's level, the current session id and the name of any
 * open progression event, and hand it to eventService; many also flush through
 * reportService.SendBufferedEvents. Initialize must run before anything else: it sets up storage,
 * migration and the services, subscribes to service events, applies the passed configuration and
 * sets IsInitialized, then starts the SDK only when tracking is available. User switches, level
 * changes and tracking toggles flush pending currency accruals, stop the session, change state and
 * restart it. Timers, application focus and report callbacks reach the module through the handlers
 * subscribed in InitializeEventHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Domain.Entities;
using LansaVan.Core.Internal.Domain.Entities.Events;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Parameters;

namespace LansaVan.Core.Internal.Modules.Analytics.Logic
{
    /// <inheritdoc cref="IAnalyticsModule"/>
    internal partial class LogicAnalyticsModule
    {
        /// <inheritdoc cref="IAnalyticsModule.SetIdentifiersListener"/>
        public Task SetIdentifiersListener(Action<long> listener)
        {
            // A null listener clears the stored callback and returns, so later identifier updates
            // are delivered to no one; the active user is not touched.
            if (listener == null)
            {
                onIdentifiersUpdate = null;
                return Task.CompletedTask;
            }

            // The listener is wrapped so a zero id is never passed on. Any exception it throws is
            // logged instead of reaching the caller, which matters because
            // IdentifiersUpdateEventHandler invokes this wrapper from configService events.
            onIdentifiersUpdate = lansavanId =>
            {
                try
                {
                    if (lansavanId != 0)
                        listener(lansavanId);
                }
                catch (Exception e)
                {
                    Log.Error(this, e);
                }
            };

            // Once initialized, the current backend id is delivered at once, so a listener set
            // late still receives a value. Before initialization it fires only on the next
            // identifier update.
            if (IsInitialized)
            {
                var lansavanId = userService.ActiveUserLansaVanId;
                if (lansavanId != 0)
                    onIdentifiersUpdate(lansavanId);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.SetInitializationCompleteCallback"/>
        public Task SetInitializationCompleteCallback(Action callback)
        {
            // A null callback clears the stored one and returns without invoking anything.
            if (callback == null)
            {
                onInitializationComplete = null;
                return Task.CompletedTask;
            }

            // The callback is queued with Task.Run, so it executes on a thread-pool thread instead
            // of inside StartSdk. The try/catch logs exceptions raised while scheduling it.
            onInitializationComplete = () =>
            {
                try
                {
                    Task.Run(callback);
                }
                catch (Exception e)
                {
                    Log.Error(this, e);
                }
            };

            // IsInitialized becomes true before TryStartSdk runs. A callback set after
            // initialization therefore fires immediately, even when tracking was off and StartSdk
            // never ran. A callback set earlier waits for StartSdk to invoke it.
            if (IsInitialized)
            {
                onInitializationComplete();
            }

            return Task.CompletedTask;
        }

        public ExcludeEvents GetExcludeEvents()
        {
            // Returns null before initialization instead of throwing, unlike the getters below.
            return IsInitialized ? projectService.GetExcludeEvents() : null;
        }

        #region Configuration

        /// <inheritdoc cref="IAnalyticsModule.IsInitialized"/>
        public bool IsInitialized { get; private set; }

        /// <inheritdoc cref="IAnalyticsModule.IsTrackingAvailable"/>
        public bool IsTrackingAvailable => projectService.TrackingAvailable;

        /// <inheritdoc cref="IAnalyticsModule.IsSessionActive"/>
        public bool IsSessionActive => activityService.IsActive;

        /// <inheritdoc cref="IAnalyticsModule.GetSdkVersion"/>
        public string GetSdkVersion() => VersionParameters.SdkVersion;

        /// <inheritdoc cref="IAnalyticsModule.GetDeviceId"/>
        public Task<string> GetDeviceId()
        {
            // Like the other getters and setters here, this throws until Initialize has finished
            // and set IsInitialized.
            AssertInitialization(true);

            return Task.FromResult(deviceService.GetDeviceId());
        }

        /// <inheritdoc cref="IAnalyticsModule.GetApplicationVersion"/>
        public Task<string> GetApplicationVersion()
        {
            AssertInitialization(true);

            return Task.FromResult(applicationService.ApplicationVersion);
        }

        /// <inheritdoc cref="IAnalyticsModule.SetApplicationVersion"/>
        public Task SetApplicationVersion(string applicationVersion)
        {
            AssertInitialization(true);

            // The new version is compared with the stored one, so an unchanged value neither
            // writes nor logs. A null argument differs from a stored string and is stored like any
            // other value.
            var oldVersion = applicationService.ApplicationVersion;
            if (oldVersion != applicationVersion)
            {
                applicationService.ApplicationVersion = applicationVersion;
                Log.Info(this, InfoLogs.ApplicationVersionHasBeenChanged(oldVersion, applicationVersion));
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.GetUserId"/>
        public Task<string> GetUserId()
        {
            AssertInitialization(true);

            return Task.FromResult(userService.ActiveUserId);
        }

        /// <inheritdoc cref="IAnalyticsModule.SetUserId"/>
        public async Task SetUserId(string userId)
        {
            AssertInitialization(true);

            // The device id serves as the id of the default user, and the checks below keep other
            // ids from taking it.
            var deviceId = deviceService.GetDeviceId();

            // A null or empty id means returning to the default user. If the default user is
            // already active, only a warning is logged.
            if (string.IsNullOrEmpty(userId))
            {
                if (userService.IsDefaultUser)
                {
                    Log.Warning(this, WarningLogs.CurrentUserIsAlreadyDefault());
                    return;
                }

                // In user-counting mode each id is a separate stored user, so the device-id user
                // is created if needed and activated with a full session restart. Otherwise the
                // active user is reset to the default in place, without touching the session.
                if (projectService.IsUserCounting)
                {
                    // Nothing happens when the active user already carries the device id.
                    if (userService.ActiveUserId != deviceId)
                    {
                        // Order matters. The open progression is cleared and the session stopped,
                        // which emits engagement and accruals, before activation, so those events
                        // belong to the outgoing user. Device info and session-start events are
                        // then produced for the new user, buffered events are flushed, and backend
                        // ids are requested.
                        userService.ClearLocation(true);
                        await StopActivity();

                        if (!userService.Contains(deviceId))
                        {
                            userService.CreateUser(deviceId, true);
                            Log.Info(this, InfoLogs.UserHasBeenCreated(deviceId));
                        }

                        await userService.ActivateUser(deviceId).ConfigureAwait(false);
                        Log.Info(this, InfoLogs.UserHasBeenActivated(deviceId));

                        await TryGenerateDeviceInfoEvent();

                        await StartActivity();

                        reportService.SendBufferedEvents();
                        configService.ReceivingUserBackendIds();
                    }
                }
                else
                {
                    userService.ResetUserToDefault();
                }

                // The debug line is logged only if the branch above actually left the default user
                // active.
                if (userService.IsDefaultUser)
                {
                    Log.Debug(this, DebugLogs.DefaultUserActivated());
                }

                return;
            }

            // Re-setting the current id, or using the device id as a named user, is refused with a
            // warning and changes nothing.
            if (userService.ActiveUserId == userId)
            {
                Log.Warning(this, WarningLogs.CurrentUserIdIsEqualToNewUserId(userId));
                return;
            }

            if (userId == deviceId)
            {
                Log.Warning(this, WarningLogs.UserIdMatchesDeviceId(userId));
                return;
            }

            // This is the rename path. Without user counting, or when the default user is active
            // and the new id is not yet stored, the active user's id is changed in place with no
            // session restart, and backend ids are re-requested. Example: default user "d" is
            // active and SetUserId("alice") is called with "alice" unknown, so the "d" record
            // becomes "alice".
            if (!projectService.IsUserCounting || (userService.IsDefaultUser && !userService.Contains(userId)))
            {
                var oldUser = userService.ActiveUserId;
                userService.ChangeUserId(userId, true);
                Log.Info(this, InfoLogs.UserIdChangedTo(oldUser, userId));
                configService.ReceivingUserBackendIds();
                return;
            }

            // Otherwise the module switches between distinct stored users. Pending currency
            // accruals are emitted while the outgoing user is still active, before its location is
            // cleared and its session stopped.
            TryGenerateCurrencyAccrualsEvent();

            userService.ClearLocation(true);
            await StopActivity();

            // A stored user is reactivated. An unknown id is created with false, where the
            // device-id user is created with true, and then activated.
            if (userService.Contains(userId))
            {
                await userService.ActivateUser(userId).ConfigureAwait(false);
            }
            else
            {
                userService.CreateUser(userId, false);
                Log.Info(this, InfoLogs.UserHasBeenCreated(userId));
                await userService.ActivateUser(userId).ConfigureAwait(false);
            }

            Log.Info(this, InfoLogs.UserHasBeenActivated(userId));

            // This is the same restart tail as the default-user branch: device info, a new
            // session, a flush and a backend id request for the new user.
            await TryGenerateDeviceInfoEvent();

            await StartActivity();

            reportService.SendBufferedEvents();
            configService.ReceivingUserBackendIds();
        }


        /// <inheritdoc cref="IAnalyticsModule.ReplaceUserId"/>
        public async Task ReplaceUserId(string fromUserId, string toUserId)
        {
            #region Asserts

            // An active session is demanded only when tracking is on, because with tracking off
            // StartActivity never opens one.
            AssertInitialization(true);
            if (IsTrackingAvailable)
            {
                AssertActivity(true);
            }

            // Three guards each log a warning and return: identical ids, an unknown source id, and
            // a target equal to the device id.
            if (fromUserId == toUserId)
            {
                Log.Warning(this, WarningLogs.ReplaceNotPossibleBecauseFromUserIdIsEqualToNewUserId(toUserId));
                return;
            }

            if (!userService.Contains(fromUserId))
            {
                Log.Warning(this, WarningLogs.ReplaceNotPossibleBecauseUserIdNotFound(fromUserId));
                return;
            }

            if (deviceService.GetDeviceId() == toUserId)
            {
                Log.Warning(this, WarningLogs.ReplaceNotPossibleBecauseUserIdMatchesDeviceId(toUserId));
                return;
            }

            #endregion

            // The active id is captured before any change, so the check after the rename can tell
            // whether the active id moved.
            var activeUser = userService.ActiveUserId;

            // If the target id already exists, it is removed so the rename does not collide. When
            // that target is the active user, the module first switches to fromUserId with a
            // session restart, so the removed user is never the active one.
            if (userService.Contains(toUserId))
            {
                if (activeUser == toUserId)
                {
                    await StopActivity();
                    await userService.ActivateUser(fromUserId).ConfigureAwait(false);
                    Log.Info(this, InfoLogs.UserHasBeenActivated(fromUserId));
                    await StartActivity();
                }

                userService.RemoveUser(toUserId);
            }

            userService.ReplaceUserId(fromUserId, toUserId);
            Log.Info(this, InfoLogs.UserIdRenamedTo(fromUserId, toUserId));

            // Backend ids are re-requested when the user has none yet or the user service always
            // demands a request.
            if (!userService.HasLansaVanIds || userService.AlwaysNeedBackendIdsRequest)
            {
                configService.ReceivingUserBackendIds();
            }

            // The location is cleared only for a non-default user in counting mode whose active id
            // after the rename differs from the one captured before it.
            if (!userService.IsDefaultUser && projectService.IsUserCounting && userService.ActiveUserId != activeUser)
            {
                userService.ClearLocation(true);
            }

            // The renamed user's people changes and device info are queued, then everything is
            // flushed.
            TryGeneratePeopleEvent(false);

            await TryGenerateDeviceInfoEvent();

            reportService.SendBufferedEvents();
        }

        /// <inheritdoc cref="IAnalyticsModule.GetCurrentLevel"/>
        public Task<int> GetCurrentLevel()
        {
            AssertInitialization(true);

            return Task.FromResult(userService.GetUserLevel());
        }

        /// <inheritdoc cref="IAnalyticsModule.SetCurrentLevel"/>
        public async Task SetCurrentLevel(int level)
        {
            AssertInitialization(true);

            // On an actual change, accruals are emitted and flushed under the old level, level
            // resources are dropped, and they are marked suspended so the next LevelUp reports no
            // spent, earned or bought totals. Setting the same level skips this, but the level is
            // still stored and logged.
            if (userService.GetUserLevel() != level)
            {
                TryGenerateCurrencyAccrualsEvent();
                reportService.SendBufferedEvents();
                levelResourceService.ClearResources();
                userService.IsLevelResourcesSuspended = true;
            }

            await userService.SetUserLevel(level).ConfigureAwait(false);

            Log.Info(this, InfoLogs.SetLevelForUser(level, userService.ActiveUserId));
        }

        /// <inheritdoc cref="IAnalyticsModule.GetTrackingAvailability"/>
        public Task<bool> GetTrackingAvailability()
        {
            AssertInitialization(true);

            return Task.FromResult(projectService.TrackingAvailable);
        }

        /// <inheritdoc cref="IAnalyticsModule.SetTrackingAvailability"/>
        public async Task SetTrackingAvailability(bool value)
        {
            AssertInitialization(true);

            // The open progression name is captured before any state change; both tracking-status
            // events below carry it.
            var inProgress = GetInProgress();

            // When the value is unchanged, only a log line is written, but enabling again still
            // queues another tracking-status event.
            if (projectService.TrackingAvailable == value)
            {
                Log.Info(this, InfoLogs.TrackingStatusIsAlready(value));
                if (value)
                    eventService.AddEvent(new TrackingStatusEventEntity(true, inProgress));
                return;
            }

            Log.Info(this, InfoLogs.TrackingStatusIs(value));

            // When enabling: if the SDK already started in this run, only the session is restarted
            // and config and backend ids are requested; a session found active at this point
            // throws. Otherwise, for example when Initialize ran with tracking off, the full
            // StartSdk runs.
            if (value)
            {
                projectService.TrackingAvailable = true;
                eventService.AddEvent(new TrackingStatusEventEntity(true, inProgress));

                if (started)
                {
                    if (activityService.IsActive)
                    {
                        throw new Exception(ExceptionMessages.ActivityCannotBeStartedBeforeSdkStarts());
                    }

                    reportService.SendBufferedEvents();
                    await StartActivity();
                    configService.ReceivingSdkConfig();
                    configService.ReceivingUserBackendIds();
                }
                else
                {
                    await StartSdk();
                }
            }
            else
            {
                // When disabling, stored data is wiped first, then the session is stopped. The
                // disabled-status event is queued and flushed while the flag is still true, and
                // only then is the flag cleared and every user's backend ids dropped.
                RemoveTrackingRestrictedData();
                await StopActivity();
                eventService.AddEvent(new TrackingStatusEventEntity(false, inProgress));
                reportService.SendBufferedEvents();

                projectService.TrackingAvailable = false;
                userService.DropBackendIdsForAllUsers();
            }
        }

        /// <inheritdoc cref="IAnalyticsModule.CoppaControlEnable"/>
        public Task CoppaControlEnable()
        {
            // This has no initialization assert, so it can be called before Initialize.
            deviceService.CoppaControlEnable();
            return Task.CompletedTask;
        }
        #endregion
        #region Activity

        /// <inheritdoc cref="IAnalyticsModule.Initialize"/>
        public async Task Initialize(string appKey, External.Modules.Logging.ELogLevel logLevel, int? currentLevel,
            string userId, string applicationVersion, bool? trackingAvailable)
        {
            // appKey must be non-empty. A second call throws through AssertInitialization(false).
            Ensure.ArgumentNotNullOrEmpty(appKey, nameof(appKey));

            AssertInitialization(false);

            // If the application service reports it is not ready, the method returns silently and
            // IsInitialized stays false.
            if (!applicationService.ValidateReadinessForInitialization())
            {
                return;
            }

            // The state service flag is raised before the async work, while IsInitialized is set
            // only after configuration has been applied.
            stateService.IsAnalyticsInitialized = true;

            Log.LogLevel = logLevel;
            Log.Info(this, InfoLogs.AnalyticsSdkIsInitializing());

            // Storage, migration and the project, application and user services are set up in this
            // order, each completed, before any user state is read below.
            await storage.Initialize(appKey);

            await sdkMigration.TryMigrateSdk(appKey);

            projectService.Initialize(appKey);
            applicationService.Initialize();
            userService.Initialize();

            // A changed device id invalidates the backend ids of every stored user.
            if (deviceService.TryUpdateDeviceId())
            {
                userService.DropBackendIdsForAllUsers();
            }

            // Handlers are subscribed before the configuration is applied. Release removes them
            // only when IsInitialized is true.
            InitializeEventHandler();

            await ApplyAnalyticsConfigurationParameters(currentLevel, userId, applicationVersion, trackingAvailable)
                .ConfigureAwait(false);

            // IsInitialized must be true before TryStartSdk, because StartSdk and every helper it
            // calls assert it.
            IsInitialized = true;

            await TryStartSdk();

            Log.Info(this, "Analytics SDK initialization has been completed");
        }

        /// <summary>
        /// This reconciles stored state with the arguments passed to Initialize. A null or empty
        /// argument leaves the stored value as it is.
        /// </summary>
        private async Task ApplyAnalyticsConfigurationParameters(int? currentLevel, string userId,
            string applicationVersion, bool? trackingAvailable)
        {
            // With no user id, the default device-id user is used. An active default user stored
            // under another id, for example after the device id changed, is renamed to the current
            // device id. If no user is active, one is created and activated.
            if (string.IsNullOrEmpty(userId))
            {
                var deviceId = deviceService.GetDeviceId();
                if (userService.IsUserActive)
                {
                    if (userService.IsDefaultUser && userService.ActiveUserId != deviceId)
                    {
                        userService.ChangeUserId(deviceId, false);
                    }
                }
                else
                {
                    userService.CreateUser(deviceId, true);
                    await userService.ActivateUser(deviceId).ConfigureAwait(false);
                }
            }
            else
            {
                // With a given id in counting mode, a stored user is activated, an active default
                // user is renamed in place, or a new user is created. Without counting, the active
                // user is simply renamed. Example: counting mode, default "d" active and "u"
                // unknown, so "d" is renamed to "u".
                if (userService.IsUserActive)
                {
                    if (projectService.IsUserCounting)
                    {
                        if (userService.ActiveUserId != userId)
                        {
                            if (userService.Contains(userId))
                            {
                                await userService.ActivateUser(userId).ConfigureAwait(false);
                            }
                            else if (userService.IsDefaultUser)
                            {
                                userService.ChangeUserId(userId, true);
                            }
                            else
                            {
                                userService.CreateUser(userId, false);
                                await userService.ActivateUser(userId).ConfigureAwait(false);
                            }
                        }
                    }
                    else if (userService.ActiveUserId != userId)
                    {
                        userService.ChangeUserId(userId, true);
                    }
                }
                else
                {
                    userService.CreateUser(userId, false);
                    await userService.ActivateUser(userId).ConfigureAwait(false);
                }
            }

            // The A/B tests module is initialized when it asks to be, after the user has been
            // chosen.
            if (abTestsModule.ToInit)
            {
                await abTestsModule.InitModule().ConfigureAwait(false);
            }

            // The tracking flag changes only when a value is passed and differs from the stored
            // one. Enabling queues a status event with no in-progress name. Disabling wipes
            // restricted data and backend ids without an event; TryStartSdk then sends the
            // disabled status.
            if (trackingAvailable.HasValue && projectService.TrackingAvailable != trackingAvailable.Value)
            {
                projectService.TrackingAvailable = trackingAvailable.Value;

                if (projectService.TrackingAvailable)
                {
                    Log.Info(this, InfoLogs.TrackingStatusIs(true));
                    eventService.AddEvent(new TrackingStatusEventEntity(true, null));
                }
                else
                {
                    RemoveTrackingRestrictedData();
                    userService.DropBackendIdsForAllUsers();
                }
            }

            // An empty version leaves the stored one untouched. A different one is stored and the
            // change logged.
            if (!string.IsNullOrEmpty(applicationVersion) &&
                applicationService.ApplicationVersion != applicationVersion)
            {
                var oldApplicationVersion = applicationService.ApplicationVersion;
                applicationService.ApplicationVersion = applicationVersion;
                Log.Info(this,
                    InfoLogs.ApplicationVersionHasBeenChanged(oldApplicationVersion, applicationVersion));
            }

            // A different starting level clears resources and marks them suspended, so the next
            // LevelUp does not report totals gathered at the old level.
            var currentUserLevel = userService.GetUserLevel();
            if (currentLevel.HasValue && currentUserLevel != currentLevel.Value)
            {
                RemoveUserResources();
                await userService.SetUserLevel(currentLevel.Value).ConfigureAwait(false);
                userService.IsLevelResourcesSuspended = true;
                Log.Info(this, InfoLogs.SetLevelForUser(currentLevel.Value, userService.ActiveUserId));
            }
        }

        private async Task TryStartSdk()
        {
            AssertInitialization(true);

            // With tracking off, no session is opened. A disabled-status event is sent at once
            // through SendFlashEvent instead of the buffer, and started stays false, so a later
            // SetTrackingAvailability(true) runs the full StartSdk.
            if (projectService.TrackingAvailable)
            {
                await StartSdk();
            }
            else
            {
                Log.Info(this, InfoLogs.SdkNotActiveBecauseTrackingIsDisable());
                reportService.SendFlashEvent(new TrackingStatusEventEntity(false, null));
            }
        }

        /// <summary>
        /// StartSdk requires that no session is active. It runs only while started is false, and it
        /// sets started at its end.
        /// </summary>
        private async Task StartSdk()
        {
            AssertInitialization(true);
            AssertActivity(false);

            // Accruals of inactive users and then of the active user are queued and flushed before
            // the new session begins.
            TryGenerateCurrencyAccrualsEventForInactiveUsers();
            TryGenerateCurrencyAccrualsEvent();
            reportService.SendBufferedEvents();

            // Device info is queued before the session starts, so it precedes the session-start
            // event in the buffer.
            await TryGenerateDeviceInfoEvent();
            await StartActivity();

            // The full people card is sent at start; later calls send only updated parameters.
            TryGeneratePeopleEvent(true);
            reportService.SendBufferedEvents();

            // From here on, filled custom parameters and a cleared card each trigger a people
            // event and a flush.
            peopleService.OnFilledCustomParams += OnPeopleServiceFilledCustomParams;
            peopleService.OnClearedCard += SendBufferedEvents;

            // The validator is refreshed and the SDK config is requested. Backend ids are
            // requested when missing, when always required, or when flagged for reset.
            projectService.UpdateValidator();

            configService.ReceivingSdkConfig();

            if (!userService.HasLansaVanIds || userService.AlwaysNeedBackendIdsRequest ||
                userService.NeedResetLansaVanIds)
            {
                configService.ReceivingUserBackendIds();
            }

            started = true;

            // This fires the callback set by SetInitializationCompleteCallback, if any.
            onInitializationComplete?.Invoke();
        }

        private Task OnPeopleServiceFilledCustomParams()
        {
            // This handler is raised by peopleService and throws when no session is active.
            AssertInitialization(true);
            AssertActivity(true);

            TryGeneratePeopleEvent(true);
            reportService.SendBufferedEvents();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Everything collected while tracking was on is dropped: the open location, buffered
        /// events, pending reports, level resources and accruals.
        /// </summary>
        private void RemoveTrackingRestrictedData()
        {
            userService.ClearLocation(true);
            eventService.Clear();
            reportService.RemoveAllReports();
            levelResourceService.ClearResources();
            currencyAccrualService.ClearCurrencyAccruals();
        }

        /// <summary>
        /// Only level resources and accruals are dropped here; events, reports and the location
        /// remain.
        /// </summary>
        private void RemoveUserResources()
        {
            levelResourceService.ClearResources();
            currencyAccrualService.ClearCurrencyAccruals();
        }

        /// <inheritdoc cref="IAnalyticsModule.SendBufferedEvents"/>
        public Task SendBufferedEvents()
        {
            AssertInitialization(true);
            AssertActivity(true);

            // Pending people changes are appended before the flush, so they go out in the same
            // send.
            TryGeneratePeopleEvent(false);

            reportService.SendBufferedEvents();

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.StartActivity"/>
        public async Task StartActivity()
        {
            AssertInitialization(true);

            // The call is idempotent while a session runs, and it does nothing while tracking is
            // off.
            if (IsSessionActive)
            {
                return;
            }

            if (!IsTrackingAvailable)
            {
                Log.Info(this, InfoLogs.SdkNotActiveBecauseTrackingIsDisable());
                return;
            }

            Log.Debug(this, DebugLogs.StartActivity());

            // A session-start event is queued and flushed only when the activity service reports a
            // new start. Timers and OnSessionActivated run in either case.
            if (activityService.StartActivity())
            {
                var sessionId = activityService.SessionId;
                var inProgress = GetInProgress();
                var level = userService.GetUserLevel();
                eventService.AddEvent(new SessionStartEventEntity(sessionId, level, inProgress));
                reportService.SendBufferedEvents();
            }

            timerService.StartAllTimers();

            Log.Info(this, InfoLogs.ActivityHasBeenStarted());

            // Subscriber exceptions are caught and logged at debug level, so they never fail
            // StartActivity.
            await SafeInvokeSessionStartEvent();
        }

        /// <inheritdoc cref="IAnalyticsModule.StopActivity"/>
        public Task StopActivity()
        {
            AssertInitialization(true);

            // When no session is active, this returns at once with no events.
            if (!IsSessionActive)
            {
                return Task.CompletedTask;
            }

            Log.Debug(this, DebugLogs.StopActivity());

            // Accruals are emitted before the stop, so they carry the session id that is ending.
            TryGenerateCurrencyAccrualsEvent();

            // The level and session id are read before the session is stopped and are attached to
            // the engagement event.
            var level = userService.GetUserLevel();
            var sessionId = activityService.SessionId;

            var milliseconds = activityService.StopActivity();
            // The duration is rounded down to whole seconds. For example, 1999 ms gives 1 s, and
            // anything under 1000 ms gives 0, so no engagement event is queued.
            var seconds = Time.MillisecondsToSeconds(milliseconds, ERoundingType.Down);

            if (seconds > 0)
            {
                var inProgress = GetInProgress();
                eventService.AddEvent(new UserEngagementEventEntity(level, seconds, sessionId, inProgress));
            }
            else
            {
                Log.Debug(this, DebugLogs.UserEngagementWasNotGeneratedBecauseLengthIsZero());
            }

            // Timers are stopped and the buffer flushed, so the session's final events are sent.
            timerService.StopAllTimers();

            reportService.SendBufferedEvents();

            Log.Info(this, InfoLogs.ActivityHasBeenStopped());
            return Task.CompletedTask;
        }

        #endregion

        #region Event

        /// <inheritdoc cref="IAnalyticsModule.CustomEvent"/>
        public Task CustomEvent(string eventName, IReadOnlyDictionary<string, object> parameters = null)
        {
            // This requires initialization, an active session and tracking; any failed check
            // throws. The event is only buffered and goes out with a later flush, a request timer
            // tick, or a full-stack signal.
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            var level = userService.GetUserLevel();
            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();

            var entity = new CustomEventEntity(level, sessionId, eventName, parameters, inProgress);
            eventService.AddEvent(entity);

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.StartProgressionEvent"/>
        public Task StartProgressionEvent(string eventName, int? difficulty, string source)
        {
            AssertInitialization(true);

            // There is no session or tracking check. The location is stored on the active user,
            // and its name becomes the in-progress value that GetInProgress attaches to later
            // events.
            userService.ActivateLocation(eventName, difficulty, source);

            Log.Info(this, InfoLogs.ActivateProgressionEvent(eventName));

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.FinishProgressionEvent"/>
        public Task FinishProgressionEvent(string eventName, bool successfulCompletion = true, int duration = 0,
            IReadOnlyDictionary<string, long> spent = null, IReadOnlyDictionary<string, long> earned = null)
        {
            AssertInitialization(true);

            var location = userService.GetLocation();

            // Only an open progression with the same name can be finished; otherwise a warning is
            // logged and nothing changes.
            if (location == null)
            {
                Log.Warning(this,
                    WarningLogs.ProgressEventCantBeFinishedBecauseStartedProgressionEventDoesNotExist());
                return Task.CompletedTask;
            }

            if (location.Name != eventName)
            {
                Log.Warning(this,
                    WarningLogs.ProgressEventCantBeFinishedBecauseEventNamesDoNotMatch(location.Name,
                        eventName));
                return Task.CompletedTask;
            }

            if (IsTrackingAvailable)
            {
                AssertActivity(true);

                var timestamp = Time.GetTimestampInMilliseconds();
                // A positive duration is used as given. Otherwise the elapsed time is rounded up:
                // a start at 10,000 ms and a finish at 12,300 ms gives 2,300 ms, which becomes 3
                // s.
                var time = duration > 0
                    ? duration
                    : Time.MillisecondsToSeconds(timestamp - location.StartTimestampInMilliseconds,
                        ERoundingType.Up);
                var sessionId = activityService.SessionId;
                var level = userService.GetUserLevel();

                var progressEventEntity = new ProgressionEventEntity(sessionId, level, eventName,
                    location.Source, location.Difficulty, successfulCompletion,
                    time, spent, earned);

                eventService.AddEvent(progressEventEntity);

                // The location is cleared with false here, where user switches and tracking
                // shutdown pass true.
                userService.ClearLocation(false);

                TryGeneratePeopleEvent(false);

                reportService.SendBufferedEvents();

                Log.Info(this, InfoLogs.FinishProgressionEvent(eventName));
            }
            else
            {
                // With tracking off, the location is dropped without any event.
                userService.ClearLocation(false);
                Log.Info(this, InfoLogs.FinishProgressionEvent(eventName));
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.VirtualCurrencyPayment(string,string,int,int,string)"/>
        public async Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount,
            int purchasePrice, string purchaseCurrency)
        {
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            // The single-currency overload wraps the price in a one-entry dictionary, so ("gold",
            // 50) becomes {gold: 50}, and delegates. This overload also asserts tracking, which
            // the dictionary overload does not.
            var purchasePriceDictionary = new Dictionary<string, int> {{purchaseCurrency, purchasePrice}};
            await VirtualCurrencyPayment(purchaseId, purchaseType, purchaseAmount, purchasePriceDictionary)
                .ConfigureAwait(false);
        }

        /// <inheritdoc cref="IAnalyticsModule.VirtualCurrencyPayment(string,string,int,IReadOnlyDictionary{string,int})"/>
        public Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount,
            IReadOnlyDictionary<string, int> purchasePrice)
        {
            AssertInitialization(true);
            AssertActivity(true);

            // The spent amounts are added to level resources, so the next consecutive LevelUp can
            // report them.
            levelResourceService.AddSpentResources(purchasePrice);

            var level = userService.GetUserLevel();
            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();

            var virtualCurrencyPaymentEventEntity = new VirtualCurrencyPaymentEventEntity(level, sessionId,
                purchaseAmount, purchaseId, purchaseType, purchasePrice, inProgress);

            eventService.AddEvent(virtualCurrencyPaymentEventEntity);
            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.CurrencyAccrual"/>
        public Task CurrencyAccrual(EAccrualType type, string source, string name, int amount)
        {
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            // No event is queued here. The amount is aggregated and later emitted by
            // TryGenerateCurrencyAccrualsEvent on a timer tick, a level-up, a session stop or a
            // user switch; it is also counted toward level resources.
            currencyAccrualService.AddCurrencyAccrual(type, source, name, amount);
            levelResourceService.AddAccrualResource(type, name, amount);

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.Tutorial"/>
        public Task Tutorial(int step)
        {
            AssertInitialization(true);

            // Each step is accepted once per user. It is marked even with tracking off, so a step
            // done then is never reported later.
            if (userService.IsTutorialStepMarked(step))
            {
                Log.Warning(this, WarningLogs.TutorialStepIsAlreadyUsed(step));
                return Task.CompletedTask;
            }


            if (IsTrackingAvailable)
            {
                AssertActivity(true);

                var level = userService.GetUserLevel();
                var sessionId = activityService.SessionId;
                var inProgress = GetInProgress();

                var tutorialEventEntity = new TutorialEventEntity(level, sessionId, step, inProgress);
                eventService.AddEvent(tutorialEventEntity);
            }

            userService.MarkTutorialStep(step);

            Log.Info(this, InfoLogs.TutorialStepIsSaved(step));

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.LevelUp"/>
        public async Task LevelUp(int level, IReadOnlyDictionary<string, long> balance = null)
        {
            AssertInitialization(true);

            if (IsTrackingAvailable)
            {
                AssertActivity(true);

                // Accruals are emitted and cleared under the old level before the level-up event.
                TryGenerateCurrencyAccrualsEvent();
                currencyAccrualService.ClearCurrencyAccruals();

                var sessionId = activityService.SessionId;
                var currentUserLevel = userService.GetUserLevel();
                var inProgress = GetInProgress();

                LevelUpEventEntity eventEntity;

                // Totals are reported only for exactly the next level with resources not
                // suspended. From level 4, LevelUp(5) includes them; LevelUp(7), or one after
                // SetCurrentLevel, sends nulls. The balance is always passed through.
                if (currentUserLevel + 1 == level && !userService.IsLevelResourcesSuspended)
                {
                    var numberOfCurrencies = projectService.GetNumberOfCurrencies();
                    var spent = levelResourceService.GetSpentResources(numberOfCurrencies);
                    var earned = levelResourceService.GetEarnedResources(numberOfCurrencies);
                    var bought = levelResourceService.GetBoughtResources(numberOfCurrencies);
                    eventEntity = new LevelUpEventEntity(level, sessionId, balance, spent, earned, bought, inProgress);
                }
                else
                {
                    eventEntity = new LevelUpEventEntity(level, sessionId, balance, null, null, null, inProgress);
                }

                // Resources are reset, the event queued and the level stored, and the suspension
                // is lifted so the following consecutive level-up carries totals again.
                levelResourceService.ClearResources();
                eventService.AddEvent(eventEntity);
                await userService.SetUserLevel(level).ConfigureAwait(false);
                userService.IsLevelResourcesSuspended = false;

                TryGeneratePeopleEvent(false);

                reportService.SendBufferedEvents();
            }
            else
            {
                // With tracking off, the same bookkeeping is done without any event.
                currencyAccrualService.ClearCurrencyAccruals();
                levelResourceService.ClearResources();
                await userService.SetUserLevel(level).ConfigureAwait(false);
                userService.IsLevelResourcesSuspended = false;
            }
        }

        /// <inheritdoc cref="IAnalyticsModule.CurrentBalance"/>
        public Task CurrentBalance(IReadOnlyDictionary<string, long> balance)
        {
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            // The balance is sent once, tracked by the IsBalanceSent flag on the user service;
            // repeats only log a warning.
            if (userService.IsBalanceSent)
            {
                Log.Warning(this, WarningLogs.CurrentBalanceIsAlreadySent());
                return Task.CompletedTask;
            }

            var sessionId = activityService.SessionId;
            var level = userService.GetUserLevel();
            var entity = new CurrentBalanceEventEntity(sessionId, level, balance);
            eventService.AddEvent(entity);
            userService.IsBalanceSent = true;

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.RealCurrencyPayment"/>
        public Task RealCurrencyPayment(string orderId, double price, string productId, string currencyCode)
        {
            AssertInitialization(true);

            // Order ids are deduplicated at the project level and are marked even when tracking is
            // off, so that payment is never reported later.
            if (projectService.IsRealCurrencyPaymentMarked(orderId))
            {
                Log.Warning(this, WarningLogs.RealPaymentWithIdIsAlreadyUsed(orderId));
                return Task.CompletedTask;
            }


            if (IsTrackingAvailable)
            {
                AssertActivity(true);

                var level = userService.GetUserLevel();
                var sessionId = activityService.SessionId;
                var inProgress = GetInProgress();

                var entity = new RealCurrencyPaymentEventEntity(level, sessionId, price, orderId, productId,
                    currencyCode, inProgress);
                eventService.AddEvent(entity);

                TryGeneratePeopleEvent(false);

                reportService.SendBufferedEvents();
            }

            projectService.MarkRealCurrencyPayment(orderId);

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.SocialNetworkConnect"/>
        public Task SocialNetworkConnect(string socialNetwork)
        {
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            var sessionId = activityService.SessionId;
            var level = userService.GetUserLevel();
            var inProgress = GetInProgress();

            var entity = new SocialConnectEventEntity(sessionId, level, socialNetwork, inProgress);
            eventService.AddEvent(entity);

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.SocialNetworkPost"/>
        public Task SocialNetworkPost(string socialNetwork, string postReason)
        {
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            var sessionId = activityService.SessionId;
            var level = userService.GetUserLevel();
            var inProgress = GetInProgress();

            var entity = new SocialPostEventEntity(sessionId, level, socialNetwork, postReason, inProgress);
            eventService.AddEvent(entity);

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.Referrer"/>
        public Task Referrer(IReadOnlyDictionary<EReferralProperty, string> utmData)
        {
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            // The referrer is sent once per project. Any UTM key missing from the dictionary
            // becomes a null field in the event.
            if (projectService.IsReferrerSent)
            {
                Log.Info(this, InfoLogs.ReferrerHasBeenSent());
                return Task.CompletedTask;
            }

            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();
            var campaignSource = utmData.ContainsKey(EReferralProperty.Source)
                ? utmData[EReferralProperty.Source]
                : null;
            var campaignName = utmData.ContainsKey(EReferralProperty.Campaign)
                ? utmData[EReferralProperty.Campaign]
                : null;
            var campaignContent = utmData.ContainsKey(EReferralProperty.Content)
                ? utmData[EReferralProperty.Content]
                : null;
            var campaignMedium = utmData.ContainsKey(EReferralProperty.Medium)
                ? utmData[EReferralProperty.Medium]
                : null;
            var campaignTerm =
                utmData.ContainsKey(EReferralProperty.Term) ? utmData[EReferralProperty.Term] : null;

            var entity = new ReferralEventEntity(sessionId, campaignSource, campaignName,
                campaignContent, campaignMedium, campaignTerm, inProgress
            );
            eventService.AddEvent(entity);

            TryGeneratePeopleEvent(false);

            reportService.SendBufferedEvents();

            projectService.IsReferrerSent = true;

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.AdImpression"/>
        public Task AdImpression(string network, double revenue, string placement = null, string unit = null)
        {
            AssertInitialization(true);
            AssertActivity(true);
            AssertTracking(true);

            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();

            // Like CustomEvent, this is buffered without a flush.
            var entity = new AdImpressionEventEntity(sessionId, network, revenue, placement, unit, inProgress);
            eventService.AddEvent(entity);

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.PushToken"/>
        public Task PushToken(bool isAllowed, string token)
        {
            // The token must be non-empty; this check runs even before the initialization assert.
            Ensure.ArgumentNotNullOrEmpty(token, nameof(token));

            AssertInitialization(true);
            AssertActivity(true);

            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();

            var entity = new PushTokenEventEntity(sessionId, isAllowed, token, inProgress);
            eventService.AddEvent(entity);

            // Push token, received and opened events each flush immediately, together with pending
            // people changes.
            TryGeneratePeopleEvent(false);

            reportService.SendBufferedEvents();

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.PushReceived"/>
        public Task PushReceived(long pushId)
        {
            AssertInitialization(true);
            AssertActivity(true);

            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();

            var entity = new PushReceivedEventEntity(sessionId, pushId, inProgress);
            eventService.AddEvent(entity);

            TryGeneratePeopleEvent(false);

            reportService.SendBufferedEvents();

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IAnalyticsModule.PushOpened"/>
        public Task PushOpened(long pushId, string buttonId)
        {
            AssertInitialization(true);
            AssertActivity(true);

            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();

            var entity = new PushOpenedEventEntity(sessionId, pushId, buttonId, inProgress);
            eventService.AddEvent(entity);

            TryGeneratePeopleEvent(false);

            reportService.SendBufferedEvents();

            return Task.CompletedTask;
        }

        #endregion

        #region People

        /// <inheritdoc cref="IAnalyticsModule.TryGeneratePeopleEvent"/>
        public void TryGeneratePeopleEvent(bool needFullCard)
        {
            AssertInitialization(true);

            // With tracking off, no people event is produced at all.
            if (!IsTrackingAvailable)
            {
                return;
            }

            var level = userService.GetUserLevel();
            var sessionId = activityService.SessionId;
            var inProgress = GetInProgress();

            // A pending clear produces a people event with null parameters, which is flushed at
            // once and resets the flag; updates are not considered in the same call.
            if (peopleService.IsNeedToClear)
            {
                var eventEntity = new PeopleEventEntity(level, sessionId, null, inProgress);
                eventService.AddEvent(eventEntity);
                peopleService.IsNeedToClear = false;

                reportService.SendBufferedEvents();
            }
            else
            {
                // A full card sends every parameter and an update sends only the changed ones;
                // nothing is queued when the set is null or empty. RemoveNulls and ReleaseUpdated
                // run only after the parameters have been read.
                if (needFullCard)
                {
                    var parameters = peopleService.GetEntireParameters();
                    if (parameters != null && parameters.Count > 0)
                    {
                        peopleService.RemoveNulls();
                        peopleService.ReleaseUpdated();
                        eventService.AddEvent(new PeopleEventEntity(level, sessionId, parameters, inProgress));
                    }
                }
                else
                {
                    var parameters = peopleService.GetUpdatedParameters();
                    if (parameters != null && parameters.Count > 0)
                    {
                        peopleService.RemoveNulls();
                        peopleService.ReleaseUpdated();
                        eventService.AddEvent(new PeopleEventEntity(level, sessionId, parameters, inProgress));
                    }
                }
            }
        }

        #endregion

        #region Cheater

        /// <inheritdoc cref="IAnalyticsModule.Cheater"/>
        public void Cheater(bool cheater)
        {
            // Only initialization is asserted, so the session id is read even when no session or
            // tracking is active; the event is flushed at once.
            AssertInitialization(true);

            var sessionId = activityService.SessionId;
            var level = userService.GetUserLevel();

            var entity = new CheaterEventEntity(sessionId, level, cheater);
            eventService.AddEvent(entity);

            reportService.SendBufferedEvents();
        }

        #endregion

        #region Tester

        /// <inheritdoc cref="IAnalyticsModule.Tester"/>
        public void Tester(bool tester)
        {
            // This follows the same pattern as Cheater: initialization only, then queue and flush.
            AssertInitialization(true);

            var sessionId = activityService.SessionId;
            var level = userService.GetUserLevel();

            var entity = new TesterEventEntity(sessionId, level, tester);
            eventService.AddEvent(entity);

            reportService.SendBufferedEvents();
        }

        #endregion

        #region Service Stuff

        /// <inheritdoc cref="IAnalyticsModule.GetSdkFolderPath"/>
        public string GetSdkFolderPath()
        {
            // There is no initialization assert; the path comes straight from storage.
            return storage.GetSdkFolderPath();
        }

        private string GetInProgress()
        {
            // This returns null when no progression is open, and every event built above carries
            // it.
            return userService.GetLocation()?.Name;
        }

        /// <inheritdoc cref="IAnalyticsModule.OnSessionActivated"/>
        public event Func<Task> OnSessionActivated;

        #endregion

        #region AntidotText

        private void TryGenerateCurrencyAccrualsEvent()
        {
            AssertInitialization(true);

            if (!IsTrackingAvailable)
            {
                return;
            }

            // Accruals are aggregated over the project's number of currencies. An empty result
            // emits nothing. Otherwise the store is cleared before the event is queued, so the
            // same amounts are not emitted twice.
            var numberOfCurrencies = projectService.GetNumberOfCurrencies();
            var entity = currencyAccrualService.GetCurrencyAccruals(numberOfCurrencies);

            if (entity.IsEmpty)
                return;

            var timestamp = Time.GetTimestampInMilliseconds();
            var level = userService.GetUserLevel();
            var sessionId = activityService.SessionId;

            var currencyAccrualEntity =
                new CurrencyAccrualEventEntity(timestamp, level, sessionId, entity.Bought, entity.Earned);
            currencyAccrualService.ClearCurrencyAccruals();
            eventService.AddEvent(currencyAccrualEntity);
        }

        private void TryGenerateCurrencyAccrualsEventForInactiveUsers()
        {
            AssertInitialization(true);

            if (!IsTrackingAvailable)
            {
                return;
            }

            var numberOfCurrencies = projectService.GetNumberOfCurrencies();

            // One event is queued for each inactive user with non-empty accruals. It uses that
            // user's own update timestamp, level and session id, and is added under that user
            // rather than the active one.
            foreach (var accruals in currencyAccrualService.GetCurrencyAccrualsOfInactiveUsers(numberOfCurrencies)
                .Where(x => !x.IsEmpty).ToArray())
            {
                var level = userService.GetLevelOfUser(accruals.UserId);
                var sessionId = activityService.GetSessionIdOfUser(accruals.UserId);

                var entity = new CurrencyAccrualEventEntity(accruals.UpdateTimestamp, level, sessionId,
                    accruals.Bought,
                    accruals.Earned);
                eventService.AddEventForUser(entity, accruals.UserId);
            }
        }

        private async Task TryGenerateDeviceInfoEvent()
        {
            AssertInitialization(true);

            if (!IsTrackingAvailable)
            {
                return;
            }

            var inProgress = GetInProgress();
            var deviceInfo = deviceService.GetDeviceInfo();
            // Display info is awaited; the other device values are read synchronously.
            var info = await deviceService.GetDisplayInfo();
            var uuid = deviceService.GetUuid();

            // The device type is cast to int for the entity, and the open progression name travels
            // with the device info.
            var infoEntity = new DeviceInfoEventEntity(
                deviceInfo.OsVersion, deviceInfo.Os, info.Ppi, info.Resolution, info.Diagonal,
                deviceInfo.Manufacturer, deviceInfo.Model, deviceInfo.TimeZoneOffset,
                deviceInfo.IsLimitAdTrackingEnabled, deviceInfo.AdvertisingId, uuid, inProgress,
                (int) deviceInfo.DeviceType
            );

            eventService.AddEvent(infoEntity);
        }

        #endregion

        #region Common

        private async Task SafeInvokeSessionStartEvent()
        {
            try
            {
                // A null event means no subscribers, and the call returns without doing anything.
                if (OnSessionActivated != null)
                    await OnSessionActivated();
            }
            catch (Exception e)
            {
                Log.Debug(
                    this,
                    e
                );
            }
        }

        /// <summary>
        /// Each subscription here is mirrored in DeinitializeEventHandlers; adding a handler to one
        /// without the other would leave it attached after Release.
        /// </summary>
        private void InitializeEventHandler()
        {
            applicationService.OnApplicationActivate += ApplicationActivateEventHandler;
            applicationService.OnApplicationDeactivate += ApplicationDeactivateEventHandler;
            reportService.OnReportSend += ReportSendEventHandler;
            configService.OnSdkConfigUpdate += SdkConfigUpdateEventHandler;
            configService.OnUserCountingTypeChange += UserCountingTypeChangeEventHandler;
            configService.OnIdentifiersUpdate += IdentifiersUpdateEventHandler;
            timerService.OnActivityTimerTick += ActivityTimerTickEventHandler;
            timerService.OnAliveTimerTick += AliveTimerTickEventHandler;
            timerService.OnRequestTimerTick += RequestTimerTickEventHandler;
            timerService.OnCurrencyAccrualTimerTick += CurrencyAccrualTimerTickEventHandler;
            eventService.OnFullStack += FullStackEventHandler;
        }

        private void DeinitializeEventHandlers()
        {
            applicationService.OnApplicationActivate -= ApplicationActivateEventHandler;
            applicationService.OnApplicationDeactivate -= ApplicationDeactivateEventHandler;
            reportService.OnReportSend -= ReportSendEventHandler;
            configService.OnSdkConfigUpdate -= SdkConfigUpdateEventHandler;
            configService.OnUserCountingTypeChange -= UserCountingTypeChangeEventHandler;
            configService.OnIdentifiersUpdate -= IdentifiersUpdateEventHandler;
            timerService.OnActivityTimerTick -= ActivityTimerTickEventHandler;
            timerService.OnAliveTimerTick -= AliveTimerTickEventHandler;
            timerService.OnRequestTimerTick -= RequestTimerTickEventHandler;
            timerService.OnCurrencyAccrualTimerTick -= CurrencyAccrualTimerTickEventHandler;
            eventService.OnFullStack -= FullStackEventHandler;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Application focus changes map directly onto session start and stop.
        /// </summary>
        private async Task ApplicationActivateEventHandler()
        {
            await StartActivity();
        }

        private async Task ApplicationDeactivateEventHandler()
        {
            await StopActivity();
        }

        private Task ReportSendEventHandler(bool isReportOfActiveUser)
        {
            // After a report for the active user, the alive and request timers restart, so the
            // next alive ping or flush is counted from the last send.
            if (isReportOfActiveUser && timerService.IsEnable)
            {
                timerService.ResetAliveTimer();
                timerService.ResetRequestTimer();
            }

            return Task.CompletedTask;
        }

        private Task SdkConfigUpdateEventHandler()
        {
            // New SDK config is applied to the timer intervals.
            timerService.UpdateTimersConfiguration();
            return Task.CompletedTask;
        }

        private Task UserCountingTypeChangeEventHandler()
        {
            // A change in the user counting type removes inactive users and drops every stored
            // backend id.
            userService.RemoveInactiveUsers();
            userService.DropBackendIdsForAllUsers();
            Log.Debug(this, DebugLogs.InactiveUsersRemovedBecauseCountingTypeChanged());
            return Task.CompletedTask;
        }

        private Task IdentifiersUpdateEventHandler()
        {
            // The active user's backend id is forwarded to the wrapped listener, which ignores
            // zero.
            var lansavanId = userService.ActiveUserLansaVanId;
            onIdentifiersUpdate?.Invoke(lansavanId);

            return Task.CompletedTask;
        }

        private Task ActivityTimerTickEventHandler()
        {
            // While a session runs, each tick records the last foreground check time.
            if (activityService.IsActive)
            {
                activityService.UpdateLastForegroundCheckTime();
            }

            return Task.CompletedTask;
        }

        private Task AliveTimerTickEventHandler()
        {
            if (activityService.IsActive)
            {
                var sessionId = activityService.SessionId;
                // While a session runs, an alive event goes out immediately through
                // SendFlashEvent.
                reportService.SendFlashEvent(new AliveEventEntity(sessionId));
            }

            return Task.CompletedTask;
        }

        private Task RequestTimerTickEventHandler()
        {
            if (activityService.IsActive)
            {
                // While a session runs, pending people changes are added and the buffer flushed on
                // each request tick.
                TryGeneratePeopleEvent(false);
                reportService.SendBufferedEvents();
            }

            return Task.CompletedTask;
        }

        private Task CurrencyAccrualTimerTickEventHandler()
        {
            // This runs whether or not a session is active; the helper itself skips when tracking
            // is off.
            TryGenerateCurrencyAccrualsEvent();
            return Task.CompletedTask;
        }

        private void FullStackEventHandler()
        {
            // The event service signals that enough events are buffered, and they are flushed.
            Log.Debug(this, DebugLogs.EnoughEventsForDispatching());
            reportService.SendBufferedEvents();
        }

        #endregion

        #region Assert

        /// <summary>
        /// The argument selects the expected state: true requires initialization, false requires
        /// its absence. Either mismatch throws a plain Exception.
        /// </summary>
        private void AssertInitialization(bool initialized)
        {
            if (initialized && !IsInitialized)
            {
                throw new Exception(ExceptionMessages.SdkIsNotInitialized());
            }

            if (!initialized && IsInitialized)
            {
                throw new Exception("The SDK is initialized");
            }
        }

        private void AssertActivity(bool active)
        {
            // Same pattern for the session, which is read through IsSessionActive.
            if (active && !IsSessionActive)
            {
                throw new Exception("The session is not active");
            }

            if (!active && IsSessionActive)
            {
                throw new Exception("The session is active");
            }
        }

        private void AssertTracking(bool available)
        {
            // Same pattern for the tracking flag, which is read through IsTrackingAvailable.
            if (available && !IsTrackingAvailable)
            {
                throw new Exception("The tracking is not available");
            }

            if (!available && IsTrackingAvailable)
            {
                throw new Exception("The tracking is available");
            }
        }

        #endregion
    }
}
