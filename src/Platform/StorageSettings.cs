using System;
using System.IO;
using System.Threading.Tasks;
using LansaVan.Core.External.Dependencies.Settings;
using Microsoft.Data.Sqlite;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// One folder per app key under the user's local application data folder, holding that key's
    /// database file.
    /// </summary>
    internal sealed class StorageSettings : IStorageSettings
    {
        private const string SDK_FOLDER_NAME = "LansaVan";
        private const string DATABASE_FILE_NAME = "lansavan.db";

        public Task<bool> IsDatabaseExist(string appKey)
        {
            return Task.FromResult(File.Exists(GetDatabasePath(appKey)));
        }

        public string GetDatabasePath(string appKey)
        {
            return Path.Combine(GetDatabaseFolderPath(appKey), DATABASE_FILE_NAME);
        }

        public string GetDatabaseFolderPath(string appKey)
        {
            var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create);

            return Path.Combine(localApplicationData, SDK_FOLDER_NAME, appKey);
        }

        /// <summary>
        /// Creates the app key's folder, so that opening the connection creates the file in it.
        /// </summary>
        public Task<string> PrepareDatabaseConnectionString(string appKey)
        {
            Directory.CreateDirectory(GetDatabaseFolderPath(appKey));

            var builder = new SqliteConnectionStringBuilder { DataSource = GetDatabasePath(appKey) };
            return Task.FromResult(builder.ToString());
        }
    }
}
