/*
 * Turns tracked events into report packages and sends them to the backend. SendFlashEvent builds a
 * one-event package and sends it at once without storing it. SendBufferedEvents instead groups
 * each user's stored events into one stored package, deletes those events, and then sends every
 * stored package not already in flight. Network requests run on networkTaskQueue, while follow-up
 * state changes (clearing the in-flight mark, deleting a sent package, raising OnReportSend) are
 * posted back to mainTaskQueue at high priority. The sendingPackageIds set and the released flag
 * are shared between the caller's thread and those queued callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Backends.Responses.Report;
using LansaVan.Core.Internal.Controllers;
using LansaVan.Core.Internal.Domain.Entities;
using LansaVan.Core.Internal.Domain.Entities.Events;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Parameters;
using LansaVan.Core.Internal.Platforms;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal class ReportService : IReportService, IReleasable
    {
        private IStateManager stateManager;
        private IEventsController eventsController;
        private IRepository<UserEntry> userRepository;
        private IRepository<EventEntry> eventRepository;
        private IRepository<PackageEntry> packageRepository;
        private IBackend backend;
        private IPlatform platform;
        private ITaskQueue mainTaskQueue;
        private ITaskQueue networkTaskQueue;
        /// <summary>
        /// Set by Release and checked inside the queued callbacks of SendPackage. Those callbacks
        /// may run after Release has nulled the fields.
        /// </summary>
        private bool released;
        /// <summary>
        /// Ids of stored packages with a request in flight. An Id is added in SendPackage before
        /// enqueueing and removed on mainTaskQueue after success or failure. While an Id is
        /// present, SendBufferedReports and SendPackage skip that package.
        /// </summary>
        private readonly HashSet<long> sendingPackageIds = new HashSet<long>();

        public ReportService(IStateManager stateManager, IEventsController eventsController,
            IRepository<UserEntry> userRepository, IRepository<EventEntry> eventRepository,
            IRepository<PackageEntry> packageRepository, IBackend backend, IPlatform platform,
            ITaskQueue mainTaskQueue, ITaskQueue networkTaskQueue)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(eventsController, "eventsController");
            Ensure.ArgumentNotNull(userRepository, "userRepository");
            Ensure.ArgumentNotNull(eventRepository, "eventRepository");
            Ensure.ArgumentNotNull(packageRepository, "packageRepository");
            Ensure.ArgumentNotNull(backend, "backend");
            Ensure.ArgumentNotNull(platform, "platform");
            Ensure.ArgumentNotNull(mainTaskQueue, "mainTaskQueue");
            Ensure.ArgumentNotNull(networkTaskQueue, "networkTaskQueue");

            this.stateManager = stateManager;
            this.eventsController = eventsController;
            this.userRepository = userRepository;
            this.eventRepository = eventRepository;
            this.packageRepository = packageRepository;
            this.backend = backend;
            this.platform = platform;
            this.mainTaskQueue = mainTaskQueue;
            this.networkTaskQueue = networkTaskQueue;
        }

        #region Implementation of IReleasable interface

        /// <summary>
        /// Nulls the dependencies and sets released, so callbacks already queued by SendPackage
        /// return early instead of using them.
        /// </summary>
        public void Release()
        {
            this.stateManager = null;
            this.userRepository = null;
            this.eventRepository = null;
            this.packageRepository = null;
            this.backend = null;
            this.platform = null;
            this.mainTaskQueue = null;
            this.networkTaskQueue = null;
            this.released = true;
        }
        #endregion

        /// <summary>
        /// Raised on mainTaskQueue after a successful send. For a flash event the argument is true.
        /// For a buffered package it is whether the package's user is the active user when the
        /// callback runs.
        /// </summary>
        public event Func<bool, Task> OnReportSend;

        public void SendFlashEvent(IEventEntity eventEntity)
        {
            Ensure.ArgumentNotNull(eventEntity, "eventEntity");

            // When the backend's exclude settings restrict all events, the flash event is dropped
            // with only a debug log.
            if (stateManager.GetExclude().All)
            {
                Log.Debug(this, "The event couldn't be sent because all events restricted by backend!");
                return;
            }

            Log.Info(this, InfoLogs.CreateNewEvent(eventEntity));
            // Project, package and identifiers are captured now on the calling thread, so the
            // queued send uses the state as it was when the event was raised.
            ProjectEntry activeProject = stateManager.GetActiveProject();
            JObject jObject = eventEntity.GetJson();
            PackageEntity package = CreatePackage(jObject);
            Identifiers identifiers = stateManager.GetIdentifiers();
            networkTaskQueue.EnqueueWithoutCallback(async () =>
            {
                Log.Info(this, InfoLogs.TryingToSendReport(package.Uuid));
                BaseReportResult result = await backend.SendReport(activeProject.ApplicationId, identifiers, package.ToPackage());
                // Nothing was stored for a flash event, so success only signals OnReportSend. A
                // failure is only logged, and the event is not kept for a retry.
                if (result is SuccessReportResult)
                {
                    Log.Info(this, InfoLogs.ReportHasBeenSent(package.Uuid));
                    mainTaskQueue.EnqueueWithoutCallback(async () =>
                    {
                        if (OnReportSend != null)
                            await OnReportSend(true);
                    }, TaskPriority.High);
                }
                else if (result is FailureReportResult failureResult)
                {
                    Log.Error(this, ErrorLogs.ReportSubmissionFailed(package.Uuid, failureResult.StatusCode, failureResult.StatusCodeDescription));
                }
                else
                {
                    throw new ArgumentOutOfRangeException("result", "The unknown result type");
                }
            }, TaskPriority.Normal);
        }

        public void SendBufferedEvents()
        {
            // When the events controller disables sending, stored events stay where they are and
            // no stored package is sent either.
            if (!eventsController.IsReportSendingEnable())
            {
                return;
            }

            UserEntry[] users = userRepository.GetAll().ToArray();
            for (int i = 0; i < users.Length; i++)
            {
                UserEntry user = users[i];
                // The event repository is scanned once per user. Example: user A with 3 stored
                // events and user B with none yields one package for A holding 3 event JSONs, and
                // B is skipped.
                EventEntry[] events = eventRepository.GetAll().Where(x => x.UserId == user.Id).ToArray();
                if (events.Length == 0)
                {
                    continue;
                }

                // Called on the entries before their Json is collected, so anything it sets on
                // that Json ends up in the package.
                eventsController.RichEventObjects(events);
                JObject[] eventJObjects = events.Select(x => x.Json).ToArray();
                PackageEntity packageEntity = CreatePackage(eventJObjects);
                PackageEntry package = new PackageEntry()
                {
                    UserId = user.Id,
                    Json = packageEntity.ToJson(),
                    Uuid = packageEntity.Uuid
                };
                // The package is stored first and only then are its source events removed, so the
                // events leave the event store after the package holding them is saved.
                packageRepository.Add(package);
                foreach (EventEntry eventEntry in events)
                {
                    eventRepository.Remove(eventEntry);
                }
            }

            // Runs even when this call created no new package. Packages left stored after earlier
            // failures are therefore sent again here.
            SendBufferedReports();
        }

        public void RemoveAllReports()
        {
            // Deletes every stored package regardless of user or in-flight state;
            // sendingPackageIds is not touched.
            PackageEntry[] packages = packageRepository.GetAll().ToArray();
            foreach (PackageEntry package in packages)
            {
                packageRepository.Remove(package);
            }
        }

        private void SendBufferedReports()
        {
            // Users are ordered by descending SessionId, so the packages of the user with the
            // highest SessionId are queued first.
            UserEntry[] users = userRepository.GetAll().OrderByDescending(x => x.SessionId).ToArray();
            for (int i = 0; i < users.Length; i++)
            {
                UserEntry user = users[i];
                PackageEntry[] packages = packageRepository.GetAll().Where(x => x.UserId == user.Id && !sendingPackageIds.Contains(x.Id)).ToArray();
                if (packages.Length == 0)
                {
                    continue;
                }


                Log.Info(this, InfoLogs.SendBufferedEventForUser(user.CrossPlatformId));
                for (int j = 0; j < packages.Length; j++)
                {
                    PackageEntry package = packages[j];
                    SendPackage(user, package);
                }
            }
        }

        private void SendPackage(UserEntry user, PackageEntry package)
        {
            // The Id serves as the in-flight key and is used for later removal, so an unstored
            // package is rejected.
            if (!package.IsStored)
            {
                throw new Exception("Package entry not stored");
            }
            if (sendingPackageIds.Contains(package.Id))
            {
                return;
            }
            UserEntry activeUser = stateManager.GetActiveUser();
            ProjectEntry activeProject = stateManager.GetActiveProject();
            DeviceIdentifiersEntry deviceIdentifiersEntry = stateManager.GetActiveDeviceIdentifiers();
            // The Lansavan id, the cross-platform Lansavan id and the Lansavan id timestamp are sent
            // only for the active user. Other users send 0 for all three.
            Identifiers identifiers = new Identifiers(activeProject.ApplicationId, deviceIdentifiersEntry.DeviceIdentifier, deviceIdentifiersEntry.PreviousDeviceIdentifier, user.CrossPlatformId, user.PreviousCrossPlatformId, user.Id == activeUser.Id ? user.LansavanId : 0L, user.Id == activeUser.Id ? user.CrossPlatformLansavanId : 0L, user.Id == activeUser.Id ? user.LansavanIdTimestamp : 0L);

            // Marked before enqueueing, so a second call made before the queued task starts
            // already sees the package as in flight and returns.
            sendingPackageIds.Add(package.Id);
            networkTaskQueue.EnqueueWithoutCallback(async () =>
            {
                Log.Info(this, InfoLogs.TryingToSendReport(package.Uuid));
                // Checked both before and after the await, because Release can run while the
                // request is pending.
                if (released)
                {
                    return;
                }
                BaseReportResult result = await backend.SendReport(activeProject.ApplicationId, identifiers, package.ToPackage());
                if (released)
                {
                    return;
                }
                if (result is SuccessReportResult)
                {
                    Log.Info(this, InfoLogs.ReportHasBeenSent(package.Uuid));
                    mainTaskQueue.EnqueueWithoutCallback(async () =>
                    {
                        if (released)
                        {
                            return;
                        }
                        // The mark is cleared first, while the package still holds its Id.
                        sendingPackageIds.Remove(package.Id);
                        // A package is deleted only after a successful send. On every other path
                        // it stays stored.
                        packageRepository.Remove(package);
                        if (OnReportSend != null)
                        {
                            // The active user is read when this callback runs. If the user changed
                            // during the request, the argument is false for the earlier user's
                            // package.
                            var currentUser = stateManager.GetActiveUser();
                            await OnReportSend(user.Id == currentUser.Id);
                        }
                    }, TaskPriority.High);
                }
                else if (result is FailureReportResult failureResult)
                {
                    Log.Error(this, ErrorLogs.ReportSubmissionFailed(package.Uuid, failureResult.StatusCode, failureResult.StatusCodeDescription));
                    // On failure only the in-flight mark is cleared. The package stays stored and
                    // is sent again by a later SendBufferedReports.
                    mainTaskQueue.EnqueueWithoutCallback(() =>
                    {
                        sendingPackageIds.Remove(package.Id);
                    }, TaskPriority.High);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("result", "The unknown result type");
                }
            }, TaskPriority.Normal);
        }

        /// <summary>
        /// Combines device language and engine, the app bundle, the active project's app versions
        /// and the SDK versions with the event JSONs. The params array lets SendFlashEvent pass one
        /// object and SendBufferedEvents pass a whole array.
        /// </summary>
        private PackageEntity CreatePackage(params JObject[] eventJsons)
        {
            ProjectEntry activeProject = stateManager.GetActiveProject();
            ApplicationInfo applicationInfo = platform.GetApplicationInfo();
            DeviceInfo deviceInfo = platform.GetDeviceInfo();
            return new PackageEntity(deviceInfo.SystemLanguage, activeProject.ApplicationVersion, activeProject.ApplicationBuildVersion, VersionParameters.SdkVersion, VersionParameters.SdkCodeVersion, applicationInfo.Bundle, deviceInfo.Engine, eventJsons);
        }
    }
}
