/*
 * Registers how the kernel builds each core service, mostly analytics and A/B-test services. Every
 * binding is marked InSingletonScope and uses a factory lambda that asks the kernel for the
 * collaborators it needs, such as the state manager, typed repositories, platform, backend and
 * task queues, and passes them to a concrete constructor. Task queues share the ITaskQueue type
 * and are told apart only by the keys in CoreInjectIdentifiers. Some services, such as the project
 * service, take another service from this module as a dependency through the kernel.
 */
using LansaVan.Core.External;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Controllers;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Domain.Entries.Analytics;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Platforms;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.Internal.Services.ABTests;
using LansaVan.Core.Internal.Services.Base;
using LansaVan.Core.Internal.Services.Implementations;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Services
{
    /// <summary>
    /// Gathers all service registrations into one module. Its Load override runs them as a single
    /// batch of Bind calls.
    /// </summary>
    internal sealed class ServicesInjectModule : InjectModule
    {
        /// <summary>
        /// Each Bind pairs an interface with a lambda that gets the kernel as its only argument.
        /// Dependencies are looked up by type and, for queues, also by key.
        /// </summary>
        public override void Load()
        {
            // Needs only the shared state manager and the user repository.
            Bind<IActivityService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var userRepository = kernel.Get<IRepository<UserEntry>>();

                return new ActivityService(stateManager, userRepository);
            }).InSingletonScope();
            
            // The application service works with both the platform abstraction and the main task
            // queue.
            Bind<IApplicationService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var platform = kernel.Get<IPlatform>();
                var projectRepository = kernel.Get<IRepository<ProjectEntry>>();
                // The main queue is picked by key because several ITaskQueue bindings exist; with
                // no key the kernel could not tell which queue is meant.
                var queue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);

                return new ApplicationService(stateManager, platform, projectRepository, queue);
            }).InSingletonScope();

            // The config service is bound to ConfigsService. It has the widest mix of
            // dependencies: A/B-test manager, project and user repositories, backend, validator
            // and both queues.
            Bind<IConfigService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var abTestsManager = kernel.Get<IABTestsManager>();
                var projectRepository = kernel.Get<IRepository<ProjectEntry>>();
                var userRepository = kernel.Get<IRepository<UserEntry>>();
                var backend = kernel.Get<IBackend>();
                var queue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);
                // queue and networkQueue have the same static type, so swapping them in the
                // constructor call below would still compile but would hand each task queue to the
                // wrong parameter.
                var networkQueue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.NETWORK_QUEUE_INJECT_KEY);
                var validator = kernel.Get<IValidator>();

                return new ConfigsService(stateManager, abTestsManager, projectRepository, userRepository, backend, queue, networkQueue, validator);
            }).InSingletonScope();
            
            // Currency accrual uses two repositories, one for CurrencyAccrualInfoEntry and one for
            // CurrencyAccrualEntry. Both are passed after the user repository.
            Bind<ICurrencyAccrualService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var userRepository = kernel.Get<IRepository<UserEntry>>();
                var currencyAccrualInfoRepository = kernel.Get<IRepository<CurrencyAccrualInfoEntry>>();
                var currencyAccrualRepository = kernel.Get<IRepository<CurrencyAccrualEntry>>();
            
                return new CurrencyAccrualService(stateManager, userRepository, currencyAccrualInfoRepository, currencyAccrualRepository);
            }).InSingletonScope();

            // The device service combines stored device identifiers and SDK tool entries with
            // platform data and the COPPA manager.
            Bind<IDeviceService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var deviceIdentifiersRepository = kernel.Get<IRepository<DeviceIdentifiersEntry>>();
                var platform = kernel.Get<IPlatform>();
                // The COPPA manager is resolved from the kernel, so DeviceService gets whatever
                // instance the kernel supplies for ICoppaManager.
                var coppaManager = kernel.Get<ICoppaManager>();
                var sdkToolRepository = kernel.Get<IRepository<SdkToolsEntry>>();

                return new DeviceService(stateManager, deviceIdentifiersRepository, platform, coppaManager, sdkToolRepository);
            }).InSingletonScope();

            // The event service and the report service below both take the events controller and
            // the user and event repositories, resolved from the kernel for each.
            Bind<IEventService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var eventsController = kernel.Get<IEventsController>();
                var userRepository = kernel.Get<IRepository<UserEntry>>();
                var eventRepository = kernel.Get<IRepository<EventEntry>>();

                return new EventService(stateManager, eventsController, userRepository, eventRepository);
            }).InSingletonScope();

            // The report service adds the package repository, backend, platform and both queues to
            // the set of collaborators the event service uses.
            Bind<IReportService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var eventsController = kernel.Get<IEventsController>();
                var userRepository = kernel.Get<IRepository<UserEntry>>();
                var eventRepository = kernel.Get<IRepository<EventEntry>>();
                var packageRepository = kernel.Get<IRepository<PackageEntry>>();
                var backend = kernel.Get<IBackend>();
                var platform = kernel.Get<IPlatform>();
                var queue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);
                // As in the config binding, the network queue is passed right after the main
                // queue, and the order must match ReportService's parameters.
                var networkQueue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.NETWORK_QUEUE_INJECT_KEY);

                return new ReportService(stateManager, eventsController, userRepository, eventRepository, packageRepository, backend,
                    platform, queue, networkQueue);
            }).InSingletonScope();

            // The level resource service needs only state and its own repository.
            Bind<ILevelResourceService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var levelResourceRepository = kernel.Get<IRepository<LevelResourceEntry>>();

                return new LevelResourceService(stateManager, levelResourceRepository);
            }).InSingletonScope();
            
            // People data is split across two repositories: UserParametersInfoEntry and
            // UserParameterEntry.
            Bind<IPeopleService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var userParametersInfoRepository = kernel.Get<IRepository<UserParametersInfoEntry>>();
                var userParametersRepository = kernel.Get<IRepository<UserParameterEntry>>();

                return new PeopleService(stateManager, userParametersInfoRepository, userParametersRepository);
            }).InSingletonScope();
            
            // ProjectService also receives IDeviceService. Because it is resolved through the
            // kernel, it goes through the IDeviceService binding registered above rather than a
            // new DeviceService built here.
            Bind<IProjectService>().To( kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var projectRepository = kernel.Get<IRepository<ProjectEntry>>();
                var realCurrencyPaymentMarkRepository = kernel.Get<IRepository<RealCurrencyPaymentMarkEntry>>();
                var validator = kernel.Get<IValidator>();
                // Resolving this service makes the kernel run the device service factory, or reuse
                // its result, before ProjectService is created.
                var deviceService = kernel.Get<IDeviceService>();

                return new ProjectService(stateManager, projectRepository, realCurrencyPaymentMarkRepository, validator, deviceService);
            }).InSingletonScope();

            // The timer service only needs state and the main queue.
            Bind<ITimerService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var queue = kernel.Get<ITaskQueue>(CoreInjectIdentifiers.MAIN_QUEUE_INJECT_KEY);

                return new TimerService(stateManager, queue);
            }).InSingletonScope();

            // UserService takes twelve collaborators, mostly repositories covering almost every
            // stored entry type this module refers to, plus the A/B-test experiment state
            // repository.
            Bind<IUserService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var projectRepository = kernel.Get<IRepository<ProjectEntry>>();
                var userRepository = kernel.Get<IRepository<UserEntry>>();
                var tutorialStepRepository = kernel.Get<IRepository<TutorialStepMarkEntry>>();
                var userParametersInfoRepository = kernel.Get<IRepository<UserParametersInfoEntry>>();
                var userParametersRepository = kernel.Get<IRepository<UserParameterEntry>>();
                var levelResourceRepository = kernel.Get<IRepository<LevelResourceEntry>>();
                var currencyAccrualInfoRepository = kernel.Get<IRepository<CurrencyAccrualInfoEntry>>();
                var currencyAccrualRepository = kernel.Get<IRepository<CurrencyAccrualEntry>>();
                var eventRepository = kernel.Get<IRepository<EventEntry>>();
                var packageRepository = kernel.Get<IRepository<PackageEntry>>();
                var abTestsExperimentStateRepository = kernel.Get<IRepository<ABTestsExperimentStateEntity>>();

                // The arguments follow the constructor's parameter order, not the order of the
                // locals above. For example, currencyAccrualInfoRepository comes fourth and
                // userParametersInfoRepository comes eleventh. Each repository has a distinct
                // generic type, so a misplaced one fails to compile.
                return new UserService(stateManager, projectRepository, userRepository, tutorialStepRepository, currencyAccrualInfoRepository,
                    currencyAccrualRepository, eventRepository,levelResourceRepository, packageRepository, userParametersRepository, userParametersInfoRepository,
                    abTestsExperimentStateRepository);
            }).InSingletonScope();
            
            // StateService is built with no constructor dependencies, so its lambda ignores the
            // kernel.
            Bind<IStateService>().To(kernel => new StateService()).InSingletonScope();
            
            // ABTests
            Bind<IInvolvedExperimentsService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var abTestsManager = kernel.Get<IABTestsManager>();
                var abTestsExperimentEntityRepository = kernel.Get<IRepository<ABTestsExperimentEntity>>();
                var abTestsExperimentStateEntityRepository = kernel.Get<IRepository<ABTestsExperimentStateEntity>>();
                
                return new InvolvedExperimentsService(stateManager, abTestsManager,
                    abTestsExperimentEntityRepository, abTestsExperimentStateEntityRepository);
            }).InSingletonScope();
            
            // The remote config service is the only one here that also takes the
            // ABTestsProjectEntity repository, in addition to the experiment and experiment-state
            // repositories.
            Bind<IRemoteConfigService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var abTestsManager = kernel.Get<IABTestsManager>();
                var abTestsProjectEntityRepository = kernel.Get<IRepository<ABTestsProjectEntity>>();
                var abTestsExperimentEntityRepository = kernel.Get<IRepository<ABTestsExperimentEntity>>();
                var abTestsExperimentStateEntityRepository = kernel.Get<IRepository<ABTestsExperimentStateEntity>>();

                return new RemoteConfigService(stateManager, abTestsManager, abTestsProjectEntityRepository,
                    abTestsExperimentEntityRepository, abTestsExperimentStateEntityRepository);
            }).InSingletonScope();
            
            // It is built from the same four dependencies, in the same order, as the
            // involved-experiments service.
            Bind<ISuitableExperimentsService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var abTestsManager = kernel.Get<IABTestsManager>();
                var abTestsExperimentEntityRepository = kernel.Get<IRepository<ABTestsExperimentEntity>>();
                var abTestsExperimentStateEntityRepository = kernel.Get<IRepository<ABTestsExperimentStateEntity>>();
                
                return new SuitableExperimentsService(stateManager, abTestsManager,
                    abTestsExperimentEntityRepository, abTestsExperimentStateEntityRepository);
            }).InSingletonScope();
            
            // The user config service takes the experiment repository but not the experiment-state
            // repository.
            Bind<IUserConfigService>().To(kernel =>
            {
                var stateManager = kernel.Get<IStateManager>();
                var abTestsManager = kernel.Get<IABTestsManager>();
                var abTestsExperimentEntityRepository = kernel.Get<IRepository<ABTestsExperimentEntity>>();
                
                return new UserConfigService(stateManager, abTestsManager, abTestsExperimentEntityRepository);
            }).InSingletonScope();

            // ABTestsTasksService, like StateService, is created with no dependencies taken from
            // the kernel.
            Bind<IABTestsTasksService>().To(kernel => new ABTestsTasksService()).InSingletonScope();
        }
    }
}
