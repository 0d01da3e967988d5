/*
 * Assembles the core's dependency-injection kernel from a fixed list of inject modules and exposes
 * one shared instance of it through a static field. The modules cover the core's own services, its
 * feature modules and the platform-specific dependencies, and each contributes its bindings to the
 * kernel. Other core code, such as the module mediator, resolves its objects from that shared
 * kernel.
 */
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Backends.Content;
using LansaVan.Core.Internal.Controllers;
using LansaVan.Core.Internal.Managers;
using LansaVan.Core.Internal.Migrations;
using LansaVan.Core.Internal.Modules.ABTests;
using LansaVan.Core.Internal.Modules.Analytics;
using LansaVan.Core.Internal.Modules.AntiCheat;
using LansaVan.Core.Internal.Modules.Logging;
using LansaVan.Core.Internal.Modules.Manage;
using LansaVan.Core.Internal.Modules.UserCard;
using LansaVan.Core.Internal.Networks;
using LansaVan.Core.Internal.Platforms;
using LansaVan.Core.Internal.Restrictions;
using LansaVan.Core.Internal.Services;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Platform;

namespace LansaVan.Core.External
{
    static class CoreInjectKernel
    {
        /// <summary>
        /// Each call builds a new kernel with fresh module instances. A kernel got by calling this
        /// directly is separate from the one in Kernel, and code that goes through Kernel does not
        /// see its bindings or objects.
        /// </summary>
        public static IInjectKernel BuildCoreInjectKernel()
        {
            return new InjectKernel(
                new CoreInjectModule(),                   // core
                new ABTestsInjectModule(),                // core - ABTestsModule
                new AnalyticsInjectModule(),              // core - AnalyticsModule
                new UserCardInjectModule(),               // core - UserCardModule
                new LoggingInjectModule(),                // core - LoggingModule
                new ManageInjectModule(),                 // core - ManageModule
                new ControllersInjectModule(),            // core - ControllersModule
                new AntiCheatInjectModule(),              // core - AntiCheatModule
                new ManagersInjectModule(),               // core - ManagersModule
                new ServicesInjectModule(),               // core - ServicesModule
                new RepositoriesInjectModule(),           // core - RepositoriesModule
                new StoragesInjectModule(),               // core - StoragesModule
                new PlatformInjectModule(),               // core - PlatformModule
                new NetworksInjectModule(),               // core - NetworksModule
                new BackendsInjectModule(),               // core - BackendsModule
                new ContentInjectModule(),                // core - ContentModule
                new MigrationsInjectModule(),             // core - MigrationsModule
                new RestrictionsInjectModule(),           // core - RestrictionsModule
                new PlatformDependenciesInjectModule()    // platform - this machine's storage, providers, transport and migration reader
            );
        }

        /// <summary>
        /// Set once along with the class's other static state, so every resolution through this
        /// field, including the singleton-scoped task queues, comes from the same kernel.
        /// </summary>
        public static readonly IInjectKernel Kernel = BuildCoreInjectKernel();
    }
}
