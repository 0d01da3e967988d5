/*
 * Locates the database for an app key. It can check that the database exists, give its file and
 * folder paths, and asynchronously prepare a connection string.
 */
using System.Threading.Tasks;

namespace LansaVan.Core.External.Dependencies.Settings
{
    internal interface IStorageSettings
    {
        Task<bool> IsDatabaseExist(string appKey);
        string GetDatabasePath(string appKey);
        string GetDatabaseFolderPath(string appKey);        
        Task<string> PrepareDatabaseConnectionString(string appKey);
    }
}
