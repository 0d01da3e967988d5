/*
 * Load binds each platform interface to a factory lambda in singleton scope. Each Get then returns
 * the same instance. Both SqliteDatabase and SdkMigrationReader take IStorageSettings from the
 * kernel, so they share the one StorageSettings.
 */
using LansaVan.Core.External.Dependencies.Database;
using LansaVan.Core.External.Dependencies.Providers;
using LansaVan.Core.External.Dependencies.Settings;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Migrations;
using LansaVan.Core.Internal.Networks.TransportClient;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// Binds the classes that join the core to this machine, each as one shared instance.
    /// </summary>
    internal sealed class PlatformDependenciesInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<IStorageSettings>().To<StorageSettings>(kernel => new StorageSettings()).InSingletonScope();
            // The factory asks the kernel for IStorageSettings, so the database depends on the
            // binding on the line above.
            Bind<IDatabase>().To<SqliteDatabase>(kernel => new SqliteDatabase(kernel.Get<IStorageSettings>())).InSingletonScope();

            Bind<IApplicationProvider>().To<ApplicationProvider>(kernel => new ApplicationProvider()).InSingletonScope();
            Bind<IDeviceProvider>().To<DeviceProvider>(kernel => new DeviceProvider()).InSingletonScope();
            Bind<IDisplayProvider>().To<DisplayProvider>(kernel => new DisplayProvider()).InSingletonScope();
            Bind<ILifecycleProvider>().To<LifecycleProvider>(kernel => new LifecycleProvider()).InSingletonScope();

            // A single transport client means every request goes through its one HttpClient.
            Bind<IHttpTransportClient>().To<HttpTransportClient>(kernel => new HttpTransportClient()).InSingletonScope();

            // Gets the same IStorageSettings as the database, so the migration file is looked for
            // in the app key's folder that those settings give.
            Bind<ISdkMigrationReader>().To<SdkMigrationReader>(
                kernel => new SdkMigrationReader(kernel.Get<IStorageSettings>())).InSingletonScope();
        }
    }
}
