/*
 * Registers the migrator and the storage as singletons. The storage factory takes the migrator
 * from the kernel, so Initialize runs the same migrator instance this module binds.
 */
using LansaVan.Core.External.Dependencies.Database;
using LansaVan.Core.External.Dependencies.Settings;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Storages.Migration;

namespace LansaVan.Core.Internal.Storages
{
	internal sealed class StoragesInjectModule : InjectModule
	{
		public override void Load()
		{
			Bind<IMigrator>()
				.To<Migrator>(kernel => new Migrator(kernel.Get<IDatabase>()))
				.InSingletonScope();

			Bind<IStorage>()
				.To<DbStorage>(kernel => new DbStorage(kernel.Get<IDatabase>(),
					kernel.Get<IMigrator>(),
					kernel.Get<IStorageSettings>()))
				.InSingletonScope();
		}
	}
}
