/*
 * Writes migration data keyed by project id, synchronously; both calls return a bool.
 */
namespace LansaVan.Core.Internal.Migrations
{
    internal interface ISdkMigrationWriter
    {
        bool IsReadyToWrite(string projectId);
        bool TryWrite(string projectId, DeviceMigrationData deviceMigrationData);
    }
}
