/*
 * Wraps the database, its migrator and the storage settings behind the storage interface. It opens
 * and migrates the database for one application key and hands out table repositories that share
 * that database. Initialize must complete before repositories are used, because each repository
 * checks the database's own initialized state on every call.
 */
using System;
using System.Threading.Tasks;

using LansaVan.Core.Internal.Logs;

using LansaVan.Core.External.Dependencies.Database;
using LansaVan.Core.External.Dependencies.Settings;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Storages.Migration;

namespace LansaVan.Core.Internal.Storages
{
	internal sealed class DbStorage : IStorage, IReleasable
	{
		private string applicationKey = string.Empty;
		private IDatabase database;
		private IMigrator migrator;
		private IStorageSettings storageSettings;

		public DbStorage(IDatabase database, IMigrator migrator, IStorageSettings storageSettings)
		{
			Ensure.ArgumentNotNull(database, nameof(database));
			Ensure.ArgumentNotNull(migrator, nameof(migrator));
			Ensure.ArgumentNotNull(storageSettings, nameof(storageSettings));

			this.database = database;
			this.migrator = migrator;
			this.storageSettings = storageSettings;
		}
		
		/// <summary>
		/// After Release the fields are null, so any later call on this instance throws
		/// NullReferenceException.
		/// </summary>
		public void Release()
		{
			database = null;
			migrator = null;
			storageSettings = null;
		}
		
		public string GetSdkFolderPath()
		{
			return storageSettings.GetDatabaseFolderPath(applicationKey);
		}

		public bool IsInitialized { get; private set; }

		public async Task Initialize(string appKey)
		{
			Ensure.ArgumentNotNullOrEmpty(appKey, nameof(appKey));
			// The key is stored after the already-initialized check, so a second Initialize call
			// throws and leaves the key used by GetSdkFolderPath as it was.
			if (IsInitialized) throw new Exception(ExceptionMessages.StorageIsAlreadyInitialized());

			applicationKey = appKey;

			var isDBFileExist = await storageSettings.IsDatabaseExist(appKey);
			if (!isDBFileExist) Log.Debug(this, DebugLogs.IsClearLaunchOfSdk());

			await database.Initialize(appKey);
			// Migrations run on the database opened just above. If either step throws,
			// IsInitialized stays false, so Initialize may be called again.
			migrator.Migrate();

			IsInitialized = true;

			var path = storageSettings.GetDatabasePath(appKey);
			Log.Debug(this, DebugLogs.SuccessfullyOpenedConnectionToDatabase(path));
		}
		
		public IRepository<TModel> CreateRepository<TModel>(string tableName) where TModel : DbModel, new()
		{
			// A new repository is created on every call; the injection bindings keep one per
			// table.
			return new DbRepository<TModel>(database, tableName);
		}
	}
}
