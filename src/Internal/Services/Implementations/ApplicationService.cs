/*
 * Hooks the platform's lifecycle events and turns them into queued activate and deactivate
 * notifications, and keeps the application version info on the active project entry. Initialize
 * must run once before ApplicationVersion is used. It initializes the platform, subscribes the
 * handlers, and copies any non-empty version and build version into the project, saving only if
 * something was copied. Release unsubscribes and clears the initialized flag, after which
 * Initialize can be called again.
 */
using System;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using System.Threading.Tasks;
using LansaVan.Core.Internal.Platforms;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal sealed class ApplicationService : IApplicationService, IReleasable
    {
        public event Func<Task> OnApplicationActivate;

        public event Func<Task> OnApplicationDeactivate;

        private readonly IStateManager stateManager;
        private readonly IPlatform platform;
        private readonly IRepository<ProjectEntry> projectRepository;
        private readonly ITaskQueue mainTaskQueue;

        /// <summary>
        /// Set at the end of Initialize and cleared by Release; it guards ApplicationVersion and
        /// turns Release into a no-op before initialization.
        /// </summary>
        private bool initialized;

        public void Release()
        {
            // Before Initialize there are no subscriptions to remove.
            if(!this.initialized)
            {
                return;
            }

            platform.OnApplicationStart -= this.ApplicationActivateEventHandler;
            platform.OnApplicationEnterForeground -= this.ApplicationActivateEventHandler;
            platform.OnApplicationEnterBackground -= this.ApplicationDeactivateEventHandler;
            platform.OnApplicationStop -= this.ApplicationDeactivateEventHandler;

            this.initialized = false;
        }

        public ApplicationService(
            IStateManager stateManager,
            IPlatform platform,
            IRepository<ProjectEntry> projectRepository,
            ITaskQueue mainTaskQueue)
        {
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(platform, "platform");
            Ensure.ArgumentNotNull(projectRepository, "projectRepository");
            Ensure.ArgumentNotNull(mainTaskQueue, "mainTaskQueue");

            this.stateManager = stateManager;
            this.platform = platform;
            this.projectRepository = projectRepository;
            this.mainTaskQueue = mainTaskQueue;
        }

        public void Initialize()
        {
            // Throws if the service is already initialized, so the handlers are never subscribed
            // twice.
            Ensure.NotInitialized(typeof(ApplicationService), this.initialized);

            platform.Initialize();

            platform.OnApplicationStart += this.ApplicationActivateEventHandler;
            platform.OnApplicationEnterForeground += this.ApplicationActivateEventHandler;
            platform.OnApplicationEnterBackground += this.ApplicationDeactivateEventHandler;
            platform.OnApplicationStop += this.ApplicationDeactivateEventHandler;

            var projectEntry = this.stateManager.GetActiveProject();

            var applicationInfo = platform.GetApplicationInfo();
            bool updated = false;

            // A null or empty value leaves the stored field unchanged; e.g. an empty build version
            // keeps the previously saved one.
            if (!String.IsNullOrEmpty(applicationInfo.Version))
            {
                projectEntry.ApplicationVersion = applicationInfo.Version;
                updated = true;
            }

            if (!String.IsNullOrEmpty(applicationInfo.BuildVersion))
            {
                projectEntry.ApplicationBuildVersion = applicationInfo.BuildVersion;
                updated = true;
            }

            // Writes only when at least one field was copied, so there is no repository write when
            // both values are empty.
            if (updated)
            {
                this.projectRepository.Update(projectEntry);
            }

            // Set last, so if an earlier step throws, ApplicationVersion and Release still treat
            // the service as uninitialized.
            this.initialized = true;
        }

        public string ApplicationVersion
        {
            get
            {
                this.EnsureInitialized();

                return this.stateManager.GetActiveProject().ApplicationVersion;
            }
            // Saves on every assignment, including null or an unchanged value, unlike Initialize,
            // which saves only when it copied something.
            set
            {
                this.EnsureInitialized();

                var projectEntry = this.stateManager.GetActiveProject();

                projectEntry.ApplicationVersion = value;
                this.projectRepository.Update(projectEntry);
            }
        }

        /// <summary>
        /// Passes straight through to the platform and does not require Initialize, so it can be
        /// checked beforehand.
        /// </summary>
        public bool ValidateReadinessForInitialization()
        {
            return platform.ValidateReadinessForInitialization();
        }

        private void EnsureInitialized()
        {
            Ensure.Initialized(typeof(ApplicationService), this.initialized);
        }

        /// <summary>
        /// Start and foreground share this handler, and background and stop share the deactivate
        /// one, so subscribers cannot tell them apart. The event is read when the queued task runs,
        /// not when the platform fires, so only subscribers present then are called, one after
        /// another, each awaited.
        /// </summary>
        private void ApplicationActivateEventHandler()
        {
            // The platform callback only enqueues, so subscribers run later on the task queue
            // rather than inside the platform event.
            this.mainTaskQueue.EnqueueWithoutCallback(async () =>
            {
                foreach (Func<Task> handler in OnApplicationActivate?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    // An exception from one subscriber ends the loop and skips the remaining ones;
                    // ConfigureAwait(false) lets each continuation resume without the captured
                    // context.
                    await handler().ConfigureAwait(false);
                }
            }, TaskPriority.Normal);
        }

        private void ApplicationDeactivateEventHandler()
        {
            this.mainTaskQueue.EnqueueWithoutCallback(async () =>
            {
                foreach (Func<Task> handler in OnApplicationDeactivate?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    await handler().ConfigureAwait(false);
                }
            }, TaskPriority.Normal);
        }
    }
}
