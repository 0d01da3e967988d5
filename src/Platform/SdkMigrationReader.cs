using System;
using System.IO;
using System.Threading.Tasks;
using LansaVan.Core.External.Dependencies.Settings;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Migrations;
using Newtonsoft.Json;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// Reads the data an older SDK left in the app key's folder: a JSON file of DeviceMigrationData
    /// with its users.
    /// </summary>
    internal sealed class SdkMigrationReader : ISdkMigrationReader
    {
        internal const string MIGRATION_FILE_NAME = "migration.json";

        private readonly IStorageSettings storageSettings;

        public SdkMigrationReader(IStorageSettings storageSettings)
        {
            Ensure.ArgumentNotNull(storageSettings, nameof(storageSettings));

            this.storageSettings = storageSettings;
        }

        public Task<bool> IsReadyToRead(string appKey)
        {
            return Task.FromResult(File.Exists(GetMigrationFilePath(appKey)));
        }

        /// <summary>
        /// Null when the file can't be read or holds no data.
        /// </summary>
        public async Task<DeviceMigrationData> TryRead(string appKey)
        {
            try
            {
                var json = await File.ReadAllTextAsync(GetMigrationFilePath(appKey)).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<DeviceMigrationData>(json);
            }
            catch (Exception e)
            {
                Log.Debug(this, e);
                return null;
            }
        }

        private string GetMigrationFilePath(string appKey)
        {
            return Path.Combine(storageSettings.GetDatabaseFolderPath(appKey), MIGRATION_FILE_NAME);
        }
    }
}
