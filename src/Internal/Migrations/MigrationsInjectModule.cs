/*
 * Registers the migration writer and the migration coordinator in singleton scope. The writer
 * factory pulls seven storage repositories from the kernel. The coordinator factory pulls a reader
 * and the writer, so ISdkMigrationReader must be resolvable from the kernel when SdkMigration is
 * first requested.
 */
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;

namespace LansaVan.Core.Internal.Migrations
{
    internal sealed class MigrationsInjectModule : InjectModule
    {
        public override void Load()
        {
            // The repositories are fetched when the writer is first resolved, not when Load runs.
            Bind<ISdkMigrationWriter>().To<SdkMigrationWriter>(kernel => 
            {
                var deviceIdentifiersRepository = kernel.Get<IRepository<DeviceIdentifiersEntry>>();
                var projectRepository = kernel.Get<IRepository<ProjectEntry>>();
                var userRepository = kernel.Get<IRepository<UserEntry>>();
                var userParameterRepository = kernel.Get<IRepository<UserParameterEntry>>();
                var userParametersInfoRepository = kernel.Get<IRepository<UserParametersInfoEntry>>();
                var tutorialStepMarkRepository = kernel.Get<IRepository<TutorialStepMarkEntry>>();
                var realCurrencyPaymentMarkRepository = kernel.Get<IRepository<RealCurrencyPaymentMarkEntry>>();

                return new SdkMigrationWriter(deviceIdentifiersRepository, projectRepository, userRepository, userParameterRepository, userParametersInfoRepository, tutorialStepMarkRepository, realCurrencyPaymentMarkRepository);
            }).InSingletonScope();
            
            Bind<ISdkMigration>().To<SdkMigration>(kernel => 
            {
                var sdkMigrationReader = kernel.Get<ISdkMigrationReader>();
                // Resolving the writer here reuses the singleton registered above.
                var sdkMigrationWriter = kernel.Get<ISdkMigrationWriter>();

                return new SdkMigration(sdkMigrationReader, sdkMigrationWriter);
            }).InSingletonScope();
        }
    }
}
