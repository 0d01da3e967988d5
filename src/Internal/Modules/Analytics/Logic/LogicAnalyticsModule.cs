/*
 * Holds the injected services and the small mutable state shared by the analytics partial class:
 * the started flag and the two wrapped callbacks. The constructor checks and stores the
 * dependencies. Release unsubscribes the service event handlers when initialization completed,
 * then drops the service references, so the instance is unusable afterwards.
 */
using System;
using LansaVan.Core.External.Modules.ABTests;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Migrations;
using LansaVan.Core.Internal.Services.Base;
using LansaVan.Core.Internal.Services.Implementations;
using LansaVan.Core.Internal.Storages;

namespace LansaVan.Core.Internal.Modules.Analytics.Logic
{
    /// <inheritdoc cref="ILogicAnalyticsModule"/>
    internal partial class LogicAnalyticsModule : ILogicAnalyticsModule, IAnalyticsModule, IReleasable
    {
        /// <summary>
        /// The service fields are not readonly so Release can null them. stateService is readonly
        /// and is kept after Release.
        /// </summary>
        private IActivityService activityService;
        private IApplicationService applicationService;
        private IConfigService configService;
        private ICurrencyAccrualService currencyAccrualService;
        private IEventService eventService;
        private IReportService reportService;
        private ILevelResourceService levelResourceService;
        private IDeviceService deviceService;
        private IProjectService projectService;
        private ITimerService timerService;
        private IUserService userService;
        private IPeopleService peopleService;
        private readonly IStateService stateService;
        private IStorage storage;
        private ISdkMigration sdkMigration;

        /// <summary>
        /// Initialized during ApplyAnalyticsConfigurationParameters when it reports ToInit.
        /// </summary>
        private IABTestsModule abTestsModule;

        /// <summary>
        /// Set at the end of StartSdk. SetTrackingAvailability(true) uses it to choose between a
        /// plain session restart and the full StartSdk.
        /// </summary>
        private bool started;

        /// <summary>
        /// Holds the wrapper built by SetIdentifiersListener, which filters zero ids and logs
        /// listener exceptions.
        /// </summary>
        private Action<long> onIdentifiersUpdate;

        /// <summary>
        /// Holds the wrapper built by SetInitializationCompleteCallback, invoked at the end of
        /// StartSdk or immediately once initialized.
        /// </summary>
        private Action onInitializationComplete;

        public LogicAnalyticsModule(
            IActivityService activityService,
            IApplicationService applicationService,
            IConfigService configService,
            ICurrencyAccrualService currencyAccrualService,
            IEventService eventService,
            IReportService reportService,
            ILevelResourceService levelResourceService,
            IDeviceService deviceService,
            IProjectService projectService,
            ITimerService timerService,
            IUserService userService,
            IPeopleService peopleService,
            IStateService stateService,
            IStorage storage,
            ISdkMigration sdkMigration,
            IABTestsModule abTestsModule)
        {
            // Each dependency is checked before any field is assigned, so a null argument throws
            // before the object holds partial state.
            Ensure.ArgumentNotNull(activityService, nameof(activityService));
            Ensure.ArgumentNotNull(applicationService, nameof(applicationService));
            Ensure.ArgumentNotNull(configService, nameof(configService));
            Ensure.ArgumentNotNull(currencyAccrualService, nameof(currencyAccrualService));
            Ensure.ArgumentNotNull(eventService, nameof(eventService));
            Ensure.ArgumentNotNull(levelResourceService, nameof(levelResourceService));
            Ensure.ArgumentNotNull(deviceService, nameof(deviceService));
            Ensure.ArgumentNotNull(projectService, nameof(projectService));
            Ensure.ArgumentNotNull(timerService, nameof(timerService));
            Ensure.ArgumentNotNull(userService, nameof(userService));
            Ensure.ArgumentNotNull(peopleService, nameof(peopleService));
            Ensure.ArgumentNotNull(stateService, nameof(stateService));
            Ensure.ArgumentNotNull(storage, nameof(storage));
            Ensure.ArgumentNotNull(sdkMigration, nameof(sdkMigration));
            Ensure.ArgumentNotNull(abTestsModule, nameof(abTestsModule));

            this.activityService = activityService;
            this.applicationService = applicationService;
            this.configService = configService;
            this.currencyAccrualService = currencyAccrualService;
            this.eventService = eventService;
            this.reportService = reportService;
            this.levelResourceService = levelResourceService;
            this.deviceService = deviceService;
            this.projectService = projectService;
            this.timerService = timerService;
            this.userService = userService;
            this.peopleService = peopleService;
            this.stateService = stateService;
            this.storage = storage;
            this.sdkMigration = sdkMigration;
            this.abTestsModule = abTestsModule;
        }

        /// <inheritdoc cref="IReleasable.Release"/>
        public void Release()
        {
            // Handlers are removed only when initialization finished, since InitializeEventHandler
            // runs during Initialize.
            if (IsInitialized)
            {
                DeinitializeEventHandlers();
            }

            // After these assignments, any later call that reaches one of these services fails
            // with a NullReferenceException.
            activityService = null;
            applicationService = null;
            configService = null;
            currencyAccrualService = null;
            eventService = null;
            reportService = null;
            levelResourceService = null;
            deviceService = null;
            projectService = null;
            timerService = null;
            userService = null;
            peopleService = null;
            storage = null;
            sdkMigration = null;
        }
    }
}
