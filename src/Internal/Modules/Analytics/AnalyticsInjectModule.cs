/*
 * Registers the analytics module as a chain of three singletons. A caller asking for
 * IAnalyticsModule gets a QueueAnalyticsModule tied to the main task queue. That module holds the
 * IRestrictionAnalyticsModule, which in turn holds the ILogicAnalyticsModule built from the
 * services, storage, migration and A/B tests module. Each factory pulls its inner layer from the
 * kernel by interface rather than constructing it directly. Every dependency the factories ask for
 * must also be bound in the kernel for resolution to succeed.
 */
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.ABTests;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Migrations;
using LansaVan.Core.Internal.Modules.Analytics.Logic;
using LansaVan.Core.Internal.Modules.Analytics.Queue;
using LansaVan.Core.Internal.Modules.Analytics.Restriction;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.Internal.Services.Implementations;
using LansaVan.Core.Internal.Services.Base;
using LansaVan.Core.Internal.Storages;
namespace LansaVan.Core.Internal.Modules.Analytics
{
    internal class AnalyticsInjectModule : InjectModule
    {
        #region AnalyticsInjectModule

        public override void Load()
        {
            Bind<IAnalyticsModule>()
                .To<QueueAnalyticsModule>(kernel =>
                {
                    // The keyed lookup picks the main queue among ITaskQueue bindings; the
                    // anti-cheat and manage bindings ask for the same key, so their work is queued
                    // on that binding too.
                    var mainTaskQueue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);

                    return new QueueAnalyticsModule(
                        kernel.Get<IRestrictionAnalyticsModule>(),
                        mainTaskQueue);
                })
                .InSingletonScope();

            Bind<IRestrictionAnalyticsModule>()
                .To<RestrictionAnalyticsModule>(kernel =>
                {
                    var coreModule = kernel.Get<ILogicAnalyticsModule>();
                    // The validator and bounder go to the restriction layer, which sits between
                    // the queue layer and the logic layer.
                    var validator = kernel.Get<IValidator>();
                    var bounder = kernel.Get<IBounder>();

                    return new RestrictionAnalyticsModule(coreModule, validator, bounder);
                })
                .InSingletonScope();

            Bind<ILogicAnalyticsModule>()
                .To<LogicAnalyticsModule>(kernel => {
                    // The thirteen services resolved below are passed to the constructor in this
                    // same order, followed by storage, migration and the A/B tests module; adding
                    // a dependency means resolving it here and adding it to that argument list.
                    var activityService = kernel.Get<IActivityService>();
                    var applicationService = kernel.Get<IApplicationService>();
                    var configService = kernel.Get<IConfigService>();
                    var currencyAccrualService = kernel.Get<ICurrencyAccrualService>();
                    var eventService = kernel.Get<IEventService>();
                    var reportService = kernel.Get<IReportService>();
                    var levelResourceService = kernel.Get<ILevelResourceService>();
                    var deviceService = kernel.Get<IDeviceService>();
                    var projectService = kernel.Get<IProjectService>();
                    var timerService = kernel.Get<ITimerService>();
                    var userService = kernel.Get<IUserService>();
                    var peopleService = kernel.Get<IPeopleService>();
                    var stateService = kernel.Get<IStateService>();

                    var storage = kernel.Get<IStorage>();
                    var migration = kernel.Get<ISdkMigration>();

                    var abTests = kernel.Get<IABTestsModule>();

                    return new LogicAnalyticsModule(
                        activityService,
                        applicationService,
                        configService,
                        currencyAccrualService,
                        eventService,
                        reportService,
                        levelResourceService,
                        deviceService,
                        projectService,
                        timerService,
                        userService,
                        peopleService,
                        stateService,
                        storage,
                        migration,
                        abTests);
                })
                .InSingletonScope();
        }
        #endregion
    }
}
