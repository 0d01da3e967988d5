/*
 * Binds IABTestsModule to ABTestsModule through a factory lambda that resolves eighteen
 * collaborators from the kernel and passes them to the ABTestsModule constructor. The binding is
 * marked with singleton scope, so one ABTestsModule instance is meant to be built and reused.
 */
using LansaVan.Core.Internal.Controllers;
using LansaVan.Core.Internal.Services.ABTests;
using LansaVan.Core.Internal.Services.Base;
using LansaVan.Core.Internal.Services.Implementations;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.ABTests;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;

namespace LansaVan.Core.Internal.Modules.ABTests
{
    internal class ABTestsInjectModule : InjectModule
    {
        public override void Load()
        {
            // The lambda receives the kernel and runs when the module is resolved rather than when
            // Load runs, so every dependency below must itself be bound by that time.
            Bind<IABTestsModule>().To<ABTestsModule>(kernel =>
            {
                var applicationService = kernel.Get<IApplicationService>();
                var eventsController = kernel.Get<IEventsController>();
                var configService = kernel.Get<IConfigService>();
                var remoteConfigService = kernel.Get<IRemoteConfigService>();
                var involvedExperimentsService = kernel.Get<IInvolvedExperimentsService>();
                var suitableExperimentsService = kernel.Get<ISuitableExperimentsService>();
                var userConfigService = kernel.Get<IUserConfigService>();
                var abTestsTasksService = kernel.Get<IABTestsTasksService>();
                var activityService = kernel.Get<IActivityService>();
                var userService = kernel.Get<IUserService>();
                var projectService = kernel.Get<IProjectService>();
                var reportService = kernel.Get<IReportService>();
                var deviceService = kernel.Get<IDeviceService>();
                var peopleService = kernel.Get<IPeopleService>();
                var stateService = kernel.Get<IStateService>();
                // The queue is looked up by the main-queue key, which picks one specific
                // ITaskQueue binding instead of whatever unkeyed binding might exist.
                var queue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);
                var validator = kernel.Get<IValidator>();
                var bounder = kernel.Get<IBounder>();

                // Arguments are positional, and eventsController comes before applicationService
                // here, unlike the order of the lookups above, so any edit must follow the
                // constructor's parameter order, not the order of these locals.
                return new ABTestsModule(
                        eventsController,
                        applicationService,
                        configService,
                        remoteConfigService,
                        involvedExperimentsService,
                        suitableExperimentsService,
                        userConfigService,
                        abTestsTasksService,
                        activityService,
                        userService,
                        projectService,
                        reportService,
                        deviceService,
                        peopleService,
                        stateService,
                        queue,
                        validator,
                        bounder);
            }).InSingletonScope();
        }
    }
}
