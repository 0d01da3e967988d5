/*
 * Reads migration data for an app key; the readiness check and the read are separate async calls.
 */
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Migrations
{
    internal interface ISdkMigrationReader
    {
        Task<bool> IsReadyToRead(string appKey);
        Task<DeviceMigrationData> TryRead(string appKey);
    }    
}
